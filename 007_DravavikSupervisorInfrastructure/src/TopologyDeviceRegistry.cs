/*
 * Builds one status entry per station device from the current settings and the live flags of the
 * PLC, camera, VisionMaster and robot-position adapters. RefreshAsync reloads settings and
 * replaces the whole snapshot under a lock, and GetSnapshot hands out a copy. ReconnectAsync
 * connects the camera or robot-position adapter on request and then refreshes, so the snapshot
 * shows the new state. Devices with no adapter here are always reported as Degraded with fixed
 * text.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 设备状态聚合：PLC、相机、VisionMaster、机械臂定位接口及外部系统
/// </summary>
public sealed class TopologyDeviceRegistry : IDeviceRegistry
{
    private readonly ISettingsRepository _settingsRepository;
    private readonly IPlcPointService _plc;
    private readonly ICameraAdapter _camera;
    private readonly IVisionMasterAdapter _vision;
    private readonly IRobotPositionAdapter _robotPosition;
    private readonly object _sync = new();
    /// <summary>
    /// Starts empty, so GetSnapshot returns no devices until the first RefreshAsync completes.
    /// </summary>
    private IReadOnlyList<DeviceStatus> _snapshot = [];

    public TopologyDeviceRegistry(
        ISettingsRepository settingsRepository,
        IPlcPointService plc,
        ICameraAdapter camera,
        IVisionMasterAdapter vision,
        IRobotPositionAdapter robotPosition)
    {
        _settingsRepository = settingsRepository;
        _plc = plc;
        _camera = camera;
        _vision = vision;
        _robotPosition = robotPosition;
    }

    public IReadOnlyList<DeviceStatus> GetSnapshot()
    {
        // Returns a copy taken under the lock, so a caller cannot modify the stored array through
        // the returned list.
        lock (_sync) return _snapshot.ToArray();
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _settingsRepository.LoadAsync(cancellationToken);
        var now = DateTimeOffset.Now;
        // When VisionMaster owns the camera, the local camera adapter is ignored. The serial, the
        // Degraded state and the detail text all point to VisionMaster instead.
        var cameraOwnedByVisionMaster = settings.Vision.VisionMasterOwnsCamera;
        var cameraSerial = cameraOwnedByVisionMaster
            ? "VisionMaster 方案内配置"
            : string.IsNullOrWhiteSpace(settings.Vision.CameraSerialNumber) ? "等待发现" : settings.Vision.CameraSerialNumber;
        var cameraState = cameraOwnedByVisionMaster
            ? ConnectionState.Degraded
            : _camera.IsConnected ? ConnectionState.Online : ConnectionState.Offline;
        var cameraDetail = cameraOwnedByVisionMaster
            ? "由 VisionMaster Host 管理；请在独立 VM 编辑器的图像采集模块查看实际连接状态"
            : _camera.IsConnected ? "上位机 MVS 采图链路已连接" : "等待 MVS 相机连接";
        // Nine entries in fixed order, all stamped with the same time, so one refresh reads as a
        // single moment.
        var devices = new[]
        {
            Status(DeviceKind.Plc, "JMC101 PLC", _plc.DriverName, FormatPlcEndpoint(settings), _plc.IsConnected ? ConnectionState.Online : ConnectionState.Offline,
                _plc.IsConnected ? "RS232 点表通讯正常" : "等待 RS232 Modbus RTU 连接", now),
            Status(DeviceKind.Robot, "机械臂主控制", "PLC 192.168.3.x 映射", "不与上位机直连", ConnectionState.Degraded, "等待 PLC 点表提供通讯、就绪、完成和报警状态", now),
            Status(DeviceKind.Camera, "工业相机", cameraOwnedByVisionMaster ? "VisionMaster 方案内采集" : _camera.DriverName, cameraSerial, cameraState, cameraDetail, now),
            Status(DeviceKind.Vision, "VisionMaster", _vision.DriverName, "LOCAL", _vision.IsInitialized ? ConnectionState.Online : ConnectionState.Degraded, _vision.Status, now),
            Status(DeviceKind.RobotPosition, "机械臂定位接口", _robotPosition.DriverName, $"{settings.RobotPosition.Address}:{settings.RobotPosition.Port}",
                _robotPosition.IsConnected ? ConnectionState.Online : ConnectionState.Degraded,
                _robotPosition.IsConnected ? "192.168.2.x 定位链路已连接" : "定位报文协议待冻结", now),
            Status(DeviceKind.PowerSwitch, "加电切换板", "光迅上位机 B 直控", "光迅侧", ConnectionState.Degraded,
                "A 不连接、不控制开关板；B 测试完成并断电后仅回告点结果", now),
            Status(DeviceKind.IntegratingSphere, "积分球", "光学接收端", "移动模组由 A/PLC 控制", ConnectionState.Degraded, "积分球只接收光，不参与同步测试控制", now),
            Status(DeviceKind.TestProgram, "测试程序", "接口待确认", "LOCAL", ConnectionState.Degraded, "等待启动与结果协议", now),
            Status(DeviceKind.PlanApi, "客户计划系统", "WebAPI", settings.PlanApi.Address, ConnectionState.Degraded, "等待客户 Swagger 联调", now)
        };
        // Swaps in the new array as a whole, so readers see either the old snapshot or the new
        // one, never a mix.
        lock (_sync) _snapshot = devices;
    }

    /// <summary>
    /// Only Camera and RobotPosition trigger a connection. PowerSwitch throws, and any other kind
    /// just refreshes. The refresh runs after a successful connect, and a thrown exception skips
    /// it.
    /// </summary>
    public async Task ReconnectAsync(DeviceKind kind, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsRepository.LoadAsync(cancellationToken);
        switch (kind)
        {
            case DeviceKind.Camera:
                // A local connection is refused while VisionMaster owns the camera; the message
                // directs the user to its image-acquisition module.
                if (settings.Vision.VisionMasterOwnsCamera)
                {
                    throw new InvalidOperationException("相机由 VisionMaster 独占。请在 VM 调试工作台的图像采集模块中扫描、连接和配置相机。");
                }

                await _camera.ConnectAsync(new CameraConnectionOptions(
                    settings.Vision.CameraSerialNumber,
                    settings.Vision.ExposureMicroseconds,
                    settings.Vision.Gain,
                    settings.Vision.FrameTimeoutMilliseconds,
                    true), cancellationToken);
                break;
            case DeviceKind.RobotPosition:
                await _robotPosition.ConnectAsync(settings.RobotPosition, cancellationToken);
                break;
            case DeviceKind.PowerSwitch:
                throw new InvalidOperationException("协议 1.5 下，加电切换板由光迅上位机 B 直接控制，丛光上位机 A 不建立设备连接。");
        }
        await RefreshAsync(cancellationToken);
    }

    private static DeviceStatus Status(DeviceKind kind, string name, string protocol, string endpoint,
        ConnectionState state, string detail, DateTimeOffset lastSeen) =>
        new(kind, name, protocol, endpoint, state, detail, lastSeen);

    /// <summary>
    /// Modbus RTU drivers are shown as serial line settings. For example, port COM3, 115200 baud,
    /// Even parity and Two stop bits gives "COM3 · 115200 8-E-2". Any other driver shows
    /// Address:Port.
    /// </summary>
    private static string FormatPlcEndpoint(AppSettings settings)
    {
        if (!settings.Plc.Driver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase))
        {
            return $"{settings.Plc.Address}:{settings.Plc.Port}";
        }

        var serial = settings.PlcSerial;
        var stopBits = serial.StopBits.Equals("Two", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
        return $"{serial.PortName} · {serial.BaudRate} 8-{ParityShortName(serial.Parity)}-{stopBits}";
    }

    /// <summary>
    /// Anything other than Even or Odd, including unrecognised text, is shown as N.
    /// </summary>
    private static string ParityShortName(string parity) =>
        parity.Equals("Even", StringComparison.OrdinalIgnoreCase) ? "E"
        : parity.Equals("Odd", StringComparison.OrdinalIgnoreCase) ? "O"
        : "N";
}
