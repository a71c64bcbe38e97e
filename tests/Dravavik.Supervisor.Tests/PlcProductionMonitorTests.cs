/*
 * Runs the background monitor that polls the production cycle in a loop and records failed polls
 * as faults. The monitor is started and stopped through StartAsync and StopAsync, and its
 * ExecuteTask shows the loop's state. The 20 ms poll period keeps the waits short. The tests check
 * that polling ends with StopAsync, and that a failing poll is recorded once per unbroken run of
 * failures while the loop keeps going.
 */
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;
using Dravavik.Supervisor.Simulation;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcProductionMonitorTests
{
    private readonly SimulatedPlcPointService _plc = new();
    /// <summary>
    /// 20 ms between polls lets the wait helpers see results quickly.
    /// </summary>
    private readonly AppSettings _settings = new() { PlcPollingMilliseconds = 20 };
    private readonly FaultRecorder _faults = new();
    private readonly PlcProductionCycleService _cycle;
    private readonly PlcProductionMonitor _monitor;

    public PlcProductionMonitorTests()
    {
        _cycle = new PlcProductionCycleService(_plc, _settings);
        _monitor = new PlcProductionMonitor(_cycle, _settings, _faults);
    }

    /// <summary>
    /// The count is read under a lock on the list, because the polling loop may add to it while the
    /// test reads.
    /// </summary>
    private int FaultCount { get { lock (_faults.Faults) return _faults.Faults.Count; } }

    [Fact]
    public async Task Polls_the_production_cycle_until_stopped()
    {
        await _monitor.StartAsync(CancellationToken.None);
        await _plc.WriteDebugAsync("SingleTrayCompleted", 1);
        await TestHelpers.WaitUntilAsync(() => _cycle.Snapshot.SingleTrayAcknowledgements == 1);

        await _monitor.StopAsync(CancellationToken.None);
        // StopAsync ends the execute loop without a fault, so a flag written afterwards stays
        // unacknowledged.
        Assert.True(_monitor.ExecuteTask!.IsCompletedSuccessfully);
        await _plc.WriteDebugAsync("SingleTrayCompleted", 1);
        await Task.Delay(100);
        Assert.Equal(1, _cycle.Snapshot.SingleTrayAcknowledgements);
    }

    [Fact]
    public async Task A_failing_poll_is_reported_once_per_run_of_failures_and_polling_goes_on()
    {
        var point = _settings.AbProtocol.InitializationCompletePoint;
        // Pointing the initialization point at a name missing from the point map makes every poll
        // fail.
        _settings.AbProtocol.InitializationCompletePoint = "NotInTheMap";
        await _monitor.StartAsync(CancellationToken.None);
        await TestHelpers.WaitUntilAsync(() => FaultCount == 1);
        await Task.Delay(100);
        // The extra 100 ms covers about five more failing polls at 20 ms, yet one fault is still
        // recorded.
        Assert.Equal(1, FaultCount);

        _settings.AbProtocol.InitializationCompletePoint = point;
        // A successful poll ends the run of failures, so the next failure starts a new run and
        // adds a second fault.
        await TestHelpers.WaitUntilAsync(() => _cycle.Snapshot.Initialized);
        _settings.AbProtocol.InitializationCompletePoint = "NotInTheMap";
        await TestHelpers.WaitUntilAsync(() => FaultCount == 2);
        Assert.False(_monitor.ExecuteTask!.IsCompleted);
        await _monitor.StopAsync(CancellationToken.None);
    }
}
