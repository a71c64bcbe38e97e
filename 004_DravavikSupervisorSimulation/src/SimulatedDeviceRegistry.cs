/*
 * Holds a fixed list of simulated device statuses behind one lock. Callers read copies through
 * GetSnapshot, RefreshAsync restamps every entry's last-seen time, and ReconnectAsync marks the
 * first entry of a given kind Online with a reconnect message. Entries are records replaced by
 * `with` copies rather than edited in place.
 */
using System.Collections.Generic;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Simulation;

/// <summary>
/// Six fixed devices, each starting as Online and stamped at construction time.
/// </summary>
public sealed class SimulatedDeviceRegistry : IDeviceRegistry
{
    /// <summary>
    /// Guards _devices; every read and write below takes this lock because refresh and reconnect
    /// replace list slots.
    /// </summary>
    private readonly object _sync = new();
    private readonly List<DeviceStatus> _devices;

    public SimulatedDeviceRegistry()
    {
        _devices =
        [
            New(DeviceKind.Plc, "JMC101 PLC", "Modbus TCP", "192.168.1.199:502", "自动模式 · 原点"),
            New(DeviceKind.RobotPosition, "机械臂", "PLC 状态映射", "JMC101 点表", "就绪 · 安全位"),
            New(DeviceKind.PowerSwitch, "加电切换板", "光迅上位机 B 直控", "光迅侧", "A 不建立设备连接"),
            New(DeviceKind.IntegratingSphere, "积分球", "External API", "192.168.10.40", "空闲"),
            New(DeviceKind.TestProgram, "测试程序", "File/TCP Adapter", "LOCAL", "等待任务"),
            New(DeviceKind.PlanApi, "客户计划系统", "WebAPI", "192.168.10.100", "同步正常")
        ];
    }

    public IReadOnlyList<DeviceStatus> GetSnapshot()
    {
        lock (_sync)
        {
            // ToArray copies the list under the lock, so callers can keep the snapshot while later
            // refreshes replace entries.
            return _devices.ToArray();
        }
    }

    public Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            for (var i = 0; i < _devices.Count; i++)
            {
                // Only LastSeen changes here; state and detail keep their current values.
                _devices[i] = _devices[i] with { LastSeen = DateTimeOffset.Now };
            }
        }

        return Task.CompletedTask;
    }

    public Task ReconnectAsync(DeviceKind kind, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            // Only the first device of the kind changes, and a kind not in the list is silently
            // ignored.
            var index = _devices.FindIndex(device => device.Kind == kind);
            if (index >= 0)
            {
                _devices[index] = _devices[index] with
                {
                    State = ConnectionState.Online,
                    Detail = "重连成功",
                    LastSeen = DateTimeOffset.Now
                };
            }
        }

        return Task.CompletedTask;
    }

    private static DeviceStatus New(DeviceKind kind, string name, string protocol, string endpoint, string detail)
    {
        return new DeviceStatus(kind, name, protocol, endpoint, ConnectionState.Online, detail, DateTimeOffset.Now);
    }
}
