/*
 * Simulates a PLC point service in memory. A table of M-coils and D-registers, extended with
 * catalog positions, maps point keys to values held in one case-insensitive dictionary, and values
 * and definitions change only under one lock. Point reads, snapshots and heartbeat samples first
 * call UpdateFeedback, which completes a pending Y-axis arrival and recomputes the heartbeat from
 * the clock, so time-driven feedback advances only when something reads. WriteAsync stores the
 * converted value and then, for a request point written true, applies the whole command inside the
 * same lock: completed sequence numbers copy the command ones, status flags settle and most
 * request points are cleared, so apart from the 150 ms Y arrival no reader sees a command half
 * done. WriteDebugAsync stores a value with none of these side effects and without the read-only
 * guards.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Simulation;

public sealed class SimulatedPlcPointService : IPlcPointService, IPlcPointMapUpdater, IPlcDebugWriter, IPlcCommunicationTimingSource, IPlcHeartbeatSource
{
    /// <summary>
    /// Guards _values, _definitions and _yArrivalAt; every method that touches them takes it before
    /// reading or writing.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Wraps single-point reads; its Series is the second series that GetTiming returns.
    /// </summary>
    private readonly PlcTimingRecorder _frame = new();
    /// <summary>
    /// Wraps full snapshots; its Series is the last series that GetTiming returns.
    /// </summary>
    private readonly PlcTimingRecorder _snapshot = new();
    /// <summary>
    /// Time at which a Y move started by writing CurrentPositionIndex counts as arrived; null when
    /// no arrival is pending. UpdateFeedback turns it into InPosition = true once it has passed.
    /// </summary>
    private DateTimeOffset? _yArrivalAt;
    /// <summary>
    /// Coils take Boolean values with SourceAddress "M" plus the index; registers take Int32 values
    /// with SourceAddress "D" plus the index. The keys match the seeds in _values, so reads find a
    /// value for each of them.
    /// </summary>
    private IReadOnlyList<PlcPointDefinition> _definitions = new[]
    {
        Coil("MachineStartRequest", "PLC 上电自动初始化", 50, "R"), Coil("EmergencyStop", "急停状态", 51, "R"), Coil("InPosition", "Y 轴到达目标位置", 56, "R"),
        Coil("StopRobotRequest", "机械臂停止请求", 53, "RW"), Coil("StopRequest", "移动轴停止请求", 54, "RW"), Coil("SafetyReady", "安全回路就绪", 55, "R"),
        Coil("AtHome", "模拟回零基准有效（非现场点）", 1000, "R"), Coil("AxisMoving", "移动轴运行中", 57, "R"), Coil("RobotReady", "机械臂就绪", 58, "R"),
        Coil("YAxisAlarm", "Y 轴报警", 70, "R"), Coil("XAxisAlarm", "X 轴报警", 71, "R"), Coil("ZAxisAlarm", "Z 轴报警", 72, "R"), Coil("AxisStopped", "移动轴已停止", 60, "R"), Coil("AutoMode", "自动模式", 61, "R"),
        Coil("PlcHeartbeat", "PLC 心跳", 82, "R"), Coil("AllAxisStopRequest", "停止所有轴", 75, "RW"), Coil("ProgramStartRequest", "开始程序运行", 79, "RW"), Coil("AllAxisEnableRequest", "所有轴使能初始化", 86, "RW"), Coil("UnloadRequest", "下料请求（自复位）", 77, "RW"),
        Coil("Pressing", "正在压合", 63, "R"), Coil("MotionEnabled", "Y 轴互锁运动许可（PLC 控制，只读）", 64, "R"), Coil("MachineStarted", "PLC 上电初始化完成", 65, "R"),
        Coil("ProductionStartRequest", "自动生产启动请求", 189, "RW"), Coil("ZAxisSafe", "模拟 Z 轴安全条件（非现场点）", 1002, "R"), Coil("XAxisInPosition", "X 轴点位到位", 66, "R"),
        Coil("ZAxisInPosition", "Z 轴点位到位", 67, "R"), Coil("AlarmResetRequest", "报警复位请求", 87, "RW"), Coil("HomeRequest", "回零请求", 88, "RW"),
        Coil("MoveRequest", "移动请求", 89, "RW"), Coil("XAxisMoveRequest", "X 轴移动请求", 90, "RW"), Coil("ZAxisMoveRequest", "Z 轴移动请求", 91, "RW"),
        Register("YAxisEnable", "Y轴使能", 8, "RW"), Register("ZAxisEnable", "Z轴使能", 42, "RW"),
        Register("XAxisEnable", "X轴使能", 80, "RW"), Register("CurrentPositionIndex", "Y 轴目标点位编号", 156, "RW"),
        Register("SingleTrayCompleted", "单盘完成", 200, "RW"), Register("CompletedTrayCount", "累计完成盘数", 201, "RW"), Register("StoredTrayCount", "当前存放料盘数", 202, "RW"),
        Register("XAxisCurrentPhysicalPosition", "X 轴当前位置反馈", 36, "R"),
        Register("D355", "X 轴到压合位置", 355, "RW"), Register("D345", "Z 轴下压位置", 345, "RW"),
        Register("D410", "Z 轴回零位置", 410, "RW"), Register("D411", "X 轴回零位置", 411, "RW"),
        Register("MoveCompletedSeq", "移动完成流水号", 157, "R"), Register("YMaxSpeed", "Y 轴最大速度", 307, "RW", "0.1 mm/s"), Register("XMaxSpeed", "X 轴最大速度", 327, "RW", "0.1 mm/s"), Register("ZMaxSpeed", "Z 轴最大速度", 347, "RW", "0.1 mm/s"),
        Register("TargetPositionIndex", "目标点位", 385, "RW"), Register("MoveCommandSeq", "移动命令流水号", 386, "RW"), Register("PositionSettleTimeMs", "到位稳定时间", 390, "RW", "ms"),
        Register("Pressed", "压合到位", 456, "R"), Register("AlarmCode", "AB 协议错误码", 457, "R"), Register("MachineState", "设备状态", 458, "R"), Register("LastCommandResult", "最近命令结果", 459, "R"),
        Register("HomeCommandSeq", "回零命令流水号", 460, "RW"), Register("HomeCompletedSeq", "回零完成流水号", 461, "R"),
        Register("PressCommandSeq", "压合命令流水号", 462, "RW"), Register("PressCompletedSeq", "压合完成流水号", 463, "R"),
        Register("StopCommandSeq", "停止命令流水号", 464, "RW"), Register("StopCompletedSeq", "停止完成流水号", 465, "R"),
        Register("PlcRawAlarmCode", "PLC 原始报警码", 466, "R"), Register("HomePhase", "安全回零阶段", 467, "R"),
        Register("XAxisTargetPositionIndex", "X 轴目标点位", 468, "RW"), Register("XAxisCurrentPositionIndex", "X 轴当前点位", 469, "R"),
        Register("ZAxisTargetPositionIndex", "Z 轴目标点位", 470, "RW"), Register("ZAxisCurrentPositionIndex", "Z 轴当前点位", 471, "R"),
        Register("XAxisMoveCommandSeq", "X 轴移动命令流水号", 472, "RW"), Register("XAxisMoveCompletedSeq", "X 轴移动完成流水号", 473, "R"),
        Register("ZAxisMoveCommandSeq", "Z 轴移动命令流水号", 474, "RW"), Register("ZAxisMoveCompletedSeq", "Z 轴移动完成流水号", 475, "R")
    };
    /// <summary>
    /// Initial value for each table point: a bool for coils and an int for registers. The
    /// constructor adds catalog position keys, and WriteAsync can add further keys.
    /// </summary>
    private readonly Dictionary<string, object> _values = new(StringComparer.OrdinalIgnoreCase)
    {
        ["MachineStartRequest"] = false, ["MachineStarted"] = true, ["ProductionStartRequest"] = false, ["EmergencyStop"] = false, ["InPosition"] = true, ["StopRobotRequest"] = false, ["StopRequest"] = false, ["SafetyReady"] = true, ["AtHome"] = true,
        ["AxisMoving"] = false, ["RobotReady"] = true, ["YAxisAlarm"] = false, ["XAxisAlarm"] = false, ["ZAxisAlarm"] = false, ["AxisStopped"] = true, ["AutoMode"] = true,
        ["PlcHeartbeat"] = false, ["AllAxisStopRequest"] = false, ["ProgramStartRequest"] = false, ["AllAxisEnableRequest"] = false, ["UnloadRequest"] = false, ["Pressing"] = false, ["MotionEnabled"] = false,
        ["ZAxisSafe"] = true, ["XAxisInPosition"] = true, ["ZAxisInPosition"] = true, ["AlarmResetRequest"] = false, ["HomeRequest"] = false,
        ["MoveRequest"] = false, ["XAxisMoveRequest"] = false, ["ZAxisMoveRequest"] = false, ["YAxisEnable"] = 0, ["ZAxisEnable"] = 0, ["XAxisEnable"] = 0, ["CurrentPositionIndex"] = 0, ["SingleTrayCompleted"] = 0, ["CompletedTrayCount"] = 0, ["StoredTrayCount"] = 0,
        ["XAxisCurrentPhysicalPosition"] = 0, ["D355"] = 0, ["D345"] = 0, ["D410"] = 0, ["D411"] = 0,
        ["MoveCompletedSeq"] = 0, ["YMaxSpeed"] = 100, ["XMaxSpeed"] = 100, ["ZMaxSpeed"] = 100, ["TargetPositionIndex"] = 0, ["MoveCommandSeq"] = 0, ["PositionSettleTimeMs"] = 0,
        ["Pressed"] = 0, ["AlarmCode"] = 0, ["MachineState"] = 1, ["LastCommandResult"] = 0,
        ["HomeCommandSeq"] = 0, ["HomeCompletedSeq"] = 0, ["PressCommandSeq"] = 0, ["PressCompletedSeq"] = 0,
        ["StopCommandSeq"] = 0, ["StopCompletedSeq"] = 0,
        ["PlcRawAlarmCode"] = 0, ["HomePhase"] = 0,
        ["XAxisTargetPositionIndex"] = 1, ["XAxisCurrentPositionIndex"] = 1,
        ["ZAxisTargetPositionIndex"] = 1, ["ZAxisCurrentPositionIndex"] = 1,
        ["XAxisMoveCommandSeq"] = 0, ["XAxisMoveCompletedSeq"] = 0,
        ["ZAxisMoveCommandSeq"] = 0, ["ZAxisMoveCompletedSeq"] = 0
    };

    /// <summary>
    /// Starts true, so reads report connected before ConnectAsync is ever called.
    /// </summary>
    public bool IsConnected { get; private set; } = true;

    /// <summary>
    /// The position list returned by the catalog replaces the fixed table. Each catalog key is
    /// seeded with 0, but TryAdd leaves a key that already has a value untouched, and a repeated
    /// catalog key is added only once.
    /// </summary>
    public SimulatedPlcPointService()
    {
        _definitions = PlcPositionCatalog.IncludePositions(_definitions);
        foreach (var definition in PlcPositionCatalog.Definitions)
        {
            _values.TryAdd(definition.Key, 0);
        }
    }
    public string DriverName => "Simulation.Plc";

    /// <summary>
    /// Sets the same point that WriteAsync refuses to write. The permit only decides whether a
    /// later CurrentPositionIndex write schedules an arrival; clearing it here leaves an arrival
    /// that is already pending in place.
    /// </summary>
    public void SetYAxisPermit(bool permit)
    {
        lock (_sync)
        {
            _values["MotionEnabled"] = permit;
        }
    }

    public IReadOnlyList<PlcPointDefinition> PointDefinitions => _definitions;

    /// <summary>
    /// Only point reads and full reads are timed: the simulated PLC has no line to queue for, and
    /// selected reads go through the interface's default one point at a time, so those two
    /// series hold no samples.
    /// </summary>
    public PlcCommunicationTiming GetTiming() => new(new PlcTimingSeries(0, 0, 0), _frame.Series, new PlcTimingSeries(0, 0, 0), _snapshot.Series);

    /// <summary>
    /// Runs UpdateFeedback first, so the sample reflects the current second, and reports the
    /// heartbeat point using this service's own definition.
    /// </summary>
    public PlcPointValue HeartbeatSample
    {
        get
        {
            lock (_sync)
            {
                var now = DateTimeOffset.Now;
                UpdateFeedback(now);
                return new PlcPointValue(_definitions.First(point => point.Key == "PlcHeartbeat"), _values["PlcHeartbeat"], now, IsConnected);
            }
        }
    }

    /// <summary>
    /// The heartbeat flips at every wall-clock second, so while connected it last changed when the
    /// current second began.
    /// </summary>
    public DateTimeOffset? HeartbeatLastChangedAt =>
        IsConnected ? DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.Now.ToUnixTimeSeconds()).ToLocalTime() : null;

    /// <summary>
    /// Only definitions whose key already exists (case-insensitive) are replaced; unknown keys are
    /// ignored, and the order and count of points stay the same. Stored values are not touched. A
    /// duplicate key in the input makes ToDictionary throw before _definitions changes.
    /// </summary>
    public Task UpdatePointDefinitionsAsync(IReadOnlyList<PlcPointDefinition> definitions, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(definitions);
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            var byKey = definitions.ToDictionary(point => point.Key, StringComparer.OrdinalIgnoreCase);
            _definitions = _definitions.Select(point => byKey.GetValueOrDefault(point.Key) ?? point).ToArray();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only raises the flag; it does not restore MotionEnabled, which DisconnectAsync cleared.
    /// </summary>
    public Task ConnectAsync(PlcConnectionOptions options, CancellationToken cancellationToken = default)
    {
        IsConnected = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clears the motion permit and any pending Y arrival, so a move in flight never reports
    /// arrival after a reconnect.
    /// </summary>
    public Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        lock (_sync)
        {
            _values["MotionEnabled"] = false;
            _yArrivalAt = null;
            IsConnected = false;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs the snapshot through _snapshot so the call is counted in the snapshot timing series.
    /// </summary>
    public Task<PlcSnapshot> ReadSnapshotAsync(CancellationToken cancellationToken = default) =>
        _snapshot.TimeAsync(() => ReadSnapshot());

    /// <summary>
    /// The whole snapshot is built under the lock with a single timestamp, so all its points agree
    /// with one another. A definition that has no stored value yields a null value rather than an
    /// error.
    /// </summary>
    private Task<PlcSnapshot> ReadSnapshot()
    {
        DateTimeOffset now;
        lock (_sync)
        {
            now = DateTimeOffset.Now;
            UpdateFeedback(now);
            return Task.FromResult(new PlcSnapshot(_definitions.ToDictionary(definition => definition.Key, definition => new PlcPointValue(
                definition,
                _values.GetValueOrDefault(definition.Key),
                now,
                IsConnected), StringComparer.OrdinalIgnoreCase), now, IsConnected));
        }
    }

    /// <summary>
    /// Runs the read through _frame so the call is counted in the point-read timing series.
    /// </summary>
    public Task<PlcPointValue> ReadPointAsync(PlcPointDefinition definition, CancellationToken cancellationToken = default) =>
        _frame.TimeAsync(() => ReadPoint(definition));

    /// <summary>
    /// The caller's definition is matched by key or by SourceAddress, so a definition with another
    /// key but the same M or D address reads this service's value. An unmatched point comes back
    /// with a null value, connected = false and an error text, even while the service is connected.
    /// </summary>
    private Task<PlcPointValue> ReadPoint(PlcPointDefinition definition)
    {
        lock (_sync)
        {
            var now = DateTimeOffset.Now;
            UpdateFeedback(now);
            var resolvedKey = ResolveKey(definition.Key, definition.SourceAddress);
            var value = resolvedKey is null ? null : _values.GetValueOrDefault(resolvedKey);
            return Task.FromResult(new PlcPointValue(definition, value, now, IsConnected && resolvedKey is not null,
                resolvedKey is null ? $"模拟 PLC 未配置点位 {definition.SourceAddress ?? definition.Key}。" : null));
        }
    }

    /// <summary>
    /// Example: a CurrentPositionIndex write at time t with MotionEnabled true sets the arrival to
    /// t + 150 ms. A read at t + 100 ms still sees InPosition false; a read at t + 200 ms sets it
    /// true and clears the pending time. The heartbeat is true on even Unix seconds, so it flips
    /// once per second.
    /// </summary>
    private void UpdateFeedback(DateTimeOffset now)
    {
        if (_yArrivalAt is { } arrivalAt && now >= arrivalAt)
        {
            _values["InPosition"] = true;
            _yArrivalAt = null;
        }

        _values["PlcHeartbeat"] = now.ToUnixTimeSeconds() % 2 == 0;
    }

    /// <summary>
    /// The target point is found by key or by M/D address; for example, "M56" and "InPosition" both
    /// resolve to the same key.
    /// </summary>
    public Task WriteAsync(string pointKey, object? value, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            // When nothing resolves, the raw pointKey becomes the key, so the write adds a new
            // entry to _values.
            var key = ResolveKey(pointKey, pointKey) ?? pointKey;
            var definition = _definitions.FirstOrDefault(point => point.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            // These read-only checks run before the value is stored, so a rejected write changes
            // nothing.
            if (definition?.SourceAddress == "M64")
            {
                throw new InvalidOperationException("M64 是 PLC 控制的只读 Y 轴互锁许可，上位机不得写入。");
            }
            if (definition?.SourceAddress == "M50")
            {
                throw new InvalidOperationException("M50 由 PLC 上电自动初始化控制，上位机只读。");
            }
            // A write to an unknown key stores an Int32, because a null definition is never Boolean.
            // A value that is not convertible makes Convert throw before anything is changed.
            _values[key] = definition?.ValueType == PlcValueType.Boolean ? Convert.ToBoolean(value) : Convert.ToInt32(value);
            // Writing a Y target clears InPosition straight away. An arrival is scheduled only
            // while MotionEnabled is true; otherwise InPosition stays false until something else
            // sets it.
            if (key.Equals("CurrentPositionIndex", StringComparison.OrdinalIgnoreCase))
            {
                _values["InPosition"] = false;
                _yArrivalAt = Convert.ToBoolean(_values["MotionEnabled"])
                    ? DateTimeOffset.Now.AddMilliseconds(150)
                    : null;
            }
            else if (key.Equals("ProductionStartRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // Starting production raises MotionEnabled itself, which callers cannot write
                // directly.
                _values["ProductionStartRequest"] = false;
                _values["Pressed"] = 1;
                _values["MotionEnabled"] = true;
                _values["MachineState"] = 2;
            }
            else if (key.Equals("AllAxisEnableRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // All three enables are set and the request point is cleared in one step.
                _values["YAxisEnable"] = 1;
                _values["XAxisEnable"] = 1;
                _values["ZAxisEnable"] = 1;
                _values["AllAxisEnableRequest"] = false;
            }
            else if (key.Equals("ProgramStartRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                _values["ProgramStartRequest"] = false;
            }
            else if (key.Equals("AllAxisStopRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // Unlike StopRequest, this leaves MachineState as it was. The completed sequence
                // number copies StopCommandSeq; for example, 7 written there beforehand gives
                // StopCompletedSeq 7, so the sequence has to be written before the request.
                _values["AllAxisStopRequest"] = false;
                _values["AxisMoving"] = false;
                _values["AxisStopped"] = true;
                _values["StopCompletedSeq"] = Convert.ToInt32(_values["StopCommandSeq"]);
            }
            else if (key.Equals("UnloadRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                _values["UnloadRequest"] = false;
                _values["SingleTrayCompleted"] = 1;
                // The count is capped at 3: 2 becomes 3, and 3 stays 3.
                _values["CompletedTrayCount"] = Math.Min(3, Convert.ToInt32(_values["CompletedTrayCount"]) + 1);
            }
            else if (key.Equals("HomeRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // The phases are written in order, but the lock is held throughout, so readers
                // only ever see the end state: HomePhase 3, MachineState 1, both X and Z at index
                // 1, CurrentPositionIndex 0, and HomeCompletedSeq equal to HomeCommandSeq. A
                // pending Y arrival is not cleared here.
                _values["MachineState"] = 2;
                _values["AxisMoving"] = true;
                _values["InPosition"] = false;
                _values["AxisStopped"] = false;
                _values["AtHome"] = false;
                _values["HomePhase"] = 1;
                _values["ZAxisInPosition"] = false;
                _values["ZAxisSafe"] = false;
                _values["ZAxisCurrentPositionIndex"] = 1;
                _values["ZAxisInPosition"] = true;
                _values["ZAxisSafe"] = true;
                _values["HomePhase"] = 2;
                _values["XAxisInPosition"] = false;
                _values["XAxisCurrentPositionIndex"] = 1;
                _values["XAxisInPosition"] = true;
                _values["AtHome"] = true;
                _values["CurrentPositionIndex"] = 0;
                _values["AxisMoving"] = false;
                _values["AxisStopped"] = true;
                _values["InPosition"] = true;
                _values["MachineState"] = 1;
                _values["HomePhase"] = 3;
                _values["LastCommandResult"] = 0;
                _values["HomeCompletedSeq"] = Convert.ToInt32(_values["HomeCommandSeq"]);
                _values["HomeRequest"] = false;
            }
            else if (key.Equals("MoveRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // The target and the command sequence number are read before any flag changes, so
                // the completed sequence number echoes the value written before the request.
                var target = Convert.ToInt32(_values["CurrentPositionIndex"]);
                var commandSeq = Convert.ToInt32(_values["MoveCommandSeq"]);
                _values["MachineState"] = 4;
                _values["AxisMoving"] = true;
                _values["AxisStopped"] = false;
                _values["InPosition"] = false;
                // The target is CurrentPositionIndex, the TargetPositionPoint of AbProtocolSettings.
                // Y targets outside 1..20 still complete: the completed sequence number echoes the
                // command one, LastCommandResult is 2001, and MachineState ends at 6 with
                // InPosition false.
                if (target is < 1 or > 20)
                {
                    _values["LastCommandResult"] = 2001;
                }
                else
                {
                    _values["CurrentPositionIndex"] = target;
                    _values["LastCommandResult"] = 0;
                }
                // A pending arrival from an earlier CurrentPositionIndex write still sets
                // InPosition true when UpdateFeedback next finds it due, whatever this branch
                // left.
                _values["MoveCompletedSeq"] = commandSeq;
                _values["MoveRequest"] = false;
                _values["AxisMoving"] = false;
                _values["AxisStopped"] = true;
                _values["InPosition"] = target is >= 1 and <= 20;
                _values["MachineState"] = target is >= 1 and <= 20 ? 1 : 6;
            }
            else if ((key.Equals("XAxisMoveRequest", StringComparison.OrdinalIgnoreCase) ||
                key.Equals("ZAxisMoveRequest", StringComparison.OrdinalIgnoreCase)) &&
                Convert.ToBoolean(value))
            {
                // X and Z share one path through key prefixes: for example, "XAxis" reads
                // XAxisTargetPositionIndex and XAxisMoveCommandSeq and writes
                // XAxisCurrentPositionIndex. MachineState is not changed on this path.
                var isXAxis = key.Equals("XAxisMoveRequest", StringComparison.OrdinalIgnoreCase);
                var axis = isXAxis ? "XAxis" : "ZAxis";
                var target = Convert.ToInt32(_values[$"{axis}TargetPositionIndex"]);
                var commandSeq = Convert.ToInt32(_values[$"{axis}MoveCommandSeq"]);
                _values["AxisMoving"] = true;
                _values["AxisStopped"] = false;
                _values[$"{axis}InPosition"] = false;
                // Valid targets are 1..2, and X also needs ZAxisSafe. When both rules fail, the
                // range error wins: 2001 rather than 6002. Example: after Z moves to 2, ZAxisSafe
                // is false, so an X move to 1 gets 6002 and its current index stays the same.
                if (target is < 1 or > 2 || isXAxis && !Convert.ToBoolean(_values["ZAxisSafe"]))
                {
                    _values["LastCommandResult"] = target is < 1 or > 2 ? 2001 : 6002;
                }
                else
                {
                    _values[$"{axis}CurrentPositionIndex"] = target;
                    _values["LastCommandResult"] = 0;
                    if (!isXAxis)
                    {
                        // Only Z position 1 makes ZAxisSafe true, which gates later X moves.
                        _values["ZAxisSafe"] = target == 1;
                    }
                }
                _values[$"{axis}MoveCompletedSeq"] = commandSeq;
                _values[key] = false;
                _values["AxisMoving"] = false;
                _values["AxisStopped"] = true;
                // Depends only on the target range, so an X move refused with 6002 for a target in
                // 1..2 still ends with XAxisInPosition true.
                _values[$"{axis}InPosition"] = target is >= 1 and <= 2;
            }
            else if (key.Equals("StopRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // Sets MachineState to 5 and copies StopCommandSeq into StopCompletedSeq, then
                // clears the request point.
                _values["AxisMoving"] = false;
                _values["AxisStopped"] = true;
                _values["MachineState"] = 5;
                _values["LastCommandResult"] = 0;
                _values["StopCompletedSeq"] = Convert.ToInt32(_values["StopCommandSeq"]);
                _values[key] = false;
            }
            else if (key.Equals("AlarmResetRequest", StringComparison.OrdinalIgnoreCase) && Convert.ToBoolean(value))
            {
                // Clears the three axis alarms and both codes. The request point keeps the value
                // that was written, because this branch does not reset it.
                _values["YAxisAlarm"] = false;
                _values["XAxisAlarm"] = false;
                _values["ZAxisAlarm"] = false;
                _values["AlarmCode"] = 0;
                _values["PlcRawAlarmCode"] = 0;
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Matches by key or address and stores under the definition's key. There are no M64/M50 guards
    /// and no command side effects, so this path can set points that WriteAsync rejects.
    /// </summary>
    public Task WriteDebugAsync(string pointKey, object? value, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (_sync)
        {
            var definition = _definitions.FirstOrDefault(point =>
                 point.Key.Equals(pointKey, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(point.SourceAddress, pointKey, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"模拟 PLC 点表未配置 {pointKey}。");
            // Only coil and holding-register points can be written here; any other area throws
            // before the value is stored.
            if (definition.Area is not (PlcAddressArea.Coil or PlcAddressArea.HoldingRegister))
            {
                throw new InvalidOperationException($"{pointKey} 不是可调试写入的 Modbus 区域。");
            }

            // Convert throws on an unconvertible value before anything is stored.
            _values[definition.Key] = definition.ValueType == PlcValueType.Boolean
                ? Convert.ToBoolean(value)
                : Convert.ToInt32(value);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the key of the first definition, in table order, that matches the key or the
    /// address. A null sourceAddress never matches, because Equals(null) is false for a set address
    /// and a null address gives null, not true.
    /// </summary>
    private string? ResolveKey(string key, string? sourceAddress)
    {
        return _definitions.FirstOrDefault(point =>
            point.Key.Equals(key, StringComparison.OrdinalIgnoreCase) ||
            point.SourceAddress?.Equals(sourceAddress, StringComparison.OrdinalIgnoreCase) == true)?.Key;
    }

    /// <summary>
    /// The coil's Modbus index is the same number that appears in its "M" source address.
    /// </summary>
    private static PlcPointDefinition Coil(string key, string displayName, ushort index, string access)
        => new(key, displayName, PlcAddressArea.Coil, index, PlcValueType.Boolean, access, null, 1, 0, DataOrder: PlcDataOrder.ABCD, SourceAddress: $"M{index}");

    /// <summary>
    /// The register address is 6842 plus twice the D index; for example, D8 gives 6858 and D156
    /// gives 7154. The checked cast throws OverflowException for an index above 29346, where the
    /// sum would exceed 65535.
    /// </summary>
    private static PlcPointDefinition Register(string key, string displayName, ushort index, string access, string? unit = null)
        => new(key, displayName, PlcAddressArea.HoldingRegister, checked((ushort)(6842 + index * 2)),
            PlcValueType.Int32, access, unit, 1, 0, DataOrder: PlcDataOrder.ABCD, SourceAddress: $"D{index}");
}
