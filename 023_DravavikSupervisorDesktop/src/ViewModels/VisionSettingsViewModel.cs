/*
 * Two view models for the vision screens. VisionSettingsViewModel loads the Vision section from
 * the settings repository and lets a user with edit rights change camera parameters and the
 * VisionMaster solution. It also drives the camera adapter (detection, single-frame capture) and
 * the VisionMaster adapter (initialization, procedure runs, editor). Actions that hand settings to
 * VisionMaster first save, then build settings from the current properties.
 * VisionWorkbenchViewModel re-reads the saved settings and counts VisionMaster as available only
 * when the host executable, the SDK assembly and the install directory are all found; it then
 * opens, hides or saves the editor. Most failures become status text, but some methods let
 * exceptions leave the command delegate.
 */
using System.Collections.ObjectModel;
using System.IO;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Veldedor;

namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// Editable state lives in the backing fields below; InitializeAsync fills them from saved settings
/// and BuildSettings turns them back into a settings object.
/// </summary>
public sealed class VisionSettingsViewModel : ObservableObject, IAsyncInitializable
{
    private readonly AuthenticatedUser _user;
    private readonly ISettingsRepository _settingsRepository;
    private readonly IAuditStore _auditStore;
    private readonly ICameraAdapter _cameraAdapter;
    private readonly IVisionMasterAdapter _visionMasterAdapter;
    private double _exposureMicroseconds;
    private double _gain;
    private int _frameTimeoutMilliseconds;
    private bool _visionMasterOwnsCamera;
    private CameraDeviceDescriptor? _selectedCamera;
    private string _mvsSdkDirectory = string.Empty;
    private string _cameraSerialNumber = string.Empty;
    private string _visionMasterSdkDirectory = string.Empty;
    private string _visionMasterInstallDirectory = string.Empty;
    private string _solutionPath = string.Empty;
    private string _procedureName = string.Empty;
    /// <summary>
    /// Shown until InitializeAsync replaces it with either the loaded message or the failure
    /// message.
    /// </summary>
    private string _operationStatus = "正在读取海康视觉配置";
    private string _lastResult = "尚未运行视觉流程";

    public VisionSettingsViewModel(
        AuthenticatedUser user,
        ISettingsRepository settingsRepository,
        IAuditStore auditStore,
        ICameraAdapter cameraAdapter,
        IVisionMasterAdapter visionMasterAdapter,
        IApplicationFaultSink faultSink)
    {
        _user = user;
        _settingsRepository = settingsRepository;
        _auditStore = auditStore;
        _cameraAdapter = cameraAdapter;
        _visionMasterAdapter = visionMasterAdapter;
        // Computed once here and get-only, so the permission check is not repeated later; every
        // command that takes a lambda using CanEdit stays disabled for a user who holds neither
        // permission.
        CanEdit = user.Permissions.Contains(Permission.EditSystemSettings)
                  || user.Permissions.Contains(Permission.EditRecipes);
        Cameras = new ObservableCollection<CameraDeviceDescriptor>();
        LoadCommand = new AsyncRelayCommand(faultSink, "载入视觉配置", InitializeAsync);
        SaveCommand = new AsyncRelayCommand(
            faultSink, "保存视觉配置", SaveAsync, () => CanEdit);
        // Detection and capture both open the camera through MVS, so they are blocked while
        // VisionMaster owns the camera; the VisionMasterOwnsCamera setter re-raises their
        // CanExecute.
        DetectCamerasCommand = new AsyncRelayCommand(
            faultSink, "探测相机", DetectCamerasAsync, () => CanEdit && !VisionMasterOwnsCamera);
        ConnectAndTriggerCommand = new AsyncRelayCommand(
            faultSink, "相机单次采图", ConnectAndTriggerAsync, () => CanEdit && !VisionMasterOwnsCamera);
        ImportSolutionCommand = new AsyncRelayCommand(
            faultSink, "导入 VisionMaster 方案", ImportSolutionAsync, () => CanEdit);
        // HasValidSolution is re-evaluated whenever SolutionPath changes, because that setter
        // calls NotifyCanExecuteChanged on this command.
        InitializeVisionMasterCommand = new AsyncRelayCommand(
            faultSink, "初始化 VisionMaster", InitializeVisionMasterAsync,
            () => CanEdit && HasValidSolution);
        // Gated only on adapter state, not CanEdit, so a read-only user can run an initialized
        // procedure. This class cannot observe IsInitialized changing, so
        // InitializeVisionMasterAsync and OpenVisionMasterAsync re-raise CanExecute after their
        // adapter calls.
        RunProcedureCommand = new AsyncRelayCommand(
            faultSink, "运行视觉流程", RunProcedureAsync, () => _visionMasterAdapter.IsInitialized, true);
        OpenVisionMasterCommand = new AsyncRelayCommand(
            faultSink, "打开 VisionMaster 调试", OpenVisionMasterAsync, () => CanEdit);
    }

