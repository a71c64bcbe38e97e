using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Microsoft.Extensions.Hosting;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// Polls the PLC production cycle every PlcPollingMilliseconds until the host stops. A failed poll
/// is reported to the fault sink and polling goes on; a run of failures is reported once, at its
/// first poll, so a lasting fault does not raise a report every cycle.
/// </summary>
public sealed class PlcProductionMonitor : BackgroundService
{
    private readonly IPlcProductionCycleService _productionCycle;
    private readonly AppSettings _settings;
    private readonly IApplicationFaultSink _faultSink;

    public PlcProductionMonitor(IPlcProductionCycleService productionCycle, AppSettings settings, IApplicationFaultSink faultSink)
    {
        _productionCycle = productionCycle;
        _settings = settings;
        _faultSink = faultSink;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var failing = false;
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await _productionCycle.PollAsync(stoppingToken);
                    failing = false;
                }
                catch (Exception exception) when (exception is not OperationCanceledException || !stoppingToken.IsCancellationRequested)
                {
                    if (!failing) _faultSink.Report("PLC 生产状态轮询", exception);
                    failing = true;
                }
                await Task.Delay(_settings.PlcPollingMilliseconds, stoppingToken);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }
}
