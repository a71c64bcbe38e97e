/*
 * Shows the protocol service's live state to a WPF view through bindable properties: a seven-step
 * flow checklist, status texts, and a newest-first log of protocol messages. The current Snapshot
 * is read on three paths: a 500 ms DispatcherTimer started by InitializeAsync, the RefreshCommand,
 * and each EventPublished event. Every path ends in ApplySnapshot, which rewrites every property
 * and then the step items. Events raised off the UI thread are posted to the application
 * dispatcher before they touch the log. Dispose stops the timer and detaches the handler; without
 * it, polling and event handling continue.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Dravavik.Supervisor.Application;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class BusinessFlowViewModel : ObservableObject, IAsyncInitializable, IDisposable
{
    private readonly IAbProtocolService _protocol;
    /// <summary>
    /// Created in the constructor but started only by InitializeAsync, so nothing polls before
    /// initialization.
    /// </summary>
    private readonly DispatcherTimer _refreshTimer;
    private bool _sessionEstablished;
    private bool _homed;
    private bool _pressed;
    private bool _inPosition;
    private bool _testReady;
    private bool _safetyLocked;
    private string _sessionText = "等待光迅上位机 B";
    private string _stateText = "空闲";
    private string _pointPhaseText = "无等待点";
    private string _testId = "—";
    private string _motionRequestId = "—";
    private string _modeText = "—";
    private string _positionText = "原点 / 未开始";
    private string _channelText = "—";
    private string _executionText = "—";
    private string _safetyText = "安全闭锁未触发";
    private string _errorText = "无协议错误";
    private string _updatedAtText = "尚未刷新";
    /// <summary>
    /// Starts true to match the unlocked default; ApplySnapshot keeps it as the negation of
    /// SafetyLocked.
    /// </summary>
    private bool _safetyHealthy = true;

    /// <summary>
    /// OnProtocolEventPublished inserts entries at index 0 and keeps at most 100 of them.
    /// </summary>
    public ObservableCollection<ProtocolActivityItem> Activities { get; } = [];

    public BusinessFlowViewModel(IAbProtocolService protocol)
    {
        _protocol = protocol;
        // UpdateFlowSteps addresses these items by index 0–6, so adding or reordering a step must
        // be matched there. The third argument is display text only, not a command that gets sent.
        FlowSteps =
        [
            new BusinessFlowStepItem("01", "B 建立会话", "session.hello"),
            new BusinessFlowStepItem("02", "视觉定位", "vision.run"),
            new BusinessFlowStepItem("03", "移动模组回零", "motion.homeSphere"),
            new BusinessFlowStepItem("04", "压合确认", "press.engage"),
            new BusinessFlowStepItem("05", "移动到点位", "PLC 运动握手"),
            new BusinessFlowStepItem("06", "B 测试并回告", "test.pointResult"),
            new BusinessFlowStepItem("07", "任务结束", "最终 completed")
        ];
        RefreshCommand = new RelayCommand(Refresh);
        // Subscribed here, before InitializeAsync, so an early event already refreshes the
        // properties through its own ApplySnapshot call.
        _protocol.EventPublished += OnProtocolEventPublished;
        _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _refreshTimer.Tick += (_, _) => ApplySnapshot(_protocol.Snapshot);
    }

    public ObservableCollection<BusinessFlowStepItem> FlowSteps { get; }
    public RelayCommand RefreshCommand { get; }
    public bool SessionEstablished { get => _sessionEstablished; private set => SetProperty(ref _sessionEstablished, value); }
    public bool Homed { get => _homed; private set => SetProperty(ref _homed, value); }
    public bool Pressed { get => _pressed; private set => SetProperty(ref _pressed, value); }
    public bool InPosition { get => _inPosition; private set => SetProperty(ref _inPosition, value); }
    public bool TestReady { get => _testReady; private set => SetProperty(ref _testReady, value); }
    public bool SafetyLocked { get => _safetyLocked; private set => SetProperty(ref _safetyLocked, value); }
    public bool SafetyHealthy { get => _safetyHealthy; private set => SetProperty(ref _safetyHealthy, value); }
    public string SessionText { get => _sessionText; private set => SetProperty(ref _sessionText, value); }
    public string StateText { get => _stateText; private set => SetProperty(ref _stateText, value); }
    public string PointPhaseText { get => _pointPhaseText; private set => SetProperty(ref _pointPhaseText, value); }
    public string TestId { get => _testId; private set => SetProperty(ref _testId, value); }
    public string MotionRequestId { get => _motionRequestId; private set => SetProperty(ref _motionRequestId, value); }
    public string ModeText { get => _modeText; private set => SetProperty(ref _modeText, value); }
    public string PositionText { get => _positionText; private set => SetProperty(ref _positionText, value); }
    public string ChannelText { get => _channelText; private set => SetProperty(ref _channelText, value); }
    public string ExecutionText { get => _executionText; private set => SetProperty(ref _executionText, value); }
    public string SafetyText { get => _safetyText; private set => SetProperty(ref _safetyText, value); }
    public string ErrorText { get => _errorText; private set => SetProperty(ref _errorText, value); }
    public string UpdatedAtText { get => _updatedAtText; private set => SetProperty(ref _updatedAtText, value); }

    public Task InitializeAsync()
    {
        // Applies the snapshot at once so the view does not show the field defaults until the
        // first tick 500 ms later.
        ApplySnapshot(_protocol.Snapshot);
        _refreshTimer.Start();
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _refreshTimer.Stop();
        _protocol.EventPublished -= OnProtocolEventPublished;
    }

    private void Refresh()
    {
        ApplySnapshot(_protocol.Snapshot);
    }

    private void OnProtocolEventPublished(object? sender, Domain.AbProtocolMessageEventArgs e)
    {
        // Application.Current can be null when no WPF application is running; the handler then
        // runs directly on the raising thread.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            // Re-queues the same call on the UI thread, where CheckAccess passes. The bound
            // collection and properties must only change on that thread.
            dispatcher.BeginInvoke(() => OnProtocolEventPublished(sender, e));
            return;
        }

        var message = e.Message;
        var name = message.Event ?? message.Command ?? "未知报文";
        // Without a status, event messages show "event" and all others a dash. The same
        // MessageType test below labels each entry as an event or as a final response.
        var status = message.Status ?? (message.MessageType == "event" ? "event" : "—");
        // A default Timestamp is replaced by the local receive time.
        Activities.Insert(0, new ProtocolActivityItem(
            message.Timestamp == default ? DateTimeOffset.Now : message.Timestamp,
            message.MessageType == "event" ? "事件" : "最终响应",
            name,
            status,
            message.ResultCode ?? 0,
            BuildActivityDetail(message)));
        // Drops the oldest entries from the end. Since each call inserts one entry, this normally
        // removes at most one.
        while (Activities.Count > 100)
        {
            Activities.RemoveAt(Activities.Count - 1);
        }
        ApplySnapshot(_protocol.Snapshot);
    }

    private void ApplySnapshot(Domain.AbProtocolSnapshot snapshot)
    {
        SessionEstablished = snapshot.SessionEstablished;
        Homed = snapshot.Homed;
        Pressed = snapshot.Pressed;
        InPosition = snapshot.InPosition;
        TestReady = snapshot.TestReady;
        SafetyLocked = snapshot.SafetyLocked;
        SafetyHealthy = !snapshot.SafetyLocked;

        SessionText = snapshot.SessionEstablished ? "光迅上位机 B 已完成会话" : "等待光迅上位机 B 连接并 hello";
        StateText = StateDisplay(snapshot.State);
        PointPhaseText = snapshot.PointPhase == "waitingPointResult" ? "等待 B 测试、断电并回告点结果" : "当前没有待回告测试点";
        TestId = DashIfBlank(snapshot.TestId);
        MotionRequestId = DashIfBlank(snapshot.ActiveMotionRequestId);
        ModeText = snapshot.Mode switch { "single" => "单点", "sequence" => "顺序", _ => "—" };
        // A null PositionIndex is shown as home / not started.
        PositionText = snapshot.PositionIndex is null ? "原点 / 未开始" : $"点位 {snapshot.PositionIndex}";
        ChannelText = DashIfBlank(snapshot.Channel);
        // For example, indexes [3, 1, 2] become "3 → 1 → 2".
        ExecutionText = snapshot.ExecutionPositionIndexes.Count == 0 ? "—" : string.Join(" → ", snapshot.ExecutionPositionIndexes);
        // A lock reason is shown only while locked; a blank reason falls back to a generic locked
        // text.
        SafetyText = snapshot.SafetyLocked ? string.IsNullOrWhiteSpace(snapshot.SafetyLockReason) ? "安全闭锁已触发" : snapshot.SafetyLockReason : "安全闭锁未触发";
        // ErrorCode 0 means no error. Otherwise, for example, code 12 with message "x" shows "12 ·
        // x".
        ErrorText = snapshot.ErrorCode == 0 ? "无协议错误" : $"{snapshot.ErrorCode} · {snapshot.ErrorMessage}";
        // This is the local time of the refresh, not of the snapshot, so the timer advances it
        // every 500 ms even when nothing changed.
        UpdatedAtText = $"状态刷新 {DateTime.Now:HH:mm:ss}";
        UpdateFlowSteps(snapshot);
    }

    private void UpdateFlowSteps(Domain.AbProtocolSnapshot snapshot)
    {
        var hasTestId = !string.IsNullOrWhiteSpace(snapshot.TestId);
        var hasMotion = !string.IsNullOrWhiteSpace(snapshot.ActiveMotionRequestId) || snapshot.ExecutionPositionIndexes.Count > 0;
        var waitingPoint = snapshot.PointPhase == "waitingPointResult";
        // Because the motion request must be blank here, hasMotion can only come from a non-empty
        // ExecutionPositionIndexes list.
        var completed = snapshot.State == "inPosition" && string.IsNullOrWhiteSpace(snapshot.ActiveMotionRequestId) && hasMotion;
        // The first unmet condition wins. For example, a snapshot with a session, TestId "T1",
        // homed and pressed, state "waitingTest" and PointPhase "waitingPointResult" gives 5. Any
        // case that falls through, such as state "idle" after pressing, falls back to the move
        // step, 4.
        var activeIndex = !snapshot.SessionEstablished ? 0
            : snapshot.State == "visionRunning" || !hasTestId ? 1
            : !snapshot.Homed ? 2
            : !snapshot.Pressed ? 3
            : snapshot.State == "moving" ? 4
            : waitingPoint ? 5
            : completed ? 6
            : 4;
        FlowSteps[0].Update(snapshot.SessionEstablished, activeIndex == 0);
        // The vision step counts as done once a TestId exists and vision is no longer running.
        FlowSteps[1].Update(hasTestId && snapshot.State != "visionRunning", activeIndex == 1);
        FlowSteps[2].Update(snapshot.Homed, activeIndex == 2);
        FlowSteps[3].Update(snapshot.Pressed, activeIndex == 3);
        // The move step counts as done while a point result is awaited or once the task has
        // completed. Steps 5 and 6 count as done only on completion.
        FlowSteps[4].Update(waitingPoint || completed, activeIndex == 4);
        FlowSteps[5].Update(completed, activeIndex == 5);
        FlowSteps[6].Update(completed, activeIndex == 6);
    }

    private static string BuildActivityDetail(Domain.AbProtocolEnvelope message)
    {
        if (!string.IsNullOrWhiteSpace(message.Message))
        {
            return message.Message;
        }
        // Both a default element (Undefined) and JSON null show a dash. GetRawText cannot be
        // called on a default JsonElement.
        if (message.Payload.ValueKind is System.Text.Json.JsonValueKind.Undefined or System.Text.Json.JsonValueKind.Null)
        {
            return "—";
        }
        var text = message.Payload.GetRawText();
        // For example, a 250-character payload becomes its first 180 characters plus an ellipsis.
        return text.Length <= 180 ? text : text[..180] + "…";
    }

    private static string DashIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? "—" : value;
    /// <summary>
    /// Unknown states are shown as their raw string.
    /// </summary>
    private static string StateDisplay(string state) => state switch
    {
        "idle" => "空闲",
        "visionRunning" => "视觉执行中",
        "homing" => "回零中",
        "pressing" => "压合中",
        "moving" => "移动中",
        "waitingTest" => "已到位，等待 B 测试结果",
        "inPosition" => "移动任务完成",
        "stopping" => "停止中",
        "stopped" => "已停止",
        "fault" => "故障",
        _ => state
    };
}

/// <summary>
/// One checklist row: fixed labels plus two flags that Update always rewrites together.
/// </summary>
public sealed class BusinessFlowStepItem : ObservableObject
{
    public BusinessFlowStepItem(string number, string title, string command)
    {
        Number = number;
        Title = title;
        Command = command;
    }

    public string Number { get; }
    public string Title { get; }
    public string Command { get; }
    private bool _isCompleted;
    private bool _isActive;
    public bool IsCompleted { get => _isCompleted; private set => SetProperty(ref _isCompleted, value); }
    public bool IsActive { get => _isActive; private set => SetProperty(ref _isActive, value); }

    /// <summary>
    /// Both flags can be true at once; on the final step, completion makes it both done and active.
    /// </summary>
    public void Update(bool completed, bool active)
    {
        IsCompleted = completed;
        IsActive = active;
    }
}

/// <summary>
/// One log row. ResultCode is 0 when the message carried none.
/// </summary>
public sealed record ProtocolActivityItem(DateTimeOffset Timestamp, string Kind, string Name, string Status, int ResultCode, string Detail);