    public bool CanEdit { get; }

    /// <summary>
    /// Read from the adapter on every access; nothing in this class raises PropertyChanged for it
    /// or for MvsSdkStatus.
    /// </summary>
    public bool IsMvsSdkAvailable => _cameraAdapter.IsSdkAvailable;

    /// <summary>
    /// Searches VisionMasterSdkDirectory on every read; the VisionMasterSdkDirectory setter raises
    /// the change for this property and for VisionMasterSdkStatus.
    /// </summary>
    public bool IsVisionMasterSdkAvailable =>
        FindVisionMasterAssembly() != null;

    public string MvsSdkStatus => IsMvsSdkAvailable
        ? "MVS SDK 已就绪"
        : "MVS SDK 未完整安装";

    public string VisionMasterSdkStatus => IsVisionMasterSdkAvailable
        ? "VisionMaster SDK 已发现"
        : "VisionMaster SDK 未安装或路径未配置";

    public string CameraOwnershipText => VisionMasterOwnsCamera
        ? "相机由 VisionMaster Host 独占：请在独立 VM 编辑器的图像采集模块中扫描和配置"
        : "上位机 MVS 采图：VisionMaster 流程不得再次打开同一相机";

    public bool IsDirectMvsMode => !VisionMasterOwnsCamera;

    public ObservableCollection<CameraDeviceDescriptor> Cameras { get; }

    public CameraDeviceDescriptor? SelectedCamera
    {
        get => _selectedCamera;
        set
        {
            // Only a non-null selection copies its serial, so a selection cleared to null keeps
            // the last serial number, and that value is what gets saved.
            if (SetProperty(ref _selectedCamera, value) && value != null)
            {
                CameraSerialNumber = value.SerialNumber;
            }
        }
    }

    public string MvsSdkDirectory
    {
        get => _mvsSdkDirectory;
        set => SetProperty(ref _mvsSdkDirectory, value);
    }

    public string CameraSerialNumber
    {
        get => _cameraSerialNumber;
        set => SetProperty(ref _cameraSerialNumber, value);
    }

    public double ExposureMicroseconds
    {
        get => _exposureMicroseconds;
        set => SetProperty(ref _exposureMicroseconds, value);
    }

    public double Gain
    {
        get => _gain;
        set => SetProperty(ref _gain, value);
    }

    public int FrameTimeoutMilliseconds
    {
        get => _frameTimeoutMilliseconds;
        set => SetProperty(ref _frameTimeoutMilliseconds, value);
    }

    public string VisionMasterSdkDirectory
    {
        get => _visionMasterSdkDirectory;
        set
        {
            if (SetProperty(ref _visionMasterSdkDirectory, value))
            {
                OnPropertyChanged(nameof(IsVisionMasterSdkAvailable));
                OnPropertyChanged(nameof(VisionMasterSdkStatus));
            }
        }
    }

    public string VisionMasterInstallDirectory
    {
        get => _visionMasterInstallDirectory;
        set => SetProperty(ref _visionMasterInstallDirectory, value);
    }

