/*
 * Declares the interfaces the application layer depends on for sign-in, remote task retrieval,
 * workflow control, persistence, device and PLC access, auditing, diagnostics and serial-port
 * discovery. They carry no behavior. Every asynchronous member accepts an optional cancellation
 * token that defaults to none.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Application;

public interface IAuthenticationService
{
    /// <summary>
    /// The result is nullable, so callers must handle a sign-in that yields no user.
    /// </summary>
    Task<AuthenticatedUser?> SignInAsync(string userName,string password,CancellationToken cancellationToken=default);
}

public interface IPlanApiClient
{
    Task<bool> CheckHealthAsync(CancellationToken cancellationToken=default);
    Task<IReadOnlyList<ProductionTask>> GetPendingTasksAsync(CancellationToken cancellationToken=default);
}

public interface IProductionOrchestrator
{
    /// <summary>
    /// Snapshot is the current workflow state, and SnapshotChanged passes a WorkflowSnapshot as its
    /// event argument, so listeners need not read the property back.
    /// </summary>
    WorkflowSnapshot Snapshot{get;}bool IsSimulation{get;}bool CanRunAutomatic{get;}string ModeDescription{get;}
    event EventHandler<WorkflowSnapshot>? SnapshotChanged;
    Task StartAsync(CancellationToken cancellationToken=default);
    Task PauseAsync(CancellationToken cancellationToken=default);
    Task StopAsync(CancellationToken cancellationToken=default);
    Task ResetAsync(CancellationToken cancellationToken=default);
    Task AcknowledgeAlarmAsync(CancellationToken cancellationToken=default);
    Task RaiseDemoAlarmAsync(CancellationToken cancellationToken=default);
}

public interface ISettingsRepository
{
    Task<AppSettings> LoadAsync(CancellationToken cancellationToken=default);
    Task SaveAsync(AppSettings settings,CancellationToken cancellationToken=default);
}

public interface IProcessPointRepository
{
    Task<IReadOnlyList<ProcessPointConfiguration>> LoadAsync(CancellationToken cancellationToken=default);
    Task SaveAsync(IReadOnlyList<ProcessPointConfiguration> points,CancellationToken cancellationToken=default);
}

public interface IDeviceRegistry
{
    IReadOnlyList<DeviceStatus> GetSnapshot();
    Task RefreshAsync(CancellationToken cancellationToken=default);
    Task ReconnectAsync(DeviceKind kind,CancellationToken cancellationToken=default);
}

public interface IAuditStore
{
    Task InitializeAsync(CancellationToken cancellationToken=default);
    Task AppendAsync(string category,string action,string userName,string detail,CancellationToken cancellationToken=default);
}

public interface IPlcDebugWriter
{
    /// <summary>
    /// The value is typed object, so any boxed value can be sent for the named point key.
    /// </summary>
    Task WriteDebugAsync(string pointKey,object value,CancellationToken cancellationToken=default);
}

public interface IPlcPointMapUpdater
{
    Task UpdatePointDefinitionsAsync(IReadOnlyList<PlcPointDefinition> definitions,CancellationToken cancellationToken=default);
}

public interface IPlcCommunicationTimingSource
{
    PlcCommunicationTiming GetTiming();
}

public interface IPlcHeartbeatSource
{
    /// <summary>
    /// Together these give the latest heartbeat sample and when it last changed. The timestamp is
    /// nullable, so callers must handle a missing time.
    /// </summary>
    PlcPointValue HeartbeatSample{get;}
    DateTimeOffset? HeartbeatLastChangedAt{get;}
}

public interface IApplicationDiagnostics
{
    string LogFilePath{get;}
    void Write(string category,string message,Exception? exception=null);
}

public interface IPlcProductionCycleService
{
    /// <summary>
    /// AutoStartEnabled is the only settable property among these ports. The other members are
    /// read-only properties or asynchronous operations.
    /// </summary>
    bool AutoStartEnabled{get;set;}
    PlcProductionCycleSnapshot Snapshot{get;}
    Task PollAsync(CancellationToken cancellationToken=default);
    Task PrepareStoredTrayCountAsync(int trayCount,CancellationToken cancellationToken=default);
    Task StartAsync(CancellationToken cancellationToken=default);
    Task RequestUnloadAsync(CancellationToken cancellationToken=default);
}

public interface ISerialPortDiscovery
{
    /// <summary>
    /// Takes a preferred port name and a flag that, by its name, controls whether detected ports
    /// are included among the candidates.
    /// </summary>
    IReadOnlyList<string> GetCandidatePortNames(string preferredPortName,bool includeDetectedPorts);
}
