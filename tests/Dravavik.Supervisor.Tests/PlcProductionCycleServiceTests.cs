/*
 * Drives the production cycle service against a simulated PLC and checks the handshake it keeps
 * through named points. A batch is prepared by writing a stored tray count and started with a
 * start command. On a poll, each tray completion is seen, acknowledged and its flag cleared on the
 * PLC. The tests also pin the guards: the count range, one count per initialization, a start only
 * with stored trays and only once per batch, a PLC restart dropping state, and out-of-range flags
 * left in place.
 */
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;
using Dravavik.Supervisor.Simulation;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcProductionCycleServiceTests
{
    private readonly SimulatedPlcPointService _plc = new();
    private readonly PlcProductionCycleService _cycle;

    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets a fresh simulated PLC
    /// and service with default settings.
    /// </summary>
    public PlcProductionCycleServiceTests() => _cycle = new PlcProductionCycleService(_plc, new AppSettings());

    [Fact]
    public async Task Runs_a_batch_of_two_trays_and_acknowledges_each_completion()
    {
        await _cycle.PrepareStoredTrayCountAsync(2);
        await _cycle.StartAsync();
        Assert.True(_cycle.Snapshot.StartSent);
        // The start command shows on the PLC as the Pressed point reading 1.
        Assert.Equal(1, await _plc.ReadIntAsync("Pressed"));

        await _cycle.RequestUnloadAsync();
        // After one unload request, a single poll is enough for the service to see the tray
        // completion, acknowledge it and count it.
        await _cycle.PollAsync();
        Assert.Equal((1, 1, false), (_cycle.Snapshot.SingleTrayAcknowledgements, _cycle.Snapshot.CompletedTrayCount, _cycle.Snapshot.BatchCompleted));
        // The acknowledgement clears the single-tray flag on the PLC.
        Assert.Equal(0, await _plc.ReadIntAsync("SingleTrayCompleted"));

        await _cycle.RequestUnloadAsync();
        await _cycle.PollAsync();
        // With 2 of 2 trays done, the batch counts as complete.
        Assert.Equal((2, 2, true), (_cycle.Snapshot.SingleTrayAcknowledgements, _cycle.Snapshot.CompletedTrayCount, _cycle.Snapshot.BatchCompleted));
        // The PLC's completed-tray counter is reset to 0 once the batch completes.
        Assert.Equal(0, await _plc.ReadIntAsync("CompletedTrayCount"));
    }

    [Fact]
    public async Task The_tray_count_is_written_once_per_initialization_and_within_0_to_3()
    {
        // 4 is above the allowed range of 0 to 3 and is refused.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => _cycle.PrepareStoredTrayCountAsync(4));
        await _cycle.PrepareStoredTrayCountAsync(2);
        // Writing the same count again is accepted. Only a different count within one
        // initialization throws.
        await _cycle.PrepareStoredTrayCountAsync(2);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _cycle.PrepareStoredTrayCountAsync(1));
        // The PLC still holds 2, so neither refused call changed the point.
        Assert.Equal(2, await _plc.ReadIntAsync("StoredTrayCount"));
    }

    [Fact]
    public async Task Start_needs_stored_trays_and_is_sent_once_per_batch()
    {
        // With no stored count prepared, start is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _cycle.StartAsync());
        await _cycle.PrepareStoredTrayCountAsync(1);
        await _cycle.StartAsync();
        // A second start in the same batch is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _cycle.StartAsync());

        // A separate service shows that a count of 0 is a valid write but still leaves no trays to
        // start.
        var empty = new PlcProductionCycleService(new SimulatedPlcPointService(), new AppSettings());
        await empty.PrepareStoredTrayCountAsync(0);
        await Assert.ThrowsAsync<InvalidOperationException>(() => empty.StartAsync());
    }

    [Fact]
    public async Task Auto_start_sends_the_start_on_the_next_poll()
    {
        // With auto start on, the poll itself sends the start once trays are stored, with no
        // StartAsync call.
        _cycle.AutoStartEnabled = true;
        await _cycle.PrepareStoredTrayCountAsync(1);
        await _cycle.PollAsync();
        Assert.True(_cycle.Snapshot.StartSent);
    }

    [Fact]
    public async Task A_restarting_plc_clears_the_stored_count_and_refuses_a_new_one()
    {
        await _cycle.PrepareStoredTrayCountAsync(3);
        // Clearing MachineStarted on the simulated PLC acts as a restart.
        await _plc.WriteDebugAsync("MachineStarted", false);
        await _cycle.PollAsync();
        // After the restart, the service stays connected but drops its initialized state and its
        // stored count.
        Assert.Equal((true, false, (int?)null), (_cycle.Snapshot.Connected, _cycle.Snapshot.Initialized, _cycle.Snapshot.StoredTrayCount));
        // Until the PLC initializes again, a new count is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _cycle.PrepareStoredTrayCountAsync(1));
    }

    [Fact]
    public async Task Flags_out_of_range_are_left_in_place()
    {
        // 5 is outside the values the service takes for this flag.
        await _plc.WriteDebugAsync("SingleTrayCompleted", 5);
        await _cycle.PollAsync();
        // The poll reports the bad value in the snapshot message instead of throwing, and the next
        // assert shows the flag is not cleared.
        Assert.Contains("未写入清零", _cycle.Snapshot.Message);
        Assert.Equal(5, await _plc.ReadIntAsync("SingleTrayCompleted"));
    }
}
