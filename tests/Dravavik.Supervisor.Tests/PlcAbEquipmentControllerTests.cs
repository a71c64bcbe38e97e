/*
 * Runs PlcAbEquipmentController against SimulatedPlcPointService to check the command handshakes
 * for move, home, stop, press and axis moves. It also checks the error codes the controller raises
 * when the PLC refuses a command or a feedback point is missing from the map. Settings are changed
 * on the shared AppSettings before the controller is created, because each use of Controller
 * builds a fresh instance over the current settings.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;
using Dravavik.Supervisor.Simulation;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcAbEquipmentControllerTests
{
    private readonly SimulatedPlcPointService _plc = new();
    private readonly AppSettings _settings = new() { AbProtocol = { CommandPulseMilliseconds = 20 } };
    /// <summary>
    /// A new controller is built on every access, so settings changed earlier in a test apply to
    /// it.
    /// </summary>
    private PlcAbEquipmentController Controller => new(_plc, _settings);

    [Fact]
    public async Task Moves_homes_and_stops_through_the_plc_handshakes()
    {
        var controller = Controller;
        var status = await controller.GetStatusAsync();
        Assert.True(status is { Connected: true, SafetyReady: true, EmergencyStop: false, AxisAlarm: false, PlcHeartbeatHealthy: true, ZAxisSafe: true });

        await controller.MoveAsync(5);
        status = await controller.GetStatusAsync();
        Assert.Equal((5, true), (status.PositionIndex, status.InPosition));
        // Equal command and completion sequence counters show that the PLC acknowledged the move.
        Assert.Equal(await _plc.ReadIntAsync("MoveCommandSeq"), await _plc.ReadIntAsync("MoveCompletedSeq"));

        await controller.HomeAsync();
        status = await controller.GetStatusAsync();
        // After homing, the position index is 0 and the home phase stands at 3.
        Assert.Equal((true, 0, 3), (status.Homed, status.PositionIndex, status.HomePhase));

        await controller.StopAsync();
        Assert.Equal(1, await _plc.ReadIntAsync("StopCompletedSeq"));
    }

    [Fact]
    public async Task A_refused_command_fails_with_the_plc_result_code()
    {
        var controller = Controller;
        // Position 25 is refused by the simulated PLC, and the controller reports its code 2001.
        Assert.Equal(2001, (await Assert.ThrowsAsync<AbEquipmentException>(() => controller.MoveAsync(25))).ErrorCode);
        await controller.MoveAxisAsync(MaintenanceMotionAxis.Z, 2);
        Assert.False((await controller.GetStatusAsync()).ZAxisSafe);
        // With Z moved to 2, Z is no longer safe and an X move is refused with 6002. Returning Z
        // to 1 lets the same X move pass.
        Assert.Equal(6002, (await Assert.ThrowsAsync<AbEquipmentException>(() => controller.MoveAxisAsync(MaintenanceMotionAxis.X, 2))).ErrorCode);

        await controller.MoveAxisAsync(MaintenanceMotionAxis.Z, 1);
        await controller.MoveAxisAsync(MaintenanceMotionAxis.X, 2);
        var handover = await controller.GetHandoverStatusAsync();
        Assert.Equal((true, false, true, false), handover);
    }

    [Fact]
    public async Task Press_waits_for_the_plc_to_report_pressed()
    {
        var controller = Controller;
        // The press waits for the PLC to report pressed and times out until
        // ProductionStartRequestPoint is set.
        await Assert.ThrowsAsync<TimeoutException>(() => controller.PressAsync(150));
        await _plc.WriteAsync(_settings.AbProtocol.ProductionStartRequestPoint, true);
        await controller.PressAsync(150);
        Assert.True((await controller.GetHandoverStatusAsync()).EquipmentReady);
    }

    [Fact]
    public async Task Without_a_move_request_point_the_target_write_moves_and_arrival_needs_the_permit()
    {
        _settings.AbProtocol.MoveRequestPoint = "NotInTheMap";
        _settings.AbProtocol.MoveTimeoutMilliseconds = 600;
        var controller = Controller;
        // With no usable request point, only the target write is made. Without the Y-axis permit,
        // arrival never comes and the 600 ms move timeout expires.
        await Assert.ThrowsAsync<TimeoutException>(() => controller.MoveAsync(7));

        _plc.SetYAxisPermit(true);
        await controller.MoveAsync(7);
        Assert.Equal(7, (await controller.GetStatusAsync()).PositionIndex);
    }

    [Fact]
    public async Task Homing_needs_its_own_feedback_points()
    {
        _settings.AbProtocol.HomeReachedPoint = "NotInTheMap";
        // A feedback point absent from the map fails at once with code 3101 instead of waiting for
        // a timeout.
        Assert.Equal(3101, (await Assert.ThrowsAsync<AbEquipmentException>(() => Controller.HomeAsync())).ErrorCode);
    }

    [Fact]
    public async Task A_cancelled_move_stays_a_cancellation()
    {
        _plc.SetYAxisPermit(false);
        _settings.AbProtocol.MoveRequestPoint = "NotInTheMap";
        using var cancellation = new CancellationTokenSource(100);
        // ThrowsAnyAsync accepts only OperationCanceledException and its subclasses, so the 100 ms
        // cancellation must not turn into a timeout or an equipment error.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Controller.MoveAsync(3, cancellation.Token));
    }

    [Fact]
    public async Task Any_axis_alarm_is_reported_and_cleared_by_the_alarm_reset()
    {
        // A single Z-axis alarm is enough for AxisAlarm to be reported.
        await _plc.WriteDebugAsync("ZAxisAlarm", true);
        Assert.True((await Controller.GetStatusAsync()).AxisAlarm);
        await _plc.WriteAsync("AlarmResetRequest", true);
        Assert.False((await Controller.GetStatusAsync()).AxisAlarm);
    }
}
