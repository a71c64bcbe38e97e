/*
 * Boots the supervisor desktop app. The constructor runs the Velopack hook and attaches the global
 * exception handlers. OnStartup then loads settings, picks a simulated, Modbus RTU or Modbus TCP
 * PLC point service, builds and starts the generic host, prepares the audit store and device
 * registry, and loops the login dialog until a main workspace opens. A logout closes the workspace
 * and returns to login, guarded by _switchingUser, while any other close of the window ends the
 * app. Recoverable faults are moved to the UI thread, logged, shown, and may request a production
 * stop, and _isShuttingDown makes sure Shutdown is requested once.
 */
namespace Dravavik.Supervisor.Desktop;

using System.IO;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Desktop.Services;
using Dravavik.Supervisor.Desktop.ViewModels;
using Dravavik.Supervisor.Veldedor;
using Dravavik.Supervisor.Infrastructure;
using Dravavik.Supervisor.Simulation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Velopack;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Null until startup has built the host; ShowLogin, ShowMainWorkspace and
    /// RequestSafetyStopAsync check it before resolving services.
    /// </summary>
    private IHost? _host;
    private IApplicationDiagnostics? _diagnostics;
    private ApplicationFaultService? _faultService;
    /// <summary>
    /// Timestamps of recent dispatcher exceptions, trimmed to a 30-second window by
    /// HasRepeatedDispatcherFaults.
    /// </summary>
    private readonly Queue<DateTimeOffset> _dispatcherFaults = [];
    /// <summary>
    /// True only while a logout is closing the workspace window, so the Closed handler disposes the
    /// workspace without ending the application.
    /// </summary>
    private bool _switchingUser;
    /// <summary>
    /// Set by RequestShutdown and OnExit; once true, login, fault message boxes and safety stops
    /// are skipped.
    /// </summary>
    private bool _isShuttingDown;
    /// <summary>
    /// Latches after the first fatal message box so a later fatal fault shuts down without opening
    /// another one.
    /// </summary>
    private bool _fatalErrorShowing;

    public App()
    {
        // The Velopack startup hook runs first, before any exception handler is attached.
        VelopackApp.Build().Run();
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    /// <summary>
    /// This is an async void override, so every step from the settings load onward is wrapped and
    /// routed to ReportFatalStartup rather than escaping.
    /// </summary>
    protected override async void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);
        var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DRAVAVIK", "Supervisor");
        // Diagnostics and the fault service are created before the try so that a failure in any
        // later step can still be logged.
        _diagnostics = new FileApplicationDiagnostics(Path.Combine(appData, "logs", "supervisor.log"));
        _faultService = new ApplicationFaultService();
        _faultService.FaultReported += OnApplicationFaultReported;
        try
        {
            _diagnostics.Write("Lifecycle", "Application startup requested.");
            var settingsRepository = new JsonSettingsRepository(Path.Combine(appData, "settings.json"));
            // Settings are loaded before the host exists because the PLC driver string decides
            // both the point service and which adapters get registered.
            var startupSettings = await settingsRepository.LoadAsync();
            var plcPointService = await CreatePlcPointServiceAsync(startupSettings, _diagnostics);
            _host = BuildHost(appData, _diagnostics, _faultService, settingsRepository, plcPointService, startupSettings);
            await _host.StartAsync();
            // Runs after StartAsync, so the hosted services (the PLC monitor and the protocol TCP
            // server) have already been started.
            await _host.Services.GetRequiredService<IAuditStore>().InitializeAsync();
            await _host.Services.GetRequiredService<IDeviceRegistry>().RefreshAsync();
            // Blocks in modal dialogs until a user signs in or cancels.
            ShowLogin();
        }
        catch (Exception exception)
        {
            ReportFatalStartup("应用启动失败", exception);
        }
    }

    protected override void OnExit(System.Windows.ExitEventArgs e)
    {
        // Set first so fault handlers and logout logic that fire during teardown do nothing.
        _isShuttingDown = true;
        try
        {
            if (_faultService is not null)
            {
                _faultService.FaultReported -= OnApplicationFaultReported;
            }
            if (_host is not null)
            {
                var host = _host;
                // Stopping runs on a pool thread and is waited on synchronously, so its awaits do
                // not try to resume on the UI thread that is blocked here; hosted services get 5
                // seconds to stop.
                Task.Run(async () =>
                {
                    await host.StopAsync(TimeSpan.FromSeconds(5));
                    if (host is IAsyncDisposable asyncDisposable) await asyncDisposable.DisposeAsync();
                    else host.Dispose();
                }).GetAwaiter().GetResult();
            }
            _diagnostics?.Write("Lifecycle", $"Application exited with code {e.ApplicationExitCode}.");
        }
        catch (Exception exception)
        {
            _diagnostics?.Write("Shutdown", "Application shutdown failed.", exception);
        }
        // Reached even when stopping the host throws, because that failure is only logged.
        base.OnExit(e);
    }

    private static IHost BuildHost(
        string appData,
        IApplicationDiagnostics diagnostics,
        IApplicationFaultSink faultSink,
        ISettingsRepository settingsRepository,
        IPlcPointService plcPointService,
        AppSettings startupSettings)
    {
        // For a service type registered more than once, resolving a single instance returns the
        // last registration, so the simulation block below overrides earlier ones.
        return Host.CreateDefaultBuilder()
            .ConfigureServices(services =>
        {
            services.AddSingleton(diagnostics);
            services.AddSingleton<IApplicationFaultSink>(faultSink);
            services.AddSingleton<IAuthenticationService, DemoAuthenticationService>();
            services.AddSingleton<ICameraAdapter, VeldedorMvsCameraAdapter>();
            services.AddSingleton<IVisionMasterAdapter, VisionMasterAdapter>();
            services.AddSingleton<IRobotPositionAdapter, ProtocolPendingRobotPositionAdapter>();
            services.AddSingleton<ISerialPortDiscovery, SystemSerialPortDiscovery>();
            services.AddSingleton<IAbEquipmentController, PlcAbEquipmentController>();
            services.AddSingleton<IPlcProductionCycleService, PlcProductionCycleService>();
            services.AddHostedService<PlcProductionMonitor>();
            services.AddSingleton<IAbProtocolService, AbProtocolService>();
            services.AddHostedService<AbProtocolTcpServer>();
            services.AddSingleton<IDeviceRegistry, TopologyDeviceRegistry>();
            services.AddSingleton(settingsRepository);
            services.AddSingleton(startupSettings);
            // Factory registrations defer building the JSON repository and SQLite store until
            // first resolved, each file placed under appData.
            services.AddSingleton<IProcessPointRepository>(_ => new JsonProcessPointRepository(Path.Combine(appData, "process-points.json")));
            services.AddSingleton<IAuditStore>(_ => new SqliteAuditStore(Path.Combine(appData, "supervisor.db")));
            services.AddSingleton<IPlanApiClient>(_ => new WebApiPlanClient(new HttpClient
            {
                BaseAddress = WebApiPlanClient.NormalizeBaseAddress(startupSettings.PlanApi.Address),
            }));
            // Same case-insensitive prefix test as CreatePlcPointServiceAsync, so "Simulation" or
            // "simulationPlc" both select simulation here and there.
            if (startupSettings.Plc.Driver.StartsWith("Simulation", StringComparison.OrdinalIgnoreCase))
            {
                services.AddSingleton<IProductionOrchestrator, SimulatedProductionOrchestrator>();
                // Registered after the device adapters above, so these are the ones resolved and
                // simulation mode needs no camera, vision host or robot.
                services.AddSingleton<ICameraAdapter, SimulatedCameraAdapter>();
                services.AddSingleton<IVisionMasterAdapter, SimulatedVisionMasterAdapter>();
                services.AddSingleton<IRobotPositionAdapter, SimulatedRobotPositionAdapter>();
                // This registry replaces the topology one, so the RefreshAsync call in OnStartup
                // refreshes the simulated registry.
                services.AddSingleton<IDeviceRegistry, SimulatedDeviceRegistry>();
            }
            else services.AddSingleton<IProductionOrchestrator, ExternalAbProductionOrchestrator>();
            // The point service was built before the host, so this exact instance is registered.
            services.AddSingleton(plcPointService);
            services.AddSingleton<IMainWorkspaceFactory, MainWorkspaceFactory>();
        }).Build();
    }

    private static async Task<IPlcPointService> CreatePlcPointServiceAsync(AppSettings settings, IApplicationDiagnostics diagnostics)
    {
        if (settings.Plc.Driver.StartsWith("Simulation", StringComparison.OrdinalIgnoreCase)) return new SimulatedPlcPointService();
        // Relative map paths resolve against the executable's directory, not the working
        // directory.
        var mapPath = Path.IsPathRooted(settings.PlcPointMapPath) ? settings.PlcPointMapPath : Path.Combine(AppContext.BaseDirectory, settings.PlcPointMapPath);
        var definitions = await new PlcPointMapRepository().LoadAsync(mapPath);
        // The map is validated against the AB protocol settings before a driver is created, so an
        // invalid map fails startup.
        PlcPointMapContract.EnsureValid(definitions, settings.AbProtocol);
        // Uses Contains rather than a prefix: any driver name mentioning ModbusRtu selects RTU,
        // and every other non-simulation name falls through to Modbus TCP with the configured read
        // timeout.
        if (settings.Plc.Driver.Contains("ModbusRtu", StringComparison.OrdinalIgnoreCase)) return new ModbusRtuPlcPointService(definitions, diagnostics);
        return new ModbusTcpPlcPointService(definitions, settings.PlcReadTimeoutMilliseconds);
    }

    private void ShowLogin()
    {
        if (_host is null || _isShuttingDown) return;
        // Loops so that a workspace creation failure returns the user to a fresh login dialog
        // instead of leaving the app windowless.
        while (!_isShuttingDown)
        {
            var loginWindow = new LoginWindow(new LoginViewModel(
                _host.Services.GetRequiredService<IAuthenticationService>(),
                _host.Services.GetRequiredService<IApplicationFaultSink>()));
            // Cancelling or closing the dialog without a user ends the application.
            if (loginWindow.ShowDialog() != true || loginWindow.AuthenticatedUser is null)
            {
                RequestShutdown();
                return;
            }
            try
            {
                ShowMainWorkspace(loginWindow.AuthenticatedUser);
                // Leaves the loop only once the workspace window has been shown.
                break;
            }
            catch (Exception exception)
            {
                _diagnostics?.Write("Workspace", "Main workspace creation failed.", exception);
                System.Windows.MessageBox.Show($"工作台加载失败，程序已记录详细日志。\n\n{exception.GetBaseException().Message}\n\n日志：{_diagnostics?.LogFilePath ?? "不可用"}",
                    "无法进入工作台", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    private void ShowMainWorkspace(AuthenticatedUser user)
    {
        if (_host is null) throw new InvalidOperationException("应用服务尚未初始化。");
        // A new workspace is created for each login, and its Closed handler disposes it.
        var workspace = _host.Services.GetRequiredService<IMainWorkspaceFactory>().Create(user);
        var window = workspace.Window;
        workspace.Shell.LogoutRequested += (_, _) =>
        {
            if (_switchingUser || _isShuttingDown) return;
            // Stays true across window.Close so the Closed handler below sees a logout and does
            // not shut down.
            _switchingUser = true;
            window.Close();
            _switchingUser = false;
            // The next login dialog opens from inside this event handler, after the old window has
            // closed.
            ShowLogin();
        };
        window.Closed += (_, _) =>
        {
            workspace.Dispose();
            // Logout intentionally creates a fresh workspace and login. Only the
            // original window closing should end the application session.
            if (!_switchingUser) RequestShutdown();
        };
        // Making this the MainWindow lets OnApplicationFaultReported route faults to its shell
        // through DataContext.
        MainWindow = window;
        window.Show();
        _diagnostics?.Write("Workspace", $"Main workspace shown for role {user.Role}.");
        // Fire-and-forget: the window is shown before initialization finishes, and failures are
        // caught inside InitializeWorkspaceAsync.
        _ = InitializeWorkspaceAsync(workspace);
    }

    private async Task InitializeWorkspaceAsync(MainWorkspace workspace)
    {
        try { await workspace.InitializeAsync(); }
        catch (Exception exception)
        {
            _diagnostics?.Write("Workspace", "Workspace background initialization failed.", exception);
            // The warning is skipped when the window is no longer visible, for example after a
            // logout during initialization.
            if (workspace.Window.IsVisible)
            {
                System.Windows.MessageBox.Show(workspace.Window, $"部分页面初始化失败，详细信息已写入日志。\n\n{exception.GetBaseException().Message}",
                    "初始化异常", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        _diagnostics?.Write("Unhandled.Dispatcher", "Unhandled exception on the UI thread.", e.Exception);
        // Marked handled so WPF keeps running; only a fatal exception type or a third fault within
        // 30 seconds leads to shutdown.
        e.Handled = true;
        if (!IsFatalException(e.Exception) && !HasRepeatedDispatcherFaults())
        {
            // Isolated, non-fatal faults are reported as recoverable and the application
            // continues.
            _faultService?.Report("界面操作", e.Exception, true);
            return;
        }
        ShowFatalErrorAndShutdown(e.Exception);
    }

    private void OnApplicationFaultReported(object? sender, ApplicationFault fault)
    {
        // FaultReported can be raised from any thread; re-posting to the dispatcher lets the
        // handler touch windows.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(new Action(() => OnApplicationFaultReported(sender, fault)));
            return;
        }
        _diagnostics?.Write(
            fault.RequiresSafetyStop ? "Recoverable.Safety" : "Recoverable.Command",
            $"{fault.Operation}: {fault.Message}",
            fault.Exception);

        // With a workspace as MainWindow the shell shows the fault; before login or during
        // shutdown a message box is used instead, or nothing.
        if (MainWindow?.DataContext is ShellViewModel shell)
        {
            shell.ReportRecoverableFault(fault);
        }
        else if (!_isShuttingDown)
        {
            System.Windows.MessageBox.Show($"{fault.Operation}失败，程序将继续运行。\n\n{fault.Message}",
                "操作未完成", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }

        // The stop runs fire-and-forget, and its own failures are logged in
        // RequestSafetyStopAsync.
        if (fault.RequiresSafetyStop) _ = RequestSafetyStopAsync(fault);
    }

    private async Task RequestSafetyStopAsync(ApplicationFault fault)
    {
        // No stop is attempted before the host exists or once shutdown has begun.
        if (_host is null || _isShuttingDown) return;
        try
        {
            await _host.Services.GetRequiredService<IProductionOrchestrator>().StopAsync();
            _diagnostics?.Write("SafetyStop", $"Safety stop requested after {fault.Operation} failed.");
        }
        catch (Exception exception)
        {
            _diagnostics?.Write("SafetyStop", $"Safety stop failed after {fault.Operation} failed.", exception);
        }
    }

    private bool HasRepeatedDispatcherFaults()
    {
        var now = DateTimeOffset.Now;
        while (_dispatcherFaults.Count > 0 && now - _dispatcherFaults.Peek() > TimeSpan.FromSeconds(30)) _dispatcherFaults.Dequeue();
        _dispatcherFaults.Enqueue(now);
        return _dispatcherFaults.Count >= 3;
    }

    private static bool IsFatalException(Exception exception)
    {
        // GetBaseException unwraps inner exceptions, so a wrapped OutOfMemoryException still
        // counts as fatal.
        Exception baseException = exception.GetBaseException();
        return baseException is OutOfMemoryException
            or AccessViolationException
            or BadImageFormatException;
    }

    private void ShowFatalErrorAndShutdown(Exception exception)
    {
        if (_fatalErrorShowing)
        {
            // Never re-enter the same message box from a failing handler.
            RequestShutdown(-1);
            return;
        }
        // Set before Show because the modal box pumps messages and another dispatcher fault can
        // arrive while it is open.
        _fatalErrorShowing = true;
        System.Windows.MessageBox.Show($"应用连续发生无法恢复的界面错误，将在记录日志后安全退出。\n\n{exception.GetBaseException().Message}\n\n日志：{_diagnostics?.LogFilePath ?? "不可用"}",
            "应用错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        RequestShutdown(-1);
    }

    private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Only logs; whether the process ends is reported by IsTerminating, not decided here.
        _diagnostics?.Write("Unhandled.AppDomain", $"Unhandled exception. IsTerminating={e.IsTerminating}.", e.ExceptionObject as Exception);
    }

    private void OnUnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
        _diagnostics?.Write("Unhandled.Task", "Unobserved task exception.", e.Exception);
        // Marking the exception observed keeps it from being escalated by the runtime.
        e.SetObserved();
    }

    private void ReportFatalStartup(string title, Exception exception)
    {
        _diagnostics?.Write("Startup", title, exception);
        System.Windows.MessageBox.Show($"{title}。\n\n{exception.GetBaseException().Message}\n\n日志：{_diagnostics?.LogFilePath ?? "不可用"}",
            "DRAVAVIK 自动化测试控制台", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        // Exit code -1 signals a failed startup.
        RequestShutdown(-1);
    }

    private void RequestShutdown(int exitCode = 0)
    {
        // Guards against repeat calls, so the first requested exit code is the one passed to
        // Shutdown.
        if (_isShuttingDown) return;
        _isShuttingDown = true;
        Shutdown(exitCode);
    }
}
