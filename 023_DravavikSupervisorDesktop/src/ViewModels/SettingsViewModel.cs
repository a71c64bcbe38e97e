/*
 * Backs a settings editor that copies stored application settings and a separately stored PLC
 * point map into bindable properties, tracks unsaved edits, validates as the user types, and
 * writes both back on save. Every editable setter goes through SetSettingProperty, which marks the
 * page dirty and reruns ValidateCurrentSettings unless the shared _isLoading flag is set. Each
 * loading path raises that flag so that programmatic assignments are not counted as edits. IsDirty
 * and HasValidationErrors drive the SaveCommand guard, and saving is refused if the stored
 * point-map path or the point-map file's write time changed since loading. Separate commands read
 * and write four motion parameters directly on the PLC through the point service, checking the
 * result by reading it back.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class SettingsViewModel : ObservableObject, IAsyncInitializable
{
    private readonly AuthenticatedUser _user;
    private readonly ISettingsRepository _repository;
    /// <summary>
    /// Created here rather than injected, and used both to read the point-map file into the editor
    /// and to write it back on save.
    /// </summary>
    private readonly PlcPointMapRepository _plcPointMapRepository = new();
    private readonly IAuditStore _auditStore;
    private readonly ISerialPortDiscovery _serialPortDiscovery;
    private readonly IPlcPointService _plcPointService;
    private string _stationName = string.Empty;
    private string _controlNetworkAddress = string.Empty;
    private string _plcDriver = string.Empty;
    private string _plcSerialPort = string.Empty;
    private int _plcBaudRate;
    private int _plcDataBits;
    private string _plcParity = string.Empty;
    private string _plcStopBits = string.Empty;
    private string _plcTcpAddress = string.Empty;
    private int _plcTcpPort;
    private int _plcUnitId;
    private string _plcPointMapPath = string.Empty;
    /// <summary>
    /// Point-map path from the settings as last loaded or saved; SaveAsync compares it with the
    /// currently stored value to detect changes made elsewhere.
    /// </summary>
    private string _loadedSettingsPlcPointMapPath = string.Empty;
    /// <summary>
    /// Configured, unresolved path the editor's rows were last read from or saved to; SaveAsync
    /// resolves it again to check the file's write time.
    /// </summary>
    private string _loadedPlcPointMapPath = string.Empty;
    /// <summary>
    /// Last write time of that file when it was read or written here; a different time at save
    /// blocks the save.
    /// </summary>
    private DateTime _loadedPlcPointMapWriteTimeUtc;
    private int _plcConnectTimeoutMilliseconds;
    private int _plcReadTimeoutMilliseconds;
    private int _plcHeartbeatTimeoutMilliseconds;
    private bool _plcAutoDiscoverPort;
    private int _pollingMilliseconds;
    private int _plcYMaxSpeed;
    private int _plcXMaxSpeed;
    private int _plcZMaxSpeed;
    private int _plcPositionSettleTimeMilliseconds;
    private string _plcMotionParameterStatus = "尚未读取 PLC 运动参数";
    private string _robotPositionAddress = string.Empty;
    private int _robotPositionPort;
    private string _planApiBaseUrl = string.Empty;
    private bool _abProtocolEnabled;
    private string _abProtocolListenAddress = string.Empty;
    private int _abProtocolPort;
    private int _imageRetentionDays;
    private bool _isDirty;
    private bool _hasValidationErrors;
    private string _saveStatus = "配置由本地版本库管理";
    private string _serialPortScanStatus = "尚未扫描本机串口";
    private string _plcPointMapStatus = "尚未载入 PLC 点表";
    private string _plcPointSearchText = string.Empty;
    /// <summary>
    /// Starts true, so nothing assigned before InitializeAsync finishes counts as an edit; while
    /// set, SetSettingProperty and OnPlcPointChanged skip dirty marking and validation.
    /// </summary>
    private bool _isLoading = true;
    private string _validationMessage = string.Empty;

    /// <summary>
    /// Wires each command to its guard and sets up the filtered point view; nothing is loaded until
    /// InitializeAsync runs.
    /// </summary>
    public SettingsViewModel(
        AuthenticatedUser user,
        ISettingsRepository repository,
        IAuditStore auditStore,
        ISerialPortDiscovery serialPortDiscovery,
        IPlcPointService plcPointService,
        IApplicationFaultSink faultSink)
    {
        _user = user;
        _repository = repository;
        _auditStore = auditStore;
        _serialPortDiscovery = serialPortDiscovery;
        _plcPointService = plcPointService;
        // Either the EditSystemSettings or the ManageUsers permission allows editing.
        // Reading parameters and reloading are not gated by this check.
        CanEdit = user.Permissions.Contains(Permission.EditSystemSettings) ||
                  user.Permissions.Contains(Permission.ManageUsers);
        // Save needs edit rights, unsaved changes and a clean live validation;
        // ValidateCurrentSettings ends by re-raising this guard, which is how the button follows
        // IsDirty and HasValidationErrors.
        SaveCommand = new AsyncRelayCommand(
            faultSink,
            "保存系统配置",
            SaveAsync,
            () => CanEdit && IsDirty && !HasValidationErrors);
        // Reload reuses InitializeAsync, so any unsaved edits on the page are overwritten with
        // stored values.
        ReloadCommand = new AsyncRelayCommand(faultSink, "重新载入系统配置", InitializeAsync);
        ReloadPlcPointMapCommand = new AsyncRelayCommand(faultSink, "重新载入 PLC 点表", ReloadPlcPointMapAsync);
        ReadPlcMotionParametersCommand = new AsyncRelayCommand(faultSink, "读取 PLC 运动参数", ReadPlcMotionParametersAsync);
        // Writing to the PLC needs edit rights and in-range motion values but not a saved page;
        // the four motion setters re-raise this guard.
        WritePlcMotionParametersCommand = new AsyncRelayCommand(
            faultSink,
            "写入 PLC 运动参数",
            WritePlcMotionParametersAsync,
            () => CanEdit && MotionParameterValuesAreValid());
        RefreshSerialPortsCommand = new RelayCommand(RefreshSerialPorts);
        // The default view wraps PlcPoints, so the search filter hides rows from display without
        // removing them from the collection that is validated and saved.
        PlcPointsView = System.Windows.Data.CollectionViewSource.GetDefaultView(PlcPoints);
        PlcPointsView.Filter = MatchesPlcPointSearch;
        ClearPlcPointSearchCommand = new RelayCommand(
            () => PlcPointSearchText = string.Empty,
            () => !string.IsNullOrWhiteSpace(PlcPointSearchText));
    }

    public bool CanEdit { get; }

    /// <summary>
    /// Only a driver name containing "ModbusRtu" is treated as serial by the build and validation
    /// code; in this list that is the first entry, and the other two use the TCP address and port.
    /// </summary>
    public IReadOnlyList<string> PlcDrivers { get; } = ["JMC101.ModbusRtu", "JMC101.ModbusTcp", "Simulation.ModbusTcp"];

    public IReadOnlyList<string> ParityOptions { get; } = ["None", "Even", "Odd"];

    public IReadOnlyList<string> StopBitsOptions { get; } = ["One", "Two"];

    public ObservableCollection<PlcPointEditorItem> PlcPoints { get; } = [];

    public ICollectionView PlcPointsView { get; }

    public ObservableCollection<string> AvailablePlcPorts { get; } = [];

    /// <summary>
    /// Each editable setting below stores through SetSettingProperty, so a user change marks the
    /// page dirty and revalidates the whole form.
    /// </summary>
    public string StationName
    {
        get => _stationName;
        set => SetSettingProperty(ref _stationName, value);
    }

    public string ControlNetworkAddress
    {
        get => _controlNetworkAddress;
        set => SetSettingProperty(ref _controlNetworkAddress, value);
    }

    public string PlcDriver
    {
        get => _plcDriver;
        set => SetSettingProperty(ref _plcDriver, value);
    }

    public string PlcSerialPort
    {
        get => _plcSerialPort;
        set => SetSettingProperty(ref _plcSerialPort, value);
    }

    public int PlcBaudRate
    {
        get => _plcBaudRate;
        set => SetSettingProperty(ref _plcBaudRate, value);
    }

    public int PlcDataBits
    {
        get => _plcDataBits;
        set => SetSettingProperty(ref _plcDataBits, value);
    }

    public string PlcParity
    {
        get => _plcParity;
        set => SetSettingProperty(ref _plcParity, value);
    }

    public string PlcStopBits
    {
        get => _plcStopBits;
        set => SetSettingProperty(ref _plcStopBits, value);
    }

    public string PlcTcpAddress
    {
        get => _plcTcpAddress;
        set => SetSettingProperty(ref _plcTcpAddress, value);
    }

    public int PlcTcpPort
    {
        get => _plcTcpPort;
        set => SetSettingProperty(ref _plcTcpPort, value);
    }

    public int PlcUnitId
    {
        get => _plcUnitId;
        set => SetSettingProperty(ref _plcUnitId, value);
    }

    public string PlcPointMapPath
    {
        get => _plcPointMapPath;
        set => SetSettingProperty(ref _plcPointMapPath, value);
    }

    public int PlcConnectTimeoutMilliseconds
    {
        get => _plcConnectTimeoutMilliseconds;
        set => SetSettingProperty(ref _plcConnectTimeoutMilliseconds, value);
    }

    public int PlcReadTimeoutMilliseconds
    {
        get => _plcReadTimeoutMilliseconds;
        set => SetSettingProperty(ref _plcReadTimeoutMilliseconds, value);
    }

    public int PlcHeartbeatTimeoutMilliseconds
    {
        get => _plcHeartbeatTimeoutMilliseconds;
        set => SetSettingProperty(ref _plcHeartbeatTimeoutMilliseconds, value);
    }

    public bool PlcAutoDiscoverPort
    {
        get => _plcAutoDiscoverPort;
        set => SetSettingProperty(ref _plcAutoDiscoverPort, value);
    }

    public int PollingMilliseconds
    {
        get => _pollingMilliseconds;
        set => SetSettingProperty(ref _pollingMilliseconds, value);
    }

    /// <summary>
    /// Besides the usual dirty marking, a changed speed re-evaluates whether the PLC write command
    /// may run, because its guard checks these values.
    /// </summary>
    public int PlcYMaxSpeed
    {
        get => _plcYMaxSpeed;
        set
        {
            if (SetSettingProperty(ref _plcYMaxSpeed, value))
            {
                WritePlcMotionParametersCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public int PlcXMaxSpeed
    {
        get => _plcXMaxSpeed;
        set
        {
            if (SetSettingProperty(ref _plcXMaxSpeed, value))
            {
                WritePlcMotionParametersCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public int PlcZMaxSpeed
    {
        get => _plcZMaxSpeed;
        set
        {
            if (SetSettingProperty(ref _plcZMaxSpeed, value))
            {
                WritePlcMotionParametersCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public int PlcPositionSettleTimeMilliseconds
    {
        get => _plcPositionSettleTimeMilliseconds;
        set
        {
            if (SetSettingProperty(ref _plcPositionSettleTimeMilliseconds, value))
            {
                WritePlcMotionParametersCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string PlcMotionParameterStatus
    {
        get => _plcMotionParameterStatus;
        private set => SetProperty(ref _plcMotionParameterStatus, value);
    }

    public string RobotPositionAddress
    {
        get => _robotPositionAddress;
        set => SetSettingProperty(ref _robotPositionAddress, value);
    }

    public int RobotPositionPort
    {
        get => _robotPositionPort;
        set => SetSettingProperty(ref _robotPositionPort, value);
    }

    public string PlanApiBaseUrl
    {
        get => _planApiBaseUrl;
        set => SetSettingProperty(ref _planApiBaseUrl, value);
    }

    public bool AbProtocolEnabled
    {
        get => _abProtocolEnabled;
        set => SetSettingProperty(ref _abProtocolEnabled, value);
    }

    public string AbProtocolListenAddress
    {
        get => _abProtocolListenAddress;
        set => SetSettingProperty(ref _abProtocolListenAddress, value);
    }

    public int AbProtocolPort
    {
        get => _abProtocolPort;
        set => SetSettingProperty(ref _abProtocolPort, value);
    }

    public int ImageRetentionDays
    {
        get => _imageRetentionDays;
        set => SetSettingProperty(ref _imageRetentionDays, value);
    }

    public string SaveStatus
    {
        get => _saveStatus;
        private set => SetProperty(ref _saveStatus, value);
    }

    public bool IsDirty
    {
        get => _isDirty;
        private set => SetProperty(ref _isDirty, value);
    }

    public bool HasValidationErrors
    {
        get => _hasValidationErrors;
        private set => SetProperty(ref _hasValidationErrors, value);
    }

    public string ValidationMessage
    {
        get => _validationMessage;
        private set => SetProperty(ref _validationMessage, value);
    }

    public string SerialPortScanStatus
    {
        get => _serialPortScanStatus;
        private set => SetProperty(ref _serialPortScanStatus, value);
    }

    public string PlcPointMapStatus
    {
        get => _plcPointMapStatus;
        private set => SetProperty(ref _plcPointMapStatus, value);
    }

    /// <summary>
    /// An unchanged value does nothing; otherwise the view is re-filtered and the count and
    /// clear-command state that depend on the text are refreshed.
    /// </summary>
    public string PlcPointSearchText
    {
        get => _plcPointSearchText;
        set
        {
            if (!SetProperty(ref _plcPointSearchText, value))
            {
                return;
            }

            PlcPointsView.Refresh();
            OnPropertyChanged(nameof(FilteredPlcPointCount));
            ClearPlcPointSearchCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Counts rows passing the filter by enumerating the view; nothing stores it, so each place
    /// that changes the filter or the rows raises its change notice by hand.
    /// </summary>
    public int FilteredPlcPointCount =>
        PlcPointsView.Cast<object>().Count();

    public AsyncRelayCommand SaveCommand { get; }

    public AsyncRelayCommand ReloadCommand { get; }

    public AsyncRelayCommand ReloadPlcPointMapCommand { get; }

    public AsyncRelayCommand ReadPlcMotionParametersCommand { get; }

    public AsyncRelayCommand WritePlcMotionParametersCommand { get; }

    public RelayCommand RefreshSerialPortsCommand { get; }

    public RelayCommand ClearPlcPointSearchCommand { get; }

    /// <summary>
    /// Copies every stored setting into the properties while _isLoading suppresses dirty marking,
    /// loads the point map from the configured path, then clears the dirty flag and runs one full
    /// validation. Any failure, including a blank point-map path or an unreadable file, ends
    /// loading and reports the base exception message; properties assigned before the failure keep
    /// their new values.
    /// </summary>
    public async Task InitializeAsync()
    {
        _isLoading = true;
        try
        {
            var settings = await _repository.LoadAsync();
            StationName = settings.StationName;
            ControlNetworkAddress = settings.ControlNetworkAddress;
            PlcDriver = settings.Plc.Driver;
            PlcSerialPort = settings.PlcSerial.PortName;
            PlcBaudRate = settings.PlcSerial.BaudRate;
            PlcDataBits = settings.PlcSerial.DataBits;
            PlcParity = settings.PlcSerial.Parity;
            PlcStopBits = settings.PlcSerial.StopBits;
            PlcTcpAddress = settings.Plc.Address;
            PlcTcpPort = settings.Plc.Port;
            PlcUnitId = settings.PlcUnitId;
            PlcPointMapPath = settings.PlcPointMapPath;
            _loadedSettingsPlcPointMapPath = settings.PlcPointMapPath;
            PlcConnectTimeoutMilliseconds = settings.PlcConnectTimeoutMilliseconds;
            PlcReadTimeoutMilliseconds = settings.PlcReadTimeoutMilliseconds;
            PlcHeartbeatTimeoutMilliseconds = settings.AbProtocol.PlcHeartbeatTimeoutMilliseconds;
            PlcAutoDiscoverPort = settings.PlcAutoDiscoverPort;
            // The scan runs after PlcSerialPort has been set so that discovery receives the stored
            // port name.
            RefreshSerialPorts();
            PollingMilliseconds = settings.PlcPollingMilliseconds;
            PlcYMaxSpeed = settings.PlcMotionParameters.YMaxSpeed;
            PlcXMaxSpeed = settings.PlcMotionParameters.XMaxSpeed;
            PlcZMaxSpeed = settings.PlcMotionParameters.ZMaxSpeed;
            PlcPositionSettleTimeMilliseconds = settings.PlcMotionParameters.PositionSettleTimeMilliseconds;
            RobotPositionAddress = settings.RobotPosition.Address;
            RobotPositionPort = settings.RobotPosition.Port;
            PlanApiBaseUrl = settings.PlanApi.Address;
            AbProtocolEnabled = settings.AbProtocol.Enabled;
            AbProtocolListenAddress = settings.AbProtocol.ListenAddress;
            AbProtocolPort = settings.AbProtocol.Port;
            ImageRetentionDays = settings.ImageRetentionDays;
            // Loaded while _isLoading is still true, so adding the point rows is not treated as an
            // edit.
            await LoadPlcPointMapAsync(settings.PlcPointMapPath);
            _isLoading = false;
            IsDirty = false;
            // Validation runs only here, once every field holds its stored value, because the
            // setters skipped it during loading.
            ValidateCurrentSettings();
            SaveStatus = $"已载入配置 · {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception ex)
        {
            _isLoading = false;
            SaveStatus = $"配置载入失败：{ex.GetBaseException().Message}";
        }
    }

    /// <summary>
    /// Checks for outside changes, validates, writes the point-map file and then the settings, and
    /// updates its bookkeeping; every failure is reported in SaveStatus rather than thrown.
    /// </summary>
    private async Task SaveAsync()
    {
        try
        {
            var current = await _repository.LoadAsync();
            var loadedPointMapPath = ResolvePointMapPath(_loadedPlcPointMapPath);
            // The stored point-map path, compared ignoring case, must still equal the one loaded,
            // and the loaded point-map file must have the same last write time; an edit to either
            // from elsewhere forces a reload instead of being overwritten.
            if (!string.Equals(current.PlcPointMapPath, _loadedSettingsPlcPointMapPath, StringComparison.OrdinalIgnoreCase) ||
                File.GetLastWriteTimeUtc(loadedPointMapPath) != _loadedPlcPointMapWriteTimeUtc)
            {
                SaveStatus = "PLC 点表已在其他页面更新，请先重新载入系统配置，再保存。";
                return;
            }

            var settings = await BuildSettingsAsync();
            // Unlike the live check, this validates the clamped values produced by
            // BuildSettingsAsync.
            var errors = TopologySettingsValidator.Validate(settings).ToList();
            var points = BuildPointDefinitions(errors);
            if (points.Count > 0)
            {
                errors.AddRange(PlcPointMapContract.Validate(points, settings.AbProtocol));
            }

            if (errors.Count > 0)
            {
                // At most four messages are shown, joined with a full-width semicolon.
                SaveStatus = $"配置未保存：{string.Join("；", errors.Take(4))}";
                return;
            }

            var pointMapPath = ResolvePointMapPath(settings.PlcPointMapPath);
            // The point map is written first; the path and write-time bookkeeping below runs only
            // after both writes return.
            await _plcPointMapRepository.SaveAsync(pointMapPath, points);
            await _repository.SaveAsync(settings);
            _loadedPlcPointMapPath = settings.PlcPointMapPath;
            _loadedSettingsPlcPointMapPath = settings.PlcPointMapPath;
            // Recording the new write time keeps the next save from mistaking this page's own
            // write for an outside change.
            _loadedPlcPointMapWriteTimeUtc = File.GetLastWriteTimeUtc(pointMapPath);
            await _auditStore.AppendAsync("Settings", "Save", _user.UserName, "RS232、A/B TCP 与 PLC 点表配置");
            IsDirty = false;
            SaveCommand.NotifyCanExecuteChanged();
            PlcPointMapStatus = $"已保存 {points.Count} 个点位 · 重启软件后生效";
            SaveStatus = $"配置已保存；PLC 地址变更需重启软件后生效 · {DateTime.Now:HH:mm:ss}";
        }
        catch (Exception ex)
        {
            SaveStatus = $"配置保存失败：{ex.GetBaseException().Message}";
        }
    }

    /// <summary>
    /// Starts from a fresh load of the stored settings, so values this page does not edit are kept,
    /// then overlays the page's fields. For an RTU driver the endpoint address is the serial port
    /// and its port is 0; otherwise the TCP address and port are used. Out-of-range numbers are
    /// clamped rather than rejected: a connect timeout of 50 is saved as 200, a read timeout of
    /// 20000 as 10000, and 0 retention days as 1.
    /// </summary>
    private async Task<AppSettings> BuildSettingsAsync()
    {
        var settings = await _repository.LoadAsync();
        settings.StationName = StationName.Trim();
        settings.ControlNetworkAddress = ControlNetworkAddress.Trim();
        var isRtu = PlcDriver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase);
        settings.Plc = new DeviceEndpointSettings(
            PlcDriver,
            isRtu ? PlcSerialPort.Trim() : PlcTcpAddress.Trim(),
            isRtu ? 0 : PlcTcpPort);
        settings.PlcSerial = new SerialChannelSettings(
            PlcSerialPort.Trim(),
            PlcBaudRate,
            PlcDataBits,
            PlcParity,
            PlcStopBits);
        settings.PlcUnitId = PlcUnitId;
        settings.PlcPointMapPath = PlcPointMapPath.Trim();
        settings.PlcConnectTimeoutMilliseconds = Math.Clamp(PlcConnectTimeoutMilliseconds, 200, 10000);
        settings.PlcReadTimeoutMilliseconds = Math.Clamp(PlcReadTimeoutMilliseconds, 100, 10000);
        settings.PlcMotionParameters.YMaxSpeed = PlcYMaxSpeed;
        settings.PlcMotionParameters.XMaxSpeed = PlcXMaxSpeed;
        settings.PlcMotionParameters.ZMaxSpeed = PlcZMaxSpeed;
        settings.PlcMotionParameters.PositionSettleTimeMilliseconds = PlcPositionSettleTimeMilliseconds;
        settings.PlcAutoDiscoverPort = PlcAutoDiscoverPort;
        settings.PlcPollingMilliseconds = PollingMilliseconds;
        // The robot endpoint always gets this fixed driver name; only its address and port come
        // from the page.
        settings.RobotPosition = new DeviceEndpointSettings(
            "Robot.PositionTcp",
            RobotPositionAddress.Trim(),
            RobotPositionPort);
        settings.PlanApi.Address = PlanApiBaseUrl.Trim();
        settings.AbProtocol.Enabled = AbProtocolEnabled;
        settings.AbProtocol.ListenAddress = AbProtocolListenAddress.Trim();
        settings.AbProtocol.Port = AbProtocolPort;
        settings.AbProtocol.PlcHeartbeatTimeoutMilliseconds = PlcHeartbeatTimeoutMilliseconds;
        settings.ImageRetentionDays = Math.Clamp(ImageRetentionDays, 1, 3650);
        return settings;
    }

    /// <summary>
    /// Replaces the port list with the discovery result for the current port name and reports the
    /// count; with no ports found the name can still be typed by hand.
    /// </summary>
    private void RefreshSerialPorts()
    {
        var ports = _serialPortDiscovery.GetCandidatePortNames(PlcSerialPort, true);
        AvailablePlcPorts.Clear();
        foreach (var port in ports)
        {
            AvailablePlcPorts.Add(port);
        }

        SerialPortScanStatus = ports.Count == 0
            ? "Windows 未检测到可用串口，仍可手动输入端口名"
            : $"已检测到 {ports.Count} 个候选串口：{string.Join("、", ports)}";
    }

    /// <summary>
    /// Re-reads the point map from the path now on the page rather than the saved one, keeping the
    /// dirty flag as it was; _isLoading is cleared even if the load throws.
    /// </summary>
    private async Task ReloadPlcPointMapAsync()
    {
        var wasDirty = IsDirty;
        _isLoading = true;
        try
        {
            await LoadPlcPointMapAsync(PlcPointMapPath);
            IsDirty = wasDirty;
            ValidateCurrentSettings();
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Fills the four motion fields from the PLC without marking the page dirty: the values are
    /// assigned while _isLoading is set, and both that flag and IsDirty are restored afterwards. A
    /// read failure throws before any field changes.
    /// </summary>
    private async Task ReadPlcMotionParametersAsync()
    {
        PlcMotionParameterStatus = "正在读取 D307 / D327 / D347 / D390...";
        var values = await ReadMotionParameterValuesAsync();
        // The previous flag value is restored rather than cleared, so a call during another load
        // leaves that load's suppression in place.
        var wasLoading = _isLoading;
        var wasDirty = IsDirty;
        _isLoading = true;
        try
        {
            (PlcYMaxSpeed, PlcXMaxSpeed, PlcZMaxSpeed, PlcPositionSettleTimeMilliseconds) = values;
        }
        finally
        {
            _isLoading = wasLoading;
        }

        IsDirty = wasDirty;
        SaveCommand.NotifyCanExecuteChanged();
        PlcMotionParameterStatus =
            $"PLC 当前值：Y {values.YMaxSpeed}，X {values.XMaxSpeed}，Z {values.ZMaxSpeed}，稳定 {values.PositionSettleTimeMilliseconds} ms · {DateTime.Now:HH:mm:ss}";
    }

    /// <summary>
    /// Writes only when the values are in range, the PLC snapshot reports connected and AxisMoving
    /// is not true; the four points are then written in order, read back, and any mismatch throws
    /// with expected and actual values. Stored settings are not changed, which is why the status
    /// asks the user to save as well.
    /// </summary>
    private async Task WritePlcMotionParametersAsync()
    {
        if (!MotionParameterValuesAreValid())
        {
            PlcMotionParameterStatus = "参数无效：速度必须为 1-1000，稳定时间必须为 0-10000 ms。";
            return;
        }

        var snapshot = await _plcPointService.ReadSnapshotAsync();
        if (!snapshot.IsConnected)
        {
            throw new InvalidOperationException(snapshot.Error ?? "PLC 未连接，不能写入运动参数。");
        }

        // A missing, invalid or null AxisMoving point reads as not moving, so it does not block
        // the write.
        if (ReadSnapshotBool(snapshot, "AxisMoving"))
        {
            throw new InvalidOperationException("移动轴正在运行，禁止修改运动参数。");
        }

        PlcMotionParameterStatus = "正在写入 PLC 并回读校验...";
        await _plcPointService.WriteAsync("YMaxSpeed", PlcYMaxSpeed);
        await _plcPointService.WriteAsync("XMaxSpeed", PlcXMaxSpeed);
        await _plcPointService.WriteAsync("ZMaxSpeed", PlcZMaxSpeed);
        await _plcPointService.WriteAsync("PositionSettleTimeMs", PlcPositionSettleTimeMilliseconds);

        // Read-back uses the same point lookup as the read command, so a value the PLC changed or
        // did not accept shows up as a mismatch.
        var actual = await ReadMotionParameterValuesAsync();
        if (actual.YMaxSpeed != PlcYMaxSpeed ||
            actual.XMaxSpeed != PlcXMaxSpeed ||
            actual.ZMaxSpeed != PlcZMaxSpeed ||
            actual.PositionSettleTimeMilliseconds != PlcPositionSettleTimeMilliseconds)
        {
            throw new InvalidOperationException(
                $"PLC 参数回读不一致：期望 Y/X/Z/稳定={PlcYMaxSpeed}/{PlcXMaxSpeed}/{PlcZMaxSpeed}/{PlcPositionSettleTimeMilliseconds}，" +
                $"实收={actual.YMaxSpeed}/{actual.XMaxSpeed}/{actual.ZMaxSpeed}/{actual.PositionSettleTimeMilliseconds}。");
        }

        PlcMotionParameterStatus = $"写入并回读校验成功 · {DateTime.Now:HH:mm:ss}；点击“保存配置”同步保存期望值。";
        // The audit entry is written only after the read-back matched.
        await _auditStore.AppendAsync(
            "PLC",
            "WriteMotionParameters",
            _user.UserName,
            $"Y={PlcYMaxSpeed}, X={PlcXMaxSpeed}, Z={PlcZMaxSpeed}, SettleMs={PlcPositionSettleTimeMilliseconds}");
    }

    /// <summary>
    /// Reads Y, X, Z and then the settle time as separate point reads; the first failure throws and
    /// the remaining reads are not attempted.
    /// </summary>
    private async Task<(int YMaxSpeed, int XMaxSpeed, int ZMaxSpeed, int PositionSettleTimeMilliseconds)> ReadMotionParameterValuesAsync()
    {
        if (!_plcPointService.IsConnected)
        {
            throw new InvalidOperationException("PLC 未连接，不能读取运动参数。");
        }

        var yMaxSpeed = await ReadPlcIntAsync("YMaxSpeed");
        var xMaxSpeed = await ReadPlcIntAsync("XMaxSpeed");
        var zMaxSpeed = await ReadPlcIntAsync("ZMaxSpeed");
        var settleMilliseconds = await ReadPlcIntAsync("PositionSettleTimeMs");
        return (yMaxSpeed, xMaxSpeed, zMaxSpeed, settleMilliseconds);
    }

    /// <summary>
    /// Finds the point by key ignoring case; SingleOrDefault throws if two definitions match, and a
    /// missing key, an invalid read or a null value each throw with the most specific message
    /// available. Convert.ToInt32 rounds a fractional value instead of truncating it, to the even
    /// neighbour on a tie, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    private async Task<int> ReadPlcIntAsync(string key)
    {
        var definition = _plcPointService.PointDefinitions.SingleOrDefault(point =>
            point.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        if (definition is null)
        {
            throw new InvalidOperationException($"PLC 点表缺少 {key}。请先检查 PLC 点位配置。");
        }

        var value = await _plcPointService.ReadPointAsync(definition);
        if (!value.IsValid || value.Value is null)
        {
            throw new InvalidOperationException(value.Error ?? $"PLC 点位 {definition.SourceAddress ?? key} 读取失败。");
        }

        return Convert.ToInt32(value.Value);
    }

    /// <summary>
    /// Speeds must be 1 to 1000 and settle time 0 to 10000 ms, bounds included, so a speed of 0 or
    /// 1001 fails; used by the write guard, the write itself and live validation.
    /// </summary>
    private bool MotionParameterValuesAreValid()
    {
        return PlcYMaxSpeed is >= 1 and <= 1000 &&
            PlcXMaxSpeed is >= 1 and <= 1000 &&
            PlcZMaxSpeed is >= 1 and <= 1000 &&
            PlcPositionSettleTimeMilliseconds is >= 0 and <= 10000;
    }

    /// <summary>
    /// A missing key, an invalid point or a null value gives false; otherwise the value goes
    /// through Convert.ToBoolean.
    /// </summary>
    private static bool ReadSnapshotBool(PlcSnapshot snapshot, string key)
    {
        return snapshot.Points.TryGetValue(key, out var point) &&
            point.IsValid &&
            point.Value is not null &&
            Convert.ToBoolean(point.Value);
    }

    /// <summary>
    /// Detaches handlers from the old rows before clearing so they can no longer mark the page
    /// dirty, loads the file, records the configured path and the file's write time for the save
    /// conflict check, and wraps each point in an editor row that reports its changes back here.
    /// </summary>
    private async Task LoadPlcPointMapAsync(string configuredPath)
    {
        foreach (var item in PlcPoints)
        {
            item.PropertyChanged -= OnPlcPointChanged;
        }

        PlcPoints.Clear();
        var fullPath = ResolvePointMapPath(configuredPath);
        var points = await _plcPointMapRepository.LoadAsync(fullPath);
        _loadedPlcPointMapPath = configuredPath;
        _loadedPlcPointMapWriteTimeUtc = File.GetLastWriteTimeUtc(fullPath);
        foreach (var point in points)
        {
            var item = new PlcPointEditorItem(point);
            item.PropertyChanged += OnPlcPointChanged;
            PlcPoints.Add(item);
        }

        PlcPointsView.Refresh();
        OnPropertyChanged(nameof(FilteredPlcPointCount));
        PlcPointMapStatus = $"已载入 {PlcPoints.Count} 个点位 · {fullPath}";
    }

    /// <summary>
    /// A row passes when every search term occurs, ignoring case, in at least one of the listed
    /// fields. Terms split on spaces, tabs and both ASCII and full-width commas, so "Y, speed"
    /// matches a row whose key contains "Y" and whose display name contains "speed". A blank
    /// search, or an item that is not a point row, passes.
    /// </summary>
    private bool MatchesPlcPointSearch(object item)
    {
        if (item is not PlcPointEditorItem point || string.IsNullOrWhiteSpace(PlcPointSearchText))
        {
            return true;
        }

        var terms = PlcPointSearchText.Split(
            [' ', '\t', ',', '，'],
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var searchableValues = new[]
        {
            point.DisplayName,
            point.Key,
            point.SourceAddress,
            point.AreaText,
            point.ModbusAddressText,
            point.ValueTypeText,
            point.Access,
            point.Unit ?? string.Empty
        };
        return terms.All(term => searchableValues.Any(value =>
            value.Contains(term, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Any property change on a point row counts as an edit unless a load is under way.
    /// </summary>
    private void OnPlcPointChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_isLoading)
        {
            return;
        }

        IsDirty = true;
        SaveStatus = "PLC 点表有未保存的更改";
        ValidateCurrentSettings();
    }

    /// <summary>
    /// Collects definitions from rows that build cleanly and appends each failing row's message to
    /// the caller's list, so one bad row does not hide the others; an empty table adds its own
    /// error.
    /// </summary>
    private IReadOnlyList<PlcPointDefinition> BuildPointDefinitions(List<string> errors)
    {
        var points = new List<PlcPointDefinition>(PlcPoints.Count);
        foreach (var item in PlcPoints)
        {
            if (item.TryBuildDefinition(out var definition, out var error))
            {
                points.Add(definition);
            }
            else
            {
                errors.Add(error);
            }
        }

        if (PlcPoints.Count == 0)
        {
            errors.Add("PLC 点表不能为空。");
        }

        return points;
    }

    /// <summary>
    /// A blank path throws; a relative path is resolved against the application's base directory
    /// rather than the working directory, so "config\points.json" becomes that directory followed
    /// by config\points.json.
    /// </summary>
    private static string ResolvePointMapPath(string configuredPath)
    {
        if (string.IsNullOrWhiteSpace(configuredPath))
        {
            throw new InvalidOperationException("PLC 点表文件路径不能为空。");
        }

        return Path.IsPathRooted(configuredPath)
            ? Path.GetFullPath(configuredPath)
            : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, configuredPath));
    }

    /// <summary>
    /// Returns true only if the value actually changed; outside loading, a change marks the page
    /// dirty and revalidates the whole form.
    /// </summary>
    private bool SetSettingProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        if (!SetProperty(ref field, value, propertyName))
        {
            return false;
        }

        if (!_isLoading)
        {
            IsDirty = true;
            SaveStatus = "有未保存的配置更改";
            ValidateCurrentSettings();
        }

        return true;
    }

    /// <summary>
    /// Builds a temporary settings object from the raw page values, with no repository load and no
    /// clamping, so out-of-range numbers are reported here. Checks the topology validator does not
    /// make are added, then the point-map checks; the first three messages are shown and the save
    /// guard is re-evaluated.
    /// </summary>
    private void ValidateCurrentSettings()
    {
        var current = new AppSettings
        {
            StationName = StationName.Trim(),
            ControlNetworkAddress = ControlNetworkAddress.Trim(),
            Plc = new DeviceEndpointSettings(
                PlcDriver,
                PlcDriver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase)
                    ? PlcSerialPort.Trim()
                    : PlcTcpAddress.Trim(),
                PlcDriver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase) ? 0 : PlcTcpPort),
            PlcSerial = new SerialChannelSettings(PlcSerialPort.Trim(), PlcBaudRate, PlcDataBits, PlcParity, PlcStopBits),
            PlcUnitId = PlcUnitId,
            PlcPollingMilliseconds = PollingMilliseconds,
            PlcAutoDiscoverPort = PlcAutoDiscoverPort,
            RobotPosition = new DeviceEndpointSettings("Robot.PositionTcp", RobotPositionAddress.Trim(), RobotPositionPort),
            PlanApi = new DeviceEndpointSettings("WebApi", PlanApiBaseUrl.Trim(), 0),
            AbProtocol = new AbProtocolSettings
            {
                Enabled = AbProtocolEnabled,
                ListenAddress = AbProtocolListenAddress.Trim(),
                Port = AbProtocolPort
            },
            ImageRetentionDays = ImageRetentionDays
        };
        var errors = TopologySettingsValidator.Validate(current).ToList();
        if (string.IsNullOrWhiteSpace(StationName))
        {
            // Inserted at the front so this error is always among the three messages shown.
            errors.Insert(0, "工位名称不能为空。");
        }

        if (ImageRetentionDays is < 1 or > 3650)
        {
            errors.Add("结果保留天数必须为 1-3650。");
        }

        if (PlcHeartbeatTimeoutMilliseconds is < 1000 or > 30000)
        {
            errors.Add("PLC 心跳超时必须为 1000-30000 ms。");
        }

        if (!MotionParameterValuesAreValid())
        {
            errors.Add("PLC 速度必须为 1-1000，到位稳定时间必须为 0-10000 ms。");
        }

        // Point rows are rebuilt on every validation, so a bad row's error appears as soon as it
        // is edited.
        var points = BuildPointDefinitions(errors);
        if (points.Count > 0)
        {
            errors.AddRange(PlcPointMapContract.Validate(points, current.AbProtocol));
        }

        HasValidationErrors = errors.Count > 0;
        ValidationMessage = string.Join("；", errors.Take(3));
        SaveCommand.NotifyCanExecuteChanged();
    }
}