    public string SolutionPath
    {
        get => _solutionPath;
        private set
        {
            // Skipping unchanged values avoids re-raising the four derived properties and the
            // command re-check below.
            if (!SetProperty(ref _solutionPath, value))
            {
                return;
            }

            OnPropertyChanged(nameof(SolutionFileName));
            OnPropertyChanged(nameof(SolutionFileStatus));
            OnPropertyChanged(nameof(HasValidSolution));
            OnPropertyChanged(nameof(ImportSolutionButtonText));
            // InitializeVisionMasterCommand depends on HasValidSolution, which is derived from
            // this path.
            InitializeVisionMasterCommand.NotifyCanExecuteChanged();
        }
    }

    public string SolutionFileName => string.IsNullOrWhiteSpace(SolutionPath)
        ? "尚未导入方案"
        : Path.GetFileName(SolutionPath);

    /// <summary>
    /// Three outcomes: a blank path asks for a file, a path that resolves means ready to load, and
    /// a non-blank path that does not resolve means the file must be imported again.
    /// </summary>
    public string SolutionFileStatus => string.IsNullOrWhiteSpace(SolutionPath)
        ? "请选择一个 VisionMaster .sol 方案文件"
        : VeldedorSdkDiagnostics.ResolveVisionMasterSolutionPath(SolutionPath) != null
            ? "方案已选择，可以加载到 VisionMaster"
            : "原方案文件已不存在，请重新导入";

    /// <summary>
    /// Resolved again on each read, so a file deleted after import turns this false on the next
    /// read. No notification fires for that unless SolutionPath itself changes.
    /// </summary>
    public bool HasValidSolution =>
        VeldedorSdkDiagnostics.ResolveVisionMasterSolutionPath(SolutionPath) != null;

    public string ImportSolutionButtonText => HasValidSolution ? "更换方案" : "导入方案";

    public string ProcedureName
    {
        get => _procedureName;
        set => SetProperty(ref _procedureName, value);
    }

