/*
 * Implements the robot position adapter so it always reports not connected and refuses both
 * connecting and sending positions. Disconnect and dispose complete at once, so shutdown paths
 * that call them still succeed.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// A/VM → 机械臂视觉定位链路的协议适配器占位。
/// 在协议冻结前明确拒绝真实定位命令。
/// </summary>
public sealed class ProtocolPendingRobotPositionAdapter : IRobotPositionAdapter
{
    public string DriverName => "Robot.PositionTcp / ProtocolPending";
    public bool IsConnected => false;

    /// <summary>
    /// These members are not async, so the exception is thrown directly at the call rather than
    /// returned as a faulted task.
    /// </summary>
    public Task ConnectAsync(DeviceEndpointSettings endpoint, CancellationToken cancellationToken = default) =>
        throw new InvalidOperationException("A/VM 到机械臂的视觉定位接口尚未配置报文协议。请提供网络地址、端口、客户端/服务端角色、坐标系、单位、姿态顺序、字段格式和应答时序。");

    public Task SendPositionAsync(RobotPositionCommand command, CancellationToken cancellationToken = default) =>
        throw new InvalidOperationException("A/VM 到机械臂的视觉定位协议未冻结，禁止发送真实定位命令。");

    public Task DisconnectAsync(CancellationToken cancellationToken = default) =>
        Task.CompletedTask;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
