/*
 * Backs a manual maintenance screen for a PLC-driven machine with Y (sphere), X and Z motion
 * modules. A dispatcher timer polls the equipment controller and the production-cycle snapshot and
 * mirrors the results into bindable properties. Every status change re-raises the derived
 * permission gates and re-evaluates the commands. Homing, moves, stops, register writes and debug
 * writes re-check those gates when they run, act through the controller or point service, refresh
 * status and append an audit entry. The constructor must build the modules and resolve their
 * definitions before ConfigureDebugItems runs, and InitializeAsync starts polling only after one
 * refresh has completed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Threading;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class ManualControlViewModel : ObservableObject, IAsyncInitializable, IDisposable
{
    private readonly AuthenticatedUser _user;
    private readonly IAuditStore _auditStore;
    private readonly IPlcPointService _plcPointService;
    private readonly IAbEquipmentController _equipmentController;
    private readonly IAbProtocolService _protocolService;
    private readonly IPlcProductionCycleService _productionCycle;
    private readonly ISettingsRepository _settingsRepository;
    /// <summary>
    /// Created locally rather than injected, and used only by SaveDebugConfigurationAsync to load,
    /// save and roll back the JSON point map.
    /// </summary>
    private readonly PlcPointMapRepository _pointMapRepository = new();
    private readonly AbProtocolSettings _settings;
    /// <summary>
    /// One item per point key, compared case-insensitively. GetDebugItem returns the existing item
    /// for a repeated key, so modules, positions and ConditionPoints can share the same instance.
    /// </summary>
    private readonly Dictionary<string, ManualDebugRegisterItem> _debugItems = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds only labels that differ from the point definition's display name, or that belong to
    /// items with no definition (see SaveComputedLabels).
    /// </summary>
    private readonly string _debugLabelsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Dravavik.Supervisor",
        "manual-debug-labels.json");
    /// <summary>
    /// Mutable: a successful SaveDebugConfigurationAsync repoints it to the file it actually wrote,
    /// which may be the local application-data copy.
    /// </summary>
    private string _pointMapPath;
    private readonly DispatcherTimer _statusTimer;
    private MotionModuleMaintenanceItem? _selectedModule;
    private PositionMaintenanceItem? _selectedPosition;
    private bool _maintenanceModeEnabled;
    private bool _plcConnected;
    private bool _safetyReady;
    private bool _emergencyStop;
    private bool _homed;
    private bool _pressed;
    private bool _inPosition;
    private bool _axisAlarm;
    private bool _motionEnabled;
    private bool _heartbeatHealthy;
    private bool _zAxisSafe;
    private bool _machineStarted;
    private bool _xAxisInPosition;
    private bool _zAxisInPosition;
    private int? _xAxisPositionIndex;
    private int? _zAxisPositionIndex;
    private int _homePhase;
    private int? _currentPositionIndex;
    private int _errorCode;
    private int _rawAlarmCode;
    private bool _autoStartProduction;
    private int _completedTrayCount;
    private int _storedTrayCount;
    private int _singleTrayAcknowledgements;
    private bool _batchCompleted;
    private string _errorMessage = string.Empty;
    private string _operationMessage = "请先确认 PLC、安全回路和 A/B 任务状态，再启用维护模式";
    private string _lastStatusText = "尚未刷新";
    private string _targetValueInput = string.Empty;
    private string _heartbeatRawText = "原始电平：尚未读取";
    private string _productionCycleMessage = "等待 PLC 状态";
    /// <summary>
    /// MinValue makes the three-second age check in RefreshStatusAsync pass on the first refresh,
    /// so registers are read even when not forced.
    /// </summary>
    private DateTimeOffset _lastRegisterRefreshAt = DateTimeOffset.MinValue;
    /// <summary>
    /// A 0/1 flag set with Interlocked. A refresh that starts while another is running returns at
    /// once and is not queued, so a command's follow-up refresh can be skipped if a timer refresh
    /// is in flight.
    /// </summary>
    private int _refreshing;
    /// <summary>
    /// Lets Dispose run its body only once even if it is called repeatedly.
    /// </summary>
    private int _disposed;
    /// <summary>
    /// Key of the module whose registers were last read; when the selection changes, a mismatch
    /// here forces a register read.
    /// </summary>
    private string? _lastRegisterModuleKey;

    public bool MachineStarted
    {
        get => _machineStarted;
        private set => SetStatusProperty(ref _machineStarted, value);
    }

    public string HeartbeatRawText
    {
        get => _heartbeatRawText;
        private set => SetProperty(ref _heartbeatRawText, value);
    }

    public ManualControlViewModel(
        AuthenticatedUser user,
        IAuditStore auditStore,
        IApplicationFaultSink faultSink,
        IPlcPointService plcPointService,
        IAbEquipmentController equipmentController,
        IAbProtocolService protocolService,
        IPlcProductionCycleService productionCycle,
        ISettingsRepository settingsRepository,
        AppSettings settings)
    {
        _user = user;
        _auditStore = auditStore;
        _plcPointService = plcPointService;
        _equipmentController = equipmentController;
        _protocolService = protocolService;
        _productionCycle = productionCycle;
        _settingsRepository = settingsRepository;
        _autoStartProduction = productionCycle.AutoStartEnabled;
        _settings = settings.AbProtocol;
        // Relative paths are resolved against the application base directory.
        // SaveDebugConfigurationAsync later checks for that prefix and redirects the save to local
        // application data.
        _pointMapPath = Path.IsPathRooted(settings.PlcPointMapPath)
            ? settings.PlcPointMapPath
            : Path.Combine(AppContext.BaseDirectory, settings.PlcPointMapPath);

        // ToDictionary throws if two configured channels share a PositionIndex. Positions with no
        // configured channel fall back below to CH01…CH20.
        var channelByPosition = settings.AbProtocol.PositionChannels
            .ToDictionary(static item => item.PositionIndex, static item => item.Channel);
        // The sphere module's register names come from 429 + index, so position 1 gets D430 and
        // position 20 gets D449. The sphere passes CurrentPositionIndex as both the target and the
        // current key, so those two debug points become the same item in ConfigureDebugItems.
        MotionModules =
        [
            new MotionModuleMaintenanceItem(
                "sphere",
                "Y 轴 / 积分球",
                "20 个检测点位，与 A/B 协议通道一一对应",
                Enumerable.Range(1, 20).Select(index => new PositionMaintenanceItem(
                    index,
                    channelByPosition.GetValueOrDefault(index, $"CH{index:00}"),
                    null,
                    $"D{429 + index}")),
                nameof(CurrentPositionIndex),
                nameof(CurrentPositionIndex),
                nameof(InPosition),
                MaintenanceMotionAxis.Sphere,
                true,
                5),
            new MotionModuleMaintenanceItem(
                "x-axis",
                "X 轴 / 上下料",
                "上料位同时是 X 轴回零位；另设下料位",
                [
                    new PositionMaintenanceItem(1, "LOAD / HOME", "上料 / 回零位", "D411"),
                    new PositionMaintenanceItem(2, "PRESS", "到压合位", "D355")
                ],
                "XAxisTargetPositionIndex",
                "XAxisCurrentPositionIndex",
                "XAxisInPosition",
                MaintenanceMotionAxis.X,
                true,
                2),
            new MotionModuleMaintenanceItem(
                "z-axis",
                "Z 轴 / 压合",
                "回零位是 X 轴回零前必须满足的机械安全位；另设压合位",
                [
                    new PositionMaintenanceItem(1, "HOME / SAFE", "回零 / 安全位", "D410"),
                    new PositionMaintenanceItem(2, "PRESS", "压合位", "D345")
                ],
                "ZAxisTargetPositionIndex",
                "ZAxisCurrentPositionIndex",
                "ZAxisInPosition",
                MaintenanceMotionAxis.Z,
                true,
                2)
        ];
        // Binds each module to the driver's current point definitions. This must happen before
        // ConfigureDebugItems, which builds labels from TargetDefinition, CurrentDefinition and
        // InPositionDefinition.
        foreach (var module in MotionModules)
        {
            module.ResolveDefinitions(_plcPointService.PointDefinitions);
        }
        ConfigureDebugItems(faultSink);

        // Forces a register read, unlike timer ticks, which read registers only on a module change
        // or after three seconds.
        RefreshStatusCommand = new AsyncRelayCommand(faultSink, "刷新维护状态", () => RefreshStatusAsync(forceRegisters: true));
        HomeCommand = new AsyncRelayCommand(faultSink, "维护回零", HomeAsync, () => CanHome, true);
        PressCommand = new AsyncRelayCommand(faultSink, "维护压合", PressAsync, () => CanPress, true);
        MoveSelectedPointCommand = new AsyncRelayCommand(faultSink, "维护移动到点位", MoveSelectedPointAsync,
            () => CanMove && SelectedPosition is not null, true);
        StopCommand = new AsyncRelayCommand(faultSink, "停止运动", StopAsync, () => CanStop, true);
        // The target write is enabled only when the module's target definition exists and its
        // Access string contains 'W' in either case.
        WriteTargetValueCommand = new AsyncRelayCommand(faultSink, "写入目标寄存器", WriteTargetValueAsync,
            () => CanWriteMaintenanceRegister && (SelectedModule?.TargetDefinition?.Access.Contains('W', StringComparison.OrdinalIgnoreCase) ?? false), true);
        WritePositionValueCommand = new AsyncRelayCommand(faultSink, "写入所选点位位置", WritePositionValueAsync,
            () => CanWriteMaintenanceRegister && (SelectedPosition?.IsWritable ?? false), true);
        SaveDebugLabelsCommand = new AsyncRelayCommand(faultSink, "保存调试点位文字", SaveDebugLabelsAsync);
        StartProductionCommand = new AsyncRelayCommand(faultSink, "启动 PLC 自动生产", StartProductionAsync, () => CanStartProduction);
        // The simulator receives a callback that switches maintenance mode off. The
        // PropertyChanged subscription below also turns it off when the simulator starts running.
        BSimulator = new BFlowSimulatorViewModel(user, productionCycle, equipmentController, settings, faultSink, () => MaintenanceModeEnabled = false);
        BSimulator.PropertyChanged += OnBSimulatorPropertyChanged;

        // Polls at twice the PLC polling interval, clamped to 500–2000 ms. For example, 200 ms
        // gives 400, raised to 500; 600 gives 1200; 1500 gives 3000, capped at 2000.
        _statusTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(Math.Clamp(settings.PlcPollingMilliseconds * 2, 500, 2000))
        };
        _statusTimer.Tick += OnStatusTimerTick;
        // Assigned last because the setter calls NotifyCanExecuteChanged on commands that must
        // already exist. It also selects the module's first position.
        SelectedModule = MotionModules[0];
    }

    public ObservableCollection<MotionModuleMaintenanceItem> MotionModules { get; }

    public ObservableCollection<ManualDebugRegisterItem> ConditionPoints { get; } = [];

    public BFlowSimulatorViewModel BSimulator { get; }

    public bool CanManualControl => _user.Permissions.Contains(Permission.ManualControl);

    public bool CanConfigureProductionStart => _user.Permissions.Contains(Permission.RunAutomatic);

    public bool AutoStartProduction
    {
        get => _autoStartProduction;
        set
        {
            // Users without RunAutomatic cannot change the value. The assignment is ignored
            // without raising PropertyChanged, and the production-cycle service is not touched.
            if (!CanConfigureProductionStart) return;
            if (!SetProperty(ref _autoStartProduction, value)) return;
            _productionCycle.AutoStartEnabled = value;
            OperationMessage = value
                ? "已切换为自动启动：B 连接并确认 D202 后，A 发送一次启动请求"
                : "已切换为手动启动";
        }
    }

    /// <summary>
    /// A stored tray count of null fails the "&gt; 0" pattern. After a start has been sent, a new
    /// start is allowed only once BatchCompleted is true.
    /// </summary>
    public bool CanStartProduction => CanConfigureProductionStart
                                      && _productionCycle.Snapshot.Initialized
                                      && _productionCycle.Snapshot.StoredTrayCount is > 0
                                      && (!_productionCycle.Snapshot.StartSent || _productionCycle.Snapshot.BatchCompleted);

    public string ProductionCycleMessage
    {
        get => _productionCycleMessage;
        private set => SetProperty(ref _productionCycleMessage, value);
    }

    public int CompletedTrayCount
    {
        get => _completedTrayCount;
        private set => SetProperty(ref _completedTrayCount, value);
    }

    public int StoredTrayCount
    {
        get => _storedTrayCount;
        private set => SetProperty(ref _storedTrayCount, value);
    }

    public int SingleTrayAcknowledgements
    {
        get => _singleTrayAcknowledgements;
        private set => SetProperty(ref _singleTrayAcknowledgements, value);
    }

    public bool BatchCompleted
    {
        get => _batchCompleted;
        private set => SetProperty(ref _batchCompleted, value);
    }

    /// <summary>
    /// True while the local simulator runs, or while a protocol session is established with a test
    /// id or any state other than "idle". The null-conditional covers reads made before BSimulator
    /// is assigned in the constructor.
    /// </summary>
    public bool AbTaskActive => (BSimulator?.IsRunning ?? false)
                                || (_protocolService.Snapshot.SessionEstablished
                                    && (!string.IsNullOrWhiteSpace(_protocolService.Snapshot.TestId)
                                        || _protocolService.Snapshot.State != "idle"));

    /// <summary>
    /// The lighter gate for register writes: it does not check heartbeat, safety ready, emergency
    /// stop or axis alarm.
    /// </summary>
    public bool CanWriteMaintenanceRegister => CanManualControl && MaintenanceModeEnabled && PlcConnected && !AbTaskActive;
    /// <summary>
    /// Y-axis point commands use the same lighter gate. As MoveDisabledReason tells the operator,
    /// execution is left to the PLC and A waits for the in-position feedback.
    /// </summary>
    public bool CanSendManualYCommand => CanWriteMaintenanceRegister;

    /// <summary>
    /// The full gate used for X/Z moves and homing. It combines the register-write conditions with
    /// heartbeat, safety ready, no emergency stop and no axis alarm.
    /// </summary>
    public bool CanExecuteMaintenanceAction =>
        CanManualControl
        && MaintenanceModeEnabled
        && PlcConnected
        && HeartbeatHealthy
        && !AbTaskActive
        && SafetyReady
        && !EmergencyStop
        && !AxisAlarm;

    /// <summary>
    /// Also requires that a definition exists for the configured home-reached point, and that this
    /// point is not coil address 56. Homing is disabled if the point is missing or mapped there.
    /// </summary>
    public bool CanHome => CanExecuteMaintenanceAction
        && _plcPointService.PointDefinitions.Any(point => point.Key == _settings.HomeReachedPoint
            && (point.Area != PlcAddressArea.Coil || point.Address != 56));
    /// <summary>
    /// Always false, so PressCommand stays disabled.
    /// </summary>
    public bool CanPress => false;

    /// <summary>
    /// Interlocks differ by axis. Sphere needs only the register-write gate. X also needs
    /// ZAxisSafe. Z may always move to position 1, but moving elsewhere requires X to be in
    /// position at index 1. For example, Z to position 2 while X reports index 2 yields false.
    /// </summary>
    public bool CanMove =>
        (SelectedModule?.SupportsMotion ?? false)
        && SelectedPosition is not null
        && SelectedModule.Axis switch
        {
            MaintenanceMotionAxis.Sphere => CanSendManualYCommand,
            MaintenanceMotionAxis.X => CanExecuteMaintenanceAction && ZAxisSafe,
            MaintenanceMotionAxis.Z => CanExecuteMaintenanceAction
                                       && (SelectedPosition.PositionIndex == 1 || (XAxisInPosition && XAxisPositionIndex == 1)),
            _ => false
        };

    /// <summary>
    /// The checks run in the same order as the gates so the first failing condition is reported.
    /// For the sphere the method returns before the heartbeat, safety and alarm checks because
    /// those do not block Y. The final fallback covers the per-axis interlocks in CanMove.
    /// </summary>
    public string MoveDisabledReason
    {
        get
        {
            if (!CanManualControl) return "无法移动：当前账户没有手动控制权限。";
            if (!MaintenanceModeEnabled) return "无法移动：请先勾选启用维护模式。";
            if (!PlcConnected) return "无法移动：PLC 未连接。";
            if (AbTaskActive) return "无法移动：A/B 自动任务正在占用设备。";
            if (SelectedPosition is null) return "无法移动：请先选择点位。";
            if (SelectedModule?.Axis == MaintenanceMotionAxis.Sphere) return "可写 Y 轴目标点位编号；安全、心跳、互锁和轴报警仅显示，是否执行由 PLC 判断，A 等待到位反馈。";
            if (!HeartbeatHealthy) return "无法移动：M82 尚未确认持续翻转或读取已超时。";
            if (!SafetyReady) return "无法移动：安全就绪 M55=0，不能绕过安全条件。";
            if (EmergencyStop) return "无法移动：急停已触发。";
            if (AxisAlarm) return "无法移动：轴报警。";
            return CanMove ? "移动条件满足，可向 PLC 下发所选点位。" : "无法移动：该轴的防干涉条件未满足。";
        }
    }

    public bool CanStop => CanManualControl && PlcConnected;

    public string PlcChannelText => $"{_plcPointService.DriverName} · 本机 RS232 / Modbus RTU";
    public string AbTaskText => AbTaskActive ? "A/B 自动任务占用中" : "无 A/B 自动任务占用";
    /// <summary>
    /// Precedence: offline, then emergency stop, then axis alarm, then heartbeat, and only then the
    /// safety-ready state.
    /// </summary>
    public string SafetySummary
    {
        get
        {
            if (!PlcConnected) return "PLC 离线";
            if (EmergencyStop) return "急停已触发";
            if (AxisAlarm) return "移动轴报警";
            if (!HeartbeatHealthy) return "PLC 心跳异常";
            return SafetyReady ? "安全条件满足" : "安全回路未就绪";
        }
    }

    public MotionModuleMaintenanceItem? SelectedModule
    {
        get => _selectedModule;
        set
        {
            // Selecting a module resets the position to its first entry. That assignment raises
            // the position-dependent notifications as well.
            if (!SetProperty(ref _selectedModule, value)) return;
            SelectedPosition = value?.Positions.FirstOrDefault();
            OnPropertyChanged(nameof(CanMove));
            OnPropertyChanged(nameof(MoveDisabledReason));
            MoveSelectedPointCommand.NotifyCanExecuteChanged();
            WriteTargetValueCommand.NotifyCanExecuteChanged();
        }
    }

    public PositionMaintenanceItem? SelectedPosition
    {
        get => _selectedPosition;
        set
        {
            if (!SetProperty(ref _selectedPosition, value)) return;
            OnPropertyChanged(nameof(CanMove));
            OnPropertyChanged(nameof(MoveDisabledReason));
            MoveSelectedPointCommand.NotifyCanExecuteChanged();
            WritePositionValueCommand.NotifyCanExecuteChanged();
            WriteTargetValueCommand.NotifyCanExecuteChanged();
        }
    }

    public bool MaintenanceModeEnabled
    {
        get => _maintenanceModeEnabled;
        set
        {
            // Only enabling is checked; disabling always proceeds. On refusal the value is
            // unchanged, but PropertyChanged is still raised so a bound checkbox snaps back.
            if (value && (!CanManualControl || !PlcConnected || AbTaskActive))
            {
                OperationMessage = AbTaskActive
                    ? "A/B 自动任务仍在占用设备，不能进入本地维护模式"
                    : "PLC 未连接或当前账户没有手动控制权限，不能进入维护模式";
                OnPropertyChanged();
                return;
            }

            if (!SetProperty(ref _maintenanceModeEnabled, value)) return;
            OnPropertyChanged(nameof(CanMove));
            OnPropertyChanged(nameof(MoveDisabledReason));
            OperationMessage = value
                ? "维护模式已启用：动作将直接发送 PLC，请确认现场无人且设备安全"
                : "维护模式已关闭";
            // Re-evaluates every command, since all write and motion gates include
            // MaintenanceModeEnabled.
            NotifyCommandStates();
        }
    }

    public bool PlcConnected
    {
        get => _plcConnected;
        private set => SetStatusProperty(ref _plcConnected, value);
    }

    public bool SafetyReady
    {
        get => _safetyReady;
        private set => SetStatusProperty(ref _safetyReady, value);
    }

    public bool EmergencyStop
    {
        get => _emergencyStop;
        private set => SetStatusProperty(ref _emergencyStop, value);
    }

    public bool Homed
    {
        get => _homed;
        private set => SetStatusProperty(ref _homed, value);
    }

    public bool Pressed
    {
        get => _pressed;
        private set => SetStatusProperty(ref _pressed, value);
    }

    public bool InPosition
    {
        get => _inPosition;
        private set => SetStatusProperty(ref _inPosition, value);
    }

    public bool AxisAlarm
    {
        get => _axisAlarm;
        private set => SetStatusProperty(ref _axisAlarm, value);
    }

    public bool MotionEnabled
    {
        get => _motionEnabled;
        private set => SetStatusProperty(ref _motionEnabled, value);
    }

    public bool HeartbeatHealthy
    {
        get => _heartbeatHealthy;
        private set => SetStatusProperty(ref _heartbeatHealthy, value);
    }

    public bool ZAxisSafe
    {
        get => _zAxisSafe;
        private set => SetStatusProperty(ref _zAxisSafe, value);
    }

    public bool XAxisInPosition
    {
        get => _xAxisInPosition;
        private set => SetStatusProperty(ref _xAxisInPosition, value);
    }

    public bool ZAxisInPosition
    {
        get => _zAxisInPosition;
        private set => SetStatusProperty(ref _zAxisInPosition, value);
    }

    public int? XAxisPositionIndex
    {
        get => _xAxisPositionIndex;
        private set => SetProperty(ref _xAxisPositionIndex, value);
    }

    public int? ZAxisPositionIndex
    {
        get => _zAxisPositionIndex;
        private set => SetProperty(ref _zAxisPositionIndex, value);
    }

    public int HomePhase
    {
        get => _homePhase;
        private set => SetProperty(ref _homePhase, value);
    }

    public int? CurrentPositionIndex
    {
        get => _currentPositionIndex;
        private set
        {
            // YResetText depends on this value, so it is re-raised here. Its PlcConnected
            // dependency is raised through SetStatusProperty.
            if (!SetProperty(ref _currentPositionIndex, value)) return;
            OnPropertyChanged(nameof(YResetText));
        }
    }

    /// <summary>
    /// A value of 1 is shown as the reset mark. Any other number is shown as the current value, and
    /// null is shown as no valid data. An offline PLC overrides all three.
    /// </summary>
    public string YResetText => PlcConnected
        ? CurrentPositionIndex is 1
            ? "Y 轴复位标记：PLC 报告值为 1"
            : CurrentPositionIndex is { } position
                ? $"Y 轴复位标记：当前值 {position}，未报告复位"
                : "Y 轴复位标记：目标寄存器无有效数据"
        : "Y 轴复位标记：PLC 离线";

    public int ErrorCode
    {
        get => _errorCode;
        private set => SetProperty(ref _errorCode, value);
    }

    public int RawAlarmCode
    {
        get => _rawAlarmCode;
        private set => SetProperty(ref _rawAlarmCode, value);
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set => SetProperty(ref _errorMessage, value);
    }

    public string OperationMessage
    {
        get => _operationMessage;
        private set => SetProperty(ref _operationMessage, value);
    }

    public string LastStatusText
    {
        get => _lastStatusText;
        private set => SetProperty(ref _lastStatusText, value);
    }

    public string TargetValueInput
    {
        get => _targetValueInput;
        set => SetProperty(ref _targetValueInput, value);
    }

    public AsyncRelayCommand RefreshStatusCommand { get; }
    public AsyncRelayCommand HomeCommand { get; }
    public AsyncRelayCommand PressCommand { get; }
    public AsyncRelayCommand MoveSelectedPointCommand { get; }
    public AsyncRelayCommand StopCommand { get; }
    public AsyncRelayCommand WriteTargetValueCommand { get; }
    public AsyncRelayCommand WritePositionValueCommand { get; }
    public AsyncRelayCommand SaveDebugLabelsCommand { get; }
    public AsyncRelayCommand StartProductionCommand { get; }

    /// <summary>
    /// If the first refresh throws, the exception reaches the caller and the timer is never
    /// started.
    /// </summary>
    public async Task InitializeAsync()
    {
        await RefreshStatusAsync();
        _statusTimer.Start();
    }

    public void Dispose()
    {
        // Interlocked.Exchange makes repeated or concurrent Dispose calls no-ops after the first.
        // Injected services are not disposed here.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        _statusTimer.Stop();
        _statusTimer.Tick -= OnStatusTimerTick;
        BSimulator.PropertyChanged -= OnBSimulatorPropertyChanged;
        BSimulator.Dispose();
    }

    private void OnBSimulatorPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsRunning matters, because it feeds AbTaskActive. A simulator that starts running
        // forces maintenance mode off.
        if (e.PropertyName != nameof(BFlowSimulatorViewModel.IsRunning)) return;
        OnPropertyChanged(nameof(AbTaskActive));
        if (BSimulator.IsRunning && MaintenanceModeEnabled)
        {
            MaintenanceModeEnabled = false;
        }

        NotifyCommandStates();
    }

    /// <summary>
    /// async void event handler. Exceptions are caught so that a failed poll does not escape into
    /// the dispatcher; the next tick simply tries again.
    /// </summary>
    private async void OnStatusTimerTick(object? sender, EventArgs e)
    {
        try
        {
            await RefreshStatusAsync();
        }
        catch
        {
        }
    }

    private async Task RefreshStatusAsync(bool forceRegisters = false)
    {
        if (Interlocked.Exchange(ref _refreshing, 1) == 1) return;
        try
        {
            // Status is applied before the production snapshot and register reads, so the gates
            // and AbTaskActive are current when the later steps run.
            var status = await _equipmentController.GetStatusAsync();
            ApplyStatus(status);
            var cycle = _productionCycle.Snapshot;
            ProductionCycleMessage = cycle.Message;
            CompletedTrayCount = cycle.CompletedTrayCount;
            StoredTrayCount = cycle.StoredTrayCount ?? 0;
            SingleTrayAcknowledgements = cycle.SingleTrayAcknowledgements;
            BatchCompleted = cycle.BatchCompleted;
            OnPropertyChanged(nameof(CanStartProduction));
            StartProductionCommand.NotifyCanExecuteChanged();
            // Captures the selection so that a module change during the awaited read is not
            // recorded as the module that was read.
            var module = SelectedModule;
            // Registers are read when forced, when the module changed, or when at least three
            // seconds have passed. With a 1000 ms timer that is about every third tick.
            if (module is not null
                && (forceRegisters
                    || _lastRegisterModuleKey != module.Key
                    || DateTimeOffset.Now - _lastRegisterRefreshAt >= TimeSpan.FromSeconds(3)))
            {
                await RefreshSelectedModuleRegistersAsync();
                // If the selection changed while reading, the bookkeeping is left alone, so the
                // next refresh reads the newly selected module.
                if (ReferenceEquals(SelectedModule, module))
                {
                    _lastRegisterModuleKey = module.Key;
                    _lastRegisterRefreshAt = DateTimeOffset.Now;
                }
            }
            LastStatusText = $"状态刷新 {DateTime.Now:HH:mm:ss}";
            // Runs after every refresh, so an A/B task that appears during maintenance closes the
            // mode. This assignment replaces the message set by the setter.
            if (AbTaskActive && MaintenanceModeEnabled)
            {
                MaintenanceModeEnabled = false;
                OperationMessage = "检测到 A/B 自动任务，维护模式已自动关闭";
            }
        }
        finally
        {
            // Cleared in finally so that a failed controller call does not block all later
            // refreshes.
            Interlocked.Exchange(ref _refreshing, 0);
        }
    }

    /// <summary>
    /// Each status setter raises gate notifications when its value changes. AbTaskActive,
    /// AbTaskText and SafetySummary are raised explicitly because they read protocol state that has
    /// no setter here.
    /// </summary>
    private void ApplyStatus(AbEquipmentStatus status)
    {
        PlcConnected = status.Connected;
        SafetyReady = status.SafetyReady;
        EmergencyStop = status.EmergencyStop;
        Homed = status.Homed;
        Pressed = status.Pressed;
        InPosition = status.InPosition;
        AxisAlarm = status.AxisAlarm;
        MotionEnabled = status.MotionEnabled;
        HeartbeatHealthy = status.PlcHeartbeatHealthy;
        ZAxisSafe = status.ZAxisSafe;
        XAxisInPosition = status.XAxisInPosition;
        ZAxisInPosition = status.ZAxisInPosition;
        XAxisPositionIndex = status.XAxisPositionIndex;
        ZAxisPositionIndex = status.ZAxisPositionIndex;
        HomePhase = status.HomePhase;
        CurrentPositionIndex = status.PositionIndex;
        ErrorCode = status.ErrorCode;
        RawAlarmCode = status.PlcRawAlarmCode;
        ErrorMessage = status.ErrorMessage;
        OnPropertyChanged(nameof(AbTaskActive));
        OnPropertyChanged(nameof(AbTaskText));
        OnPropertyChanged(nameof(SafetySummary));
        NotifyCommandStates();
    }

    /// <summary>
    /// The gate is re-checked because CanExecute may be stale between polls. If the controller
    /// throws, the completion message and audit entry are skipped and the in-progress message
    /// remains.
    /// </summary>
    private async Task HomeAsync()
    {
        EnsureMaintenanceAllowed("回零");
        OperationMessage = "正在执行安全回零：PLC 必须先确认 Z 轴处于回零安全位，再允许 X 轴回零…";
        await _equipmentController.HomeAsync();
        await RefreshStatusAsync();
        OperationMessage = "安全回零完成：PLC 已确认 Z 轴安全位和 X 轴回零结果";
        await _auditStore.AppendAsync("Manual", "SafeHome", _user.UserName, "独立回零反馈（M56 仅为 Y 轴到位）", CancellationToken.None);
    }

    private async Task PressAsync()
    {
        EnsureMaintenanceAllowed("压合");
        OperationMessage = "正在执行压合并等待 PLC 最终反馈…";
        await _equipmentController.PressAsync();
        await RefreshStatusAsync();
        OperationMessage = "压合完成，PLC 已确认压合到位";
        await _auditStore.AppendAsync("Manual", "Press", _user.UserName, "PLC 内部压合状态（上位机不写入压合指令）", CancellationToken.None);
    }

    /// <summary>
    /// The sphere axis uses the lighter Y gate and other axes use the full gate; SupportsMotion is
    /// checked only after the gate passes. A null position returns silently, and the audit records
    /// axis, position index and channel.
    /// </summary>
    private async Task MoveSelectedPointAsync()
    {
        if (SelectedModule?.Axis == MaintenanceMotionAxis.Sphere)
        {
            EnsureManualYAllowed("移动");
        }
        else
        {
            EnsureMaintenanceAllowed("移动");
        }
        if (SelectedModule?.SupportsMotion != true)
        {
            throw new InvalidOperationException($"{SelectedModule?.DisplayName ?? "当前模组"}尚未配置独立动作握手寄存器，禁止复用积分球控制链路。");
        }
        if (SelectedPosition is null) return;
        OperationMessage = $"正在移动 {SelectedModule.DisplayName} 到 {SelectedPosition.DisplayName}（{SelectedPosition.Channel}）并等待到位…";
        await _equipmentController.MoveAxisAsync(SelectedModule.Axis, SelectedPosition.PositionIndex);
        await RefreshStatusAsync();
        OperationMessage = $"{SelectedModule.DisplayName} 的 {SelectedPosition.DisplayName} 已到位，本次 PLC 到位反馈已确认";
        await _auditStore.AppendAsync("Manual", "Move", _user.UserName,
            $"Axis={SelectedModule.Axis};Position={SelectedPosition.PositionIndex};Channel={SelectedPosition.Channel}", CancellationToken.None);
    }

    private async Task RefreshSelectedModuleRegistersAsync()
    {
        var module = SelectedModule;
        if (module is null) return;
        // Collects the keys of the module's debug points and the condition points. Items without
        // definitions are dropped, and keys are deduplicated case-insensitively so one batch read
        // covers them all.
        var keys = module.DebugPoints.Concat(ConditionPoints)
            .Select(static item => item.Definition?.Key)
            .Where(static key => key is not null)
            .Select(static key => key!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        var snapshot = await _plcPointService.ReadPointsAsync(keys, default, true);
        if (module.TargetDefinition is not null
            && snapshot.Points.TryGetValue(module.TargetDefinition.Key, out var target))
        {
            module.SetTargetValue(target);
        }
        if (module.CurrentDefinition is not null
            && snapshot.Points.TryGetValue(module.CurrentDefinition.Key, out var current))
        {
            module.SetCurrentValue(current);
        }
        if (module.InPositionDefinition is not null
            && snapshot.Points.TryGetValue(module.InPositionDefinition.Key, out var inPosition))
        {
            module.SetInPositionValue(inPosition);
        }
        // Distinct compares item references, so an item that appears both in the module list and
        // in ConditionPoints is updated once.
        foreach (var debugPoint in module.DebugPoints.Concat(ConditionPoints).Distinct().Where(static item => !ReferenceEquals(item.Definition, null)))
        {
            debugPoint.ApplyValue(snapshot.Points.GetValueOrDefault(debugPoint.Definition!.Key));
        }
        // These computed items exist because ConfigureDebugItems always adds them to
        // ConditionPoints. Their values come from the snapshot connection and view-model state,
        // not from PLC points.
        _debugItems["ui.plcConnected"].ApplyComputed(snapshot.IsConnected);
        _debugItems["ui.heartbeatHealthy"].ApplyComputed(HeartbeatHealthy);
        _debugItems["ui.abTaskActive"].ApplyComputed(AbTaskActive);
        // True only when connected and the MachineStarted point is present, valid and converts to
        // true; any missing piece yields false.
        MachineStarted = snapshot.IsConnected
                         && snapshot.Points.TryGetValue("MachineStarted", out var machineStarted)
                         && machineStarted.IsValid
                         && Convert.ToBoolean(machineStarted.Value);
        HeartbeatRawText = snapshot.IsConnected
                           && snapshot.Points.TryGetValue("PlcHeartbeat", out var heartbeat)
                           && heartbeat.IsValid
            ? $"原始电平：{(Convert.ToBoolean(heartbeat.Value) ? 1 : 0)}"
            : "原始电平：无有效数据";
        foreach (var position in module.Positions)
        {
            var value = snapshot.Points.GetValueOrDefault(position.RegisterKey ?? string.Empty);
            // While disconnected, a position keeps its last value but is marked invalid with an
            // offline error instead of being cleared; a missing value stays null.
            position.ApplyValue(snapshot.IsConnected ? value : value is null ? null : value with
            {
                IsValid = false,
                Error = "PLC 离线"
            });
        }
        // The module is marked as read only when both the point snapshot and the last equipment
        // status report a connection.
        module.UpdateReadStatus(snapshot.IsConnected && PlcConnected);
    }

    private async Task StopAsync()
    {
        // Stop needs only permission and a connection. It works outside maintenance mode and while
        // an A/B task is active.
        if (!CanStop) throw new InvalidOperationException("PLC 未连接，无法发送停止请求。");
        OperationMessage = "正在请求 PLC 停止运动…";
        await _equipmentController.StopAsync();
        await RefreshStatusAsync();
        OperationMessage = "PLC 已确认运动停止";
        await _auditStore.AppendAsync("Manual", "Stop", _user.UserName, "PLC M75", CancellationToken.None);
    }

    private async Task WriteTargetValueAsync()
    {
        EnsureMaintenanceRegisterWriteAllowed("写入目标寄存器");
        var module = SelectedModule;
        if (module?.TargetDefinition is null)
        {
            throw new InvalidOperationException("当前模组没有配置可写目标寄存器。");
        }

        if (!module.TargetDefinition.Access.Contains('W', StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"{module.TargetDefinition.SourceAddress ?? module.TargetDefinition.Key} 是只读点，禁止写入。");
        }

        // int.TryParse rejects blanks and fractions such as "3.5" before anything is sent.
        if (!int.TryParse(TargetValueInput, out var value))
        {
            throw new InvalidOperationException("目标寄存器值必须是整数。");
        }

        // For the sphere, a target write goes through MoveAxisAsync, which waits for in-position
        // feedback, instead of a raw register write; the audit tags it as D156.
        if (module.Axis == MaintenanceMotionAxis.Sphere)
        {
            await _equipmentController.MoveAxisAsync(MaintenanceMotionAxis.Sphere, value);
            await RefreshStatusAsync();
            OperationMessage = $"Y 轴点位 {value} 已收到本次到位反馈。";
            await _auditStore.AppendAsync("Manual", "MoveByD156", _user.UserName, $"D156={value}", CancellationToken.None);
            return;
        }

        // Other axes get a raw write followed by a read-back. The read-back updates both the
        // module and its target debug item, so the UI shows what the PLC stored rather than what
        // was typed.
        await _plcPointService.WriteAsync(module.TargetDefinition.Key, value);
        var target = await _plcPointService.ReadPointAsync(module.TargetDefinition);
        module.SetTargetValue(target);
        module.TargetDebugPoint?.ApplyValue(target);
        await RefreshStatusAsync();
        OperationMessage = $"已写入 {module.TargetDefinition.SourceAddress} = {value}";
        await _auditStore.AppendAsync("Manual", "WriteTargetRegister", _user.UserName, $"{module.TargetDefinition.SourceAddress}={value}", CancellationToken.None);
    }

    /// <summary>
    /// Unlike the other actions, this one does not refresh status afterwards. Only the position and
    /// its debug item are updated from the read-back.
    /// </summary>
    private async Task WritePositionValueAsync()
    {
        EnsureMaintenanceRegisterWriteAllowed("写入点位位置");
        var position = SelectedPosition ?? throw new InvalidOperationException("请先选择点位。");
        if (position.RegisterDefinition is null)
        {
            throw new InvalidOperationException("该点位位置寄存器尚未确认。");
        }
        if (!position.IsWritable)
        {
            throw new InvalidOperationException($"{position.RegisterAddress} 是 PLC 只读反馈，不能写入。");
        }
        if (!int.TryParse(position.EditValue, out var value))
        {
            throw new InvalidOperationException("位置值必须是 32 位整数。");
        }

        await _plcPointService.WriteAsync(position.RegisterDefinition.Key, value);
        var stored = await _plcPointService.ReadPointAsync(position.RegisterDefinition);
        position.ApplyValue(stored);
        position.DebugPoint?.ApplyValue(stored);
        OperationMessage = $"已写入 {position.RegisterAddress}={value}；读回 {position.ValueText}";
        await _auditStore.AppendAsync("Manual", "WritePosition", _user.UserName, $"{position.RegisterAddress}={value}", CancellationToken.None);
    }
    /// <summary>
    /// Guards like these repeat the CanExecute logic at run time and throw with a message that
    /// lists the conditions to check.
    /// </summary>
    private void EnsureMaintenanceAllowed(string action)
    {
        if (!CanExecuteMaintenanceAction)
        {
            throw new InvalidOperationException($"当前不允许执行{action}：请确认维护模式、PLC 连接、安全回路、急停、轴报警和 A/B 任务状态。");
        }
    }

    private void EnsureManualYAllowed(string action)
    {
        if (!CanSendManualYCommand)
        {
            throw new InvalidOperationException($"当前不允许执行{action}：请确认手动控制权限、维护模式、PLC 连接和 A/B 任务状态。");
        }
    }

    private void EnsureMaintenanceRegisterWriteAllowed(string action)
    {
        if (!CanWriteMaintenanceRegister)
        {
            throw new InvalidOperationException($"当前不允许执行{action}：请确认手动控制权限、维护模式、PLC 连接和 A/B 任务状态。");
        }
    }

    /// <summary>
    /// When any status bool changes, every derived gate, both summary texts and all command states
    /// are re-raised, because each of them reads several of these flags.
    /// </summary>
    private void SetStatusProperty(ref bool storage, bool value, [CallerMemberName] string propertyName = "")
    {
        if (!SetProperty(ref storage, value, propertyName)) return;
        OnPropertyChanged(nameof(CanExecuteMaintenanceAction));
        OnPropertyChanged(nameof(CanHome));
        OnPropertyChanged(nameof(CanPress));
        OnPropertyChanged(nameof(CanMove));
        OnPropertyChanged(nameof(MoveDisabledReason));
        OnPropertyChanged(nameof(CanStop));
        OnPropertyChanged(nameof(SafetySummary));
        OnPropertyChanged(nameof(YResetText));
        NotifyCommandStates();
    }

    /// <summary>
    /// Includes each debug item's write command, since those share the CanWriteMaintenanceRegister
    /// gate. StartProductionCommand is notified from RefreshStatusAsync instead.
    /// </summary>
    private void NotifyCommandStates()
    {
        HomeCommand.NotifyCanExecuteChanged();
        PressCommand.NotifyCanExecuteChanged();
        MoveSelectedPointCommand.NotifyCanExecuteChanged();
        WriteTargetValueCommand.NotifyCanExecuteChanged();
        WritePositionValueCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
        foreach (var item in _debugItems.Values)
        {
            item.WriteCommand.NotifyCanExecuteChanged();
        }
    }

    private void ConfigureDebugItems(IApplicationFaultSink faultSink)
    {
        Dictionary<string, string> savedLabels;
        try
        {
            // A missing file or a JSON null gives an empty set. IO, access and JSON errors are
            // reported in OperationMessage and leave the saved labels empty instead of failing
            // construction.
            savedLabels = File.Exists(_debugLabelsPath)
                ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_debugLabelsPath))
                  ?? []
                : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            savedLabels = [];
            OperationMessage = $"调试点位文字配置读取失败：{ex.Message}";
        }

        // Matches a definition by key or by source address, case-insensitively. The label comes
        // from the first of these that exists: a non-blank saved label, then the definition's
        // display name, then the fallback. The final argument is false only for
        // MachineStartRequest and MachineStarted.
        ManualDebugRegisterItem GetDebugItem(string key, string label)
        {
            if (_debugItems.TryGetValue(key, out var existing)) return existing;
            var definition = _plcPointService.PointDefinitions.FirstOrDefault(point =>
                point.Key.Equals(key, StringComparison.OrdinalIgnoreCase)
                || string.Equals(point.SourceAddress, key, StringComparison.OrdinalIgnoreCase));
            var item = new ManualDebugRegisterItem(
                key,
                savedLabels.TryGetValue(key, out var savedLabel) && !string.IsNullOrWhiteSpace(savedLabel)
                    ? savedLabel
                    : definition?.DisplayName ?? label,
                definition,
                faultSink,
                WriteDebugPointAsync,
                SaveDebugPointAsync,
                () => CanWriteMaintenanceRegister,
                key is not ("MachineStartRequest" or "MachineStarted"));
            _debugItems.Add(key, item);
            return item;
        }

        foreach (var module in MotionModules)
        {
            // Module debug items must be created after ResolveDefinitions, since the fallback
            // labels include the resolved source addresses.
            module.TargetDebugPoint = GetDebugItem(module.TargetPointKey,
                module.Axis == MaintenanceMotionAxis.Sphere
                    ? "Y 目标/复位标记 D156（1=复位）"
                    : $"{module.DisplayName}目标指令 {module.TargetDefinition?.SourceAddress}");
            module.CurrentDebugPoint = GetDebugItem(module.CurrentPointKey,
                $"{module.DisplayName}当前点位 {module.CurrentDefinition?.SourceAddress}");
            module.InPositionDebugPoint = GetDebugItem(module.InPositionPointKey,
                $"{module.DisplayName}到位反馈 {module.InPositionDefinition?.SourceAddress}");
            // For the sphere, the target and current keys are equal, so GetDebugItem returns one
            // item; Distinct keeps it from being added twice.
            foreach (var debugPoint in new[] { module.TargetDebugPoint, module.CurrentDebugPoint, module.InPositionDebugPoint }.Distinct())
            {
                module.DebugPoints.Add(debugPoint);
            }

            foreach (var position in module.Positions)
            {
                // Positions without a register key get a synthetic key; for example, module
                // "x-axis" position 2 becomes "ui.x-axis.position2", and its label notes that the
                // register is pending.
                var key = position.RegisterKey ?? $"ui.{module.Key}.position{position.PositionIndex}";
                var debugPoint = GetDebugItem(key, position.RegisterKey is null ? $"{position.DisplayName}（寄存器待确认）" : position.DisplayName);
                position.SetDebugPoint(debugPoint);
                if (!module.DebugPoints.Contains(debugPoint)) module.DebugPoints.Add(debugPoint);
            }
        }

        // The array order is the display order of ConditionPoints. A key already created for a
        // module reuses that same item.
        foreach (var (key, label) in new[]
        {
            ("ui.plcConnected", "PLC 连接"),
            ("SafetyReady", "安全就绪 M55"),
            ("PlcHeartbeat", "M82 原始心跳电平"),
            ("ui.heartbeatHealthy", "M82 翻转健康状态"),
            ("InPosition", "Y 轴到位 M56"),
            ("Pressed", "已压合 D456"),
            ("MotionEnabled", "Y 轴互锁状态 M64"),
            ("MachineStartRequest", "M50 PLC 上电自动初始化"),
            ("MachineStarted", "M65 PLC 初始化完成"),
            ("ProductionStartRequest", "M189 自动生产启动请求"),
            ("UnloadRequest", "M77 当前料盘下料请求"),
            ("SingleTrayCompleted", "D200 单盘完成（A 清 0）"),
            ("CompletedTrayCount", "D201 已完成盘数（3 时 A 清 0）"),
            ("XAxisCurrentPositionIndex", "X 当前点 D469"),
            ("ZAxisCurrentPositionIndex", "Z 当前点 D471"),
            ("CurrentPositionIndex", "Y 目标/复位标记 D156（1=复位）"),
            ("ui.abTaskActive", "A/B 自动任务占用"),
            ("YAxisAlarm", "Y 轴报警 M70"),
            ("XAxisAlarm", "X 轴报警 M71"),
            ("ZAxisAlarm", "Z 轴报警 M72"),
            ("AlarmCode", "AB 主错误码 D457"),
            ("PlcRawAlarmCode", "PLC 原始码 D466")
        })
        {
            ConditionPoints.Add(GetDebugItem(key, label));
        }
    }

    private async Task WriteDebugPointAsync(ManualDebugRegisterItem item)
    {
        EnsureMaintenanceRegisterWriteAllowed("调试写入");
        var definition = item.Definition ?? throw new InvalidOperationException("该状态没有 PLC 地址，无法写入。");

        // Blocks a write while the address field holds an unsaved edit, so the value cannot go to
        // the old address that is still in the definition.
        if (!string.Equals(item.AddressInput.Trim(), definition.SourceAddress, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("PLC 点号尚未保存，请先保存名称与点号，再写入新地址的值。");
        }

        // Only coils and holding registers can be written; input areas are refused before any
        // value is parsed.
        if (definition.Area is not (PlcAddressArea.Coil or PlcAddressArea.HoldingRegister))
        {
            throw new InvalidOperationException($"{item.RegisterInfo} 不支持 Modbus 写入。");
        }
        if (_plcPointService is not IPlcDebugWriter debugWriter)
        {
            throw new InvalidOperationException("当前 PLC 驱动没有实现调试写入。");
        }

        object value;
        if (definition.ValueType == PlcValueType.Boolean)
        {
            // Boolean points accept "1", "0" or any text that bool.TryParse accepts, such as
            // "true" or "False". Everything else throws.
            value = item.EditValue.Trim() switch
            {
                "1" => true,
                "0" => false,
                var text when bool.TryParse(text, out var boolValue) => boolValue,
                _ => throw new InvalidOperationException("M 点只能输入 1、0、True 或 False。")
            };
        }
        else
        {
            if (!int.TryParse(item.EditValue, out var intValue))
            {
                throw new InvalidOperationException("D 点必须输入 32 位整数。");
            }
            value = intValue;
        }

        // The production-start and unload points are not written raw. Only true is allowed, and
        // the write goes through the production-cycle service; the start also requires
        // CanStartProduction. Every other point goes to the debug writer.
        if (definition.Key == _settings.ProductionStartRequestPoint)
        {
            if (value is not true) throw new InvalidOperationException("M189 由 PLC 自复位，A 只写 1。");
            if (!CanStartProduction) throw new InvalidOperationException("当前账户没有自动生产启动权限或启动条件未满足。");
            await _productionCycle.StartAsync();
        }
        else if (definition.Key == _settings.UnloadRequestPoint)
        {
            if (value is not true) throw new InvalidOperationException("M77 由 PLC 自复位，A 只写 1。");
            await _productionCycle.RequestUnloadAsync();
        }
        else
        {
            await debugWriter.WriteDebugAsync(definition.Key, value);
        }
        await _auditStore.AppendAsync(
            "Manual",
            "DebugWrite",
            _user.UserName,
            $"{definition.SourceAddress ?? definition.Key}={value}; Label={item.Label}",
            CancellationToken.None);
        // The audit entry is written before the read-back. The refresh runs last so the status
        // gates reflect the write.
        var stored = await _plcPointService.ReadPointAsync(definition);
        item.ApplyValue(stored);
        OperationMessage = $"调试写入 {definition.SourceAddress ?? definition.Key}={value}；PLC 读回 {item.CurrentValue}";
        await RefreshStatusAsync();
    }

    private Task SaveDebugLabelsAsync() => SaveDebugConfigurationAsync(selected: null);

    private Task SaveDebugPointAsync(ManualDebugRegisterItem item) => SaveDebugConfigurationAsync(item);

    private async Task SaveDebugConfigurationAsync(ManualDebugRegisterItem? selected)
    {
        // Configuration changes are refused while a start has been sent and the batch is not yet
        // completed, as well as during an A/B task or without manual-control permission.
        if (!CanManualControl || AbTaskActive || (_productionCycle.Snapshot.StartSent && !_productionCycle.Snapshot.BatchCompleted))
        {
            throw new InvalidOperationException("自动生产或 A/B 任务运行期间不能更改 PLC 点位配置。");
        }

        if (_plcPointService is not IPlcPointMapUpdater dynamicUpdater)
        {
            throw new InvalidOperationException("当前 PLC 驱动不支持运行时更新点位配置。");
        }
        // Computed items have no PLC point, so saving one only persists display labels and leaves
        // the point map untouched.
        if (selected is not null && selected.Definition is null)
        {
            SaveComputedLabels();
            OperationMessage = "显示文字已保存。";
            return;
        }

        var points = await _pointMapRepository.LoadAsync(_pointMapPath);
        if (points.Count == 0) throw new InvalidOperationException($"PLC 点表为空：{_pointMapPath}");
        // With no selection, every point that has a debug item is rebuilt from that item's label
        // and address; with a selection, only the matching key is. The new address must resolve to
        // the same area, value type and data order. For example, a holding-register point
        // re-entered as "M67" resolves to a coil and is rejected.
        var edited = points.Select(point =>
        {
            if (selected is not null && !point.Key.Equals(selected.Key, StringComparison.OrdinalIgnoreCase)) return point;
            if (!_debugItems.TryGetValue(point.Key, out var debugItem)) return point;
            if (string.IsNullOrWhiteSpace(debugItem.Label)) throw new InvalidOperationException($"{point.Key} 的功能名字不能为空。");
            if (!PlcAddressResolver.TryResolve(debugItem.AddressInput, out var resolved))
            {
                throw new InvalidOperationException($"{debugItem.Label} 的地址无效：{debugItem.AddressInput}。请输入 D410、M67 这样的 PLC 点号。");
            }
            if (resolved.Area != point.Area || resolved.ValueType != point.ValueType || resolved.DataOrder != point.DataOrder)
            {
                throw new InvalidOperationException($"{debugItem.Label} 的地址类型必须与原点一致（{point.Area}/{point.ValueType}）。");
            }

            return point with
            {
                DisplayName = debugItem.Label.Trim(),
                SourceAddress = resolved.SourceAddress,
                Address = resolved.Address
            };
        }).ToArray();
        // The whole edited map is validated against the settings before anything is written, and
        // at most the first three errors are shown.
        var errors = PlcPointMapContract.Validate(edited, _settings);
        if (errors.Count > 0) throw new InvalidOperationException($"点位配置未保存：{string.Join("；", errors.Take(3))}");

        var writablePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DRAVAVIK", "Supervisor", "plc-point-map.json");
        // A map located under the application base directory is never overwritten; the edited copy
        // goes to a fixed file in local application data instead.
        var savePath = _pointMapPath.StartsWith(AppContext.BaseDirectory, StringComparison.OrdinalIgnoreCase)
            ? writablePath
            : _pointMapPath;
        // Keeps the current contents of the save target for rollback. When the target differs from
        // the loaded map, it is read separately and may be empty.
        var oldPoints = savePath.Equals(_pointMapPath, StringComparison.OrdinalIgnoreCase)
            ? points
            : await _pointMapRepository.LoadAsync(savePath);
        await _pointMapRepository.SaveAsync(savePath, edited);
        // The file is written first; then the driver is updated and the settings are pointed at
        // the new path. If either step fails, the old file is restored, or the new one is deleted
        // when there was none, the driver gets the loaded points back, and the exception is
        // rethrown.
        try
        {
            await dynamicUpdater.UpdatePointDefinitionsAsync(edited);
            var settings = await _settingsRepository.LoadAsync();
            settings.PlcPointMapPath = savePath;
            await _settingsRepository.SaveAsync(settings);
            _pointMapPath = savePath;
        }
        catch
        {
            if (oldPoints.Count > 0)
            {
                await _pointMapRepository.SaveAsync(savePath, oldPoints);
            }
            else if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }

            await dynamicUpdater.UpdatePointDefinitionsAsync(points);
            throw;
        }

        // The saved definitions are pushed into the affected debug items, and the modules are
        // re-resolved against the driver's updated definitions.
        foreach (var definition in edited)
        {
            if (selected is not null && !definition.Key.Equals(selected.Key, StringComparison.OrdinalIgnoreCase)) continue;
            if (_debugItems.TryGetValue(definition.Key, out var item))
            {
                item.ApplyDefinition(definition);
            }
        }

        foreach (var module in MotionModules)
        {
            module.ResolveDefinitions(_plcPointService.PointDefinitions);
        }

        SaveComputedLabels();
        await _auditStore.AppendAsync("Manual", "SavePointConfiguration", _user.UserName,
            selected is null
                ? $"{edited.Length} points; path={_pointMapPath}"
                : $"{selected.Key}={selected.AddressInput}; Name={selected.Label}",
            CancellationToken.None);
        OperationMessage = selected is null
            ? "功能名称和寄存器地址已保存并在当前连接生效；写入值请逐项点击写入。"
            : $"{selected.Label} 已保存到 {selected.AddressInput}，后续读写按新点号执行。";
        await RefreshStatusAsync();
    }

    private void SaveComputedLabels()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_debugLabelsPath)!);
        // Persists only labels for items with no definition or labels that differ from the
        // definition's display name. The ordinal comparison means even a change of case is kept.
        var labels = _debugItems
            .Where(pair => pair.Value.Definition is null
                           || !string.Equals(pair.Value.Label, pair.Value.Definition.DisplayName, StringComparison.Ordinal))
            .ToDictionary(pair => pair.Key, pair => pair.Value.Label);
        File.WriteAllText(_debugLabelsPath, JsonSerializer.Serialize(labels, new JsonSerializerOptions { WriteIndented = true }));
    }

    private async Task StartProductionAsync()
    {
        // Checks only permission; the initialized, tray-count and batch conditions are enforced
        // through the command's CanStartProduction gate.
        if (!CanConfigureProductionStart) throw new InvalidOperationException("当前账户没有自动生产启动权限。");
        await _productionCycle.StartAsync();
        await _auditStore.AppendAsync("Production", "StartM189", _user.UserName, "M65=1; M189=1; PLC 自复位", CancellationToken.None);
        await RefreshStatusAsync();
    }
}
