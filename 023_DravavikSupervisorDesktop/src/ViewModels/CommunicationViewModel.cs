/*
 * Drives a communications monitoring page. It loads settings, connects to a PLC over Modbus RTU
 * serial or TCP, polls its point table on a DispatcherTimer, and turns the results into device
 * cards, parameter rows and a fixed list of diagnostic rules. InitializeAsync loads settings, runs
 * one refresh and only then starts the timer. Timer ticks and both commands all go through
 * RefreshAsync, which an interlocked flag limits to one run at a time. PointValues is the shared
 * state: the heartbeat, filters, diagnostics and the GetBool/GetInt helpers all read from it.
 * Dispose stops the timer and cancels the lifetime token that in-flight refreshes observe.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Threading;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// Exposes bindable collections, filtered views and status strings for the page. It also raises
/// DiagnosticAlertChanged when a diagnostic rule becomes active or clears.
/// </summary>
public sealed class CommunicationViewModel : ObservableObject, IAsyncInitializable, IDisposable
{
    /// <summary>
    /// Injected services are only read, never replaced. _plcPointService also supplies the point
    /// definitions that fix the row set and row order of PointValues.
    /// </summary>
    private readonly IDeviceRegistry _deviceRegistry;
    private readonly IPlcPointService _plcPointService;
    private readonly ISettingsRepository _settingsRepository;
    private readonly ISerialPortDiscovery _serialPortDiscovery;
    private readonly IAbProtocolService _abProtocolService;
    /// <summary>
    /// Holds the last successfully loaded settings. The exception path in RefreshAsync and the
    /// heartbeat check in UpdateDiagnostics can then still use them when a later load fails; they
    /// are null until the first load succeeds.
    /// </summary>
    private AppSettings? _currentSettings;
    /// <summary>
    /// Stays null until a valid heartbeat is read. UpdateDiagnostics requires a non-null value, so
    /// no heartbeat fault can be raised before the first sample.
    /// </summary>
    private bool? _lastHeartbeatValue;
    /// <summary>
    /// Holds the rule codes that were active after the previous UpdateDiagnostics.
    /// PublishDiagnosticChanges compares against this set so events fire only on transitions.
    /// </summary>
    private readonly HashSet<string> _activeDiagnosticCodes = new(StringComparer.Ordinal);
    /// <summary>
    /// The interval is set to twice the configured polling period, clamped to 500..5000 ms. For
    /// example, 300 ms gives 600 ms, 100 ms gives 500 ms and 4000 ms gives 5000 ms.
    /// </summary>
    private readonly DispatcherTimer _pollTimer = new();
    /// <summary>
    /// Its token is passed to the initial refresh and to timer refreshes. The refresh commands pass
    /// no token, so they are stopped only by the _disposed check.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private DateTimeOffset _lastHeartbeatChangedAt = DateTimeOffset.Now;
    /// <summary>
    /// Holds 0 or 1 and is set with Interlocked.Exchange. A refresh that finds it at 1 returns at
    /// once instead of queueing, and the finally block in RefreshAsync resets it.
    /// </summary>
    private int _refreshing;
    /// <summary>
    /// Its default value is DateTimeOffset.MinValue, so the first refresh tries to connect
    /// immediately. A failed refresh pushes it three seconds ahead.
    /// </summary>
    private DateTimeOffset _nextReconnectAt;
    /// <summary>
    /// MinValue means the next refresh must read the full point table instead of only the live
    /// keys.
    /// </summary>
    private DateTimeOffset _lastFullScanAt;
    /// <summary>
    /// These initial texts are shown until the first refresh or the settings load replaces them.
    /// </summary>
    private string _lastRefreshText = "等待 PLC 连接";
    private string _controlNetworkAddress = "--";
    private string _plcEndpoint = "--";
    private string _plcStatusText = "未连接";
    private string _plcStatusDetail = "正在读取本地通讯配置";
    private string _plcLatencyText = "--";
    private string _plcQueueTimingText = "等待串口 --";
    private string _plcFrameTimingText = "单帧 --";
    private string _plcSelectedTimingText = "按需读 --";
    private string _plcFullTimingText = "全表 --";
    private string _plcLastResponseText = "--";
    private string _plcPointSummary = "0 / 0";
    private string _pointSearchText = string.Empty;
    private string _selectedPointFilter = "全部点位";
    private string _diagnosticSearchText = string.Empty;
    private string _abSessionText = "等待对端上位机 B";
    private string _abSessionDetail = "TCP 服务等待 session.hello";
    private string _plcHeartbeatText = "尚未检测";
    private string _diagnosticSummary = "正在采集诊断信息";
    private string _settingsPageHint = "通讯参数由系统设置统一维护";
    private ConnectionState _plcConnectionState = ConnectionState.Offline;
    private ConnectionState _abConnectionState = ConnectionState.Degraded;
    private ConnectionState _overallDiagnosticState = ConnectionState.Degraded;
    private int _activeDiagnosticCount;
    private bool _showActiveDiagnosticsOnly;
    private DiagnosticItem? _selectedDiagnostic;
    private int _selectedTabIndex;
    /// <summary>
    /// Holds 0 or 1 so Dispose runs once and RefreshAsync can refuse to start after disposal.
    /// </summary>
    private int _disposed;
    /// <summary>
    /// These key sets drive the category choices in FilterPoint. They use the default
    /// case-sensitive comparer, whereas UpdatePointValues matches keys ignoring case.
    /// </summary>
    private static readonly HashSet<string> SafetyPointKeys = new()
    {
        "SafetyReady","YAxisAlarm","XAxisAlarm","ZAxisAlarm","PlcHeartbeat","MotionEnabled",
        "MachineStartRequest","MachineStarted",
        "AlarmCode","PlcRawAlarmCode"
    };
    private static readonly HashSet<string> MotionPointKeys = new()
    {
        // 旧点位命名（兼容）
        "ProductionStartRequest","UnloadRequest","SingleTrayCompleted","CompletedTrayCount",
        // 新点位命名
        "InPosition","StopRobotRequest","StopRequest","AtHome","AxisMoving","RobotReady","AxisStopped",
        "HomeRequest","MoveRequest","CurrentPositionIndex","TargetPositionIndex",
        "MoveCommandSeq","MoveCompletedSeq","HomeCommandSeq","HomeCompletedSeq",
        "LastCommandResult","MachineState"
    };
    private static readonly HashSet<string> PressPointKeys = new()
    {
        "Pressing","Pressed","PressCommandSeq","PressCompletedSeq"
    };
    // 旧协议速度参数，当前 JMC101 不存在对应寄存器；仅作为前端兼容过滤器保留。
    private static readonly HashSet<string> ParameterPointKeys = new()
    {"YMaxSpeed","XMaxSpeed","ZMaxSpeed","PositionSettleTimeMs"};
    /// <summary>
    /// Lists the keys read on quick refreshes between full scans. Only keys that also appear in
    /// PointDefinitions are requested, and if none match, every refresh becomes a full scan.
    /// </summary>
    private static readonly HashSet<string> LivePointKeys = new()
    {
        "SafetyReady","EmergencyStop","YAxisAlarm","XAxisAlarm","ZAxisAlarm","PlcHeartbeat",
        "MotionEnabled","MachineStarted","InPosition","Pressed","AlarmCode","PlcRawAlarmCode",
        "LastCommandResult","SingleTrayCompleted","CompletedTrayCount"
    };

    /// <summary>
    /// Builds the collections and views, wires the commands and attaches the tick handler. It does
    /// no I/O beyond taking the device registry's current snapshot. Settings and the PLC are
    /// touched only from InitializeAsync onward.
    /// </summary>
    public CommunicationViewModel(
        Domain.AuthenticatedUser user,
        IDeviceRegistry deviceRegistry,
        IPlcPointService plcPointService,
        ISettingsRepository settingsRepository,
        ISerialPortDiscovery serialPortDiscovery,
        IAbProtocolService abProtocolService,
        IApplicationFaultSink faultSink)
    {
        _deviceRegistry = deviceRegistry;
        _plcPointService = plcPointService;
        _settingsRepository = settingsRepository;
        _serialPortDiscovery = serialPortDiscovery;
        _abProtocolService = abProtocolService;
        // This permission is fixed for the lifetime of the view model. It only chooses the hint
        // text, since every setter on this page is read-only or UI-local.
        CanEditCommunication = user.Permissions.Contains(Domain.Permission.EditCommunication);
        SettingsPageHint = CanEditCommunication
            ? "如需修改地址或超时，请前往“系统设置”；本页显示当前运行时实际值。"
            : "当前账户只读；本页显示当前运行时实际值。";
        Devices = new ObservableCollection<DeviceStatus>(_deviceRegistry.GetSnapshot());
        PointValues = new ObservableCollection<PlcPointValue>();
        CommunicationParameters = new ObservableCollection<CommunicationParameterItem>();
        Diagnostics = new ObservableCollection<DiagnosticItem>();
        PointFilterOptions = ["全部点位", "安全与报警", "运动状态", "压合状态", "指令点", "参数", "当前异常"];
        // A filter on a default view is re-evaluated only when Refresh is called, which is why
        // every search, filter and data update below calls Refresh explicitly.
        PointValuesView = CollectionViewSource.GetDefaultView(PointValues);
        PointValuesView.Filter = FilterPoint;
        DiagnosticsView = CollectionViewSource.GetDefaultView(Diagnostics);
        DiagnosticsView.Filter = FilterDiagnostic;
        // Rows sort active first, then by SeverityOrder (2 for severe, 1 otherwise, as set in
        // Rule), then by code. The list order built in UpdateDiagnostics therefore does not decide
        // the displayed order.
        DiagnosticsView.SortDescriptions.Add(new SortDescription(nameof(DiagnosticItem.IsActive), ListSortDirection.Descending));
        DiagnosticsView.SortDescriptions.Add(new SortDescription(nameof(DiagnosticItem.SeverityOrder), ListSortDirection.Descending));
        DiagnosticsView.SortDescriptions.Add(new SortDescription(nameof(DiagnosticItem.Code), ListSortDirection.Ascending));
        // Both commands call RefreshAsync with the default token; the only difference is
        // forceReconnect. A refresh already in progress makes either command return without doing
        // anything.
        RefreshCommand = new AsyncRelayCommand(faultSink, "刷新通讯状态", () => RefreshAsync(false));
        ReconnectCommand = new AsyncRelayCommand(faultSink, "重新连接 PLC", () => RefreshAsync(true));
        // The clear commands can execute only while their search text is non-blank. The matching
        // setters call NotifyCanExecuteChanged so the buttons update.
        ClearPointSearchCommand = new RelayCommand(() => PointSearchText = string.Empty,
            () => !string.IsNullOrWhiteSpace(PointSearchText));
        ClearDiagnosticSearchCommand = new RelayCommand(() => DiagnosticSearchText = string.Empty,
            () => !string.IsNullOrWhiteSpace(DiagnosticSearchText));
        // The handler is attached here, but the timer is started only after the first refresh in
        // InitializeAsync succeeds in running.
        _pollTimer.Tick += OnPollTick;
    }

    public ObservableCollection<DeviceStatus> Devices { get; }
    public event EventHandler<DiagnosticAlertEventArgs>? DiagnosticAlertChanged;
    public ObservableCollection<PlcPointValue> PointValues { get; }
    public ObservableCollection<CommunicationParameterItem> CommunicationParameters { get; }
    public ObservableCollection<DiagnosticItem> Diagnostics { get; }
    public IReadOnlyList<string> PointFilterOptions { get; }
    public ICollectionView PointValuesView { get; }
    public ICollectionView DiagnosticsView { get; }
    public bool CanEditCommunication { get; }

    /// <summary>
    /// Reads straight through to the service each time it is bound; no change notification is
    /// raised for it.
    /// </summary>
    public string PlcDriverName => _plcPointService.DriverName;
    public string LastRefreshText { get => _lastRefreshText; private set => SetProperty(ref _lastRefreshText, value); }
    public string ControlNetworkAddress { get => _controlNetworkAddress; private set => SetProperty(ref _controlNetworkAddress, value); }
    public string PlcEndpoint { get => _plcEndpoint; private set => SetProperty(ref _plcEndpoint, value); }
    public string PlcStatusText { get => _plcStatusText; private set => SetProperty(ref _plcStatusText, value); }
    public string PlcStatusDetail { get => _plcStatusDetail; private set => SetProperty(ref _plcStatusDetail, value); }
    public string PlcLatencyText { get => _plcLatencyText; private set => SetProperty(ref _plcLatencyText, value); }
    public string PlcQueueTimingText { get => _plcQueueTimingText; private set => SetProperty(ref _plcQueueTimingText, value); }
    public string PlcFrameTimingText { get => _plcFrameTimingText; private set => SetProperty(ref _plcFrameTimingText, value); }
    public string PlcSelectedTimingText { get => _plcSelectedTimingText; private set => SetProperty(ref _plcSelectedTimingText, value); }
    public string PlcFullTimingText { get => _plcFullTimingText; private set => SetProperty(ref _plcFullTimingText, value); }
    public string PlcLastResponseText { get => _plcLastResponseText; private set => SetProperty(ref _plcLastResponseText, value); }
    public string PlcPointSummary { get => _plcPointSummary; private set => SetProperty(ref _plcPointSummary, value); }
    public string AbSessionText { get => _abSessionText; private set => SetProperty(ref _abSessionText, value); }
    public string AbSessionDetail { get => _abSessionDetail; private set => SetProperty(ref _abSessionDetail, value); }
    public string PlcHeartbeatText { get => _plcHeartbeatText; private set => SetProperty(ref _plcHeartbeatText, value); }
    public string DiagnosticSummary { get => _diagnosticSummary; private set => SetProperty(ref _diagnosticSummary, value); }
    public string SettingsPageHint { get => _settingsPageHint; private set => SetProperty(ref _settingsPageHint, value); }
    public int ActiveDiagnosticCount { get => _activeDiagnosticCount; private set => SetProperty(ref _activeDiagnosticCount, value); }
    /// <summary>
    /// Values are clamped to 0..3, so 7 becomes 3 and -1 becomes 0. Moving to any tab other than 0
    /// clears _lastFullScanAt, which forces a full read on the next refresh. RefreshAsync also
    /// shortens the full-scan interval to 2 s on those tabs.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (!SetProperty(ref _selectedTabIndex, Math.Clamp(value, 0, 3))) return;
            if (_selectedTabIndex != 0) _lastFullScanAt = DateTimeOffset.MinValue;
        }
    }
    public ConnectionState PlcConnectionState { get => _plcConnectionState; private set => SetProperty(ref _plcConnectionState, value); }
    public ConnectionState AbConnectionState { get => _abConnectionState; private set => SetProperty(ref _abConnectionState, value); }
    public ConnectionState OverallDiagnosticState { get => _overallDiagnosticState; private set => SetProperty(ref _overallDiagnosticState, value); }
    /// <summary>
    /// Changing the text re-filters the point view and updates whether the clear command can run.
    /// Setting the same value returns early and does neither.
    /// </summary>
    public string PointSearchText
    {
        get => _pointSearchText;
        set
        {
            if (!SetProperty(ref _pointSearchText, value)) return;
            PointValuesView.Refresh();
            ClearPointSearchCommand.NotifyCanExecuteChanged();
        }
    }
    public string SelectedPointFilter
    {
        get => _selectedPointFilter;
        set
        {
            if (!SetProperty(ref _selectedPointFilter, value)) return;
            PointValuesView.Refresh();
        }
    }
    /// <summary>
    /// Mirrors PointSearchText for the diagnostics view.
    /// </summary>
    public string DiagnosticSearchText
    {
        get => _diagnosticSearchText;
        set
        {
            if (!SetProperty(ref _diagnosticSearchText, value)) return;
            DiagnosticsView.Refresh();
            ClearDiagnosticSearchCommand.NotifyCanExecuteChanged();
        }
    }
    public bool ShowActiveDiagnosticsOnly
    {
        get => _showActiveDiagnosticsOnly;
        set
        {
            if (!SetProperty(ref _showActiveDiagnosticsOnly, value)) return;
            DiagnosticsView.Refresh();
        }
    }
    /// <summary>
    /// UpdateDiagnostics reassigns this every run, matching by code, so a user's choice survives
    /// the rebuilt rule objects.
    /// </summary>
    public DiagnosticItem? SelectedDiagnostic { get => _selectedDiagnostic; set => SetProperty(ref _selectedDiagnostic, value); }
    /// <summary>
    /// Each property returns the first device of that kind in Devices, or null.
    /// NotifyTopologyChanged and ApplyPlcDeviceStatus raise the change notifications, because these
    /// are computed rather than stored.
    /// </summary>
    public DeviceStatus? PlcDevice => FindDevice(DeviceKind.Plc);
    public DeviceStatus? CameraDevice => FindDevice(DeviceKind.Camera);
    public DeviceStatus? VisionDevice => FindDevice(DeviceKind.Vision);
    public DeviceStatus? IntegratingSphereDevice => FindDevice(DeviceKind.IntegratingSphere);
    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand ReconnectCommand { get; }
    public RelayCommand ClearPointSearchCommand { get; }
    public RelayCommand ClearDiagnosticSearchCommand { get; }

    /// <summary>
    /// Loads settings, shows the configured endpoint, sets the poll interval, runs one refresh on
    /// the lifetime token and then starts the timer. RefreshAsync handles most of its own errors,
    /// so this catch mainly covers the settings load. When it fires, the page shows offline,
    /// diagnostics are built without a snapshot, and the timer stays stopped, leaving only the
    /// commands to refresh.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            var settings = await _settingsRepository.LoadAsync();
            _currentSettings = settings;
            ControlNetworkAddress = settings.ControlNetworkAddress;
            PlcEndpoint = FormatPlcEndpoint(settings);
            _pollTimer.Interval = TimeSpan.FromMilliseconds(Math.Clamp(settings.PlcPollingMilliseconds * 2, 500, 5000));
            await RefreshAsync(false, _lifetime.Token);
            _pollTimer.Start();
        }
        catch (Exception exception)
        {
            SetOffline("配置加载失败", exception.GetBaseException().Message);
            UpdateDiagnostics(null);
        }
    }

    /// <summary>
    /// Interlocked.Exchange makes a second call a no-op. The timer is stopped and detached before
    /// the token is cancelled, so no new tick starts a refresh on a disposed token source.
    /// </summary>
    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _pollTimer.Stop();
        _pollTimer.Tick -= OnPollTick;
        _lifetime.Cancel();
        _lifetime.Dispose();
    }

    /// <summary>
    /// Runs on the dispatcher thread that owns the timer, so each refresh and every property update
    /// happen there. Cancellation caused by Dispose is ignored quietly.
    /// </summary>
    private async void OnPollTick(object? sender, EventArgs e)
    {
        try { await RefreshAsync(false, _lifetime.Token); }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch { /* 持续监测必须吞掉临时错误并保留最后可用状态，避免 DispatcherTimer 忽略异常后停止刷新。 */ }
    }

    /// <summary>
    /// Runs one refresh cycle: reload settings, refresh device cards, connect if needed, read
    /// points, then update every view. forceReconnect disconnects first and bypasses the reconnect
    /// back-off. A failure sets a three-second back-off and fills all points with the error.
    /// </summary>
    private async Task RefreshAsync(bool forceReconnect, CancellationToken cancellationToken = default)
    {
        // Neither early exit touches _refreshing, so the flag is never left set by them.
        if (Volatile.Read(ref _disposed) != 0 || cancellationToken.IsCancellationRequested) return;
        if (Interlocked.Exchange(ref _refreshing, 1) == 1) return;
        try
        {
            // Settings are reloaded on every cycle, so changed addresses, timeouts or polling
            // periods take effect on the next refresh, including the timer interval.
            var settings = await _settingsRepository.LoadAsync(cancellationToken);
            _currentSettings = settings;
            ControlNetworkAddress = settings.ControlNetworkAddress;
            _pollTimer.Interval = TimeSpan.FromMilliseconds(Math.Clamp(settings.PlcPollingMilliseconds * 2, 500, 5000));
            // The endpoint text is rewritten only when disconnected or forced. Otherwise the
            // serial port that discovery actually found would be replaced by the configured port
            // name while connected.
            if (forceReconnect || !_plcPointService.IsConnected) PlcEndpoint = FormatPlcEndpoint(settings);

            // Device cards are refreshed before connecting, so the PLC card shows the endpoint
            // known at this point. ApplyPlcDeviceStatus later overwrites the card with the result.
            await RefreshDeviceCardsAsync(cancellationToken);

            if (forceReconnect)
            {
                await _plcPointService.DisconnectAsync(cancellationToken);
                // Clearing the scan time makes the first read after reconnecting a full one.
                _lastFullScanAt = DateTimeOffset.MinValue;
                PlcStatusText = "正在重新连接"; PlcStatusDetail = "正在执行串口和 Modbus 响应探测";
            }
            if (!_plcPointService.IsConnected)
            {
                // Inside the back-off window an unforced refresh shows offline with the previous
                // detail text and updates the derived views without a snapshot. It does not
                // attempt to connect.
                if (!forceReconnect && DateTimeOffset.Now < _nextReconnectAt)
                {
                    ApplyPlcDeviceStatus(ConnectionState.Offline, PlcStatusDetail);
                    UpdateRuntimeViews(settings, null);
                    return;
                }
                // ConnectToPlcAsync throws when every candidate fails, and the catch below then
                // sets the back-off. On success the back-off is cleared and a full scan is forced.
                PlcEndpoint = await ConnectToPlcAsync(settings, cancellationToken);
                _nextReconnectAt = DateTimeOffset.MinValue;
                _lastFullScanAt = DateTimeOffset.MinValue;
            }
            // On tab 0 the full table is read at most every 10 s, and on other tabs every 2 s.
            // With a 500 ms timer on tab 0, roughly nineteen of every twenty refreshes read only
            // the live keys.
            var fullStatusInterval = SelectedTabIndex == 0 ? TimeSpan.FromSeconds(10) : TimeSpan.FromSeconds(2);
            var liveKeys = _plcPointService.PointDefinitions.Where(point => LivePointKeys.Contains(point.Key)).Select(point => point.Key).ToArray();
            // A full scan is chosen when no live keys exist, when a full read was requested, or
            // when the interval has elapsed.
            bool fullScan = liveKeys.Length == 0 || _lastFullScanAt == DateTimeOffset.MinValue || DateTimeOffset.Now - _lastFullScanAt >= fullStatusInterval;
            var stopwatch = Stopwatch.StartNew();
            PlcSnapshot snapshot = fullScan
                ? await _plcPointService.ReadSnapshotAsync(cancellationToken)
                : await _plcPointService.ReadPointsAsync(liveKeys, cancellationToken, true);
            stopwatch.Stop();
            // The scan time is stamped only after a full read completes, so a failed full read is
            // retried on the next refresh.
            if (fullScan) _lastFullScanAt = DateTimeOffset.Now;
            // Point rows are updated before any status is computed, because the valid count and
            // the diagnostics read PointValues rather than the snapshot.
            UpdatePointValues(snapshot);
            UpdateHeartbeat(snapshot, settings);
            // A snapshot that reports disconnection replaces every merged row with an invalid one
            // and returns before the timing and latency texts are updated. Unlike the exception
            // path, this path sets no back-off.
            if (!snapshot.IsConnected)
            { SetOffline("Modbus 通讯中断", snapshot.Error ?? "全部点位读取失败"); FillInvalidPoints(snapshot.Error ?? "PLC 通讯中断"); UpdateRuntimeViews(settings, snapshot); return; }
            // The link counts as Online only when every row is valid. A stale or never-sampled
            // point drops it to Degraded.
            var valid = PointValues.Count(point => point.IsValid);
            // For example, 14 valid rows out of 15 gives Degraded. A table with no definitions
            // counts as Online, because 0 equals 0.
            PlcConnectionState = valid == PointValues.Count ? ConnectionState.Online : ConnectionState.Degraded;
            PlcStatusText = PlcConnectionState == ConnectionState.Online ? "JMC101 在线" : "JMC101 部分点位异常";
            PlcStatusDetail = snapshot.Error ?? $"站号 {settings.PlcUnitId} · 点表响应正常";
            // Elapsed time covers only the read call itself. The suffix tells the user whether it
            // was a full or a key-point read.
            PlcLatencyText = $"{stopwatch.Elapsed.TotalMilliseconds:F0} ms · {(fullScan ? "全表" : "关键点")}";
            UpdateTiming();
            PlcLastResponseText = snapshot.Timestamp.LocalDateTime.ToString("HH:mm:ss.fff");
            PlcPointSummary = $"{valid} / {PointValues.Count}";
            LastRefreshText = "最后响应 " + PlcLastResponseText;
            ApplyPlcDeviceStatus(PlcConnectionState, PlcStatusDetail);
            UpdateRuntimeViews(settings, snapshot);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { return; }
        catch (Exception exception)
        {
            // Every other failure is reported with its innermost message. That includes a failed
            // connection, a failed settings load and read errors.
            var error = exception.GetBaseException().Message;
            // Unforced refreshes in the next three seconds skip connecting, so a dead link is not
            // probed on every tick.
            _nextReconnectAt = DateTimeOffset.Now.AddSeconds(3);
            SetOffline("PLC 连接失败", error); FillInvalidPoints(error);
            // Derived views can be rebuilt only once settings have loaded at least once.
            if (_currentSettings is not null) UpdateRuntimeViews(_currentSettings, null);
        }
        finally { Interlocked.Exchange(ref _refreshing, 0); }
    }

    /// <summary>
    /// Order matters here. The parameter rows read the PLC state and device cards set earlier, and
    /// diagnostics are computed last from the finished point rows.
    /// </summary>
    private void UpdateRuntimeViews(AppSettings settings, PlcSnapshot? snapshot)
    {
        UpdateProtocolStatus();
        UpdateCommunicationParameters(settings);
        UpdateDiagnostics(snapshot);
    }

    /// <summary>
    /// Tries candidate endpoints one by one and returns the display text of the first that
    /// connects. A driver name containing "ModbusRtu" (any case) takes the serial branch;
    /// everything else is treated as TCP. Each attempt gets its own timeout, clamped to 200..10000
    /// ms and linked to the caller's token. Failures are collected and joined into a single
    /// exception.
    /// </summary>
    private async Task<string> ConnectToPlcAsync(AppSettings settings, CancellationToken cancellationToken)
    {
        if (settings.Plc.Driver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase))
        {
            // Candidates come from the discovery service, given the configured port name and the
            // auto-discover flag. An empty result fails at once.
            var serialPorts = _serialPortDiscovery.GetCandidatePortNames(settings.PlcSerial.PortName, settings.PlcAutoDiscoverPort);
            if (serialPorts.Count == 0) throw new InvalidOperationException("未配置 PLC 串口，并且 Windows 未检测到可用串口。");
            List<string> serialErrors = [];
            foreach (string portName in serialPorts)
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(Math.Clamp(settings.PlcConnectTimeoutMilliseconds, 200, 10000)));
                try
                {
                    PlcStatusText = "正在连接 JMC101";
                    PlcStatusDetail = $"探测 {portName} · {settings.PlcSerial.BaudRate} baud · 站号 {settings.PlcUnitId}";
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
                    await _plcPointService.ConnectAsync(CreateConnectionOptions(settings, 0, portName), linked.Token);
                    // The endpoint text names the port that actually answered, not the configured
                    // one.
                    return FormatPlcEndpoint(settings, portName);
                }
                catch (Exception exception) { serialErrors.Add($"{portName}: {exception.GetBaseException().Message}"); }
            }
            throw new InvalidOperationException("JMC Modbus RTU 串口均未响应。" + string.Join("；", serialErrors));
        }
        // 先用配置端口，失败后顺序探测常见端口，兼容旧 DEMO 501。
        int[] ports = new[] { settings.Plc.Port }.Concat(settings.PlcAutoDiscoverPort ? Enumerable.Range(501, 5) : Array.Empty<int>())
            .Where(port => port is > 0 and <= 65535).Distinct().ToArray();
        List<string> errors = [];
        foreach (int port in ports)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(Math.Clamp(settings.PlcConnectTimeoutMilliseconds, 200, 10000)));
            try
            {
                PlcStatusText = "正在连接 JMC101"; PlcStatusDetail = $"探测 {settings.Plc.Address}:{port} · 站号 {settings.PlcUnitId}";
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
                await _plcPointService.ConnectAsync(CreateConnectionOptions(settings, port), linked.Token);
                return $"{settings.Plc.Address}:{port}";
            }
            catch (Exception exception) { errors.Add($"{port}: {exception.Message}"); }
        }
        throw new InvalidOperationException(settings.Plc.Address + " 的 JMC Modbus 端口均未响应。" + string.Join("；", errors));
    }

    /// <summary>
    /// The unit id is narrowed with a checked cast, so a value outside 0..255 throws
    /// OverflowException. Because that happens inside the connect loops, it is recorded as that
    /// candidate's error. Serial connections pass port 0 and a copy of the serial settings carrying
    /// the discovered port name.
    /// </summary>
    private static PlcConnectionOptions CreateConnectionOptions(AppSettings settings, int port, string? serialPortName = null) =>
        new(settings.Plc.Driver, settings.Plc.Address, port, checked((byte)settings.PlcUnitId),
            settings.PlcConnectTimeoutMilliseconds, settings.PlcReadTimeoutMilliseconds,
            serialPortName is null ? settings.PlcSerial : new SerialChannelSettings(serialPortName, settings.PlcSerial.BaudRate,
                settings.PlcSerial.DataBits, settings.PlcSerial.Parity, settings.PlcSerial.StopBits));

    /// <summary>
    /// TCP endpoints show address:port. Serial endpoints show port, baud and frame, for example
    /// "COM3 · 19200 8-N-1".
    /// </summary>
    private static string FormatPlcEndpoint(AppSettings settings, string? connectedSerialPort = null)
    {
        if (!settings.Plc.Driver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase)) return $"{settings.Plc.Address}:{settings.Plc.Port}";
        string port = connectedSerialPort ?? settings.PlcSerial.PortName;
        return $"{port} · {settings.PlcSerial.BaudRate} {settings.PlcSerial.DataBits}-{ParityShortName(settings.PlcSerial.Parity)}-{StopBitsShortName(settings.PlcSerial.StopBits)}";
    }
    /// <summary>
    /// Any parity other than Even or Odd, including Mark or Space, is shown as N. Any stop-bits
    /// value other than Two, including OnePointFive, is shown as 1.
    /// </summary>
    private static string ParityShortName(string parity) => parity.Equals("Even", StringComparison.OrdinalIgnoreCase) ? "E" : parity.Equals("Odd", StringComparison.OrdinalIgnoreCase) ? "O" : "N";
    private static string StopBitsShortName(string stopBits) => stopBits.Equals("Two", StringComparison.OrdinalIgnoreCase) ? "2" : "1";

    /// <summary>整轮拓扑只枚举一次，避免每个设备输入都重复触发相机枚举。</summary>
    private async Task RefreshDeviceCardsAsync(CancellationToken cancellationToken)
    {
        // The registry is refreshed once per cycle, and all cards are then taken from a single
        // snapshot.
        await _deviceRegistry.RefreshAsync(cancellationToken);
        var snapshot = _deviceRegistry.GetSnapshot();
        for (var index = 0; index < snapshot.Count; index++)
        {
            var device = snapshot[index];
            // The PLC card takes the current endpoint text unless that text is still the
            // placeholder.
            if (device.Kind == DeviceKind.Plc && !string.IsNullOrWhiteSpace(PlcEndpoint) && PlcEndpoint != "--")
                device = device with { Endpoint = PlcEndpoint };
            // Cards are updated in place by index and surplus cards are removed from the end, so
            // the bound list keeps its positions.
            if (index < Devices.Count) Devices[index] = device; else Devices.Add(device);
        }
        while (Devices.Count > snapshot.Count) Devices.RemoveAt(Devices.Count - 1);
        NotifyTopologyChanged();
    }

    /// <summary>
    /// Merges the snapshot into the existing rows, then emits one row per point definition in
    /// definition order. Keys never read are marked not sampled, and rows older than 12 s are
    /// marked stale. For example, a live-key read refreshes only those keys while the other rows
    /// keep their values. With the 10 s full interval on tab 0, they are re-read before the 12 s
    /// limit expires.
    /// </summary>
    private void UpdatePointValues(PlcSnapshot snapshot)
    {
        // The lookup ignores key case, so a snapshot key differing only in case still overwrites
        // the right row.
        var cached = PointValues.ToDictionary(point => point.Definition.Key, StringComparer.OrdinalIgnoreCase);
        foreach (var pair in snapshot.Points) cached[pair.Key] = pair.Value;
        var now = DateTimeOffset.Now;
        var values = _plcPointService.PointDefinitions.Select(definition =>
        {
            if (!cached.TryGetValue(definition.Key, out var cachedValue))
                return new PlcPointValue(definition, null, now, false, "尚未采样");
            // A stale row keeps its old value and UpdatedAt but becomes invalid. It stays stale
            // until a read supplies a newer value.
            if (now - cachedValue.UpdatedAt > TimeSpan.FromSeconds(12))
                return cachedValue with { IsValid = false, Error = "采样已过期" };
            return cachedValue;
        }).ToArray();
        ReplaceCollection(PointValues, values, point => point.Definition.Key);
        PointValuesView.Refresh();
    }

    private void UpdateTiming()
    {
        // The timing texts change only when the service also implements the timing interface;
        // otherwise the placeholders remain. Each text shows a 95th-percentile figure in whole
        // milliseconds.
        if (_plcPointService is not IPlcCommunicationTimingSource source) return;
        var timing = source.GetTiming();
        PlcQueueTimingText = $"等待串口 P95 {timing.QueueWait.P95Milliseconds:F0} ms";
        PlcFrameTimingText = $"单帧 P95 {timing.Frame.P95Milliseconds:F0} ms";
        PlcSelectedTimingText = $"按需读 P95 {timing.SelectedRead.P95Milliseconds:F0} ms";
        PlcFullTimingText = $"全表 P95 {timing.Snapshot.P95Milliseconds:F0} ms";
    }

    /// <summary>
    /// Replaces every row with a null, invalid value carrying the error. Previously read values are
    /// discarded, not kept as stale.
    /// </summary>
    private void FillInvalidPoints(string error)
    {
        var now = DateTimeOffset.Now;
        ReplaceCollection(PointValues,
            _plcPointService.PointDefinitions.Select(definition => new PlcPointValue(definition, null, now, false, error)).ToArray(), point => point.Definition.Key);
        PlcPointSummary = $"0 / {_plcPointService.PointDefinitions.Count}";
        PointValuesView.Refresh();
    }

    /// <summary>
    /// Shows whether the heartbeat point has changed within the configured timeout. When the
    /// service reports its own last-change time, that time is used. Otherwise a change is detected
    /// by comparing against the previous refresh's value and stamping the snapshot time. For
    /// example, with a 3000 ms timeout, a change 2.4 s ago shows normal and one 3.5 s ago shows a
    /// fault. A missing or invalid point leaves the stored state untouched.
    /// </summary>
    private void UpdateHeartbeat(PlcSnapshot snapshot, AppSettings settings)
    {
        if (!snapshot.Points.TryGetValue("PlcHeartbeat", out var value) || !value.IsValid || !TryConvertBool(value.Value, out var heartbeat))
        { PlcHeartbeatText = "心跳点无有效数据"; return; }
        if (_plcPointService is IPlcHeartbeatSource heartbeatSource && heartbeatSource.HeartbeatLastChangedAt is { } changedAt)
        {
            _lastHeartbeatValue = heartbeat;
            _lastHeartbeatChangedAt = changedAt;
        }
        else if (_lastHeartbeatValue != heartbeat)
        { _lastHeartbeatValue = heartbeat; _lastHeartbeatChangedAt = snapshot.Timestamp; }
        var age = DateTimeOffset.Now - _lastHeartbeatChangedAt;
        PlcHeartbeatText = age.TotalMilliseconds <= settings.AbProtocol.PlcHeartbeatTimeoutMilliseconds
            ? $"正常 · {age.TotalSeconds:F1}s 内已翻转" : $"异常 · {age.TotalSeconds:F1}s 未翻转";
    }

    /// <summary>
    /// All three values follow the protocol snapshot's SessionEstablished flag alone.
    /// </summary>
    private void UpdateProtocolStatus()
    {
        var protocol = _abProtocolService.Snapshot;
        AbConnectionState = protocol.SessionEstablished ? ConnectionState.Online : ConnectionState.Degraded;
        AbSessionText = protocol.SessionEstablished ? "对端上位机 B 已连接" : "等待对端上位机 B";
        AbSessionDetail = protocol.SessionEstablished ? "DRAVAVIK-A-B 1.5 · " + FallbackIfBlank(protocol.TestId, "当前无测试任务") : "TCP 服务已监听，等待 session.hello";
    }

    /// <summary>
    /// Rebuilds the parameter table from settings and live state. It reads PlcConnectionState and
    /// the camera and vision cards, so it must run after those are updated. Rows are keyed by
    /// group/name, so an unchanged row at the same position is not replaced.
    /// </summary>
    private void UpdateCommunicationParameters(AppSettings settings)
    {
        var protocol = _abProtocolService.Snapshot;
        var items = new[]
        {
            new CommunicationParameterItem("PLC", "驱动", settings.Plc.Driver, _plcPointService.DriverName,
                PlcConnectionState == ConnectionState.Online ? "生效" : "检查连接"),
            new CommunicationParameterItem("PLC", "物理链路", "本机 RS232 / Modbus RTU", PlcEndpoint,
                PlcConnectionState == ConnectionState.Offline ? "离线" : "已连接"),
            new CommunicationParameterItem("PLC", "串口格式", $"{settings.PlcSerial.PortName} · {settings.PlcSerial.BaudRate} · {settings.PlcSerial.DataBits}-{ParityShortName(settings.PlcSerial.Parity)}-{StopBitsShortName(settings.PlcSerial.StopBits)}",
                PlcEndpoint, "运行时"),
            new CommunicationParameterItem("PLC", "站号 / 轮询", $"站号 {settings.PlcUnitId} · {settings.PlcPollingMilliseconds} ms", $"读超时 {settings.PlcReadTimeoutMilliseconds} ms · 连接超时 {settings.PlcConnectTimeoutMilliseconds} ms", "配置"),
            new CommunicationParameterItem("A/B", "TCP 服务", $"{settings.AbProtocol.ListenAddress}:{settings.AbProtocol.Port}",
                settings.AbProtocol.Enabled ? "已启用" : "已禁用", protocol.SessionEstablished ? "会话在线" : "等待 B"),
            new CommunicationParameterItem("A/B", "协议与心跳", "DRAVAVIK-A-B 1.5",
                $"{settings.AbProtocol.HeartbeatMilliseconds} ms × {settings.AbProtocol.MissedHeartbeatLimit}", "运行时"),
            new CommunicationParameterItem("A/B", "当前业务关联", FallbackIfBlank(protocol.TestId, "无 testId"),
                FallbackIfBlank(protocol.ActiveMotionRequestId, "无 motionRequestId"), protocol.SafetyLocked ? "安全闭锁" : "正常"),
            new CommunicationParameterItem("视觉", "工业相机", settings.Camera.Driver,
                CameraDevice?.Endpoint ?? "--", StateText(CameraDevice?.State)),
            new CommunicationParameterItem("视觉", "VisionMaster", VisionDevice?.Protocol ?? "--", VisionDevice?.Detail ?? "--", StateText(VisionDevice?.State))
        };
        ReplaceCollection(CommunicationParameters, items, item => item.Group + "/" + item.Name);
    }

    /// <summary>
    /// Evaluates a fixed list of rules against the point rows and the protocol snapshot, then
    /// publishes transitions, counts active rules and picks the overall state. Values are read
    /// through GetInt and GetBool, so invalid rows read as 0 or null. While the PLC is down, the
    /// numeric rules can therefore trigger only from the protocol error code.
    /// </summary>
    private void UpdateDiagnostics(PlcSnapshot? snapshot)
    {
        var protocol = _abProtocolService.Snapshot;
        int alarmCode = GetInt("AlarmCode");
        int commandCode = GetInt("LastCommandResult");
        int rawAlarmCode = GetInt("PlcRawAlarmCode");
        bool? emergency = GetBool("EmergencyStop");
        bool? safetyReady = GetBool("SafetyReady");
        bool anyAxisAlarm = (GetBool("YAxisAlarm") == true || GetBool("XAxisAlarm") == true || GetBool("ZAxisAlarm") == true);
        // A heartbeat fault needs a live connection, loaded settings and at least one valid
        // heartbeat sample. For example, with a 3000 ms timeout and no change for 4 s, the rule
        // turns active.
        bool heartbeatFault = _plcPointService.IsConnected && _currentSettings is not null && _lastHeartbeatValue is not null &&
                              DateTimeOffset.Now - _lastHeartbeatChangedAt > TimeSpan.FromMilliseconds(_currentSettings.AbProtocol.PlcHeartbeatTimeoutMilliseconds);
        int invalidPoints = PointValues.Count(point => !point.IsValid);
        // A code counts as present when it appears in the PLC alarm code, the last command result
        // or the protocol error code.
        bool Code(int code) => alarmCode == code || commandCode == code || protocol.ErrorCode == code;
        string NumericEvidence(int code) => $"D457={alarmCode}; D459={commandCode}; AB={protocol.ErrorCode}";
        // Each Rule call fixes one row. In the safety-circuit rule, && binds tighter than ||, so
        // it is active when the link is up and the safety point reads false, or when code 6002
        // appears in any source. The link-lost rule is an exception: it is active when the PLC is
        // not connected.
        var items = new List<DiagnosticItem>
        {
            Rule("LINK-PLC", "PLC", "严重", "PLC 通讯中断", !_plcPointService.IsConnected,
                PlcStatusDetail, "COM 口不存在或被占用、RS232 接线异常、PLC 未上电、站号或串口格式不一致。",
                "先在设备管理器确认 COM 口，再核对 PLC 供电、线缆、19200/8-N-1 与站号。", "修正配置后使用“重新连接 PLC”；不要在诊断页写寄存器。", "COM / RS232 / Modbus RTU"),
            Rule("POINT-READ", "PLC", "警告", "PLC 点位读取不完整", invalidPoints > 0 && _plcPointService.IsConnected,
                $"无效点位 {invalidPoints} / {PointValues.Count}", "个别地址映射错误、寄存器范围不支持或读取帧超时。",
                "在 PLC 点位监视中筛选“当前异常”，查看单点 Error 和地址。", "到系统设置修正点表地址，保存后重新加载。", "39 点位 / point-map"),
            Rule("HEARTBEAT", "PLC", "严重", "PLC 心跳停止", heartbeatFault, PlcHeartbeatText,
                "PLC 程序未运行、通讯卡死或 M82 未按约定每秒翻转。", "确认 M82 在线值和更新时间，检查 PLC RUN 状态与扫描周期。",
                "先停止自动流程并恢复 PLC 心跳，连续稳定后再解除闭锁。", "M82"),
            Rule("RAW-PLC", "PLC/伺服", "严重", "PLC 或伺服原始报警", rawAlarmCode != 0, $"D466={rawAlarmCode}",
                "轴驱动器、限位、编码器、电机或 PLC 程序报告底层故障。", "按设备厂商报警码表查询 D466；同时检查 M59、限位和伺服面板。",
                "排除硬件原因后，在维护模式按受控流程复位；D466 不直接上送为 AB errorCode。", "D466 / M59"),
            Rule("1001", "A/B", "警告", "协议报文错误", Code(1001), NumericEvidence(1001),
                "长度前缀、UTF-8 JSON、messageType 或必填字段不符合协议。", "保存原始报文，核对 4 字节大端长度和 JSON 字段。", "修正 B 报文后使用新的 requestId 重发。", "TCP frame"),
            Rule("1002", "A/B", "警告", "协议版本不支持", Code(1002), NumericEvidence(1002),
                "B 使用的协议版本不是 DRAVAVIK-A-B 1.5。", "检查 session.hello 中 protocol/version。", "双方统一到冻结版本后重新建立会话。", "session.hello"),
            Rule("1003", "A/B", "警告", "会话尚未建立", Code(1003), NumericEvidence(1003),
                "B 未先完成 session.hello，或连接已经重建。", "查看 A/B 会话状态和最近断线时间。", "由 B 重新发送 session.hello，再发送业务命令。", "session.hello"),
            Rule("1004", "A/B", "严重", "testId 业务关联不一致", Code(1004), NumericEvidence(1004),
                "视觉、移动或点测回告使用了不同 testId。", "核对 vision.run、motion.moveSphere 与 test.pointResult 的 testId。", "保持整轮 testId 不变；每条请求使用独立 requestId。", "testId"),
            Rule("2001", "A/B", "警告", "参数或命令无效", Code(2001), NumericEvidence(2001),
                "点位超出 1~20、模式/区间无效或必填字段缺失。", "核对 mode、positionIndex/start/end、channel 和超时范围。", "修正参数并使用新的 requestId 重发。", "请求 payload"),
            Rule("2002", "A/B/PLC", "警告", "当前状态禁止动作", Code(2002), NumericEvidence(2002),
                "维护条件、动作协议或任务状态不满足。", "检查 PLC 返回的状态与动作反馈。", "M64 由 PLC 控制，A 只读；M56 为 Y 到位，不是回零。", "D156 / M64 / M56 / 维护条件"),
            Rule("2003", "A/B", "警告", "动作互斥冲突", Code(2003), NumericEvidence(2003),
                "新的回零、压合、移动或停止请求与正在执行的动作冲突。", "检查业务流程页当前状态和活动 requestId。", "等待当前动作最终响应，或按协议先执行停止，再发新请求。", "state / requestId"),
            Rule("3001", "PLC", "严重", "PLC 通讯或心跳失败", Code(3001), NumericEvidence(3001),
                "RS232/Modbus 中断或 M82 心跳超时。", "检查本页 PLC 链路、心跳和无效点位。", "恢复通讯并观察至少一个稳定心跳周期。", "M82 / RS232"),
            Rule("3002", "PLC", "严重", "PLC 未就绪或轴报警", Code(3002) || anyAxisAlarm, NumericEvidence(3002) + "; 轴报警=" + BoolText(anyAxisAlarm),
                "轴报警或 PLC 状态不满足。", "检查 M70/M71/M72 报警及 D8/D80/D42 使能反馈。", "排除轴报警；M61 是 X 停止命令，不是自动模式。", "M70 / M71 / M72 / D8 / D80 / D42"),
            Rule("3101", "运动", "警告", "回零反馈未确认", Code(3101), NumericEvidence(3101),
                "现场尚未配置独立回零完成反馈，M56 仅代表 Y 轴到达目标位置。", "向 PLC 工程师确认独立回零反馈，不得把 M56 或 M52 当回零状态。", "确认真实回零握手后再启用回零功能。", "独立回零反馈待确认"),
            Rule("3102", "运动", "严重", "回零或移动超时", Code(3102), NumericEvidence(3102),
                "未收到本次运动的有效到位反馈。", "Y 轴检查写入 D156 的编号及 M56 是否由未到位变为到位。", "安全停止后核对 PLC 启动方式、限位和位置参数。", "D156 / M56"),
            Rule("3103", "运动", "严重", "运动限位触发", Code(3103), NumericEvidence(3103),
                "运动方向触发硬限位或软限位。", "检查限位输入、当前位置、目标点位及机械干涉。", "先安全停止，由维护人员解除限位后重新回零。", "限位 / 点位"),
            Rule("3201", "A/B", "严重", "等待 B 点测结果超时", Code(3201), NumericEvidence(3201),
                "A 已到位，但 B 未在规定时间回告 test.pointResult。", "核对 B 测试程序、TCP 会话和 motionRequestId。", "确认已经断电后，由 B 回告失败结果或重新开始任务。", "test.pointResult"),
            Rule("3202", "A/B", "严重", "移动请求或点位不匹配", Code(3202), NumericEvidence(3202),
                "motionRequestId 或 positionIndex 与 A 当前等待点不一致。", "核对 A 到位事件与 B 点测回告。", "使用原 motionRequestId 和实际点位重新回告。", "motionRequestId / positionIndex"),
            Rule("3203", "A/B", "严重", "通道不匹配", Code(3203), NumericEvidence(3203),
                "B 使用的 channel 与 A 的点位通道映射不一致。", "核对 positionIndex 对应 CH01~CH20 映射。", "双方使用同一通道表后重新回告。", "positionIndex / channel"),
            Rule("3204", "A/B", "警告", "B 回告当前点测试失败", Code(3204), NumericEvidence(3204),
                "B 已完成该点测试但结果为失败，A 因此停止顺序任务。", "查看 test.pointResult 的 resultCode、message、positionIndex 和 channel。", "保存失败结果；排除测试侧问题后由 B 重新发起新的移动任务。", "test.pointResult"),
            Rule("3205", "A/B", "警告", "跳过通道参数无效", Code(3205), NumericEvidence(3205),
                "skipChannels 包含未知、重复或不在本次点位区间内的通道。", "核对 CH01~CH20 映射、本次执行区间及跳过列表。", "修正 skipChannels，并使用新的 requestId 重新发起任务。", "skipChannels / channel"),
            Rule("3301", "压合", "严重", "压合未完成", Code(3301), NumericEvidence(3301),
                "PLC 内部压合状态未完成或反馈异常。", "检查 PLC 压合内部信号、M63 及压合完成反馈。", "排除气路/机械问题，确认压合到位后再允许 B 测试。", "M63 / 压合完成反馈"),
            Rule("4001", "视觉", "警告", "视觉执行失败", Code(4001), NumericEvidence(4001),
                "相机采图、VisionMaster 流程或算法结果失败。", "检查相机、VM 状态、方案路径和流程输出。", "修复视觉环境后使用新的 requestId 重试 vision.run。", "相机 / VisionMaster"),
            Rule("4002", "视觉", "警告", "视觉流程不存在或不可调用", Code(4002), NumericEvidence(4002),
                "procedureName 与当前 .sol 方案不一致。", "核对视觉配置中的方案和流程名称。", "在系统设置修正流程名称并重新加载方案。", "procedureName"),
            Rule("4003", "视觉", "警告", "视觉执行超时", Code(4003), NumericEvidence(4003),
                "相机或 VisionMaster 流程在 timeoutMs 内未返回。", "检查 VM 是否卡住、相机触发和流程耗时。", "恢复 VM 后重试，必要时调整全局超时。", "timeoutMs"),
            Rule("6001", "安全", "严重", "急停已触发", emergency == true || Code(6001), "M51=" + BoolText(emergency) + "; " + NumericEvidence(6001),
                "急停按钮、安全继电器或 PLC 急停逻辑处于触发状态。", "现场确认人员和设备安全，检查急停按钮及安全回路。", "解除物理急停并确认 PLC 反馈恢复；上位机不能绕过急停。", "M51"),
            Rule("6002", "安全", "严重", "安全回路未就绪", _plcPointService.IsConnected && safetyReady == false || Code(6002), "M55=" + BoolText(safetyReady) + "; " + NumericEvidence(6002),
                "门禁、气压、限位或其他安全条件未满足。", "检查 M55 对应的安全链及现场输入。", "恢复全部硬件安全条件后，确认 M55=1 再开始动作。", "M55"),
            Rule("7001", "A/B", "严重", "A/B 连接中断并触发闭锁", Code(7001) || protocol.SafetyLockReason == "AB_DISCONNECTED_DURING_POINT_TEST",
                "会话=" + BoolText(protocol.SessionEstablished) + "; 闭锁=" + protocol.SafetyLockReason, "B 在运动或等待点测期间断线，或心跳超时。",
                "检查网络、B 进程、监听端口和当前点位上下文。", "B 重新 hello；确认断电并按协议解除安全闭锁。", "TCP / safety lock"),
            Rule("9001", "上位机 A", "严重", "内部错误", Code(9001), NumericEvidence(9001),
                "未处理异常、配置损坏或运行依赖缺失。", "查看应用日志与异常堆栈，记录 testId/requestId/点位。", "修复根因后重启相关服务并验证完整业务闭环。", "应用日志")
        };
        ReplaceCollection(Diagnostics, items, item => item.Code);
        // Alerts are published before the counts change, so handlers see the new rule objects but
        // the counts from the previous run.
        PublishDiagnosticChanges(items);
        ActiveDiagnosticCount = items.Count(item => item.IsActive);
        bool anySevere = items.Any(item => item.IsActive && item.Severity == "严重");
        // Any active severe rule gives Alarm. Otherwise any active rule gives Degraded, and none
        // gives Online.
        OverallDiagnosticState = anySevere ? ConnectionState.Alarm : ActiveDiagnosticCount > 0 ? ConnectionState.Degraded : ConnectionState.Online;
        DiagnosticSummary = ActiveDiagnosticCount == 0 ? "当前未发现活动故障" : $"发现 {ActiveDiagnosticCount} 项活动异常，优先处理严重项";
        DiagnosticsView.Refresh();
        // Rules are rebuilt on every run, so the old selection is matched to its new object by
        // code. With no prior selection, the first active rule is chosen, falling back to the
        // first rule in the list.
        SelectedDiagnostic = SelectedDiagnostic is null
            ? items.FirstOrDefault(item => item.IsActive) ?? items.FirstOrDefault()
            : Diagnostics.FirstOrDefault(item => item.Code == SelectedDiagnostic.Code) ?? items.FirstOrDefault();
    }

    /// <summary>
    /// A row must first contain the search term (trimmed, ignoring case) in one of its key, name,
    /// address, type, access, value or error fields. It must then belong to the chosen category. An
    /// unknown category accepts every row, and the current-fault category includes both invalid
    /// rows and rows whose values signal an alarm.
    /// </summary>
    private bool FilterPoint(object item)
    {
        if (item is not PlcPointValue point) return false;
        string term = PointSearchText.Trim();
        if (term.Length > 0 && !new[] { point.Definition.Key, point.Definition.DisplayName, point.Definition.SourceAddress ?? string.Empty,
            point.Definition.Address.ToString(), point.Definition.ValueType.ToString(), point.Definition.Access, point.Value?.ToString() ?? string.Empty, point.Error ?? string.Empty }
            .Any(value => value.Contains(term, StringComparison.OrdinalIgnoreCase))) return false;
        return SelectedPointFilter switch
        {
            "安全与报警" => SafetyPointKeys.Contains(point.Definition.Key),
            "运动状态" => MotionPointKeys.Contains(point.Definition.Key),
            "压合状态" => PressPointKeys.Contains(point.Definition.Key),
            "指令点" => point.Definition.Access.Contains('W'),
            "参数" => ParameterPointKeys.Contains(point.Definition.Key),
            "当前异常" => !point.IsValid || IsActiveAlarmPoint(point),
            _ => true
        };
    }

    /// <summary>
    /// Raises true for codes that became active and false for codes that stopped being active, then
    /// stores the current set. For example, previous {LINK-PLC} and now {HEARTBEAT} raises
    /// HEARTBEAT true and LINK-PLC false. On the first run, every active rule is raised.
    /// </summary>
    private void PublishDiagnosticChanges(IReadOnlyList<DiagnosticItem> items)
    {
        var activeNow = items.Where(item => item.IsActive).Select(item => item.Code).ToHashSet(StringComparer.Ordinal);
        foreach (var raised in items.Where(item => item.IsActive && !_activeDiagnosticCodes.Contains(item.Code)))
            DiagnosticAlertChanged?.Invoke(this, new DiagnosticAlertEventArgs(raised, true));
        foreach (var code in _activeDiagnosticCodes.Where(code => !activeNow.Contains(code)).ToArray())
        {
            var cleared = items.FirstOrDefault(candidate => candidate.Code == code);
            if (cleared is not null) DiagnosticAlertChanged?.Invoke(this, new DiagnosticAlertEventArgs(cleared, false));
        }
        _activeDiagnosticCodes.Clear();
        _activeDiagnosticCodes.UnionWith(activeNow);
    }

    /// <summary>
    /// The active-only switch is checked before the search, and the search term is matched against
    /// every text field of the rule, ignoring case.
    /// </summary>
    private bool FilterDiagnostic(object item)
    {
        if (item is not DiagnosticItem diagnostic) return false;
        if (ShowActiveDiagnosticsOnly && !diagnostic.IsActive) return false;
        var term = DiagnosticSearchText.Trim();
        return term.Length == 0 || new[] { diagnostic.Code, diagnostic.Source, diagnostic.Title,
            diagnostic.Evidence, diagnostic.LikelyCause, diagnostic.CheckSteps, diagnostic.RecommendedAction,
            diagnostic.RelatedPoints }.Any(value => value.Contains(term, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Boolean fault keys signal an alarm when true, and the safety-ready key when false. Code keys
    /// signal an alarm when they read non-zero. Values that cannot be converted never count as an
    /// alarm.
    /// </summary>
    private static bool IsActiveAlarmPoint(PlcPointValue point)
    {
        if (point.Definition.Key is "EmergencyStop" or "AxisAlarm" or "YAxisAlarm" or "XAxisAlarm" or "ZAxisAlarm" && TryConvertBool(point.Value, out var fault))
            return fault;
        if (point.Definition.Key == "SafetyReady" && TryConvertBool(point.Value, out var safety)) return !safety;
        return point.Definition.Key is "AlarmCode" or "PlcRawAlarmCode" or "LastCommandResult" && TryConvertInt(point.Value, out var code) && code != 0;
    }
    /// <summary>
    /// Matches the key exactly and uses only the first, valid row. An invalid or missing row gives
    /// null, which the rules treat as unknown rather than false.
    /// </summary>
    private bool? GetBool(string key) => PointValues.FirstOrDefault(item => item.Definition.Key == key) is { IsValid: true } point && TryConvertBool(point.Value, out var result) ? result : null;
    /// <summary>
    /// An invalid or missing row gives 0, so an unreadable code never triggers a numeric rule.
    /// </summary>
    private int GetInt(string key) => PointValues.FirstOrDefault(item => item.Definition.Key == key) is { IsValid: true } point && TryConvertInt(point.Value, out var result) ? result : 0;
    /// <summary>
    /// Convert.ToBoolean(null) returns false without throwing, so null is rejected explicitly.
    /// Numbers convert as non-zero meaning true, while a string such as "1" throws and yields
    /// false.
    /// </summary>
    private static bool TryConvertBool(object? value, out bool result) { try { result = Convert.ToBoolean(value); return value is not null; } catch { result = false; return false; } }
    /// <summary>
    /// Convert.ToInt32(null) returns 0, so null is rejected explicitly. Fractional numbers are
    /// rounded, and values out of range throw and yield false.
    /// </summary>
    private static bool TryConvertInt(object? value, out int result) { try { result = Convert.ToInt32(value); return value is not null; } catch { result = 0; return false; } }
    private static string BoolText(bool? value) => value is null ? "无有效值" : value.Value ? "1" : "0";
    private static string FallbackIfBlank(string value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value;
    /// <summary>
    /// Any state other than Online, Degraded or Alarm, including null when the device is absent, is
    /// shown as offline.
    /// </summary>
    private static string StateText(ConnectionState? state) => state switch { ConnectionState.Online => "在线", ConnectionState.Degraded => "待联调", ConnectionState.Alarm => "报警", _ => "离线" };
    /// <summary>
    /// SeverityOrder is 2 only for the severe label and 1 for everything else. An inactive rule's
    /// evidence is replaced with the not-triggered text.
    /// </summary>
    private static DiagnosticItem Rule(string code, string source, string severity, string title, bool active, string evidence,
        string cause, string check, string action, string relatedPoints) =>
        new(code, source, severity, severity == "严重" ? 2 : 1, title, active, active ? evidence : "当前未触发", cause, check, action, relatedPoints);

    /// <summary>
    /// Syncs target to source by position: a slot is assigned only when its key or value differs,
    /// new items are appended, and extra items are trimmed from the end. For example, [A,B,C]
    /// against [A,B'] replaces index 1 and removes C. Items are never moved, so a reordered source
    /// replaces every slot that changed.
    /// </summary>
    private static void ReplaceCollection<T>(ObservableCollection<T> target, IReadOnlyList<T> source, Func<T, string> key)
    {
        for (var index = 0; index < source.Count; index++)
        {
            if (index >= target.Count) target.Add(source[index]);
            else if (key(target[index]) != key(source[index]) || !EqualityComparer<T>.Default.Equals(target[index], source[index])) target[index] = source[index];
        }
        while (target.Count > source.Count) target.RemoveAt(target.Count - 1);
    }

    /// <summary>
    /// Resets only the status texts and the PLC card; the point rows are left for the caller to
    /// fill.
    /// </summary>
    private void SetOffline(string status, string detail)
    {
        PlcConnectionState = ConnectionState.Offline; PlcStatusText = status; PlcStatusDetail = detail;
        PlcLatencyText = "--"; PlcHeartbeatText = "无法检测"; LastRefreshText = $"离线 · {DateTime.Now:HH:mm:ss}";
        ApplyPlcDeviceStatus(ConnectionState.Offline, detail);
    }

    /// <summary>
    /// Rebuilds the first PLC card from current values and drops whatever the registry put there.
    /// If no PLC card exists, nothing happens and no notification is raised.
    /// </summary>
    private void ApplyPlcDeviceStatus(ConnectionState state, string detail)
    {
        var index = Devices.ToList().FindIndex(device => device.Kind == DeviceKind.Plc);
        if (index < 0) return;
        Devices[index] = new DeviceStatus(DeviceKind.Plc, "JMC101 PLC", _plcPointService.DriverName, PlcEndpoint, state, detail, DateTimeOffset.Now);
        OnPropertyChanged(nameof(PlcDevice));
    }

    private DeviceStatus? FindDevice(DeviceKind kind) => Devices.FirstOrDefault(device => device.Kind == kind);

    /// <summary>
    /// The device properties are computed from Devices, so after the cards are replaced they must
    /// be announced by name for bindings to update.
    /// </summary>
    private void NotifyTopologyChanged()
    {
        OnPropertyChanged(nameof(PlcDevice));
        OnPropertyChanged(nameof(CameraDevice));
        OnPropertyChanged(nameof(VisionDevice));
        OnPropertyChanged(nameof(IntegratingSphereDevice));
    }
}
