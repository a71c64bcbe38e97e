/*
 * Configuration for the AB protocol link: where it listens, how long each exchange may take, and
 * which named PLC points carry each request, status flag and command counter. Every property is
 * mutable and starts from an initializer, so an instance built with new() is fully populated and
 * any property can be overwritten afterwards. Timings are in milliseconds, and position indexes
 * map to channel labels through PositionChannelMapping. PlcMotionParameterSettings is a separate
 * holder for axis speed limits and a settle time.
 */
namespace Dravavik.Supervisor.Domain;

public sealed class AbProtocolSettings
{
    public bool Enabled { get; set; } = true;
    public string ListenAddress { get; set; } = "0.0.0.0";
    public int Port { get; set; } = 9000;
    public string ServerId { get; set; } = "CONG-A-01";
    /// <summary>
    /// 65_536 bytes is 64 KiB.
    /// </summary>
    public int MaximumFrameBytes { get; set; } = 65_536;
    public int HeartbeatMilliseconds { get; set; } = 2_000;
    /// <summary>
    /// With the defaults, HeartbeatMilliseconds times this limit gives 2_000 × 3 = 6_000, the same
    /// value as PlcHeartbeatTimeoutMilliseconds.
    /// </summary>
    public int MissedHeartbeatLimit { get; set; } = 3;
    public int MoveTimeoutMilliseconds { get; set; } = 30_000;
    public int HomeTimeoutMilliseconds { get; set; } = 60_000;
    public int PressTimeoutMilliseconds { get; set; } = 30_000;
    public int CommandPulseMilliseconds { get; set; } = 200;
    public int CommandAcceptTimeoutMilliseconds { get; set; } = 500;
    public int MotionEnableTimeoutMilliseconds { get; set; } = 5_000;
    public int VisionTimeoutMaximumMilliseconds { get; set; } = 60_000;
    public int PointResultTimeoutMilliseconds { get; set; } = 120_000;
    public int PlcHeartbeatTimeoutMilliseconds { get; set; } = 6_000;
    /// <summary>
    /// The %LOCALAPPDATA% token is stored as literal text, and the property itself performs no
    /// environment-variable expansion.
    /// </summary>
    public string SafetyStatePath { get; set; } =
        @"%LOCALAPPDATA%\DRAVAVIK\Supervisor\ab-safety-state.json";
    /// <summary>
    /// Each string from here down names a PLC point; this first group covers the combined motion,
    /// start-up, tray and status signals.
    /// </summary>
    public string HomeRequestPoint { get; set; } = "HomeRequest";
    public string HomeReachedPoint { get; set; } = "AtHome";
    public string PressedPoint { get; set; } = "Pressed";
    public string TargetPositionPoint { get; set; } = "CurrentPositionIndex";
    public string MoveRequestPoint { get; set; } = "MoveRequest";
    public string InPositionPoint { get; set; } = "InPosition";
    public string CurrentPositionPoint { get; set; } = "CurrentPositionIndex";
    public string StopRequestPoint { get; set; } = "AllAxisStopRequest";
    public string MachineStartRequestPoint { get; set; } = "MachineStartRequest";
    public string InitializationCompletePoint { get; set; } = "MachineStarted";
    public string ProductionStartRequestPoint { get; set; } = "ProductionStartRequest";
    public string SingleTrayCompletedPoint { get; set; } = "SingleTrayCompleted";
    public string CompletedTrayCountPoint { get; set; } = "CompletedTrayCount";
    public string StoredTrayCountPoint { get; set; } = "StoredTrayCount";
    public string UnloadRequestPoint { get; set; } = "UnloadRequest";
    public string MotionEnabledPoint { get; set; } = "MotionEnabled";
    public string AllAxisEnableRequestPoint { get; set; } = "AllAxisEnableRequest";
    public string ProgramStartRequestPoint { get; set; } = "ProgramStartRequest";
    public string YAxisEnablePoint { get; set; } = "YAxisEnable";
    public string XAxisEnablePoint { get; set; } = "XAxisEnable";
    public string ZAxisEnablePoint { get; set; } = "ZAxisEnable";
    public string AutoModePoint { get; set; } = "AutoMode";
    public string AxisMovingPoint { get; set; } = "AxisMoving";
    public string RobotReadyPoint { get; set; } = "RobotReady";
    public string PressingPoint { get; set; } = "Pressing";
    public string AxisStoppedPoint { get; set; } = "AxisStopped";
    public string LastCommandResultPoint { get; set; } = "LastCommandResult";
    /// <summary>
    /// Each command-sequence point sits next to a completed-sequence point for the same action:
    /// move, home, press and stop.
    /// </summary>
    public string MoveCommandSequencePoint { get; set; } = "MoveCommandSeq";
    public string MoveCompletedSequencePoint { get; set; } = "MoveCompletedSeq";
    public string HomeCommandSequencePoint { get; set; } = "HomeCommandSeq";
    public string HomeCompletedSequencePoint { get; set; } = "HomeCompletedSeq";
    public string PressCommandSequencePoint { get; set; } = "PressCommandSeq";
    public string PressCompletedSequencePoint { get; set; } = "PressCompletedSeq";
    public string StopCommandSequencePoint { get; set; } = "StopCommandSeq";
    public string StopCompletedSequencePoint { get; set; } = "StopCompletedSeq";
    public string ZAxisSafePoint { get; set; } = "ZAxisSafe";
    public string HomePhasePoint { get; set; } = "HomePhase";
    /// <summary>
    /// The X-axis points repeat the combined set: target, current position, move request,
    /// in-position and a sequence pair.
    /// </summary>
    public string XAxisTargetPositionPoint { get; set; } = "XAxisTargetPositionIndex";
    public string XAxisCurrentPositionPoint { get; set; } = "XAxisCurrentPositionIndex";
    public string XAxisMoveRequestPoint { get; set; } = "XAxisMoveRequest";
    public string XAxisInPositionPoint { get; set; } = "XAxisInPosition";
    public string XAxisMoveCommandSequencePoint { get; set; } = "XAxisMoveCommandSeq";
    public string XAxisMoveCompletedSequencePoint { get; set; } = "XAxisMoveCompletedSeq";
    /// <summary>
    /// The Z-axis group mirrors the X-axis group point for point.
    /// </summary>
    public string ZAxisTargetPositionPoint { get; set; } = "ZAxisTargetPositionIndex";
    public string ZAxisCurrentPositionPoint { get; set; } = "ZAxisCurrentPositionIndex";
    public string ZAxisMoveRequestPoint { get; set; } = "ZAxisMoveRequest";
    public string ZAxisInPositionPoint { get; set; } = "ZAxisInPosition";
    public string ZAxisMoveCommandSequencePoint { get; set; } = "ZAxisMoveCommandSeq";
    public string ZAxisMoveCompletedSequencePoint { get; set; } = "ZAxisMoveCompletedSeq";
    /// <summary>
    /// Range(1, 20) yields indexes 1 through 20, and the 00 format pads to two digits, so index 5
    /// maps to CH05 and index 20 maps to CH20; each settings instance gets its own list.
    /// </summary>
    public List<PositionChannelMapping> PositionChannels { get; set; } =
        Enumerable.Range(1, 20)
            .Select(index => new PositionChannelMapping(index, $"CH{index:00}"))
            .ToList();
}

/// <summary>
/// Positional record pairing a position index with its channel label; equality compares both
/// values.
/// </summary>
public sealed record PositionChannelMapping(int PositionIndex, string Channel);

public sealed class PlcMotionParameterSettings
{
    public int YMaxSpeed { get; set; } = 100;
    public int XMaxSpeed { get; set; } = 100;
    public int ZMaxSpeed { get; set; } = 100;
    /// <summary>
    /// With no initializer, this defaults to 0 ms, unlike the three speed limits, which default to
    /// 100.
    /// </summary>
    public int PositionSettleTimeMilliseconds { get; set; }
}