    public bool VisionMasterOwnsCamera
    {
        get => _visionMasterOwnsCamera;
        set
        {
            if (SetProperty(ref _visionMasterOwnsCamera, value))
            {
                OnPropertyChanged(nameof(CameraOwnershipText));
                OnPropertyChanged(nameof(IsDirectMvsMode));
                DetectCamerasCommand.NotifyCanExecuteChanged();
                ConnectAndTriggerCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string OperationStatus
    {
        get => _operationStatus;
        private set => SetProperty(ref _operationStatus, value);
    }

    public string LastResult
    {
        get => _lastResult;
        private set => SetProperty(ref _lastResult, value);
    }

    public AsyncRelayCommand LoadCommand { get; }

    public AsyncRelayCommand SaveCommand { get; }

    public AsyncRelayCommand DetectCamerasCommand { get; }

    public AsyncRelayCommand ConnectAndTriggerCommand { get; }

    public AsyncRelayCommand ImportSolutionCommand { get; }

    public AsyncRelayCommand InitializeVisionMasterCommand { get; }

    public AsyncRelayCommand RunProcedureCommand { get; }

    public AsyncRelayCommand OpenVisionMasterCommand { get; }

    public async Task InitializeAsync()
    {
        try
        {
            var settings = await _settingsRepository.LoadAsync();
            var vision = settings.Vision;
            /* The SDK directories are bundled with the workstation application and are
             * taken from the bundle rather than from the saved configuration. */
            MvsSdkDirectory = VeldedorSdkDiagnostics.GetBundledMvsManagedDirectory();
            // Everything except the two SDK directories comes from the saved Vision section.
            CameraSerialNumber = vision.CameraSerialNumber;
            ExposureMicroseconds = vision.ExposureMicroseconds;
            Gain = vision.Gain;
            FrameTimeoutMilliseconds = vision.FrameTimeoutMilliseconds;
            VisionMasterSdkDirectory = VeldedorSdkDiagnostics.GetBundledVisionMasterSdkDirectory();
            VisionMasterInstallDirectory = vision.VisionMasterInstallDirectory;
            // If the saved solution still resolves, it is imported again and SolutionPath takes
            // the path the import returns. Otherwise the saved path is kept as is, so
            // SolutionFileStatus shows the missing-file message instead of going blank.
            var validSolution = VeldedorSdkDiagnostics.ResolveVisionMasterSolutionPath(
                vision.SolutionPath);
            SolutionPath = validSolution is null
                ? vision.SolutionPath
                : await VeldedorSdkDiagnostics.ImportVisionMasterSolutionAsync(validSolution);
            ProcedureName = vision.ProcedureName;
            // Set after the other fields; the setter refreshes the ownership text and the
            // detection and capture commands.
            VisionMasterOwnsCamera = vision.VisionMasterOwnsCamera;
            OperationStatus = "配置已载入";
        }
        catch (Exception ex)
        {
            // Properties assigned before the failure keep their new values. GetBaseException
            // unwraps nested exceptions so the innermost message is shown.
            OperationStatus = "视觉配置载入失败：" + ex.GetBaseException().Message;
        }
    }

    private async Task SaveAsync()
    {
        // Loads the whole settings object, so sections other than Camera and Vision are saved back
        // unchanged. The camera driver is forced, the address is cleared, and Vision is replaced
        // wholesale. There is no catch here: a repository or audit failure propagates to the
        // caller. If the save succeeds but the audit append throws, the settings are still
        // written.
        var settings = await _settingsRepository.LoadAsync();
        settings.Camera.Driver = "Hikrobot.MVS";
        settings.Camera.Address = string.Empty;
        settings.Vision = BuildSettings();
        await _settingsRepository.SaveAsync(settings);
        await _auditStore.AppendAsync(
            "Vision", "SaveSettings", _user.UserName,
            $"Camera={CameraSerialNumber}; Procedure={ProcedureName}; VmOwnsCamera={VisionMasterOwnsCamera}");
        OperationStatus = $"海康视觉配置已保存 · {DateTime.Now:HH:mm:ss}";
    }

    private async Task DetectCamerasAsync()
    {
        // Cleared before the SDK check, so a stale list never stays visible when the SDK is
        // missing.
        Cameras.Clear();
        if (!_cameraAdapter.IsSdkAvailable)
        {
            OperationStatus = "MVS SDK 不可用，请检查托管 DLL 与 x64 Runtime";
            return;
        }

        try
        {
            var cameras = await _cameraAdapter.EnumerateAsync();
            foreach (var camera in cameras)
            {
                Cameras.Add(camera);
            }
            // Prefers the camera whose serial matches the configured one, otherwise the first
            // found. The SelectedCamera setter then overwrites CameraSerialNumber, so if the
            // configured serial is not among the found cameras, the serial changes to the first
            // camera's. If none are found, SelectedCamera becomes null and the serial is kept.
            SelectedCamera = Cameras.FirstOrDefault(camera => camera.SerialNumber == CameraSerialNumber)
                             ?? Cameras.FirstOrDefault();
            OperationStatus = Cameras.Count == 0
                ? "MVS SDK 正常，但未发现相机"
                : $"已发现 {Cameras.Count} 台海康相机";
        }
        catch (Exception ex)
        {
            OperationStatus = "相机探测失败：" + ex.Message;
        }
    }

    private async Task ConnectAndTriggerAsync()
    {
        try
        {
            // A connection is opened for each single capture and closed in the finally block, so a
            // failing trigger does not leave the camera held. A failure in DisconnectAsync is also
            // caught by the outer handler and replaces the status.
            await _cameraAdapter.ConnectAsync(new CameraConnectionOptions(
                CameraSerialNumber,
                ExposureMicroseconds,
                Gain,
                FrameTimeoutMilliseconds,
                true));
            try
            {
                var frame = await _cameraAdapter.TriggerAsync();
                // For example, a 2448-by-2048 frame produces the size as "2448×2048", followed by
                // its pixel format and frame counter.
                LastResult = $"MVS 采图成功 · {frame.Width}×{frame.Height} · {frame.PixelFormat} · Frame {frame.FrameNumber}";
                OperationStatus = $"相机已连接 · 曝光 {frame.ExposureMicroseconds:F0} μs · 增益 {frame.Gain:F2}";
            }
            finally
            {
                await _cameraAdapter.DisconnectAsync();
            }
        }
        catch (Exception ex)
        {
            OperationStatus = "MVS 采图失败：" + ex.Message;
        }
    }

    private async Task InitializeVisionMasterAsync()
    {
        try
        {
            // Saving first makes the persisted settings match what the adapter receives. A save
            // failure skips initialization and is reported here under the VisionMaster
            // initialization failure message.
            await SaveAsync();
            // BuildSettings reflects the current screen values, which are the same values just
            // saved.
            await _visionMasterAdapter.InitializeAsync(BuildSettings());
            OperationStatus = _visionMasterAdapter.Status;
            RunProcedureCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            OperationStatus = "VisionMaster 初始化失败：" + ex.Message;
        }
    }

    private async Task RunProcedureAsync()
    {
        try
        {
            var result = await _visionMasterAdapter.RunProcedureAsync(ProcedureName);
            // Drops null values and keeps at most the first six remaining outputs, in the order
            // the result enumerates them. For example, procedure P taking 12.4 ms with outputs
            // X=1, Y=null and Z=2 gives "P · 12 ms · X=1 · Z=2", because F0 rounds the
            // milliseconds.
            var outputs = result.Outputs.Where(pair => pair.Value != null).Take(6)
                .Select(pair => $"{pair.Key}={pair.Value}");
            LastResult = $"{result.ProcedureName} · {result.Elapsed.TotalMilliseconds:F0} ms · {string.Join(" · ", outputs)}";
            OperationStatus = result.Message;
        }
        catch (Exception ex)
        {
            OperationStatus = "VisionMaster 运行失败：" + ex.Message;
        }
    }

    /// <summary>
    /// As in InitializeAsync, the SDK directories are taken from the bundle rather than from the
    /// matching properties, so the saved and passed values always come from the bundle.
    /// </summary>
    private VeldedorVisionSettings BuildSettings() => new()
    {
        MvsSdkDirectory = VeldedorSdkDiagnostics.GetBundledMvsManagedDirectory(),
        CameraSerialNumber = CameraSerialNumber,
        ExposureMicroseconds = ExposureMicroseconds,
        Gain = Gain,
        FrameTimeoutMilliseconds = FrameTimeoutMilliseconds,
        VisionMasterSdkDirectory = VeldedorSdkDiagnostics.GetBundledVisionMasterSdkDirectory(),
        VisionMasterInstallDirectory = VisionMasterInstallDirectory,
        SolutionPath = SolutionPath,
        ProcedureName = ProcedureName,
        VisionMasterOwnsCamera = VisionMasterOwnsCamera
    };

    /// <summary>
    /// A null result means no assembly was found; IsVisionMasterSdkAvailable depends on this.
    /// </summary>
    private string? FindVisionMasterAssembly() =>
        VeldedorSdkDiagnostics.FindVisionMasterAssembly(VisionMasterSdkDirectory);

    private async Task ImportSolutionAsync()
    {
        // CheckFileExists and CheckPathExists make the dialog reject names that do not exist, and
        // Multiselect off limits the result to one file.
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "导入 VisionMaster 方案",
            Filter = "VisionMaster 方案文件 (*.sol)|*.sol",
            DefaultExt = ".sol",
            AddExtension = true,
            CheckFileExists = true,
            CheckPathExists = true,
            Multiselect = false,
            RestoreDirectory = true
        };
        // Opens the dialog at the current solution only when it still resolves; otherwise the
        // dialog uses its default location.
        if (HasValidSolution)
        {
            dialog.InitialDirectory = Path.GetDirectoryName(SolutionPath);
            dialog.FileName = Path.GetFileName(SolutionPath);
        }

        // ShowDialog returns a nullable bool, so both cancel (false) and no result (null) leave
        // the solution unchanged.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // The setter raises the derived solution properties and re-checks
        // InitializeVisionMasterCommand. The new path is not persisted until SaveAsync runs,
        // whether through Save, Initialize or Open.
        SolutionPath = await VeldedorSdkDiagnostics.ImportVisionMasterSolutionAsync(dialog.FileName);
        OperationStatus = "方案已复制到本机工作目录：" + SolutionFileName + " · 请保存配置或直接加载方案";
    }

    private async Task OpenVisionMasterAsync()
    {
        // Unlike InitializeVisionMasterAsync, there is no catch, so a failed save or editor launch
        // propagates out of the command delegate.
        await SaveAsync();
        var status = await _visionMasterAdapter.ShowEditorAsync(BuildSettings());
        OperationStatus = $"{status.Message} · PID {status.ProcessId} · {DateTime.Now:HH:mm:ss}";
        // Opening the editor may change the adapter's initialized state, so the run command is
        // re-checked.
        RunProcedureCommand.NotifyCanExecuteChanged();
    }
}

/// <summary>
/// Works only from persisted settings, not from unsaved values on the settings screen, and tracks
/// the editor's visibility as reported by the adapter.
/// </summary>
public sealed class VisionWorkbenchViewModel : ObservableObject, IAsyncInitializable
{
    private readonly ISettingsRepository _settingsRepository;
    private readonly IVisionMasterAdapter _visionMaster;
    private bool _isAvailable;
    private bool _canOpenStandalone;
    private bool _isEditorVisible;
    private string _installDirectory = string.Empty;
    private string _solutionPath = string.Empty;
    private string _procedureName = string.Empty;
    private string _status = "正在检查 VisionMaster Host";

    public VisionWorkbenchViewModel(
        ISettingsRepository settingsRepository,
        IVisionMasterAdapter visionMaster,
        IApplicationFaultSink faultSink)
    {
        _settingsRepository = settingsRepository;
        _visionMaster = visionMaster;
        // Has no CanExecute lambda, so it stays available after a failure disables the other
        // commands.
        RefreshCommand = new AsyncRelayCommand(faultSink, "刷新 VisionMaster Host", InitializeAsync);
        OpenCommand = new AsyncRelayCommand(
            faultSink, "打开 VisionMaster 调试工作台", OpenAsync,
            () => CanOpenStandalone);
        HideCommand = new AsyncRelayCommand(
            faultSink, "隐藏 VisionMaster 调试工作台", HideAsync,
            () => IsEditorVisible);
        SaveCommand = new AsyncRelayCommand(
            faultSink, "保存 VisionMaster 方案", SaveAsync, () => IsAvailable);
    }

    public string InstallDirectory
    {
        get => _installDirectory;
        private set => SetProperty(ref _installDirectory, value);
    }

    public string SolutionPath
    {
        get => _solutionPath;
        private set => SetProperty(ref _solutionPath, value);
    }

    public string ProcedureName
    {
        get => _procedureName;
        private set => SetProperty(ref _procedureName, value);
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    public bool IsAvailable
    {
        get => _isAvailable;
        private set
        {
            // Skipping unchanged values avoids needless command re-checks and EnvironmentState
            // notifications.
            if (!SetProperty(ref _isAvailable, value))
            {
                return;
            }
            SaveCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(EnvironmentState));
        }
    }

    public bool CanOpenStandalone
    {
        get => _canOpenStandalone;
        private set
        {
            if (SetProperty(ref _canOpenStandalone, value))
            {
                OpenCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public bool IsEditorVisible
    {
        get => _isEditorVisible;
        private set
        {
            if (SetProperty(ref _isEditorVisible, value))
            {
                HideCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string EnvironmentState => IsAvailable ? "READY" : "NOT READY";

    public string SolutionName => string.IsNullOrWhiteSpace(SolutionPath)
        ? "未选择生产方案"
        : Path.GetFileName(SolutionPath);

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand OpenCommand { get; }

    public AsyncRelayCommand HideCommand { get; }

    public AsyncRelayCommand SaveCommand { get; }

    /// <summary>
    /// Resolves the install directory from the saved value and falls back to empty when it is not
    /// found, which later makes the environment unavailable. The SolutionPath setter raises no
    /// notification for SolutionName, so it is raised here.
    /// </summary>
    public async Task<VeldedorVisionSettings> LoadCurrentVisionSettingsAsync()
    {
        var settings = await _settingsRepository.LoadAsync();
        InstallDirectory = VeldedorSdkDiagnostics.FindVisionMasterInstallDirectory(
            settings.Vision.VisionMasterInstallDirectory) ?? string.Empty;
        SolutionPath = settings.Vision.SolutionPath;
        ProcedureName = settings.Vision.ProcedureName;
        CurrentSettings = settings.Vision;
        OnPropertyChanged(nameof(SolutionName));
        return settings.Vision;
    }

    public async Task InitializeAsync()
    {
        var settings = await LoadCurrentVisionSettingsAsync();
        // The SDK directory comes from saved settings here, whereas the settings view model always
        // writes the bundled directory when it saves.
        var hostExecutable = VeldedorSdkDiagnostics.FindVisionMasterHostExecutable();
        var assembly = VeldedorSdkDiagnostics.FindVisionMasterAssembly(
            settings.VisionMasterSdkDirectory);
        // All three must hold. For example, a found host and assembly with an unresolved install
        // directory still gives NOT READY.
        IsAvailable = hostExecutable != null && assembly != null && !string.IsNullOrWhiteSpace(InstallDirectory);
        // In this method, opening the standalone editor is allowed exactly when the environment is
        // available.
        CanOpenStandalone = IsAvailable;
        if (!IsAvailable)
        {
            IsEditorVisible = false;
            Status = "VisionMaster Host 或完整编辑器运行环境不完整";
            return;
        }

        // The adapter is queried only once the environment is complete; the message depends on
        // whether the host reports running.
        var visionStatus = await _visionMaster.GetStatusAsync();
        IsEditorVisible = visionStatus.IsEditorVisible;
        Status = visionStatus.IsRunning
            ? visionStatus.Message
            : "VisionMaster Host 已就绪；生产加载时后台启动，调试时打开独立编辑器";
    }

    /// <summary>
    /// Resets every flag, which disables Open, Hide and Save, leaving only Refresh usable.
    /// CurrentSettings becomes null.
    /// </summary>
    public void ReportConfigurationLoadFailure(Exception exception)
    {
        IsAvailable = false;
        CanOpenStandalone = false;
        IsEditorVisible = false;
        Status = "读取视觉配置失败：" + exception.GetBaseException().Message;
        CurrentSettings = null;
        OnPropertyChanged(nameof(SolutionName));
    }

    public VeldedorVisionSettings? CurrentSettings { get; private set; }

    /// <summary>
    /// Reloads settings on each open, so changes saved from the settings screen reach the editor
    /// without a Refresh. When the solution does not resolve, it throws FileNotFoundException
    /// carrying the saved path instead of setting a status.
    /// </summary>
    private async Task OpenAsync()
    {
        var settings = await LoadCurrentVisionSettingsAsync();
        var validSolution = VeldedorSdkDiagnostics.ResolveVisionMasterSolutionPath(
            settings.SolutionPath);
        if (validSolution is null)
        {
            throw new FileNotFoundException(
                "当前生产方案不存在，请在视觉配置中选择并保存有效的 .sol 文件。",
                settings.SolutionPath);
        }

        // Hands the editor the resolved path rather than the raw saved value.
        settings.SolutionPath = validSolution;
        var status = await _visionMaster.ShowEditorAsync(settings);
        IsEditorVisible = status.IsEditorVisible;
        Status = $"{status.Message} · PID {status.ProcessId} · {DateTime.Now:HH:mm:ss}";
    }

    private async Task HideAsync()
    {
        // Visibility is taken from the adapter's reply, so HideCommand re-checks only if the state
        // actually changed.
        var status = await _visionMaster.HideEditorAsync();
        IsEditorVisible = status.IsEditorVisible;
        Status = status.Message;
    }

    private async Task SaveAsync()
    {
        // Saves the solution through the VisionMaster adapter; the settings repository is not
        // touched.
        await _visionMaster.SaveAsync();
        Status = $"VisionMaster 方案已保存 · {DateTime.Now:HH:mm:ss}";
    }
}
