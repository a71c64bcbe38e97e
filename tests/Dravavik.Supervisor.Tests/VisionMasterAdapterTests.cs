/*
 * Runs the vision adapter against a separate host process and checks its life cycle: status before
 * loading, initialization with a solution file, showing and hiding the editor, saving, running a
 * procedure and shutting down. Each test writes its own temporary solution file. After
 * initialization the solution is reported under a local solution folder, and Dispose removes both
 * paths. Other tests cover a host path that does not exist and a host process killed from outside,
 * which the adapter reports and starts again on the next initialization.
 */
using System.Diagnostics;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Veldedor;

namespace Dravavik.Supervisor.Tests;

/// <summary>VisionMasterAdapter against the vision host stand-in that the build puts in vision-host.</summary>
public sealed class VisionMasterAdapterTests : IDisposable
{
    /// <summary>
    /// A GUID in the name keeps each test's solution file apart.
    /// </summary>
    private readonly string _solution = Path.Combine(Path.GetTempPath(), $"vision-{Guid.NewGuid():N}.sol");
    private readonly VeldedorVisionSettings _settings;

    public VisionMasterAdapterTests()
    {
        File.WriteAllText(_solution, "solution");
        _settings = new VeldedorVisionSettings { SolutionPath = _solution, ProcedureName = "定位流程" };
    }

    /// <summary>
    /// This is the path the loaded solution is reported under: the local solution folder plus the
    /// temporary file's name.
    /// </summary>
    private string LocalSolution => Path.Combine(VeldedorSdkDiagnostics.GetLocalVisionMasterSolutionDirectory(), Path.GetFileName(_solution));

    public void Dispose()
    {
        File.Delete(_solution);
        // File.Delete does not throw for a missing file, so Dispose also works for tests that
        // never initialize.
        File.Delete(LocalSolution);
    }

    [Fact]
    public async Task Drives_the_host_the_finder_finds_and_maps_its_replies()
    {
        await using var vision = new VisionMasterAdapter();
        Assert.True(vision.IsSdkAvailable);
        // Before InitializeAsync no host is running, and running a procedure is refused.
        Assert.False((await vision.GetStatusAsync()).IsRunning);
        var refused = await Assert.ThrowsAsync<VeldedorSdkException>(() => vision.RunProcedureAsync());
        Assert.Contains("尚未加载", refused.Message);

        await vision.InitializeAsync(_settings);
        var status = await vision.GetStatusAsync();
        Assert.True(vision.IsInitialized);
        Assert.True(status.IsRunning && status.IsSolutionLoaded && !status.IsEditorVisible);
        // The host runs as a process separate from the test process.
        Assert.NotEqual(Environment.ProcessId, status.ProcessId);
        Assert.Equal(LocalSolution, status.SolutionPath);
        Assert.True((await vision.ShowEditorAsync(_settings)).IsEditorVisible);
        Assert.False((await vision.HideEditorAsync()).IsEditorVisible);
        await vision.SaveAsync();

        // The run comes back failed, with a message and no outputs, and the procedure name is
        // taken from the settings.
        var run = await vision.RunProcedureAsync();
        Assert.False(run.Succeeded);
        Assert.Equal("定位流程", run.ProcedureName);
        Assert.Contains("未安装", run.Message);
        Assert.Empty(run.Outputs);

        await vision.ShutdownAsync();
        // After shutdown the adapter is no longer initialized and no host runs.
        Assert.False(vision.IsInitialized);
        Assert.False((await vision.GetStatusAsync()).IsRunning);
    }

    [Fact]
    public async Task A_missing_host_is_reported_through_status_and_sdk_availability()
    {
        // Points the adapter at a host executable path that does not exist.
        await using var vision = new VisionMasterAdapter(Path.Combine(AppContext.BaseDirectory, "no-host", "Dravavik.Supervisor.VisionMasterHost.exe"));

        // The missing host already shows in IsSdkAvailable and Status right after construction.
        Assert.False(vision.IsSdkAvailable);
        Assert.Contains("未找到", vision.Status);
        Assert.False((await vision.GetStatusAsync()).IsRunning);
        await Assert.ThrowsAsync<VeldedorSdkException>(() => vision.InitializeAsync(_settings));
    }

    [Fact]
    public async Task A_host_that_dies_is_reported_and_started_again_on_the_next_request()
    {
        await using var vision = new VisionMasterAdapter();
        await vision.InitializeAsync(_settings);
        // The host's process id from the status is used to kill it from outside.
        using (var host = Process.GetProcessById((await vision.GetStatusAsync()).ProcessId))
        {
            host.Kill();
            await host.WaitForExitAsync();
        }
        // Waits up to 50 × 100 ms = 5 s for the adapter to notice the exit.
        for (var wait = 0; wait < 50 && vision.IsSdkAvailable; wait++) await Task.Delay(100);

        Assert.False(vision.IsSdkAvailable);
        Assert.False(vision.IsInitialized);
        Assert.Contains("已退出", vision.Status);
        // A new initialization starts the host again.
        await vision.InitializeAsync(_settings);
        Assert.True(vision.IsSdkAvailable && vision.IsInitialized);
    }
}
