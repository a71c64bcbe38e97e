using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Veldedor;

/// <summary>驱动独立的视觉大师宿主进程：标准输入输出上每行一条 JSON 请求、每行一条 JSON 应答。</summary>
public sealed class VisionMasterAdapter : IVisionMasterAdapter
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private static readonly UTF8Encoding Utf8 = new(false);
    private readonly string? _hostExecutable;
    /// <summary>Starting the host and writing a request take this gate, so lines never interleave.</summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>The requests waiting on the running host; each host started gets its own.</summary>
    private ConcurrentDictionary<long, TaskCompletionSource<HostReply>> _pending = new();
    private Process? _process;
    private bool _shutdownRequested;
    private bool _hostFailed;
    private long _lastRequestId;
    private string _procedureName = string.Empty;
    private VisionMasterHostStatus? _hostStatus;
    private string _status = "VisionMaster Host 未启动";

    /// <summary>Drives the host that <see cref="VeldedorSdkDiagnostics.FindVisionMasterHostExecutable"/> finds.</summary>
    public VisionMasterAdapter()
        : this(VeldedorSdkDiagnostics.FindVisionMasterHostExecutable())
    {
    }

    public VisionMasterAdapter(string? hostExecutable)
    {
        _hostExecutable = hostExecutable;
    }

    public string DriverName => "VisionMaster.Host";

    /// <summary>False while the host program is missing, or after it died or failed to start.</summary>
    public bool IsSdkAvailable => IsHostInstalled && !_hostFailed;

    public bool IsInitialized => IsHostRunning && _hostStatus?.IsSolutionLoaded == true;

    public string Status => IsHostInstalled ? _status : "未找到 VisionMaster Host：" + (_hostExecutable
        ?? Path.Combine(VeldedorSdkDiagnostics.GetBundledVisionMasterSdkDirectory(), "Dravavik.Supervisor.VisionMasterHost.exe"));

    private bool IsHostInstalled => _hostExecutable is not null && File.Exists(_hostExecutable);

    private bool IsHostRunning => _process is { HasExited: false };

    public async Task InitializeAsync(VeldedorVisionSettings settings, CancellationToken cancellationToken = default)
        => await SendAsync(await LoadRequestAsync("initialize", settings, cancellationToken), cancellationToken);

    /// <summary>
    /// Asking for the status never starts the host: a host that is not running answers with
    /// IsRunning false and the adapter's own status text.
    /// </summary>
    public async Task<VisionMasterHostStatus> GetStatusAsync(CancellationToken cancellationToken = default)
        => IsHostRunning ? ToStatus(await SendAsync(new HostRequest(0, "status"), cancellationToken)) : NotRunningStatus();

    public async Task<VisionMasterHostStatus> ShowEditorAsync(VeldedorVisionSettings settings, CancellationToken cancellationToken = default)
        => ToStatus(await SendAsync(await LoadRequestAsync("showEditor", settings, cancellationToken), cancellationToken));

    public async Task<VisionMasterHostStatus> HideEditorAsync(CancellationToken cancellationToken = default)
        => IsHostRunning ? ToStatus(await SendAsync(new HostRequest(0, "hideEditor"), cancellationToken)) : NotRunningStatus();

    public async Task SaveAsync(CancellationToken cancellationToken = default)
        => await SendAsync(new HostRequest(0, "save"), cancellationToken);

    /// <summary>A null procedure name runs the procedure of the settings last given.</summary>
    public async Task<VisionRunResult> RunProcedureAsync(string? procedureName = null, CancellationToken cancellationToken = default)
    {
        string name = procedureName ?? _procedureName;
        HostReply reply = await SendAsync(new HostRequest(0, "run", ProcedureName: name), cancellationToken);
        Dictionary<string, object> outputs = [];
        foreach ((string key, JsonElement value) in reply.Outputs ?? [])
        {
            object? output = value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.GetDouble(),
                JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                _ => value.GetRawText()
            };
            if (output is not null) outputs[key] = output;
        }
        return new VisionRunResult(reply.Succeeded, reply.ProcedureName ?? name, reply.Message ?? string.Empty, outputs,
            TimeSpan.FromMilliseconds(reply.ElapsedMilliseconds));
    }

    /// <summary>Asks the host to exit, and ends it if it has not exited within five seconds.</summary>
    public async Task ShutdownAsync(CancellationToken cancellationToken = default)
    {
        Process? process = _process;
        if (process is null) return;
        _shutdownRequested = true;
        try
        {
            if (!process.HasExited)
            {
                await SendAsync(new HostRequest(0, "shutdown"), cancellationToken);
                using CancellationTokenSource exitWait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                exitWait.CancelAfter(TimeSpan.FromSeconds(5));
                await process.WaitForExitAsync(exitWait.Token);
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or VeldedorSdkException)
        {
        }
        finally
        {
            if (!process.HasExited) process.Kill(entireProcessTree: true);
            process.Dispose();
            _process = null;
            _hostStatus = null;
            _status = "VisionMaster Host 已关闭";
        }
    }

    public async ValueTask DisposeAsync() => await ShutdownAsync();

    /// <summary>
    /// The solution is first brought into the local solution folder, the only one used at run time.
    /// </summary>
    private async Task<HostRequest> LoadRequestAsync(string command, VeldedorVisionSettings settings, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(settings);
        string solutionPath = await VeldedorSdkDiagnostics.EnsureLocalVisionMasterSolutionAsync(settings.SolutionPath, cancellationToken);
        _procedureName = settings.ProcedureName;
        return new HostRequest(0, command, solutionPath, settings.ProcedureName,
            VeldedorSdkDiagnostics.FindVisionMasterInstallDirectory(settings.VisionMasterInstallDirectory));
    }

    /// <summary>
    /// Sends one request line, starting the host first if it is not running, and waits for the reply
    /// with the same id. A reply with ok false throws with the host's message.
    /// </summary>
    private async Task<HostReply> SendAsync(HostRequest request, CancellationToken cancellationToken)
    {
        TaskCompletionSource<HostReply> waiter = new(TaskCreationOptions.RunContinuationsAsynchronously);
        long id;
        ConcurrentDictionary<long, TaskCompletionSource<HostReply>> pending;
        await _gate.WaitAsync(cancellationToken);
        try
        {
            Process process = StartHostIfNeeded();
            pending = _pending;
            id = ++_lastRequestId;
            pending[id] = waiter;
            try
            {
                await process.StandardInput.WriteLineAsync(JsonSerializer.Serialize(request with { Id = id }, JsonOptions));
                await process.StandardInput.FlushAsync(cancellationToken);
            }
            catch (IOException exception)
            {
                pending.TryRemove(id, out _);
                throw new VeldedorSdkException("无法向 VisionMaster Host 发送请求：" + exception.Message, exception);
            }
        }
        finally
        {
            _gate.Release();
        }

        HostReply reply;
        try
        {
            reply = await waiter.Task.WaitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // A reply that comes after the caller stopped waiting finds no waiter and is dropped.
            pending.TryRemove(id, out _);
            throw;
        }
        _hostStatus = ToStatus(reply);
        _status = reply.Message ?? string.Empty;
        return reply.Ok ? reply : throw new VeldedorSdkException(_status);
    }

    private Process StartHostIfNeeded()
    {
        if (_process is { HasExited: false } running) return running;
        _process?.Dispose();
        _process = null;
        if (!IsHostInstalled) throw new VeldedorSdkException(Status);

        Process process = new()
        {
            StartInfo = new ProcessStartInfo(_hostExecutable!)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardInputEncoding = Utf8,
                StandardOutputEncoding = Utf8,
                WorkingDirectory = Path.GetDirectoryName(_hostExecutable!)!,
            }
        };
        try
        {
            process.Start();
        }
        catch (Exception exception) when (exception is Win32Exception or InvalidOperationException)
        {
            process.Dispose();
            _hostFailed = true;
            _status = "VisionMaster Host 启动失败：" + exception.Message;
            throw new VeldedorSdkException(_status, exception);
        }

        _process = process;
        _shutdownRequested = false;
        _hostFailed = false;
        _hostStatus = null;
        // A host started after one died gets new waiters, so the dead host's reader, failing its
        // own, never fails a request sent to this one.
        ConcurrentDictionary<long, TaskCompletionSource<HostReply>> pending = _pending = new();
        _ = Task.Run(() => ReadRepliesAsync(process, pending));
        return process;
    }

    /// <summary>
    /// Hands each reply line to the request waiting for its id. When the host's output ends
    /// without a shutdown request, the host is reported dead and every waiting request fails.
    /// </summary>
    private async Task ReadRepliesAsync(Process process, ConcurrentDictionary<long, TaskCompletionSource<HostReply>> pending)
    {
        try
        {
            while (await process.StandardOutput.ReadLineAsync() is { } line)
            {
                HostReply? reply;
                try
                {
                    reply = JsonSerializer.Deserialize<HostReply>(line, JsonOptions);
                }
                catch (JsonException)
                {
                    continue;
                }
                if (reply is not null && pending.TryRemove(reply.Id, out TaskCompletionSource<HostReply>? waiter))
                    waiter.TrySetResult(reply);
            }
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException or InvalidOperationException)
        {
        }

        string message = "VisionMaster Host 已退出";
        if (!ReferenceEquals(process, _process) || _shutdownRequested)
        {
            message = "VisionMaster Host 已关闭";
        }
        else
        {
            // The message is set before the failure flag, so whoever sees IsSdkAvailable drop
            // also reads why.
            _hostStatus = null;
            if (process.WaitForExit(1000)) message += $"，退出码 {process.ExitCode}";
            _status = message;
            _hostFailed = true;
        }
        foreach (long id in pending.Keys)
        {
            if (pending.TryRemove(id, out TaskCompletionSource<HostReply>? waiter))
                waiter.TrySetException(new VeldedorSdkException(message));
        }
    }

    private VisionMasterHostStatus NotRunningStatus()
        => new(false, false, false, 0, string.Empty, Status);

    private static VisionMasterHostStatus ToStatus(HostReply reply)
        => new(reply.IsRunning, reply.IsSolutionLoaded, reply.IsEditorVisible, reply.ProcessId,
            reply.SolutionPath ?? string.Empty, reply.Message ?? string.Empty);

    private sealed record HostRequest(long Id, string Command, string? SolutionPath = null, string? ProcedureName = null,
        string? InstallDirectory = null);

    private sealed record HostReply(long Id, bool Ok, string? Message, bool IsRunning, bool IsSolutionLoaded,
        bool IsEditorVisible, int ProcessId, string? SolutionPath, bool Succeeded, string? ProcedureName,
        Dictionary<string, JsonElement>? Outputs, double ElapsedMilliseconds);
}
