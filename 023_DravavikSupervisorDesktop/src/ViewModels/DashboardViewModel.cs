/*
 * Mirrors the production orchestrator's workflow snapshots into bindable machine state, step,
 * progress and alarm properties. It exposes six asynchronous commands whose availability depends
 * on that state, the orchestrator's mode and the signed-in user's permissions, and it polls the
 * device registry once a second. Each snapshot, whether read in the constructor or pushed through
 * SnapshotChanged, goes through ApplyWorkflowSnapshot, which ends by asking every command to
 * re-query whether it can execute. Command handlers call the orchestrator first and then append an
 * audit record. Simulation mode swaps in fixed demo figures for the task, counters and preview
 * texts, and Dispose stops the timer and detaches from the orchestrator event.
 */
using System.Collections.ObjectModel;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using System.Windows.Threading;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class DashboardViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The signed-in user whose Permissions gate the commands and diagnostics and whose UserName
    /// goes into every audit record written here.
    /// </summary>
    private readonly AuthenticatedUser _user;
    private readonly IDeviceRegistry _deviceRegistry;
    private readonly IAuditStore _auditStore;
    private readonly IProductionOrchestrator _orchestrator;
    /// <summary>
    /// Ticks on the dispatcher thread it was created on. Each tick advances the simulated cycle
    /// time and refreshes the device list.
    /// </summary>
    private readonly DispatcherTimer _timer;
    private MachineState _machineState;
    /// <summary>
    /// Replaced in the constructor by the first snapshot's CurrentStep.
    /// </summary>
    private string _currentStep = "等待生产任务";
    private int _progress;
    private bool _isAlarmActive;
    private string _alarmMessage = string.Empty;
    private double _cycleSeconds;
    private int _frameNumber;
    /// <summary>
    /// Re-entrancy flag for RefreshDevicesAsync, swapped with Interlocked: 1 while a refresh is in
    /// flight, 0 otherwise.
    /// </summary>
    private int _refreshingDevices;

    public DashboardViewModel(
        AuthenticatedUser user,
        IDeviceRegistry deviceRegistry,
        IAuditStore auditStore,
        IProductionOrchestrator orchestrator,
        IApplicationFaultSink faultSink)
    {
        _user = user;
        _deviceRegistry = deviceRegistry;
        _auditStore = auditStore;
        _orchestrator = orchestrator;
        // The first list comes from the registry's current snapshot without a refresh, sorted the
        // same way later refreshes keep it.
        Devices = new ObservableCollection<DeviceStatus>(OrderDevices(_deviceRegistry.GetSnapshot()));
        CurrentTask = _orchestrator.IsSimulation ? new ProductionTask(
        "PO-20260818-0247", "NK-14P-A03", "TRAY-240818-018", "14P-A03 / V2.4", 30, 18, "视觉定位", TestResult.Pass) : new ProductionTask(
        "—", "—", "—", "未加载", 0, 0, "等待远岚上位机 B", TestResult.Pass);
        CycleSeconds = _orchestrator.IsSimulation ? 18.6 : 0;
        FrameNumber = _orchestrator.IsSimulation ? 18421 : 0;

        // The commands must exist before ApplyWorkflowSnapshot runs below, because it and the
        // MachineState setter call UpdateCommands, which touches every command.
        StartCommand = new AsyncRelayCommand(
            faultSink,
            "启动自动流程",
            StartAsync,
            CanStart,
            ownsExecution: true);
        PauseCommand = new AsyncRelayCommand(
            faultSink,
            "暂停自动流程",
            PauseAsync,
            CanPause,
            ownsExecution: true);
        StopCommand = new AsyncRelayCommand(
            faultSink,
            "停止自动流程",
            StopAsync,
            CanStop,
            ownsExecution: true);
        ResetCommand = new AsyncRelayCommand(
            faultSink,
            "设备复位",
            ResetAsync,
            CanReset,
            ownsExecution: true);
        AcknowledgeAlarmCommand = new AsyncRelayCommand(
            faultSink,
            "确认报警",
            AcknowledgeAlarmAsync,
            CanAcknowledgeAlarm,
            ownsExecution: true);
        // The action goes straight to the orchestrator, so unlike the other commands a demo alarm
        // leaves no audit record.
        RaiseDemoAlarmCommand = new AsyncRelayCommand(
            faultSink,
            "触发演示报警",
            () => _orchestrator.RaiseDemoAlarmAsync(),
            () => CanRaiseDemoAlarm,
            ownsExecution: false);
        // Subscribes first and then applies the current snapshot, so the view starts from the
        // orchestrator's present state rather than from the field defaults.
        _orchestrator.SnapshotChanged += OnWorkflowSnapshotChanged;
        ApplyWorkflowSnapshot(_orchestrator.Snapshot);
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // The lambda runs as an async void handler, so any exception is caught here and reported
        // without a safety stop instead of escaping the timer callback. Ticks that arrive while a
        // refresh is still running are dropped by the guard in RefreshDevicesAsync.
        _timer.Tick += async (_, _) =>
        {
            try
            {
                if (IsSimulation)
                {
                    // Adds 0.1 s per one-second tick. Rounding to one decimal keeps accumulated
                    // floating-point error out of the shown value, so 18.6 becomes 18.7, then
                    // 18.8.
                    CycleSeconds = Math.Round(CycleSeconds + 0.1, 1);
                }
                await RefreshDevicesAsync();
            }
            catch (Exception exception)
            {
                faultSink.Report("刷新设备状态", exception, requiresSafetyStop: false);
            }
        };
        _timer.Start();
    }

    public ObservableCollection<DeviceStatus> Devices { get; }
    public ProductionTask CurrentTask { get; }
    /// <summary>
    /// These figures are constants in simulation and zero or a dash otherwise. None of them raises
    /// change notifications.
    /// </summary>
    public int PassCount => IsSimulation ? 286 : 0;
    public int FailCount => IsSimulation ? 4 : 0;
    public string YieldRate => IsSimulation ? "98.6%" : "—";
    /// <summary>
    /// Reads only the first camera in sorted order. Alarm, Offline and Degraded sort before other
    /// states, so an Online first camera means no camera is in one of those states. No camera at
    /// all gives the waiting text.
    /// </summary>
    public string CameraFps => Devices.FirstOrDefault(device => device.Kind == DeviceKind.Camera) is { State: ConnectionState.Online } ? "相机已连接" : "等待相机";
    /// <summary>
    /// For example, 3 of 5 devices online gives "3 / 5" before the suffix. This is recomputed from
    /// Devices, so RefreshDevicesAsync raises its change notice.
    /// </summary>
    public string DeviceSummary => $"{Devices.Count(device => device.State == ConnectionState.Online)} / {Devices.Count} 在线";
    public bool CanViewDiagnostics => _user.Permissions.Contains(Permission.ViewDiagnostics);
    public bool IsSimulation => _orchestrator.IsSimulation;
    public bool IsAutomaticUnavailable => !_orchestrator.CanRunAutomatic;
    public bool CanRaiseDemoAlarm => IsSimulation && CanViewDiagnostics;
    public string OperationModeText => _orchestrator.ModeDescription;
    public string TaskStateText => IsSimulation ? "演示任务" : "等待 B 端任务";
    public string TaskProgressText => IsSimulation ? $"{CurrentTask.Completed} / {CurrentTask.Quantity}" : "无活动任务";
    public string PreviewBadgeText => IsSimulation ? "SIMULATION" : "占位画面";
    public string PreviewResultText => IsSimulation ? "PASS" : "未接入实时结果";
    public string PreviewDetailText => IsSimulation ? "置信度 0.982" : "请在海康视觉页完成设备与方案联调";
    public string PreviewTrayText => IsSimulation ? CurrentTask.TrayQrCode : "—";

    public MachineState MachineState
    {
        get => _machineState;
        private set
        {
            // The state text and command availability both follow the state, so they are refreshed
            // only when SetProperty reports a real change.
            if (SetProperty(ref _machineState, value))
            {
                OnPropertyChanged(nameof(MachineStateText));
                UpdateCommands();
            }
        }
    }

    /// <summary>
    /// Idle and any state not listed fall through to the standby text.
    /// </summary>
    public string MachineStateText => MachineState switch
    {
        MachineState.Running => "自动运行",
        MachineState.Paused => "已暂停",
        MachineState.Stopped => "已停止",
        MachineState.Alarm => "设备报警",
        MachineState.Maintenance => "维护模式",
        _ => "就绪待机"
    };

    public string CurrentStep
    {
        get => _currentStep;
        private set => SetProperty(ref _currentStep, value);
    }

    public int Progress
    {
        get => _progress;
        private set => SetProperty(ref _progress, value);
    }

    public bool IsAlarmActive
    {
        get => _isAlarmActive;
        private set => SetProperty(ref _isAlarmActive, value);
    }

    public string AlarmMessage
    {
        get => _alarmMessage;
        private set => SetProperty(ref _alarmMessage, value);
    }

    public double CycleSeconds
    {
        get => _cycleSeconds;
        private set => SetProperty(ref _cycleSeconds, value);
    }

    public int FrameNumber
    {
        get => _frameNumber;
        private set => SetProperty(ref _frameNumber, value);
    }

    public AsyncRelayCommand StartCommand { get; }
    public AsyncRelayCommand PauseCommand { get; }
    public AsyncRelayCommand StopCommand { get; }
    public AsyncRelayCommand ResetCommand { get; }
    public AsyncRelayCommand AcknowledgeAlarmCommand { get; }
    public AsyncRelayCommand RaiseDemoAlarmCommand { get; }

    public void Dispose()
    {
        _timer.Stop();
        _orchestrator.SnapshotChanged -= OnWorkflowSnapshotChanged;
    }

    private bool CanStart()
    {
        // The `is … or …` pattern binds tighter than &&, so this reads as: the state is Idle,
        // Stopped or Paused, and no alarm is active.
        return _orchestrator.CanRunAutomatic
            && _user.Permissions.Contains(Permission.RunAutomatic)
            && MachineState is MachineState.Idle or MachineState.Stopped or MachineState.Paused && !IsAlarmActive;
    }

    private bool CanPause()
    {
        return _orchestrator.CanRunAutomatic
            && _user.Permissions.Contains(Permission.PauseAutomatic) && MachineState == MachineState.Running;
    }

    /// <summary>
    /// Stop checks only mode and machine state, with no permission test. Reset clears a latched
    /// alarm, so it needs the right that acknowledging one needs.
    /// </summary>
    private bool CanStop()
    {
        return _orchestrator.CanRunAutomatic
            && MachineState is MachineState.Running or MachineState.Paused;
    }

    private bool CanReset()
    {
        return _orchestrator.CanRunAutomatic
            && _user.Permissions.Contains(Permission.AcknowledgeAlarm)
            && MachineState is MachineState.Alarm or MachineState.Stopped;
    }

    /// <summary>
    /// IsAlarmActive has no setter hook for the commands, so this is re-checked only when
    /// UpdateCommands runs from ApplyWorkflowSnapshot or from the finally block in
    /// AcknowledgeAlarmAsync.
    /// </summary>
    private bool CanAcknowledgeAlarm()
    {
        return _orchestrator.CanRunAutomatic
            && IsAlarmActive
            && _user.Permissions.Contains(Permission.AcknowledgeAlarm);
    }

    /// <summary>
    /// The audit entry is written only after the orchestrator call completes. If that call throws,
    /// nothing is recorded and the exception leaves through the command. PauseAsync and StopAsync
    /// follow the same order.
    /// </summary>
    private async Task StartAsync()
    {
        await _orchestrator.StartAsync();
        await _auditStore.AppendAsync("Production", "Start", _user.UserName, CurrentTask.TaskId);
    }

    private async Task PauseAsync()
    {
        await _orchestrator.PauseAsync();
        await _auditStore.AppendAsync("Production", "Pause", _user.UserName, CurrentTask.TaskId);
    }

    private async Task StopAsync()
    {
        await _orchestrator.StopAsync();
        await _auditStore.AppendAsync("Production", "Stop", _user.UserName, CurrentTask.TaskId);
    }

    private async Task ResetAsync()
    {
        await _orchestrator.ResetAsync();
        // Reset is logged under System with a fixed detail rather than the task id.
        await _auditStore.AppendAsync("System", "Reset", _user.UserName, "设备复位");
    }

    private async Task AcknowledgeAlarmAsync()
    {
        try
        {
            // On success no state is set here. The change arrives with the orchestrator's next
            // snapshot.
            await _orchestrator.AcknowledgeAlarmAsync();
            await _auditStore.AppendAsync("Alarm", "Acknowledge", _user.UserName, "E-VISION-032");
        }
        catch (Exception exception)
        {
            // Keep the alarm latched if the reset fails. Do not clear the snapshot optimistically.
            AlarmMessage = $"{_orchestrator.Snapshot.AlarmCode}  {_orchestrator.Snapshot.AlarmMessage}\n复位失败：{exception.GetBaseException().Message}";
            // The failure is recorded with the innermost exception's message, the same text shown
            // to the operator above.
            await _auditStore.AppendAsync("Alarm", "AcknowledgeFailed", _user.UserName, exception.GetBaseException().Message);
        }
        finally
        {
            // Runs on success and failure alike, so commands are re-queried even when no new
            // snapshot follows a failed acknowledge.
            UpdateCommands();
        }
    }

    private void ApplyWorkflowSnapshot(WorkflowSnapshot snapshot)
    {
        // Every active workflow phase collapses to Running, and any phase not listed, including
        // future ones, shows as Idle.
        MachineState = snapshot.Phase switch
        {
            ProductionPhase.Alarm => Domain.MachineState.Alarm,
            ProductionPhase.Paused => Domain.MachineState.Paused,
            ProductionPhase.Stopped => Domain.MachineState.Stopped,
            ProductionPhase.Scanning or ProductionPhase.Checking or ProductionPhase.Vision
                or ProductionPhase.Powering or ProductionPhase.Testing or ProductionPhase.Reporting
                or ProductionPhase.Moving => Domain.MachineState.Running,
            _ => Domain.MachineState.Idle
        };
        CurrentStep = snapshot.CurrentStep;
        Progress = snapshot.Progress;
        // IsAlarmActive follows the phase alone, while AlarmMessage below follows AlarmCode, so a
        // code can be shown outside the Alarm phase.
        IsAlarmActive = snapshot.Phase == ProductionPhase.Alarm;
        // For example, code "E1" with message "x" gives "E1  x", with two spaces. A blank or
        // whitespace code clears the text even if a message is present.
        AlarmMessage = string.IsNullOrWhiteSpace(snapshot.AlarmCode)
            ? string.Empty
            : snapshot.AlarmCode + "  " + snapshot.AlarmMessage;
        // Needed even when MachineState is unchanged, because its setter notifies only on a change
        // and IsAlarmActive has no such hook.
        UpdateCommands();
    }

    private void OnWorkflowSnapshotChanged(object? sender, WorkflowSnapshot snapshot)
    {
        ApplyWorkflowSnapshot(snapshot);
    }

    private void UpdateCommands()
    {
        StartCommand.NotifyCanExecuteChanged();
        PauseCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
        ResetCommand.NotifyCanExecuteChanged();
        AcknowledgeAlarmCommand.NotifyCanExecuteChanged();
        RaiseDemoAlarmCommand.NotifyCanExecuteChanged();
    }

    private async Task RefreshDevicesAsync()
    {
        // Returns at once if a refresh is already running. The finally block clears the flag, so a
        // failed refresh does not block later ones.
        if (Interlocked.Exchange(ref _refreshingDevices, 1) == 1)
        {
            return;
        }

        try
        {
            await _deviceRegistry.RefreshAsync();
            var latestDevices = OrderDevices(_deviceRegistry.GetSnapshot()).ToList();
            // The list is updated in place by index: existing slots are replaced, extras are
            // appended and the tail is trimmed, so the bound collection is never cleared. With 5
            // shown and 3 new, slots 0–2 are replaced and the loop below removes index 4, then
            // index 3.
            for (var index = 0; index < latestDevices.Count; index++)
            {
                if (index < Devices.Count)
                {
                    Devices[index] = latestDevices[index];
                }
                else
                {
                    Devices.Add(latestDevices[index]);
                }
            }
            while (Devices.Count > latestDevices.Count)
            {
                Devices.RemoveAt(Devices.Count - 1);
            }
            // If RefreshAsync throws, these notices are skipped and the exception reaches the tick
            // handler.
            OnPropertyChanged(nameof(CameraFps));
            OnPropertyChanged(nameof(DeviceSummary));
        }
        finally
        {
            Interlocked.Exchange(ref _refreshingDevices, 0);
        }
    }

    private static IEnumerable<DeviceStatus> OrderDevices(IEnumerable<DeviceStatus> devices)
    {
        // Alarm devices sort first, then Offline, then Degraded, and Online last, with ties
        // ordered by name using ordinal comparison so the order is stable.
        return devices
            .OrderBy(device => device.State switch
            {
                ConnectionState.Alarm => 0,
                ConnectionState.Offline => 1,
                ConnectionState.Degraded => 2,
                _ => 3
            })
            .ThenBy(device => device.Name, StringComparer.Ordinal);
    }
}
