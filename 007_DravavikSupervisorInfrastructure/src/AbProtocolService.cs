/*
 * Runs the A side of a request/response protocol with a peer that must mark its requests with
 * source B. It drives homing, pressing, vision and moves through equipment and vision adapters,
 * and reports back with responses and published events. HandleAsync checks the envelope,
 * deduplicates by requestId against a cached fingerprint, lets one dispatch run at a time through
 * a single-slot semaphore, and routes each command to its handler. Long actions answer "accepted"
 * at once and finish on a background task. That task's final message is added to the request's
 * cache entry and raised through EventPublished. A move stops at each planned position to wait for
 * B's point result. A missed result, a disconnect during a point, or a bad record file sets a
 * safety lock that is saved to a JSON file, reloaded at construction, and lifted only by a
 * matching power-off confirmation.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// The mutable fields below make up one state machine. Request handlers running under the gate and
/// background action tasks running outside it both read and change these fields.
/// </summary>
public sealed class AbProtocolService : IAbProtocolService, IDisposable
{
    /// <summary>
    /// Web defaults write camelCase property names and read names without regard to case. The same
    /// options serialize protocol payloads, events and the persisted safety record.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly IAbEquipmentController _equipment;
    private readonly IVisionMasterAdapter _vision;
    private readonly AppSettings _appSettings;
    private readonly AbProtocolSettings _settings;
    /// <summary>
    /// When this is present, moves skip the vision, homed and pressed checks and instead poll this
    /// service and the equipment handover status. Hello also writes the tray count through it.
    /// </summary>
    private readonly IPlcProductionCycleService? _productionCycle;
    /// <summary>
    /// A new value is made for each service instance and returned in the hello response. The N
    /// format gives 32 hex digits with no dashes.
    /// </summary>
    private readonly string _serverInstanceId = $"A-{Guid.NewGuid():N}";
    /// <summary>
    /// Lets one HandleAsync dispatch run at a time. Background home, press, vision, move and
    /// point-timeout tasks run outside it and change the same fields.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Keyed by requestId with ordinal comparison. Each entry holds the request's fingerprint and
    /// every message sent for it, including final messages added later by PublishFinal. A replayed
    /// request therefore gets the whole history.
    /// </summary>
    private readonly ConcurrentDictionary<string, CachedRequest> _requests = new(StringComparer.Ordinal);
    private readonly string _safetyStatePath;
    /// <summary>
    /// Keeps writes and deletes of the safety file and its .tmp companion from overlapping. Both
    /// the point-timeout task and request handlers reach that file.
    /// </summary>
    private readonly object _safetyStateFileLock = new();
    /// <summary>
    /// Timer for one parked position. It is replaced each time a position is reached, and
    /// cancelling it disarms the point-result timeout.
    /// </summary>
    private CancellationTokenSource? _pointTimeout;
    /// <summary>
    /// Token for the MoveAsync call in flight. Stop, disconnect and FinishMotion cancel it, and
    /// MoveCurrentAsync then exits quietly through its cancellation catch.
    /// </summary>
    private CancellationTokenSource? _motionCancellation;
    /// <summary>
    /// Home, press and vision share this one source. Vision also arms it with CancelAfter so it
    /// acts as the run's timeout.
    /// </summary>
    private CancellationTokenSource? _activeActionCancellation;
    /// <summary>
    /// Set before the action token is cancelled. The background tasks read it to report a
    /// disconnect as cancelled with 7001, instead of as a timeout or a failure.
    /// </summary>
    private bool _actionCancelledByDisconnect;
    private bool _sessionEstablished;
    private string? _testId;
    /// <summary>
    /// Set only by a successful vision run. Without a production cycle, motion.moveSphere must
    /// carry this same testId.
    /// </summary>
    private string? _visionCompletedTestId;
    private string? _activeVisionRequestId;
    private string? _lastVisionTestId;
    private string? _lastVisionRequestId;
    private string? _lastVisionResult;
    private string? _lastContainerId;
    private string? _activeMotionRequestId;
    /// <summary>
    /// Values given in this class are idle, visionRunning, homing, pressing, moving, waitingTest,
    /// inPosition, stopped and fault. Mutual-exclusion checks compare against these strings.
    /// </summary>
    private string _state = "idle";
    private string? _mode;
    /// <summary>
    /// Either none or waitingPointResult. waitingPointResult means the equipment is parked at a
    /// position and only test.pointResult, a stop, a disconnect or the point timer can move things
    /// on.
    /// </summary>
    private string _pointPhase = "none";
    private int? _positionIndex;
    private string? _channel;
    private bool _homed;
    private bool _pressed;
    private bool _inPosition;
    /// <summary>
    /// While set, vision, home, press and move are rejected. It is set by a disconnect during a
    /// point, a point-result timeout, or a safety file found at startup, whether valid or not.
    /// </summary>
    private bool _safetyLocked;
    private string _safetyLockReason = string.Empty;
    /// <summary>
    /// The move the lock belongs to. After FinishMotion clears the active id, snapshots and the
    /// persisted record still name this move, and safety.confirmPowerOff must match it.
    /// </summary>
    private string? _safetyMotionRequestId;
    /// <summary>
    /// Planned positions in the order they will run. _executionIndex points at the current one and
    /// is -1 until a move is accepted.
    /// </summary>
    private List<int> _execution = [];
    private int _executionIndex = -1;
    /// <summary>
    /// A stop that arrived while waiting for a point result. Its id and the equipment stop task are
    /// held until B sends a failed point result carrying this id, or the point timer fires.
    /// </summary>
    private string? _pendingStopRequestId;
    private Task? _pendingStopEquipmentTask;
    /// <summary>
    /// Outcome of the last finished move. It appears in snapshots, is written to the safety file,
    /// and is restored from it.
    /// </summary>
    private string? _lastMotionRequestId;
    private string? _lastMotionResult;
    private int _lastMotionResultCode;
    private int _errorCode;
    private string _errorMessage = string.Empty;

    /// <summary>
    /// ValidatePositionMap throws unless positions 1–20 each map to one unique, non-empty channel,
    /// so ChannelFor cannot fail later for those positions. The safety state loads last, so a file
    /// left by an earlier run starts the service locked.
    /// </summary>
    public AbProtocolService(IAbEquipmentController equipment, IVisionMasterAdapter vision,
        AppSettings appSettings, IPlcProductionCycleService? productionCycle = null)
    {
        _equipment = equipment;
        _vision = vision;
        _appSettings = appSettings;
        _settings = appSettings.AbProtocol;
        _productionCycle = productionCycle;
        ValidatePositionMap(_settings.PositionChannels);
        _safetyStatePath = ResolveSafetyStatePath(_settings.SafetyStatePath);
        LoadSafetyState();
    }

    public event EventHandler<AbProtocolMessageEventArgs>? EventPublished;

    /// <summary>
    /// ToArray copies the execution list, so callers cannot change it. The twelfth value is true
    /// only when parked waiting for a point result, pressed, in position and with error code 0;
    /// SnapshotPayload computes the same condition as canSendTestStart.
    /// </summary>
    public AbProtocolSnapshot Snapshot => new(
        _sessionEstablished,
        _testId,
        _state,
        _pointPhase,
        _activeMotionRequestId,
        _mode,
        _positionIndex,
        _channel,
        _homed,
        _pressed,
        _inPosition,
        _state == "waitingTest" && _pointPhase == "waitingPointResult" && _pressed && _inPosition && _errorCode == 0,
        _safetyLocked,
        _safetyLockReason,
        _errorCode,
        _errorMessage,
        _execution.ToArray());

    public async Task<IReadOnlyList<AbProtocolEnvelope>> HandleAsync(AbProtocolEnvelope request, CancellationToken cancellationToken = default)
    {
        // The envelope is checked before the cache is consulted. A malformed request is therefore
        // never cached and gets a fresh rejection every time.
        if (ValidateEnvelope(request) is { } envelopeError)
            return [Response(request, "rejected", envelopeError.Code, envelopeError.Message)];

        var requestId = request.RequestId!;
        // The fingerprint joins the command with the payload's raw JSON text. Two payloads that
        // differ only in whitespace or property order, such as {"a":1} and {"a": 1}, count as
        // different requests and draw a 2001 rejection on the same requestId.
        var fingerprint = request.Command + "|" + request.Payload.GetRawText();
        // Fast path before the gate. An entry with no messages belongs to a dispatch that is still
        // running, so the request falls through and waits on the gate.
        if (_requests.TryGetValue(requestId, out var cached) && cached.Messages.Count > 0)
        {
            return string.Equals(cached.Fingerprint, fingerprint, StringComparison.Ordinal)
                ? cached.Messages.ToArray()
                : [Response(request, "rejected", 2001, "同一 requestId 已用于不同请求")];
        }

        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Checked again under the gate. A duplicate that waited while the first copy
            // dispatched now finds that copy's messages.
            if (_requests.TryGetValue(requestId, out cached) && cached.Messages.Count > 0) return cached.Messages.ToArray();
            // The empty entry is stored before dispatch. A background task started during dispatch
            // can then find it by requestId, and PublishFinal can append its final message.
            cached = new CachedRequest(fingerprint, [], DateTimeOffset.UtcNow);
            _requests[requestId] = cached;
            IReadOnlyList<AbProtocolEnvelope> messages;
            // InsertRange at index 0 places the immediate replies ahead of any final message a
            // fast background task has already appended. If dispatch throws, the entry is removed
            // so a retry with the same id dispatches again.
            try { messages = await DispatchAsync(request, cancellationToken); lock (cached.Messages) cached.Messages.InsertRange(0, messages); }
            catch { _requests.TryRemove(requestId, out _); throw; }
            // Pruning runs after each dispatched request and drops entries created more than 24
            // hours earlier. Rejections from envelope checks never reach this point.
            PruneCache();
            return messages;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task HandleDisconnectedAsync(CancellationToken cancellationToken = default)
    {
        // Cleared first, so any command but session.hello is refused with 1003 until B says hello
        // again.
        _sessionEstablished = false;
        // For home, press or vision, the flag is set before cancelling so the background task
        // reports cancelled with 7001. Errors from the equipment stop are ignored, and move state
        // is left alone.
        if (_state is "homing" or "pressing" or "visionRunning")
        {
            _actionCancelledByDisconnect = true;
            _activeActionCancellation?.Cancel();
            try { await _equipment.StopAsync(cancellationToken); } catch { }
            return;
        }

        if (_activeMotionRequestId is null) return;

        CancelPointTimeout();
        CancelMotion();
        // A stop queued for B's power-off confirmation ends with the session; left set, it would
        // refuse every point result of the next move.
        _pendingStopRequestId = null;
        _pendingStopEquipmentTask = null;
        try { await _equipment.StopAsync(cancellationToken); } catch { }
        // The lock records the move's id before FinishMotion clears _activeMotionRequestId. That
        // way the saved record and a later safety.confirmPowerOff can still match it.
        if (_pointPhase == "waitingPointResult")
        {
            _safetyLocked = true;
            _safetyLockReason = "AB_DISCONNECTED_DURING_POINT_TEST";
            _safetyMotionRequestId = _activeMotionRequestId;
        }
        // Captured because FinishMotion nulls the active id, and the final message must still name
        // the move.
        var requestId = _activeMotionRequestId;
        FinishMotion("cancelled", 7001, "A/B 通信断开，移动任务已取消");
        // Persisted only when the lock was taken. A disconnect while the equipment is still
        // travelling just cancels the move.
        if (_safetyLocked) PersistSafetyState();
        PublishFinal(requestId, "motion.moveSphere", "cancelled", 7001, "A/B 通信断开，移动任务已取消", SnapshotPayload());
    }
    private async Task<IReadOnlyList<AbProtocolEnvelope>> DispatchAsync(AbProtocolEnvelope request, CancellationToken cancellationToken)
    {
        // Until hello succeeds, every other command is refused here, and none of them is routed.
        if (!_sessionEstablished && request.Command != "session.hello")
            return [Response(request, "rejected", 1003, "请先完成 session.hello")];

        // The four query commands match only with an empty payload because of their guards. With a
        // non-empty payload they fall through to the later combined arm and get 2001. Any other
        // command name gets the last arm.
        return request.Command switch
        {
            "session.hello" => await HandleHelloAsync(request, cancellationToken),
            "session.ping" when HasOnlyProperties(request.Payload) =>
                [Response(request, "completed", 0, "pong", new { serverTime = DateTimeOffset.Now, state = _state, safetyLocked = _safetyLocked })],
            "device.getStatus" when HasOnlyProperties(request.Payload) => [Response(request, "completed", 0, "设备状态", await DeviceStatusPayloadAsync(cancellationToken))],
            "device.getParameters" when HasOnlyProperties(request.Payload) => [Response(request, "completed", 0, "设备参数", ParametersPayload())],
            "vision.getStatus" when HasOnlyProperties(request.Payload) => [Response(request, "completed", 0, "视觉状态", VisionStatusPayload())],
            "vision.run" => HandleVisionRun(request),
            "motion.homeSphere" => HandleHome(request),
            "press.engage" => HandlePress(request),
            "motion.moveSphere" => await HandleMoveAsync(request, cancellationToken),
            "motion.getStatus" => HandleMotionStatus(request),
            "test.pointResult" => await HandlePointResultAsync(request),
            "motion.stopSphere" => HandleStop(request),
            "safety.confirmPowerOff" => await HandleConfirmPowerOffAsync(request, cancellationToken),
            "session.ping" or "device.getStatus" or "device.getParameters" or "vision.getStatus" => Reject(request, 2001, $"{request.Command} 的 payload 必须为空对象"),
            _ => [Response(request, "rejected", 2001, $"不支持命令 {request.Command}")]
        };
    }

    private async Task<IReadOnlyList<AbProtocolEnvelope>> HandleHelloAsync(AbProtocolEnvelope request, CancellationToken cancellationToken)
    {
        // clientId must be a non-blank string. It is checked and then not used again.
        var clientId = RequiredString(request.Payload, "clientId");
        if (clientId is null) return Reject(request, 2001, "clientId 不能为空");
        // supportedVersions must be an array holding at least one string equal to the protocol
        // version constant. Non-string items are ignored.
        if (!request.Payload.TryGetProperty("supportedVersions", out var versions) || versions.ValueKind != JsonValueKind.Array ||
            !versions.EnumerateArray().Any(item => item.ValueKind == JsonValueKind.String && item.GetString() == AbProtocolConstants.Version))
            return Reject(request, 1002, "B 不支持协议版本 1.5");
        var trayCount = 3;
        // trayCount defaults to 3 when absent and must otherwise be an integer from 0 to 3. For
        // example, 2.5 fails TryGetInt32, 4 fails the range check, and "2" fails the kind check.
        if (request.Payload.TryGetProperty("trayCount", out var trayCountValue) && (trayCountValue.ValueKind != JsonValueKind.Number || !trayCountValue.TryGetInt32(out trayCount) || trayCount is < 0 or > 3))
            return Reject(request, 2001, "trayCount 必须是 0～3 的整数");
        if (_productionCycle is not null)
        {
            // Cancellation through this call's own token propagates. Any other exception,
            // including a cancellation from some other token, becomes a 3001 rejection and leaves
            // the session unestablished.
            try { await _productionCycle.PrepareStoredTrayCountAsync(trayCount, cancellationToken); }
            catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            { return Reject(request, 3001, "D202 料盘数写入或读回失败：" + exception.GetBaseException().Message); }
        }
        // The session is marked only after every check and the tray-count write have passed.
        _sessionEstablished = true;
        return [Response(request, "completed", 0, "会话建立成功", new
        {
            serverId = _settings.ServerId,
            serverInstanceId = _serverInstanceId,
            version = AbProtocolConstants.Version,
            heartbeatMilliseconds = _settings.HeartbeatMilliseconds,
            missedHeartbeatLimit = _settings.MissedHeartbeatLimit,
            trayCount
        })];
    }

    private IReadOnlyList<AbProtocolEnvelope> HandleVisionRun(AbProtocolEnvelope request)
    {
        // The order of checks decides which error B sees: unknown fields first, then the lock,
        // testId, mutual exclusion, the procedure name and adapter readiness, and finally the
        // timeout.
        if (!HasOnlyProperties(request.Payload, "testId", "procedureName", "timeoutMs"))
            return Reject(request, 2001, "vision.run 包含未定义字段");
        if (_safetyLocked) return Reject(request, 2002, "安全闭锁未解除");
        var testId = RequiredString(request.Payload, "testId");
        if (!ValidTestId(testId)) return Reject(request, 2001, "testId 长度必须为 1-64");
        if (_activeMotionRequestId is not null || _state is "visionRunning" or "homing" or "pressing")
            return Reject(request, 2003, "存在互斥动作，不能启动视觉");
        var procedureName = RequiredString(request.Payload, "procedureName");
        if (procedureName is null) return Reject(request, 2001, "procedureName 不能为空");
        // The requested procedure must equal the configured name exactly, and the adapter must
        // already be initialized. Otherwise the request is rejected with 4002.
        if (!_vision.IsInitialized || !string.Equals(procedureName, _appSettings.Vision.ProcedureName, StringComparison.Ordinal))
            return Reject(request, 4002, "视觉方案未就绪或流程名称未配置");
        // timeoutMs defaults to 10,000 and must fall between 1 and the configured maximum. With a
        // maximum of 30,000, both 0 and 30,001 are rejected, and so is a non-integer value, which
        // reads as absent only if it is missing.
        var timeoutMs = OptionalInt(request.Payload, "timeoutMs") ?? 10_000;
        if (timeoutMs <= 0 || timeoutMs > _settings.VisionTimeoutMaximumMilliseconds)
            return Reject(request, 2001, $"timeoutMs 必须位于 1-{_settings.VisionTimeoutMaximumMilliseconds}");
        // This sets the current testId that later home, press, stop and point messages are checked
        // against. Clearing _visionCompletedTestId stops a move from reusing an earlier success
        // while this run is in progress.
        _testId = testId;
        _visionCompletedTestId = null;
        _activeVisionRequestId = request.RequestId;
        _state = "visionRunning";
        // BeginAction makes a fresh token. CancelAfter turns the timeout into an
        // OperationCanceledException inside RunVisionAsync, which reports it as a 4003 timeout
        // unless the disconnect flag is set.
        BeginAction();
        _activeActionCancellation!.CancelAfter(timeoutMs);
        // Not awaited. The accepted response goes back at once, and the outcome arrives later
        // through PublishFinal.
        _ = RunVisionAsync(request, testId, procedureName);
        return [Response(request, "accepted", 0, "视觉指令已接收", new { testId, procedureName, state = "running" })];
    }

    private async Task RunVisionAsync(AbProtocolEnvelope request, string testId, string procedureName)
    {
        try
        {
            var result = await _vision.RunProcedureAsync(procedureName, _activeActionCancellation!.Token);
            _state = result.Succeeded ? "idle" : "fault";
            _visionCompletedTestId = result.Succeeded ? testId : null;
            var code = result.Succeeded ? 0 : 4001;
            // containerId comes from an output named containerId, or else one named QrCode, or
            // else stays null. The value is turned into text with ToString.
            var containerId = result.Outputs.TryGetValue("containerId", out var container) ? container?.ToString()
                : result.Outputs.TryGetValue("QrCode", out var qrCode) ? qrCode?.ToString() : null;
            _lastVisionTestId = testId;
            _lastVisionRequestId = request.RequestId;
            _lastVisionResult = result.Succeeded ? "success" : "failed";
            _lastContainerId = containerId;
            PublishFinal(request.RequestId, request.Command, result.Succeeded ? "completed" : "failed", code, result.Message,
                new { testId, procedureName, result = _lastVisionResult, containerId });
        }
        catch (OperationCanceledException)
        {
            _state = "fault";
            _visionCompletedTestId = null;
            _lastVisionTestId = testId;
            _lastVisionRequestId = request.RequestId;
            _lastVisionResult = _actionCancelledByDisconnect ? "cancelled" : "timeout";
            _lastContainerId = null;
            PublishFinal(request.RequestId, request.Command, _actionCancelledByDisconnect ? "cancelled" : "timeout",
                _actionCancelledByDisconnect ? 7001 : 4003,
                _actionCancelledByDisconnect ? "A/B 通信断开，视觉任务已取消" : "视觉执行超时", new { testId, procedureName });
        }
        catch (Exception exception)
        {
            _state = "fault";
            _visionCompletedTestId = null;
            _lastVisionTestId = testId;
            _lastVisionRequestId = request.RequestId;
            _lastVisionResult = "failed";
            _lastContainerId = null;
            PublishFinal(request.RequestId, request.Command, "failed", 4001, exception.GetBaseException().Message, new { testId, procedureName });
        }
        finally
        {
            // The active vision id is cleared only if it still names this request. EndAction then
            // disposes the shared token and resets the disconnect flag.
            if (_activeVisionRequestId == request.RequestId) _activeVisionRequestId = null;
            EndAction();
        }
    }

    private IReadOnlyList<AbProtocolEnvelope> HandleHome(AbProtocolEnvelope request)
    {
        if (!HasOnlyProperties(request.Payload, "testId", "timeoutMs", "stopOnAlarm")) return Reject(request, 2001, "motion.homeSphere 包含未定义字段");
        if (_safetyLocked) return Reject(request, 2002, "安全闭锁未解除");
        // Refused while a move is active or while any home, press or vision action is running.
        if (_activeMotionRequestId is not null || _state is "homing" or "pressing" or "visionRunning") return Reject(request, 2003, "存在互斥动作");
        // This passes when the payload has no testId or no current testId exists, so homing works
        // before any vision run.
        if (!OptionalTestIdMatches(request.Payload)) return Reject(request, 1004, "testId 与当前业务任务不匹配");
        var timeoutMs = OptionalInt(request.Payload, "timeoutMs") ?? _settings.HomeTimeoutMilliseconds;
        if (timeoutMs <= 0) return Reject(request, 2001, "timeoutMs 必须大于 0");
        // stopOnAlarm is optional, but when present it must be a JSON boolean and true. The string
        // "true" fails the first check, and false fails the second.
        if (request.Payload.TryGetProperty("stopOnAlarm", out var stopOnAlarm) && stopOnAlarm.ValueKind is not JsonValueKind.True and not JsonValueKind.False)
            return Reject(request, 2001, "stopOnAlarm 必须为布尔值");
        if (request.Payload.TryGetProperty("stopOnAlarm", out stopOnAlarm) && !stopOnAlarm.GetBoolean())
            return Reject(request, 2001, "stopOnAlarm 当前只允许 true");
        _state = "homing";
        // Cleared before starting, so a failed or cancelled homing leaves the equipment reported
        // as not homed.
        _homed = false;
        BeginAction();
        _ = RunHomeAsync(request, timeoutMs);
        // The response reports state idle with motionState homing, while _state itself holds
        // "homing" until the task ends.
        return [Response(request, "accepted", 0, "回零指令已接收", new { testId = OptionalString(request.Payload, "testId"), state = "idle", motionState = "homing" })];
    }

    private async Task RunHomeAsync(AbProtocolEnvelope request, int timeoutMs)
    {
        try
        {
            await _equipment.HomeAsync(timeoutMs, _activeActionCancellation!.Token);
            _homed = true;
            _inPosition = true;
            // Position 0 after homing lies outside the 1–20 map. The channel is set to null
            // directly, and ChannelFor is never called for position 0.
            _positionIndex = 0;
            _channel = null;
            _state = "idle";
            ClearError();
            PublishFinal(request.RequestId, request.Command, "completed", 0, "回零完成", new
            {
                testId = OptionalString(request.Payload, "testId"), state = _state, homed = true,
                inPosition = true, positionIndex = 0, channel = (string?)null
            });
        }
        catch (OperationCanceledException) when (_actionCancelledByDisconnect)
        {
            // Only cancellation caused by a disconnect lands here. Any other cancellation falls to
            // the general catch, where ClassifyActionFailure maps it to failed with 9001.
            SetCancelled("A/B 通信断开，回零任务已取消");
            PublishFinal(request.RequestId, request.Command, "cancelled", 7001, _errorMessage, SnapshotPayload());
        }
        catch (Exception exception)
        {
            // A TimeoutException is reported as timeout with code 3102. An equipment exception
            // keeps its own error code.
            PublishActionFailure(request, exception, 3102);
        }
        finally
        {
            EndAction();
        }
    }

    private IReadOnlyList<AbProtocolEnvelope> HandlePress(AbProtocolEnvelope request)
    {
        if (!HasOnlyProperties(request.Payload, "testId", "timeoutMs")) return Reject(request, 2001, "press.engage 包含未定义字段");
        if (_safetyLocked) return Reject(request, 2002, "安全闭锁未解除");
        // The homed prerequisite applies only without a production cycle. With one, the PLC
        // sequence is relied on instead.
        if (_productionCycle is null && !_homed) return Reject(request, 3101, "移动模组未回零");
        if (_activeMotionRequestId is not null || _state is "homing" or "pressing" or "visionRunning") return Reject(request, 2003, "存在互斥动作");
        if (!OptionalTestIdMatches(request.Payload)) return Reject(request, 1004, "testId 与当前业务任务不匹配");
        var timeoutMs = OptionalInt(request.Payload, "timeoutMs") ?? _settings.PressTimeoutMilliseconds;
        if (timeoutMs <= 0) return Reject(request, 2001, "timeoutMs 必须大于 0");
        _state = "pressing";
        // Cleared before starting, so a failed press leaves pressState reported as released.
        _pressed = false;
        BeginAction();
        _ = RunPressAsync(request, timeoutMs);
        return [Response(request, "accepted", 0, "压合指令已接收", new { testId = OptionalString(request.Payload, "testId"), state = "pressing" })];
    }

    private async Task RunPressAsync(AbProtocolEnvelope request, int timeoutMs)
    {
        try
        {
            await _equipment.PressAsync(timeoutMs, _activeActionCancellation!.Token);
            _pressed = true;
            _state = "idle";
            ClearError();
            PublishFinal(request.RequestId, request.Command, "completed", 0, "压合完成", new { testId = OptionalString(request.Payload, "testId"), pressState = "pressed" });
        }
        catch (OperationCanceledException) when (_actionCancelledByDisconnect)
        {
            SetCancelled("A/B 通信断开，压合任务已取消");
            PublishFinal(request.RequestId, request.Command, "cancelled", 7001, _errorMessage, SnapshotPayload());
        }
        catch (Exception exception)
        {
            // Here 3301 is the code for a press timeout. Other failures are classified as for
            // homing.
            PublishActionFailure(request, exception, 3301);
        }
        finally
        {
            EndAction();
        }
    }

    private async Task<IReadOnlyList<AbProtocolEnvelope>> HandleMoveAsync(AbProtocolEnvelope request, CancellationToken cancellationToken)
    {
        if (_safetyLocked) return Reject(request, 2002, "安全闭锁未解除");
        // Only one move may be active at a time. A stop or a finish must clear
        // _activeMotionRequestId before another move is accepted.
        if (_activeMotionRequestId is not null) return Reject(request, 2003, "已有移动任务");
        if (_state is "visionRunning" or "homing" or "pressing") return Reject(request, 2003, "存在互斥动作");
        var testId = RequiredString(request.Payload, "testId");
        if (!ValidTestId(testId)) return Reject(request, 1004, "testId 长度必须为 1-64");
        if (_productionCycle is null)
        {
            // Without a production cycle, a move needs a successful vision run for this exact
            // testId, then homing, then pressing. The rejections come in that order.
            if (!string.Equals(testId, _visionCompletedTestId, StringComparison.Ordinal)) return Reject(request, 1004, "testId 与本轮成功视觉任务不匹配");
            if (!_homed) return Reject(request, 3101, "移动模组未回零");
            if (!_pressed) return Reject(request, 3301, "尚未压合");
        }
        else
        {
            // PollAsync refreshes the production-cycle snapshot before its Initialized and
            // StartSent flags are read.
            await _productionCycle.PollAsync(cancellationToken);
            if (!_productionCycle.Snapshot.Initialized) return Reject(request, 3101, "PLC 上电初始化 M65 尚未完成");
            if (!_productionCycle.Snapshot.StartSent) return Reject(request, 2002, "上位机 A 尚未向 PLC 发送 M189 启动信号");
            var handover = await _equipment.GetHandoverStatusAsync(cancellationToken);
            if (!handover.Connected) return Reject(request, 3001, "PLC 未连接");
            if (!handover.EquipmentReady) return Reject(request, 3301, "等待 PLC 自动压合 D456=1");
            // In production mode the request's testId becomes current, and homed and pressed are
            // treated as true once the handover status reports the equipment ready.
            _testId = testId;
            _homed = true;
            _pressed = true;
        }
        var mode = RequiredString(request.Payload, "mode");
        // The plan is built after the prerequisites, so a malformed range is reported only once
        // the equipment checks have passed.
        if (!TryBuildExecution(request.Payload, mode, out var execution, out var code, out var error))
            return Reject(request, code, error);
        _activeMotionRequestId = request.RequestId;
        _mode = mode!;
        _execution = execution;
        _executionIndex = 0;
        // The first planned position and its channel are shown in snapshots right away, even
        // though the equipment has not reached it yet.
        _positionIndex = execution[0];
        _channel = ChannelFor(_positionIndex.Value);
        _state = "moving";
        _pointPhase = "none";
        _inPosition = false;
        ClearError();
        // The old token is disposed and a new one is made for each move. Stop, disconnect and
        // FinishMotion cancel this token.
        _motionCancellation?.Dispose();
        _motionCancellation = new CancellationTokenSource();
        // Not awaited. Each position reached, and the move's final message, are reported later as
        // events.
        _ = MoveCurrentAsync();
        return [Response(request, "accepted", 0, mode == "sequence" ? "遍历任务已接收" : "单点任务已接收",
            new { testId, mode, plannedExecution = execution, state = "moving" })];
    }

    private async Task MoveCurrentAsync()
    {
        // The id is captured so that, after the await, the code can tell whether a stop or
        // disconnect has already finished this move. An out-of-range index ends the call quietly.
        var motionRequestId = _activeMotionRequestId;
        if (motionRequestId is null || _executionIndex < 0 || _executionIndex >= _execution.Count) return;
        var position = _execution[_executionIndex];
        try
        {
            _state = "moving";
            _pointPhase = "none";
            _inPosition = false;
            await _equipment.MoveAsync(position, _motionCancellation!.Token);
            // If another path finished this move during travel, the active id no longer matches,
            // and the state it left is kept.
            if (_activeMotionRequestId != motionRequestId) return;
            _positionIndex = position;
            _channel = ChannelFor(position);
            _state = "waitingTest";
            _pointPhase = "waitingPointResult";
            _inPosition = true;
            ClearError();
            // Before B is invited to test, a record with reason PROCESS_RESTART_DURING_POINT_TEST
            // is saved, so a process restart during the point comes up locked. If saving fails,
            // the equipment is stopped and the move fails with 9001 without announcing readiness.
            if (!PersistPointExposureState())
            {
                try { await _equipment.StopAsync(CancellationToken.None); } catch { }
                FinishMotion("failed", 9001, "无法持久化当前测试点安全上下文");
                PublishFinal(motionRequestId, "motion.moveSphere", "failed", 9001, "无法持久化当前测试点安全上下文", SnapshotPayload());
                return;
            }
            // This event is what tells B the channel at this position may now be tested. It
            // carries the same fields that the snapshot exposes.
            Publish(Event("motion.statusChanged", new
            {
                testId = _testId, motionRequestId, state = _state, pointPhase = _pointPhase, mode = _mode,
                positionIndex = position, channel = _channel, inPosition = true, homed = _homed,
                pressState = _pressed ? "pressed" : "released", pressed = _pressed, errorCode = 0,
                errorMessage = "当前位置已到位，可以开始当前通道测试"
            }));
            // The timer starts only after the announcement, so B's full configured window begins
            // when it is told to test.
            StartPointTimeout(motionRequestId);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            // Cancellation is caught silently because whoever cancelled (stop, disconnect or
            // FinishMotion) publishes the outcome. Any other error ends the whole move with the
            // classified status and code.
            var (status, code) = ClassifyActionFailure(exception, 3102);
            SetError(code, exception);
            FinishMotion(status, code, _errorMessage);
            PublishFinal(motionRequestId, "motion.moveSphere", status, code, _errorMessage, SnapshotPayload());
        }
    }

    private IReadOnlyList<AbProtocolEnvelope> HandleMotionStatus(AbProtocolEnvelope request)
    {
        // Only an optional testId is allowed. A mismatched testId is rejected, and a missing one
        // returns the snapshot.
        if (!HasOnlyProperties(request.Payload, "testId")) return Reject(request, 2001, "motion.getStatus 仅允许可选 testId");
        return OptionalTestIdMatches(request.Payload)
            ? [Response(request, "completed", 0, "运动状态", SnapshotPayload())]
            : Reject(request, 1004, "testId 与当前业务任务不匹配");
    }

    private async Task<IReadOnlyList<AbProtocolEnvelope>> HandlePointResultAsync(AbProtocolEnvelope request)
    {
        if (!HasOnlyProperties(request.Payload, "testId", "motionRequestId", "positionIndex", "channel", "result",
            "resultCode", "failureStage", "powerOffConfirmed", "testFinishedAt", "poweredOffAt", "stopRequestId", "message"))
            return Reject(request, 2001, "test.pointResult 包含未定义字段");
        // Accepted only while parked at a position and waiting. Late or duplicate results with a
        // new requestId are rejected with 2002.
        if (_activeMotionRequestId is null || _state != "waitingTest" || _pointPhase != "waitingPointResult")
            return Reject(request, 2002, "当前不等待点结果");
        if (!RequiredStringEquals(request.Payload, "testId", _testId)) return Reject(request, 1004, "testId 与当前业务任务不匹配");
        // A mismatched move id or position returns 3202 with both the current and the received
        // values, so B can see which point it is out of step with.
        if (!RequiredStringEquals(request.Payload, "motionRequestId", _activeMotionRequestId) || OptionalInt(request.Payload, "positionIndex") != _positionIndex)
            return Reject(request, 3202, "移动任务或点位不匹配", new
            {
                current = new { motionRequestId = _activeMotionRequestId, positionIndex = _positionIndex, channel = _channel },
                received = new { motionRequestId = RequiredString(request.Payload, "motionRequestId"), positionIndex = OptionalInt(request.Payload, "positionIndex"), channel = RequiredString(request.Payload, "channel") }
            });
        if (!RequiredStringEquals(request.Payload, "channel", _channel))
            return Reject(request, 3203, "通道不匹配", new
            {
                current = new { positionIndex = _positionIndex, channel = _channel },
                received = new { positionIndex = OptionalInt(request.Payload, "positionIndex"), channel = RequiredString(request.Payload, "channel") }
            });
        // powerOffConfirmed must be literally true. Missing, false or a non-boolean value all give
        // 2001.
        if (OptionalBool(request.Payload, "powerOffConfirmed") != true) return Reject(request, 2001, "必须确认当前通道已断电");
        var result = RequiredString(request.Payload, "result");
        var resultCode = OptionalInt(request.Payload, "resultCode");
        // completed needs resultCode 0, and failed needs a non-zero resultCode. For example,
        // completed with no resultCode gives null != 0 and is rejected, while failed with 5
        // passes.
        if (result == "completed" && resultCode != 0 || result == "failed" && (resultCode is null or 0) ||
            result is not ("completed" or "failed")) return Reject(request, 2001, "result 与 resultCode 不一致");
        if (!RequiredTimestamp(request.Payload, "poweredOffAt", out _))
            return Reject(request, 2001, "poweredOffAt 必须为带时区的 ISO 8601 时间");
        // testFinishedAt is optional but must be a timestamp with an offset when present. The
        // legacy message field must be a string when present.
        if (request.Payload.TryGetProperty("testFinishedAt", out _) && !RequiredTimestamp(request.Payload, "testFinishedAt", out _))
            return Reject(request, 2001, "testFinishedAt 必须为带时区的 ISO 8601 时间");
        if (request.Payload.TryGetProperty("message", out var legacyMessage) && legacyMessage.ValueKind != JsonValueKind.String)
            return Reject(request, 2001, "message 必须为字符串");
        if (result == "failed")
        {
            // A failed result must name one of five stages, and a completed result must not carry
            // failureStage at all.
            var stage = RequiredString(request.Payload, "failureStage");
            if (stage is not ("channelSwitch" or "powerOn" or "powerTest" or "powerOff" or "safety"))
                return Reject(request, 2001, "failed 点结果必须携带合法 failureStage");
        }
        else if (request.Payload.TryGetProperty("failureStage", out _))
        {
            return Reject(request, 2001, "completed 点结果不得携带 failureStage");
        }
        var receivedStopRequestId = OptionalString(request.Payload, "stopRequestId");
        // While a stop is pending, only a failed result carrying the same stopRequestId can end
        // the point. With no stop pending, any stopRequestId is refused.
        if (_pendingStopRequestId is not null && (result != "failed" || !string.Equals(receivedStopRequestId, _pendingStopRequestId, StringComparison.Ordinal)))
            return Reject(request, 2001, "停止任务安全收尾必须携带匹配的 stopRequestId 和 failed 点结果");
        if (_pendingStopRequestId is null && receivedStopRequestId is not null)
            return Reject(request, 2001, "当前没有等待安全收尾的停止请求");
        var motionRequestId = _activeMotionRequestId!;
        // The timer is cancelled before the record is deleted. If deleting fails, the timer is
        // re-armed with a full window and B is told to retry, so the timeout-to-lock path stays
        // armed.
        CancelPointTimeout();
        if (!ClearPersistedSafetyState())
        {
            StartPointTimeout(motionRequestId);
            return Reject(request, 9001, "当前测试点安全记录无法清除，请检查本机存储后重试");
        }
        // The response is built before the index moves on. With execution [3,4,5] at index 0 and a
        // completed result, nextPositionIndex is 4. A failed result, or the last position, gives
        // null.
        var response = Response(request, "completed", 0, result == "completed" ? "当前点结果已确认" : "当前点失败结果已确认", new
        {
            testId = _testId, motionRequestId, positionIndex = _positionIndex, channel = _channel,
            powerOffConfirmed = true, nextPositionIndex = result == "completed" && _executionIndex + 1 < _execution.Count ? _execution[_executionIndex + 1] : (int?)null,
            nextChannel = result == "completed" && _executionIndex + 1 < _execution.Count ? ChannelFor(_execution[_executionIndex + 1]) : (string?)null
        });
        // Pending stop: the stored equipment stop task is awaited, then both the stop request and
        // the move get final messages. Code 0 leaves any earlier error text unchanged.
        if (_pendingStopRequestId is not null)
        {
            var stopRequestId = _pendingStopRequestId;
            _pendingStopRequestId = null;
            var equipmentStop = _pendingStopEquipmentTask;
            _pendingStopEquipmentTask = null;
            try
            {
                if (equipmentStop is not null) await equipmentStop;
                FinishMotion("cancelled", 0, "移动任务已停止");
                PublishFinal(stopRequestId, "motion.stopSphere", "completed", 0, "停止完成", new { testId = _testId, motionRequestId, safetyLocked = false });
                PublishFinal(motionRequestId, "motion.moveSphere", "cancelled", 0, "移动任务已停止", SnapshotPayload());
            }
            catch (Exception exception)
            {
                var (status, code) = ClassifyActionFailure(exception, 3102);
                var message = exception.GetBaseException().Message;
                FinishMotion(status, code, message);
                PublishFinal(stopRequestId, "motion.stopSphere", status, code, message, SnapshotPayload());
                PublishFinal(motionRequestId, "motion.moveSphere", "failed", code, message, SnapshotPayload());
            }
        }
        else if (result == "failed")
        {
            // A failed point ends the whole move with 3204. The remaining planned positions are
            // not visited.
            FinishMotion("failed", 3204, "B 当前点处理失败");
            PublishFinal(motionRequestId, "motion.moveSphere", "failed", 3204, "B 当前点处理失败", SnapshotPayload());
        }
        else if (++_executionIndex < _execution.Count)
        {
            _positionIndex = _execution[_executionIndex];
            _channel = ChannelFor(_positionIndex.Value);
            _ = MoveCurrentAsync();
        }
        else
        {
            var finalPayload = new { testId = _testId, mode = _mode, execution = _execution.ToArray(), positionIndex = _positionIndex, channel = _channel };
            // On the last position, a production cycle must accept the unload request before the
            // move counts as completed. If that request throws, the move fails with 3302.
            if (_productionCycle is not null)
            {
                try { await _productionCycle.RequestUnloadAsync(); }
                catch (Exception exception)
                {
                    var message = "测试点已完成，但 M77 下料请求失败：" + exception.GetBaseException().Message;
                    FinishMotion("failed", 3302, message);
                    PublishFinal(motionRequestId, "motion.moveSphere", "failed", 3302, message, SnapshotPayload());
                    return [response];
                }
            }
            FinishMotion("completed", 0, "移动任务完成");
            PublishFinal(motionRequestId, "motion.moveSphere", "completed", 0, "移动任务完成", finalPayload);
        }
        return [response];
    }

    private IReadOnlyList<AbProtocolEnvelope> HandleStop(AbProtocolEnvelope request)
    {
        if (!HasOnlyProperties(request.Payload, "testId", "motionRequestId", "reason"))
            return Reject(request, 2001, "motion.stopSphere 包含未定义字段");
        // The testId is checked before the active-move check, so a stop sent before any testId is
        // set is rejected with 1004.
        if (!RequiredStringEquals(request.Payload, "testId", _testId)) return Reject(request, 1004, "testId 与当前业务任务不匹配");
        var reason = RequiredString(request.Payload, "reason");
        // The reason must be a non-blank string of at most 128 characters. Whitespace-only counts
        // as missing.
        if (reason is null || reason.Length > 128) return Reject(request, 2001, "reason 长度必须为 1-128");
        // With no active move, the stop succeeds at once, so repeating a stop after the move ends
        // is harmless.
        if (_activeMotionRequestId is null)
            return [Response(request, "completed", 0, "当前无活动任务", new { stopped = true })];
        if (!RequiredStringEquals(request.Payload, "motionRequestId", _activeMotionRequestId))
            return Reject(request, 3202, "移动任务不匹配");
        // While parked waiting for a point result, the move is not finished yet. The equipment
        // stop starts now, and the move ends when B sends a failed point result with this stop's
        // id, or when the point timer fires.
        var deferStopUntilPowerConfirmed = _pointPhase == "waitingPointResult";
        var motionRequestId = _activeMotionRequestId;
        if (deferStopUntilPowerConfirmed)
        {
            _pendingStopRequestId = request.RequestId;
            CancelMotion();
            _pendingStopEquipmentTask = _equipment.StopAsync();
        }
        else
        {
            // During travel the stop runs in the background. Its outcome is published for both the
            // stop request and the move.
            _ = StopAsync(request, motionRequestId!);
        }
        return [Response(request, "accepted", 0, "停止指令已接收", new
        {
            testId = _testId, motionRequestId, reason,
            queuedForPowerConfirmation = deferStopUntilPowerConfirmed
        })];
    }

    private async Task StopAsync(AbProtocolEnvelope request, string motionRequestId)
    {
        // Cancelling first makes the pending MoveAsync throw cancellation, which MoveCurrentAsync
        // ignores, so the move reports only one outcome, and it comes from here.
        CancelMotion();
        try
        {
            await _equipment.StopAsync();
            CancelPointTimeout();
            FinishMotion("cancelled", 0, "移动任务已停止");
            // The stop request's final message reports the current lock flag. A stop during travel
            // does not set or clear the lock.
            PublishFinal(request.RequestId, request.Command, "completed", 0, "停止完成", new { testId = _testId, motionRequestId, safetyLocked = _safetyLocked });
            PublishFinal(motionRequestId, "motion.moveSphere", "cancelled", 0, "移动任务已停止", SnapshotPayload());
        }
        catch (Exception exception)
        {
            var (status, code) = ClassifyActionFailure(exception, 3102);
            var message = exception.GetBaseException().Message;
            FinishMotion(status, code, message);
            PublishFinal(request.RequestId, request.Command, status, code, message, SnapshotPayload());
            PublishFinal(motionRequestId, "motion.moveSphere", "failed", code, message, SnapshotPayload());
        }
    }

    private async Task<IReadOnlyList<AbProtocolEnvelope>> HandleConfirmPowerOffAsync(AbProtocolEnvelope request, CancellationToken cancellationToken)
    {
        if (!HasOnlyProperties(request.Payload, "testId", "motionRequestId", "positionIndex", "channel", "powerOffConfirmed", "poweredOffAt", "reason"))
            return Reject(request, 2001, "safety.confirmPowerOff 包含未定义字段");
        // Only meaningful while locked. Every field must match the locked context, including the
        // positionIndex and channel restored from the file.
        if (!_safetyLocked) return Reject(request, 2002, "当前不存在安全闭锁");
        if (!RequiredStringEquals(request.Payload, "testId", _testId)) return Reject(request, 1004, "testId 与闭锁业务不匹配");
        if (!RequiredStringEquals(request.Payload, "motionRequestId", _safetyMotionRequestId)) return Reject(request, 3202, "闭锁移动任务不匹配");
        if (OptionalBool(request.Payload, "powerOffConfirmed") != true) return Reject(request, 2001, "必须确认已断电");
        if (OptionalInt(request.Payload, "positionIndex") != _positionIndex) return Reject(request, 3202, "闭锁点位不匹配");
        if (!RequiredStringEquals(request.Payload, "channel", _channel)) return Reject(request, 3203, "闭锁通道不匹配");
        if (!RequiredTimestamp(request.Payload, "poweredOffAt", out _)) return Reject(request, 2001, "poweredOffAt 必须为带时区的 ISO 8601 时间");
        var reason = RequiredString(request.Payload, "reason");
        // Only these three recovery reasons are accepted. The value is checked and not stored.
        if (reason is not ("RECOVERY_AFTER_TIMEOUT" or "RECOVERY_AFTER_DISCONNECT" or "RECOVERY_AFTER_STOP"))
            return Reject(request, 2001, "reason 不是允许的安全恢复原因");
        // The live equipment status must show a connection, no emergency stop, a ready safety
        // circuit and error code 0 before the lock can be released.
        var status = await _equipment.GetStatusAsync(cancellationToken);
        if (!status.Connected || status.EmergencyStop || !status.SafetyReady || status.ErrorCode != 0)
            return Reject(request, 2002, "PLC 或安全回路尚未恢复");
        // The file is deleted before the in-memory lock is lifted. A failed delete therefore
        // leaves the service locked both in memory and on disk.
        if (!ClearPersistedSafetyState()) return Reject(request, 9001, "安全闭锁记录无法清除，请检查本机存储后重试");
        _safetyLocked = false;
        _safetyLockReason = string.Empty;
        _safetyMotionRequestId = null;
        _pointPhase = "none";
        // Position and channel are left as they were, so status still shows where the equipment
        // was locked.
        _state = "idle";
        ClearError();
        return [Response(request, "completed", 0, "安全闭锁已解除", SnapshotPayload())];
    }

    private async Task<object> DeviceStatusPayloadAsync(CancellationToken cancellationToken)
    {
        // Reading the status also overwrites the cached homed, pressed and inPosition flags. Later
        // move and press checks without a production cycle rely on those flags.
        var equipment = await _equipment.GetStatusAsync(cancellationToken);
        _homed = equipment.Homed;
        _pressed = equipment.Pressed;
        _inPosition = equipment.InPosition;
        // deviceState priority: fault first, then safetyLocked, then ready if the safety circuit
        // is ready and there is no emergency stop, and notReady otherwise.
        var deviceState = !equipment.Connected || equipment.ErrorCode != 0 || !equipment.PlcHeartbeatHealthy || equipment.AxisAlarm
            ? "fault"
            : _safetyLocked ? "safetyLocked" : equipment.SafetyReady && !equipment.EmergencyStop ? "ready" : "notReady";
        return new
        {
            serverId = _settings.ServerId, deviceState,
            equipment = new
            {
                abState = equipment.Connected && equipment.ErrorCode == 0 && equipment.PlcHeartbeatHealthy && !equipment.AxisAlarm ? "ready" : "fault",
                connected = equipment.Connected, plcHeartbeatHealthy = equipment.PlcHeartbeatHealthy,
                safetyReady = equipment.SafetyReady, emergencyStop = equipment.EmergencyStop, axisAlarm = equipment.AxisAlarm,
                motionEnabled = equipment.MotionEnabled, rawAlarmCode = equipment.PlcRawAlarmCode, errorCode = equipment.ErrorCode,
                errorMessage = equipment.ErrorMessage
            },
            movement = SnapshotPayload(),
            press = new { state = _pressed ? "pressed" : "released" },
            vision = new { status = _vision.IsInitialized ? "ready" : "fault", initialized = _vision.IsInitialized },
            alarm = new { hasAlarm = equipment.ErrorCode != 0 ? 1 : 0, alarmCode = equipment.ErrorCode }
        };
    }

    private object ParametersPayload() => new
    {
        slave = "DRAVAVIK-A-B-1.5",
        parameters = new
        {
            motion = new
            {
                positionCount = 20,
                moveTimeoutMilliseconds = _settings.MoveTimeoutMilliseconds,
                pointResultTimeoutMilliseconds = _settings.PointResultTimeoutMilliseconds,
                plcHeartbeatTimeoutMilliseconds = _settings.PlcHeartbeatTimeoutMilliseconds,
                yMaxSpeed = _appSettings.PlcMotionParameters.YMaxSpeed,
                xMaxSpeed = _appSettings.PlcMotionParameters.XMaxSpeed,
                zMaxSpeed = _appSettings.PlcMotionParameters.ZMaxSpeed,
                settleMilliseconds = _appSettings.PlcMotionParameters.PositionSettleTimeMilliseconds,
                positions = _settings.PositionChannels
            },
            homing = new { maxTimeoutMilliseconds = _settings.HomeTimeoutMilliseconds },
            press = new { maxTimeoutMilliseconds = _settings.PressTimeoutMilliseconds },
            vision = new { procedureName = _appSettings.Vision.ProcedureName, maxTimeoutMilliseconds = _settings.VisionTimeoutMaximumMilliseconds }
        }
    };

    private object VisionStatusPayload()
    {
        // A running vision action wins, then an uninitialized adapter as fault, then the last
        // result. A last result of "cancelled" falls to the default and shows as ready.
        var status = _state == "visionRunning" ? "running" : !_vision.IsInitialized ? "fault" : _lastVisionResult switch
        {
            "success" => "completed",
            "failed" => "failed",
            "timeout" => "timeout",
            _ => "ready"
        };
        return new
        {
            status,
            initialized = _vision.IsInitialized,
            procedureName = string.IsNullOrWhiteSpace(_appSettings.Vision.SolutionPath) ? null : System.IO.Path.GetFileNameWithoutExtension(_appSettings.Vision.SolutionPath),
            armed = _vision.IsInitialized,
            testId = _state == "visionRunning" ? _testId : null,
            activeRequestId = _activeVisionRequestId,
            lastTestId = _lastVisionTestId,
            lastRequestId = _lastVisionRequestId,
            lastResult = _lastVisionResult,
            lastContainerId = _lastContainerId,
            alarmCode = _vision.IsInitialized ? 0 : 4001,
            alarmMessage = _vision.IsInitialized ? string.Empty : _vision.Status
        };
    }

    private object SnapshotPayload() => new
    {
        testId = _testId,
        platformState = _state,
        homed = _homed,
        inPosition = _inPosition,
        motionRequestId = _activeMotionRequestId ?? _safetyMotionRequestId,
        activeMotionRequestId = _activeMotionRequestId ?? _safetyMotionRequestId,
        mode = _mode,
        positionIndex = _positionIndex,
        channel = _channel,
        pointPhase = _pointPhase,
        testPending = _pointPhase == "waitingPointResult",
        pressState = _pressed ? "pressed" : "released",
        canSendTestStart = _state == "waitingTest" && _pointPhase == "waitingPointResult" && _pressed && _inPosition && _errorCode == 0,
        errorCode = _errorCode, errorMessage = _errorMessage,
        safetyLocked = _safetyLocked, safetyLockReason = _safetyLockReason,
        execution = _execution.ToArray(), lastMotionRequestId = _lastMotionRequestId,
        lastMotionResult = _lastMotionResult, lastMotionResultCode = _lastMotionResultCode
    };

    private void StartPointTimeout(string motionRequestId)
    {
        CancelPointTimeout();
        _pointTimeout = new CancellationTokenSource();
        var token = _pointTimeout.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                // The wait is the configured point-result timeout but never less than 100 ms, so a
                // zero or negative setting still waits 100 ms.
                await Task.Delay(Math.Max(100, _settings.PointResultTimeoutMilliseconds), token);
                // Checked again after the delay, because a point result, stop or disconnect may
                // have moved on without the cancel arriving in time.
                if (token.IsCancellationRequested || _activeMotionRequestId != motionRequestId || _pointPhase != "waitingPointResult") return;
                // The lock fields are set before FinishMotion clears the active id, so
                // PersistSafetyState still has the move id, position and channel to write.
                _safetyLocked = true;
                _safetyLockReason = "POINT_RESULT_TIMEOUT";
                _safetyMotionRequestId = motionRequestId;
                // A stop was pending but B never confirmed power-off. The stop is reported
                // completed once the equipment stops, the move is cancelled with 7001, and the
                // lock is saved.
                if (_pendingStopRequestId is not null)
                {
                    var stopRequestId = _pendingStopRequestId;
                    _pendingStopRequestId = null;
                    var equipmentStop = _pendingStopEquipmentTask;
                    _pendingStopEquipmentTask = null;
                    try
                    {
                        if (equipmentStop is not null) await equipmentStop;
                        PublishFinal(stopRequestId, "motion.stopSphere", "completed", 0, "停止完成，等待断电确认",
                            new { testId = _testId, motionRequestId, safetyLocked = true });
                        FinishMotion("cancelled", 7001, "停止后未确认断电，移动任务已取消并进入安全闭锁");
                        PersistSafetyState();
                        PublishFinal(motionRequestId, "motion.moveSphere", "cancelled", 7001, "停止后未确认断电，移动任务已取消并进入安全闭锁", SnapshotPayload());
                    }
                    catch (Exception exception)
                    {
                        var (status, code) = ClassifyActionFailure(exception, 3102);
                        var message = exception.GetBaseException().Message;
                        FinishMotion(status, code, message);
                        PersistSafetyState();
                        PublishFinal(stopRequestId, "motion.stopSphere", status, code, message, SnapshotPayload());
                        PublishFinal(motionRequestId, "motion.moveSphere", "failed", code, message, SnapshotPayload());
                    }
                    return;
                }
                // A plain timeout finishes the move as timeout with 3201. PersistSafetyState
                // writes the reason and the outcome FinishMotion just recorded.
                FinishMotion("timeout", 3201, "等待 B 当前点结果超时");
                PersistSafetyState();
                PublishFinal(motionRequestId, "motion.moveSphere", "timeout", 3201, "等待 B 当前点结果超时", SnapshotPayload());
            }
            catch (OperationCanceledException)
            {
            }
        });
    }

    private void FinishMotion(string status, int code, string message)
    {
        CancelPointTimeout();
        CancelMotion();
        // Falls back to the safety id, so a move finished after the active id was already cleared
        // is still recorded.
        _lastMotionRequestId = _activeMotionRequestId ?? _safetyMotionRequestId;
        _lastMotionResult = status;
        _lastMotionResultCode = code;
        // completed maps to inPosition, cancelled to stopped, and every other status to fault.
        _state = status == "completed" ? "inPosition" : status == "cancelled" ? "stopped" : "fault";
        _pointPhase = "none";
        _activeMotionRequestId = null;
        // The error is overwritten only for non-zero codes. A clean stop with code 0 keeps
        // whatever error was already stored.
        if (code != 0) { _errorCode = code; _errorMessage = message; }
    }

    private void PublishFinal(string requestId, string command, string status, int code, string message, object payload)
    {
        var response = Response(requestId, command, status, code, message, payload);
        // Appended only if the request's cache entry still exists, under the same list lock
        // HandleAsync uses for InsertRange. The message is raised either way.
        if (_requests.TryGetValue(requestId, out var cached)) lock (cached.Messages) cached.Messages.Add(response);
        Publish(response);
    }

    /// <summary>
    /// Handlers run on the publishing thread, which may be a background action task rather than the
    /// request's caller.
    /// </summary>
    private void Publish(AbProtocolEnvelope message) => EventPublished?.Invoke(this, new AbProtocolMessageEventArgs(message));

    /// <summary>
    /// Events carry an event name and no requestId, so they are never added to a request's cache
    /// entry.
    /// </summary>
    private AbProtocolEnvelope Event(string name, object payload) => new()
    {
        MessageType = "event", MessageId = NewMessageId(), Event = name,
        Source = "A", Timestamp = DateTimeOffset.Now,
        Payload = JsonSerializer.SerializeToElement(payload, JsonOptions)
    };

    private static AbProtocolEnvelope Response(AbProtocolEnvelope request, string status, int code, string message, object? payload = null) =>
        Response(request.RequestId ?? string.Empty, request.Command ?? string.Empty, status, code, message, payload);

    private static AbProtocolEnvelope Response(string requestId, string command, string status, int code, string message, object? payload = null) => new()
    {
        MessageType = "response", MessageId = NewMessageId(), RequestId = requestId,
        Command = command, Source = "A", Timestamp = DateTimeOffset.Now,
        Status = status, ResultCode = code, Message = message,
        Payload = JsonSerializer.SerializeToElement(payload ?? new { }, JsonOptions)
    };

    private static IReadOnlyList<AbProtocolEnvelope> Reject(AbProtocolEnvelope request, int code, string message) =>
        [Response(request, "rejected", code, message)];

    private static IReadOnlyList<AbProtocolEnvelope> Reject(AbProtocolEnvelope request, int code, string message, object payload) =>
        [Response(request, "rejected", code, message, payload)];


    private (int Code, string Message)? ValidateEnvelope(AbProtocolEnvelope request)
    {
        // Checks run in order, and the first failure decides the code. Protocol and type problems
        // give 1001, and a version mismatch gives 1002.
        if (request.Protocol != AbProtocolConstants.Protocol) return (1001, "protocol 不正确");
        if (request.Version != AbProtocolConstants.Version) return (1002, "协议版本不支持");
        if (request.MessageType != "request" || request.Source != "B")
            return (1001, "只接受 B 发出的 request 报文");
        if (string.IsNullOrWhiteSpace(request.MessageId) || string.IsNullOrWhiteSpace(request.RequestId) || string.IsNullOrWhiteSpace(request.Command))
            return (1001, "messageId、requestId 和 command 不能为空");
        // A default timestamp means the field was missing or could not be read into a
        // DateTimeOffset.
        if (request.Timestamp == default) return (1001, "timestamp 必须为带时区的 ISO 8601 时间");
        if (request.Payload.ValueKind != JsonValueKind.Object) return (1001, "payload 必须为对象");
        return null;
    }

    private bool TryBuildExecution(JsonElement payload, string? mode, out List<int> execution, out int code, out string error)
    {
        // The defaults give every plain failure code 2001 with a generic message. Only the
        // skipChannels problems switch to 3205.
        execution = [];
        code = 2001;
        error = "移动参数无效";
        if (mode == "single")
        {
            if (!HasOnlyProperties(payload, "testId", "mode", "positionIndex")) return false;
            if (payload.TryGetProperty("startPositionIndex", out _) || payload.TryGetProperty("endPositionIndex", out _) || payload.TryGetProperty("skipChannels", out _)) return false;
            var position = OptionalInt(payload, "positionIndex");
            // A single position must be an integer from 1 to 20. Anything else, or a missing
            // value, fails with 2001.
            if (position is not (>= 1 and <= 20)) return false;
            execution.Add(position.Value);
            return true;
        }
        // A sequence must not carry positionIndex and needs both ends within 1–20. The range may
        // run downward.
        if (mode != "sequence" || payload.TryGetProperty("positionIndex", out _)) return false;
        if (!HasOnlyProperties(payload, "testId", "mode", "startPositionIndex", "endPositionIndex", "skipChannels")) return false;
        var start = OptionalInt(payload, "startPositionIndex");
        var end = OptionalInt(payload, "endPositionIndex");
        if (start is not (>= 1 and <= 20) || end is not (>= 1 and <= 20)) return false;
        var skip = new HashSet<string>(StringComparer.Ordinal);
        if (payload.TryGetProperty("skipChannels", out var skipElement))
        {
            if (skipElement.ValueKind != JsonValueKind.Array) { code = 3205; error = "skipChannels 必须为数组"; return false; }
            foreach (var item in skipElement.EnumerateArray())
            {
                // Each skip entry must be a string, and a repeat makes HashSet.Add return false,
                // which rejects the plan.
                if (item.ValueKind != JsonValueKind.String || !skip.Add(item.GetString()!))
                { code = 3205; error = "skipChannels 包含空值或重复值"; return false; }
            }
        }
        // For example, start 5, end 3, with position 4's channel skipped, walks 5, 4, 3 and keeps
        // [5, 3]. The loop stops on the end position itself, so both ends are included.
        var step = start <= end ? 1 : -1;
        for (var position = start.Value; ; position += step)
        {
            var channel = ChannelFor(position);
            if (!skip.Contains(channel))
                execution.Add(position);
            if (position == end) break;
        }
        // Every skipped channel must belong to a position inside the range, and at least one
        // position must remain. Start 7, end 7, with position 7's channel skipped leaves nothing
        // and fails with 3205.
        var rangeChannels = Enumerable.Range(Math.Min(start.Value, end!.Value), Math.Abs(end.Value - start.Value) + 1).Select(ChannelFor).ToHashSet(StringComparer.Ordinal);
        if (skip.Any(channel => !rangeChannels.Contains(channel)) || execution.Count == 0)
        { code = 3205; error = "skipChannels 不在本次区间或无可执行点"; return false; }
        return true;
    }

    /// <summary>
    /// Single finds exactly one mapping for any position from 1 to 20, thanks to the map check at
    /// construction. Any other value throws.
    /// </summary>
    private string ChannelFor(int positionIndex) => _settings.PositionChannels.Single(mapping => mapping.PositionIndex == positionIndex).Channel;
    private bool OptionalTestIdMatches(JsonElement payload)
    {
        var testId = OptionalString(payload, "testId");
        // A missing testId on either side counts as a match. Only two present, different values
        // fail.
        return testId is null || _testId is null || string.Equals(testId, _testId, StringComparison.Ordinal);
    }

    private static bool RequiredStringEquals(JsonElement payload, string name, string? expected) =>
        expected is not null && string.Equals(RequiredString(payload, name), expected, StringComparison.Ordinal);

    private static string? RequiredString(JsonElement payload, string name) =>
        payload.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()
            : null;

    private static string? OptionalString(JsonElement payload, string name) =>
        payload.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static int? OptionalInt(JsonElement payload, string name) =>
        payload.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) ? number : null;

    private static bool? OptionalBool(JsonElement payload, string name) =>
        payload.TryGetProperty(name, out var value) && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : null;

    private static bool RequiredTimestamp(JsonElement payload, string name, out DateTimeOffset value)
    {
        value = default;
        // Beyond parsing, the text must show an explicit offset: a trailing Z, a plus sign, or a
        // dash after the T that separates date from time.
        return payload.TryGetProperty(name, out var element) && element.ValueKind == JsonValueKind.String &&
            DateTimeOffset.TryParse(element.GetString(), out value) &&
            (element.GetString()!.EndsWith('Z') || element.GetString()!.Contains('+') || element.GetString()!.LastIndexOf('-') > element.GetString()!.IndexOf('T'));
    }

    /// <summary>
    /// Accepts 1 to 64 characters. A null value fails.
    /// </summary>
    private static bool ValidTestId(string? testId) => testId?.Length is >= 1 and <= 64;

    private static bool HasOnlyProperties(JsonElement payload, params string[] allowed)
    {
        var names = allowed.ToHashSet(StringComparer.Ordinal);
        // Rejects only unexpected properties. Required ones may still be missing, and with no
        // allowed names the payload must be an empty object.
        return payload.EnumerateObject().All(property => names.Contains(property.Name));
    }

    private static void ValidatePositionMap(IReadOnlyCollection<PositionChannelMapping> mappings)
    {
        // Needs exactly 20 entries with distinct positions from 1 to 20 and 20 distinct, non-blank
        // channels. Construction fails otherwise.
        if (mappings.Count != 20 || mappings.Select(x => x.PositionIndex).Distinct().Count() != 20 ||
            mappings.Any(x => x.PositionIndex is < 1 or > 20 || string.IsNullOrWhiteSpace(x.Channel)) ||
            mappings.Select(x => x.Channel).Distinct(StringComparer.Ordinal).Count() != 20)
            throw new InvalidOperationException("A/B 点位通道映射必须包含唯一的 1-20 点位和 20 个非空唯一通道");
    }

    private static string NewMessageId() => $"MSG-A-{Guid.NewGuid():N}";

    private void SetError(int code, Exception exception)
    {
        _errorCode = code; _errorMessage = exception.GetBaseException().Message; _state = "fault";
    }

    private void SetCancelled(string message) { _errorCode = 7001; _errorMessage = message; _state = "stopped"; }
    private void ClearError() { _errorCode = 0; _errorMessage = string.Empty; }

    private static string ResolveSafetyStatePath(string? configuredPath)
    {
        // Environment variables in the configured path are expanded. A blank result falls back to
        // a file under LocalApplicationData, and a relative path is resolved against the current
        // directory.
        var path = Environment.ExpandEnvironmentVariables(configuredPath ?? string.Empty);
        return string.IsNullOrWhiteSpace(path)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DRAVAVIK", "Supervisor", "ab-safety-state.json")
            : Path.GetFullPath(path);
    }

    private void LoadSafetyState()
    {
        // With no file the service starts unlocked. Any file present, readable or not, starts it
        // locked.
        if (!File.Exists(_safetyStatePath)) return;
        PersistedSafetyState? state;
        // An unreadable or malformed file locks the service with fault 9001. The exception text is
        // kept in the error message.
        try { state = JsonSerializer.Deserialize<PersistedSafetyState>(File.ReadAllText(_safetyStatePath), JsonOptions); }
        catch (Exception exception)
        {
            _safetyLocked = true;
            _safetyLockReason = "SAFETY_STATE_FILE_INVALID";
            _state = "fault";
            _errorCode = 9001;
            _errorMessage = "安全闭锁记录损坏：" + exception.GetBaseException().Message;
            return;
        }
        // Records missing a valid testId, move id, position from 1 to 20 or channel are treated
        // like a corrupt file.
        if (state is null || !ValidTestId(state.TestId) || string.IsNullOrWhiteSpace(state.MotionRequestId) ||
            state.PositionIndex is < 1 or > 20 || string.IsNullOrWhiteSpace(state.Channel))
        {
            _safetyLocked = true;
            _safetyLockReason = "SAFETY_STATE_FILE_INVALID";
            _state = "fault";
            _errorCode = 9001;
            _errorMessage = "安全闭锁记录字段无效";
            return;
        }
        // A valid record restores the context that safety.confirmPowerOff must match. A blank
        // reason becomes SAFETY_STATE_RESTORED.
        _safetyLocked = true;
        _safetyLockReason = string.IsNullOrWhiteSpace(state.Reason) ? "SAFETY_STATE_RESTORED" : state.Reason;
        _testId = state.TestId;
        _safetyMotionRequestId = state.MotionRequestId;
        _positionIndex = state.PositionIndex;
        _channel = state.Channel;
        _state = "stopped";
        _pointPhase = "none";
        _lastMotionRequestId = state.MotionRequestId;
        _lastMotionResult = state.MotionResult;
        _lastMotionResultCode = state.MotionResultCode;
    }

    private bool PersistPointExposureState() =>
        PersistStateFile("PROCESS_RESTART_DURING_POINT_TEST", "cancelled", 7001);

    private bool PersistSafetyState() =>
        PersistStateFile(_safetyLockReason, _lastMotionResult ?? "cancelled", _lastMotionResultCode);

    private bool PersistStateFile(string? reason, string? motionResult, int motionResultCode)
    {
        // The safety id comes first, so a record written after FinishMotion still names the locked
        // move.
        var motionRequestId = _safetyMotionRequestId ?? _activeMotionRequestId;
        // Returns false without writing when the context is incomplete, for example before any
        // testId or position exists.
        if (!ValidTestId(_testId) || string.IsNullOrWhiteSpace(motionRequestId) || _positionIndex is null || string.IsNullOrWhiteSpace(_channel))
            return false;
        try
        {
            lock (_safetyStateFileLock)
            {
                var directory = Path.GetDirectoryName(_safetyStatePath);
                if (!string.IsNullOrWhiteSpace(directory)) Directory.CreateDirectory(directory);
                // Writing the .tmp file and then moving it over the real one means the main file
                // is replaced as a whole, not rewritten in place.
                var temp = _safetyStatePath + ".tmp";
                var state = new PersistedSafetyState(_testId, motionRequestId, _positionIndex.Value, _channel, reason,
                    motionResult, motionResultCode, DateTimeOffset.Now);
                File.WriteAllText(temp, JsonSerializer.Serialize(state, JsonOptions));
                File.Move(temp, _safetyStatePath, overwrite: true);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool ClearPersistedSafetyState()
    {
        try
        {
            lock (_safetyStateFileLock)
            {
                // Deletes the main file and any leftover .tmp. Returns false on an I/O error so
                // callers keep the lock.
                if (File.Exists(_safetyStatePath)) File.Delete(_safetyStatePath);
                var temp = _safetyStatePath + ".tmp";
                if (File.Exists(temp)) File.Delete(temp);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void BeginAction()
    {
        // Disposes any earlier action's source before making a new one, and resets the disconnect
        // flag for the new action.
        _activeActionCancellation?.Dispose();
        _activeActionCancellation = new CancellationTokenSource();
        _actionCancelledByDisconnect = false;
    }

    private void EndAction()
    {
        _activeActionCancellation?.Dispose();
        _activeActionCancellation = null;
        _actionCancelledByDisconnect = false;
    }

    private void PublishActionFailure(AbProtocolEnvelope request, Exception exception, int timeoutCode)
    {
        var (status, code) = ClassifyActionFailure(exception, timeoutCode);
        SetError(code, exception);
        PublishFinal(request.RequestId, request.Command, status, code, _errorMessage, SnapshotPayload());
    }

    /// <summary>
    /// TimeoutException maps to timeout with the caller's code. Equipment exceptions keep their own
    /// code, and everything else, including cancellation, maps to failed with 9001.
    /// </summary>
    private static (string Status, int Code) ClassifyActionFailure(Exception exception, int timeoutCode) => exception switch
    {
        TimeoutException => ("timeout", timeoutCode),
        AbEquipmentException equipmentException => ("failed", equipmentException.ErrorCode),
        _ => ("failed", 9001)
    };    private void CancelPointTimeout()
    {
        // Cancel comes before Dispose so a waiting task observes cancellation. Setting the field
        // to null makes repeated calls do nothing.
        _pointTimeout?.Cancel();
        _pointTimeout?.Dispose();
        _pointTimeout = null;
    }

    private void CancelMotion()
    {
        _motionCancellation?.Cancel();
        _motionCancellation?.Dispose();
        _motionCancellation = null;
    }

    private void PruneCache()
    {
        // Uses the creation time, so an entry whose action is still running may be dropped after
        // 24 hours, and its final message is then only raised, not cached.
        var cutoff = DateTimeOffset.UtcNow.AddHours(-24);
        // ConcurrentDictionary allows removing entries while it is being enumerated, so the loop
        // does not need a copy.
        foreach (var item in _requests.Where(item => item.Value.CreatedAt < cutoff))
            _requests.TryRemove(item.Key, out _);
    }

    public void Dispose()
    {
        CancelPointTimeout();
        CancelMotion();
        // The action source is cancelled before disposal, so a running home, press or vision task
        // sees cancellation.
        _activeActionCancellation?.Cancel();
        _activeActionCancellation?.Dispose();
        _gate.Dispose();
    }

    /// <summary>
    /// The Messages list is changed under a lock on itself by both HandleAsync and PublishFinal.
    /// </summary>
    private sealed record CachedRequest(string Fingerprint, List<AbProtocolEnvelope> Messages, DateTimeOffset CreatedAt);

    /// <summary>
    /// Serialized with the web options. LoadSafetyState validates these fields before trusting
    /// them.
    /// </summary>
    private sealed record PersistedSafetyState(
        string TestId,
        string MotionRequestId,
        int PositionIndex,
        string Channel,
        string? Reason,
        string? MotionResult,
        int MotionResultCode,
        DateTimeOffset SavedAt);
}
