/*
 * Simulates a robot position interface that keeps only a connected flag. Connecting sets the flag,
 * disconnecting and disposing clear it, and sending a position succeeds only while it is set.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Simulation;

public sealed class SimulatedRobotPositionAdapter : IRobotPositionAdapter
{
    public string DriverName => "Simulation.RobotPosition";

    public bool IsConnected { get; private set; }

    public Task ConnectAsync(DeviceEndpointSettings endpoint, CancellationToken cancellationToken = default)
    {
        // The endpoint settings are not used, so connecting always succeeds.
        IsConnected = true;
        return Task.CompletedTask;
    }

    public Task SendPositionAsync(RobotPositionCommand command, CancellationToken cancellationToken = default)
    {
        // Sending before ConnectAsync, or after DisconnectAsync or DisposeAsync, throws
        // InvalidOperationException; a connected send does nothing with the command.
        if (!IsConnected)
        {
            throw new InvalidOperationException("机械臂定位接口未连接。");
        }

        return Task.CompletedTask;
    }

    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        IsConnected = false;
        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        IsConnected = false;
        return ValueTask.CompletedTask;
    }
}
