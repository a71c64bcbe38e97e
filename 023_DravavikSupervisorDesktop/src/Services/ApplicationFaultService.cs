using Dravavik.Supervisor.Application;

namespace Dravavik.Supervisor.Desktop.Services;

/// <summary>
/// The program's one fault sink: every report is raised as FaultReported, which App logs, shows and
/// turns into a safety stop where the fault asks for one. Reports may come from any thread.
/// </summary>
public sealed class ApplicationFaultService : IApplicationFaultSink
{
    public event EventHandler<ApplicationFault>? FaultReported;

    public void Report(string operation, Exception exception, bool requiresSafetyStop = false) =>
        FaultReported?.Invoke(this, new ApplicationFault(
            operation,
            exception.GetBaseException().Message,
            exception,
            requiresSafetyStop,
            DateTimeOffset.Now));
}
