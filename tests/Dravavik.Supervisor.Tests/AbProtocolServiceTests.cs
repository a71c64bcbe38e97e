/*
 * Tests how AbProtocolService handles A/B protocol requests through AbProtocolRig, by default in
 * PLC mode with a production cycle. Each test sends requests and checks the status and result code
 * of the first reply; vision.run, motion.homeSphere and motion.moveSphere answer accepted, and
 * their final reply is awaited from the published events with FinalAsync. Together the tests tie
 * result codes to causes: 1001 to 1004 for envelope, version, session and test errors, 2001 for
 * malformed payloads, 2002 and 2003 for commands sent at the wrong time, codes from 3001 on for
 * the order of steps and the point and safety rules, and 4002 for vision. They also check that a
 * safety lock from a point timeout or a disconnect survives a restart through the safety state
 * file.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Tests;

public sealed class AbProtocolServiceTests : IDisposable
{
    /// <summary>
    /// The time carries an offset; a test below shows that the same time without one is refused
    /// with 2001.
    /// </summary>
    private const string PoweredOffAt = "2026-12-14T10:00:00+08:00";
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh rig with its own PLC, vision
    /// adapter and safety file.
    /// </summary>
    private AbProtocolRig _rig = new();

    public void Dispose() => _rig.Dispose();

    /// <summary>
    /// Replaces the PLC-mode rig with one that has no production cycle, disposing the old one first
    /// so its service stops and its folder is removed.
    /// </summary>
    private void UseRigWithoutPlcCycle()
    {
        _rig.Dispose();
        _rig = new AbProtocolRig(plcMode: false);
    }

    /// <summary>
    /// Reads only the first reply, which for accepted commands is the acknowledgement, not the
    /// final result.
    /// </summary>
    private async Task<int?> CodeAsync(string command, object payload) => (await _rig.SendAsync(command, payload)).ResultCode;

    /// <summary>
    /// Builds a point result that passes every check for the given move, point and channel; change
    /// then edits or adds fields so a test can break exactly one of them.
    /// </summary>
    private static Dictionary<string, object?> PointResult(string motionRequestId, int positionIndex, string channel, Action<Dictionary<string, object?>>? change = null)
    {
        var result = new Dictionary<string, object?>
        {
            ["testId"] = "T1", ["motionRequestId"] = motionRequestId, ["positionIndex"] = positionIndex, ["channel"] = channel,
            ["result"] = "completed", ["resultCode"] = 0, ["powerOffConfirmed"] = true, ["poweredOffAt"] = PoweredOffAt
        };
        change?.Invoke(result);
        return result;
    }

    /// <summary>
    /// The payload of safety.confirmPowerOff; reason names what the confirmation recovers from.
    /// </summary>
    private static object PowerOff(string motionRequestId, int positionIndex, string channel, string reason) => new
    {
        testId = "T1", motionRequestId, positionIndex, channel, powerOffConfirmed = true, poweredOffAt = PoweredOffAt, reason
    };

    [Fact]
    public async Task Envelope_and_session_errors_are_rejected_with_1001_to_1003()
    {
        // Each request differs from a valid hello in one field: another protocol gives 1001,
        // version 1.4 gives 1002, a default timestamp again 1001; any other command before a hello
        // gives 1003.
        var request = AbProtocolRig.Request("session.hello", AbProtocolRig.Hello());
        request.Protocol = "OTHER";
        Assert.Equal(1001, (await _rig.Service.HandleAsync(request))[0].ResultCode);
        request = AbProtocolRig.Request("session.hello", AbProtocolRig.Hello());
        request.Version = "1.4";
        Assert.Equal(1002, (await _rig.Service.HandleAsync(request))[0].ResultCode);
        request = AbProtocolRig.Request("session.hello", AbProtocolRig.Hello());
        request.Timestamp = default;
        Assert.Equal(1001, (await _rig.Service.HandleAsync(request))[0].ResultCode);
        Assert.Equal(1003, await CodeAsync("device.getStatus", new { }));
    }

    [Fact]
    public async Task A_repeated_request_is_replayed_with_its_final_and_a_changed_payload_is_refused()
    {
        // With no production cycle and vision initialized, vision.run can finish without a
        // production start.
        UseRigWithoutPlcCycle();
        await _rig.Vision.InitializeAsync(_rig.Settings.Vision);
        await _rig.SendAsync("session.hello", AbProtocolRig.Hello());
        var vision = AbProtocolRig.Request("vision.run", new { testId = "T1", procedureName = "定位流程" });
        Assert.Equal("accepted", (await _rig.Service.HandleAsync(vision))[0].Status);
        Assert.Equal("completed", (await _rig.FinalAsync(vision.RequestId!)).Status);

        // Sending the same envelope again does not run it twice: the service replays both the
        // accepted reply and the final one.
        var replay = await _rig.Service.HandleAsync(vision);
        Assert.Equal(new[] { "accepted", "completed" }, replay.Select(message => message.Status));
        // Reusing the request id with a different payload is refused with 2001 instead of being
        // replayed.
        var changed = AbProtocolRig.Request("vision.run", new { testId = "T2", procedureName = "定位流程" }, vision.RequestId);
        var refused = (await _rig.Service.HandleAsync(changed))[0];
        Assert.Equal(("rejected", 2001), (refused.Status, refused.ResultCode));
    }

    [Fact]
    public async Task Hello_takes_a_tray_count_from_0_to_3_once_per_initialization()
    {
        // A hello offering only version 1.4 gets 1002; a tray count above 3, a fraction or a
        // string gets 2001.
        Assert.Equal(1002, await CodeAsync("session.hello", new { clientId = "B-01", supportedVersions = new[] { "1.4" } }));
        foreach (var trayCount in new object[] { 4, 2.5, "2" })
            Assert.Equal(2001, await CodeAsync("session.hello", new { clientId = "B-01", supportedVersions = new[] { "1.5" }, trayCount }));

        // Without trayCount the reply reports 3, and the production cycle stores the same count.
        var hello = await _rig.SendAsync("session.hello", new { clientId = "B-01", supportedVersions = new[] { "1.5" } });
        Assert.Equal(3, hello.Payload.GetProperty("trayCount").GetInt32());
        Assert.Equal(3, _rig.Cycle!.Snapshot.StoredTrayCount);
        // Once the session is set up, a further hello with another tray count gets 3001.
        Assert.Equal(3001, await CodeAsync("session.hello", AbProtocolRig.Hello(2)));
    }

    [Fact]
    public async Task Vision_home_press_and_move_check_their_preconditions()
    {
        UseRigWithoutPlcCycle();
        await _rig.SendAsync("session.hello", AbProtocolRig.Hello());
        var vision = new { testId = "T1", procedureName = "定位流程" };
        var move = new { testId = "T1", mode = "single", positionIndex = 2 };
        // Before vision is initialized, and after it with another procedure name, vision.run gets
        // 4002.
        Assert.Equal(4002, await CodeAsync("vision.run", vision));
        await _rig.Vision.InitializeAsync(_rig.Settings.Vision);
        Assert.Equal(4002, await CodeAsync("vision.run", new { testId = "T1", procedureName = "其他流程" }));
        // Before any vision run, a move gets 1004 and press.engage with an empty payload gets
        // 3101.
        Assert.Equal(1004, await CodeAsync("motion.moveSphere", move));
        Assert.Equal(3101, await CodeAsync("press.engage", new { }));

        await _rig.FinalAsync((await _rig.SendAsync("vision.run", vision)).RequestId!);
        // After vision has run, the move still gets 3101 until the press has engaged.
        Assert.Equal(3101, await CodeAsync("motion.moveSphere", move));
        // A 200 ms command pulse keeps the home running long enough that the next two requests
        // arrive while it is in progress, and both get 2003.
        _rig.Settings.AbProtocol.CommandPulseMilliseconds = 200;
        var home = await _rig.SendAsync("motion.homeSphere", new { testId = "T1" });
        Assert.Equal(2003, await CodeAsync("motion.moveSphere", move));
        Assert.Equal(2003, await CodeAsync("vision.run", vision));
        Assert.Equal("completed", (await _rig.FinalAsync(home.RequestId!)).Status);
        // After the home finishes, the move gets 3301.
        Assert.Equal(3301, await CodeAsync("motion.moveSphere", move));

        // Raising the production start request point lets press.engage complete, after which the
        // move is accepted.
        await _rig.Plc.WriteAsync(_rig.Settings.AbProtocol.ProductionStartRequestPoint, true);
        await _rig.FinalAsync((await _rig.SendAsync("press.engage", new { testId = "T1" })).RequestId!);
        Assert.Equal("accepted", (await _rig.SendAsync("motion.moveSphere", move)).Status);
    }

    [Fact]
    public async Task A_sequence_plan_leaves_out_skipped_channels_inside_its_range()
    {
        await _rig.SendAsync("session.hello", AbProtocolRig.Hello());
        // Before the production cycle has started, a move gets 2002.
        Assert.Equal(2002, await CodeAsync("motion.moveSphere", new { testId = "T1", mode = "single", positionIndex = 3 }));
        await _rig.Cycle!.StartAsync();
        // Position 21, a position given as text, and a single move that skips its own channel all
        // get 2001.
        Assert.Equal(2001, await CodeAsync("motion.moveSphere", new { testId = "T1", mode = "single", positionIndex = 21 }));
        Assert.Equal(2001, await CodeAsync("motion.moveSphere", new { testId = "T1", mode = "single", positionIndex = "3" }));
        Assert.Equal(2001, await CodeAsync("motion.moveSphere", new { testId = "T1", mode = "single", positionIndex = 3, skipChannels = new[] { "CH03" } }));
        // A sequence's skip list gets 3205 when it is a bare string, has a duplicate, names a
        // channel outside positions 3 to 5, or skips all three.
        foreach (var skip in new object[] { "CH04", new[] { "CH04", "CH04" }, new[] { "CH09" }, new[] { "CH03", "CH04", "CH05" } })
            Assert.Equal(3205, await CodeAsync("motion.moveSphere", new { testId = "T1", mode = "sequence", startPositionIndex = 5, endPositionIndex = 3, skipChannels = skip }));

        // From 5 down to 3 the range holds 5, 4 and 3; skipping CH04 leaves the plan 5 then 3, in
        // the order asked.
        var accepted = await _rig.SendAsync("motion.moveSphere", new { testId = "T1", mode = "sequence", startPositionIndex = 5, endPositionIndex = 3, skipChannels = new[] { "CH04" } });
        Assert.Equal(new[] { 5, 3 }, accepted.Payload.GetProperty("plannedExecution").EnumerateArray().Select(item => item.GetInt32()));
    }

    [Fact]
    public async Task A_point_result_must_match_the_waiting_point_and_confirm_power_off()
    {
        // A sequence from 1 to 2 plans two points, and the move waits at point 1 on channel CH01.
        var motion = await _rig.MoveToFirstPointAsync(new { testId = "T1", mode = "sequence", startPositionIndex = 1, endPositionIndex = 2 });
        Assert.Equal(2, _rig.Service.Snapshot.ExecutionPositionIndexes.Count);
        // Another test id gets 1004; another move id, or a point other than the waiting one, gets
        // 3202; the right point with the wrong channel gets 3203.
        Assert.Equal(1004, await CodeAsync("test.pointResult", PointResult(motion, 1, "CH01", r => r["testId"] = "T2")));
        Assert.Equal(3202, await CodeAsync("test.pointResult", PointResult("OTHER", 1, "CH01")));
        Assert.Equal(3202, await CodeAsync("test.pointResult", PointResult(motion, 2, "CH01")));
        Assert.Equal(3203, await CodeAsync("test.pointResult", PointResult(motion, 1, "CH02")));
        // Each change alone makes the result invalid with 2001: power off not confirmed, a nonzero
        // code, a time with no offset, a result of failed with nothing else changed, a failure
        // stage added, or a stop request id added.
        foreach (var change in new Action<Dictionary<string, object?>>[]
        {
            r => r["powerOffConfirmed"] = false, r => r["resultCode"] = 5, r => r["poweredOffAt"] = "2026-12-14T10:00:00",
            r => r["result"] = "failed", r => r["failureStage"] = "powerTest", r => r["stopRequestId"] = "STOP-1"
        })
            Assert.Equal(2001, await CodeAsync("test.pointResult", PointResult(motion, 1, "CH01", change)));

        var first = await _rig.SendAsync("test.pointResult", PointResult(motion, 1, "CH01"));
        // The valid result for point 1 completes and names the next point, 2 on CH02; the move
        // then reports its status again.
        Assert.Equal(("completed", 2, "CH02"), (first.Status, first.Payload.GetProperty("nextPositionIndex").GetInt32(), first.Payload.GetProperty("nextChannel").GetString()));
        await _rig.WaitAsync(message => message.Event == "motion.statusChanged");
        // A failed result at the last point ends the whole move as failed with 3204.
        await _rig.SendAsync("test.pointResult", PointResult(motion, 2, "CH02", r => { r["result"] = "failed"; r["resultCode"] = 12; r["failureStage"] = "powerTest"; }));
        var final = await _rig.FinalAsync(motion);
        Assert.Equal(("failed", 3204), (final.Status, final.ResultCode));
    }

    [Fact]
    public async Task A_point_timeout_locks_until_power_off_is_confirmed_also_after_a_restart()
    {
        await _rig.SendAsync("session.hello", AbProtocolRig.Hello());
        // With no lock in place, confirming power off gets 2002.
        Assert.Equal(2002, await CodeAsync("safety.confirmPowerOff", new { }));
        // A 100 ms point result timeout lets the move at point 4 time out while no result is sent,
        // ending it with 3201.
        _rig.Settings.AbProtocol.PointResultTimeoutMilliseconds = 100;
        var motion = await _rig.MoveToFirstPointAsync(new { testId = "T1", mode = "single", positionIndex = 4 });
        var timeout = await _rig.FinalAsync(motion);
        Assert.Equal(("timeout", 3201), (timeout.Status, timeout.ResultCode));

        // The new service reads the lock back from the safety file, with the test, point and
        // channel where it happened.
        var service = _rig.Restart();
        Assert.True(service.Snapshot is { SafetyLocked: true, SafetyLockReason: "POINT_RESULT_TIMEOUT", TestId: "T1", PositionIndex: 4, Channel: "CH04" });
        await _rig.SendAsync("session.hello", AbProtocolRig.Hello());
        // While locked, a move gets 2002.
        Assert.Equal(2002, await CodeAsync("motion.moveSphere", new { testId = "T1", mode = "single", positionIndex = 5 }));
        // The reason must match the lock's cause, so the reboot reason gets 2001 for a timeout
        // lock; the wrong channel gets 3203.
        Assert.Equal(2001, await CodeAsync("safety.confirmPowerOff", PowerOff(motion, 4, "CH04", "RECOVERY_AFTER_REBOOT")));
        Assert.Equal(3203, await CodeAsync("safety.confirmPowerOff", PowerOff(motion, 4, "CH05", "RECOVERY_AFTER_TIMEOUT")));
        // The matching confirmation clears the lock and deletes the safety file.
        Assert.Equal("completed", (await _rig.SendAsync("safety.confirmPowerOff", PowerOff(motion, 4, "CH04", "RECOVERY_AFTER_TIMEOUT"))).Status);
        Assert.False(service.Snapshot.SafetyLocked);
        Assert.False(File.Exists(_rig.Settings.AbProtocol.SafetyStatePath));
    }

    [Fact]
    public async Task A_stop_queued_at_a_live_point_is_ended_by_a_drop_and_holds_no_later_move()
    {
        var motion = await _rig.MoveToFirstPointAsync(new { testId = "T1", mode = "single", positionIndex = 6 });
        // A stop sent while the point waits for its result is queued until power off is confirmed.
        var stop = await _rig.SendAsync("motion.stopSphere", new { testId = "T1", motionRequestId = motion, reason = "operator" });
        Assert.True(stop.Payload.GetProperty("queuedForPowerConfirmation").GetBoolean());
        // Losing the connection at a live point sets a lock with its own reason.
        await _rig.Service.HandleDisconnectedAsync();
        Assert.Equal("AB_DISCONNECTED_DURING_POINT_TEST", _rig.Service.Snapshot.SafetyLockReason);

        await _rig.SendAsync("session.hello", AbProtocolRig.Hello());
        // After a new hello, confirming power off with the disconnect reason clears that lock.
        Assert.Equal("completed", (await _rig.SendAsync("safety.confirmPowerOff", PowerOff(motion, 6, "CH06", "RECOVERY_AFTER_DISCONNECT"))).Status);
        // A later move at point 7 is accepted and its result completes, so the queued stop did not
        // carry over to it.
        var next = await _rig.MoveToFirstPointAsync(new { testId = "T1", mode = "single", positionIndex = 7 });
        Assert.Equal("completed", (await _rig.SendAsync("test.pointResult", PointResult(next, 7, "CH07"))).Status);
    }
}
