/*
 * Stands in for a camera driver by listing one simulated device and tracking a connected flag.
 * Connecting sets the flag, disconnecting or disposing clears it, and each trigger returns a blank
 * frame.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Simulation;

public sealed class SimulatedCameraAdapter : ICameraAdapter
{
    public string DriverName => "Simulation.Camera";

    public bool IsSdkAvailable => true;

    public bool IsConnected { get; private set; }

    public Task<IReadOnlyList<CameraDeviceDescriptor>> EnumerateAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyList<CameraDeviceDescriptor> devices =
        [
            new CameraDeviceDescriptor("SIM-CAM-001", "SIM-CAM-001", "Hikrobot Simulation", "定位相机", "Simulation", "LOCAL")
        ];

        return Task.FromResult(devices);
    }

    public Task ConnectAsync(CameraConnectionOptions options, CancellationToken cancellationToken = default)
    {
        // The options are ignored, so connecting cannot fail.
        IsConnected = true;
        return Task.CompletedTask;
    }

    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        IsConnected = false;
        return Task.CompletedTask;
    }

    public Task<CameraFrame> TriggerAsync(CancellationToken cancellationToken = default)
    {
        // Each trigger builds a new zeroed 640×480 Mono8 buffer (307,200 bytes, one byte per
        // pixel) stamped with the current local time. It works whether or not IsConnected is set,
        // and the cancellation token is not checked.
        return Task.FromResult(new CameraFrame(new byte[640 * 480], 640, 480, "Mono8", 1L, DateTimeOffset.Now, 3600d, 2d));
    }

    public ValueTask DisposeAsync()
    {
        IsConnected = false;
        return ValueTask.CompletedTask;
    }
}
