/*
 * Declares the shape of a VisionMaster host status and the contracts for camera and robot-position
 * device adapters, with no behavior. Both adapters are async-disposable and pair an IsConnected
 * flag with connect and disconnect calls.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Application;

/// <summary>
/// An immutable status value; the IVisionMasterAdapter status, show-editor and hide-editor calls
/// each return one.
/// </summary>
public sealed record VisionMasterHostStatus(
    bool IsRunning,
    bool IsSolutionLoaded,
    bool IsEditorVisible,
    int ProcessId,
    string SolutionPath,
    string Message);

public interface ICameraAdapter:IAsyncDisposable
{
    string DriverName{get;}bool IsSdkAvailable{get;}bool IsConnected{get;}
    Task<IReadOnlyList<CameraDeviceDescriptor>> EnumerateAsync(CancellationToken cancellationToken=default);
    Task ConnectAsync(CameraConnectionOptions options,CancellationToken cancellationToken=default);
    Task DisconnectAsync(CancellationToken cancellationToken=default);
    /// <summary>
    /// Each call yields one CameraFrame, as its return type shows.
    /// </summary>
    Task<CameraFrame> TriggerAsync(CancellationToken cancellationToken=default);
}

public interface IRobotPositionAdapter:IAsyncDisposable
{
    string DriverName{get;}bool IsConnected{get;}
    Task ConnectAsync(DeviceEndpointSettings endpoint,CancellationToken cancellationToken=default);
    Task SendPositionAsync(RobotPositionCommand command,CancellationToken cancellationToken=default);
    Task DisconnectAsync(CancellationToken cancellationToken=default);
}
