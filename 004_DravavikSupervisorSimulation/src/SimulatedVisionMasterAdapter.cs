/*
 * Simulates a vision host. InitializeAsync or ShowEditorAsync stores the procedure name and
 * solution path and marks the host initialized, show and hide toggle the editor flag, and
 * RunProcedureAsync returns fixed position, angle, score and code values. ShutdownAsync and
 * DisposeAsync clear both flags but keep the stored names, so a later run needs another initialize
 * or show first.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Simulation;

public sealed class SimulatedVisionMasterAdapter : IVisionMasterAdapter
{
    private string _procedureName = "定位流程";
    private string _solutionPath = string.Empty;
    private bool _editorVisible;

    public string DriverName => "Simulation.VisionMaster";

    public bool IsSdkAvailable => true;

    public bool IsInitialized { get; private set; }

    public string Status => IsInitialized ? "模拟方案已加载" : "未初始化";

    public Task InitializeAsync(VeldedorVisionSettings settings, CancellationToken cancellationToken = default)
    {
        _procedureName = settings.ProcedureName;
        _solutionPath = settings.SolutionPath;
        IsInitialized = true;
        return Task.CompletedTask;
    }

    public Task<VisionMasterHostStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        // Both of the first two flags report IsInitialized, and the process id is the current
        // process's own.
        return Task.FromResult(new VisionMasterHostStatus(
            IsInitialized,
            IsInitialized,
            _editorVisible,
            Environment.ProcessId,
            _solutionPath,
            Status));
    }

    /// <summary>
    /// Showing the editor also initializes the host, so this can be called without InitializeAsync.
    /// </summary>
    public Task<VisionMasterHostStatus> ShowEditorAsync(VeldedorVisionSettings settings, CancellationToken cancellationToken = default)
    {
        _procedureName = settings.ProcedureName;
        _solutionPath = settings.SolutionPath;
        IsInitialized = true;
        _editorVisible = true;
        return GetStatusAsync(cancellationToken);
    }

    public Task<VisionMasterHostStatus> HideEditorAsync(CancellationToken cancellationToken = default)
    {
        _editorVisible = false;
        return GetStatusAsync(cancellationToken);
    }

    public Task SaveAsync(CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task<VisionRunResult> RunProcedureAsync(string? procedureName = null, CancellationToken cancellationToken = default)
    {
        // Runs fail until the host is initialized; the cancellation token is not checked.
        if (!IsInitialized)
        {
            throw new InvalidOperationException("VisionMaster 方案尚未初始化。");
        }

        var output = new Dictionary<string, object?>
        {
            ["X"] = 0.084,
            ["Y"] = -0.126,
            ["Angle"] = 0.042,
            ["Score"] = 0.982,
            ["QrCode"] = "TRAY-240818-018"
        };

        // A null procedure name falls back to the stored one. The result always reports success
        // with a 42 ms duration, and a new output dictionary is built on each call.
        return Task.FromResult(new VisionRunResult(true, procedureName ?? _procedureName, "模拟流程运行成功", output, TimeSpan.FromMilliseconds(42)));
    }

    public Task ShutdownAsync(CancellationToken cancellationToken = default)
    {
        IsInitialized = false;
        _editorVisible = false;
        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        IsInitialized = false;
        _editorVisible = false;
        return ValueTask.CompletedTask;
    }
}
