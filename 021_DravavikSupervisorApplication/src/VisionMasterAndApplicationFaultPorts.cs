/*
 * Declares the VisionMaster host adapter and the sink through which application faults are
 * reported and raised as events. Both are contracts without behavior.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Application;

public interface IVisionMasterAdapter:IAsyncDisposable
{
    string DriverName{get;}bool IsSdkAvailable{get;}bool IsInitialized{get;}string Status{get;}
    Task InitializeAsync(VeldedorVisionSettings settings,CancellationToken cancellationToken=default);
    Task<VisionMasterHostStatus> GetStatusAsync(CancellationToken cancellationToken=default);
    /// <summary>
    /// ShowEditorAsync takes the vision settings, while HideEditorAsync does not. Both return a
    /// host status.
    /// </summary>
    Task<VisionMasterHostStatus> ShowEditorAsync(VeldedorVisionSettings settings,CancellationToken cancellationToken=default);
    Task<VisionMasterHostStatus> HideEditorAsync(CancellationToken cancellationToken=default);
    Task SaveAsync(CancellationToken cancellationToken=default);
    Task<VisionRunResult> RunProcedureAsync(string? procedureName=null,CancellationToken cancellationToken=default);
    Task ShutdownAsync(CancellationToken cancellationToken=default);
}

public interface IApplicationFaultSink
{
    event EventHandler<ApplicationFault>? FaultReported;
    /// <summary>
    /// requiresSafetyStop defaults to false, so a caller must pass true explicitly to flag a fault
    /// as needing a safety stop.
    /// </summary>
    void Report(string operation,Exception exception,bool requiresSafetyStop=false);
}
