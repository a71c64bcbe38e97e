/*
 * Drives a PLC production cycle by polling and commanding named points, with every public
 * operation serialized by one async gate. Polling reads the initialization flag, acknowledges the
 * single-tray and completed-count registers by writing 0 and reading it back, and can issue the
 * start request when auto start is on. The stored tray count must be written once per
 * initialization through PrepareStoredTrayCountAsync before any start is accepted, and it is
 * cleared together with the start-sent flag whenever the PLC reports it is not initialized. State
 * is published as an immutable snapshot replaced with volatile writes, so readers see one whole
 * snapshot without taking the gate.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

public sealed class PlcProductionCycleService : IPlcProductionCycleService
{
    private readonly IPlcPointService _plc;
    private readonly AbProtocolSettings _settings;
    private readonly IApplicationDiagnostics? _diagnostics;
    /// <summary>
    /// Kept outside the snapshot and accessed with Volatile, so callers can toggle it at any time
    /// without the gate.
    /// </summary>
    private bool _autoStartEnabled;
    /// <summary>
    /// Set only after the start request is written, and cleared only when a poll sees the
    /// initialization flag false; it limits auto start to once per initialization.
    /// </summary>
    private bool _startSentForInitialization;
    /// <summary>
    /// Null means nothing has been written in the current initialization; it is set only after the
    /// written value reads back equal.
    /// </summary>
    private int? _storedTrayCount;
    /// <summary>
    /// Every public method waits on this gate before touching the PLC, so multi-step
    /// write-and-readback sequences never interleave; StartCoreAsync assumes the caller already
    /// holds it.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private PlcProductionCycleSnapshot _snapshot = new(false, false, false, false, 0, false, 0, "等待 PLC 连接", null);

    public PlcProductionCycleService(IPlcPointService plc, AppSettings settings, IApplicationDiagnostics? diagnostics = null)
    {
        _plc = plc;
        _settings = settings.AbProtocol;
        _diagnostics = diagnostics;
    }

    public bool AutoStartEnabled
    {
        get => Volatile.Read(ref _autoStartEnabled);
        set => Volatile.Write(ref _autoStartEnabled, value);
    }

    /// <summary>
    /// Each published snapshot carries a stale AutoStartEnabled, so the current flag is overlaid on
    /// read.
    /// </summary>
    public PlcProductionCycleSnapshot Snapshot => Volatile.Read(ref _snapshot) with { AutoStartEnabled = AutoStartEnabled };

    public async Task PollAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            try
            {
                var initialized = await _plc.ReadBoolAsync(_settings.InitializationCompletePoint, cancellationToken);
                // A null read means the point gave no valid value; only connection and
                // initialization are cleared, and the other fields keep their last values.
                if (initialized is null)
                {
                    Publish(_snapshot with { Connected = false, Initialized = false, Message = "M65 无有效读值" });
                    return;
                }

                // While the PLC reports not initialized, the per-initialization state is reset so
                // a fresh tray count can be written and a new start sent.
                if (!initialized.Value)
                {
                    _startSentForInitialization = false;
                    _storedTrayCount = null;
                    Publish(_snapshot with { Connected = true, Initialized = false, StartSent = false, BatchCompleted = false, StoredTrayCount = null, Message = "PLC 正在上电初始化，等待 M65=1" });
                    return;
                }

                Publish(_snapshot with { Connected = true, Initialized = true, Message = "PLC 初始化完成" });

                var done = await _plc.ReadIntAsync(_settings.SingleTrayCompletedPoint, cancellationToken);
                var completed = await _plc.ReadIntAsync(_settings.CompletedTrayCountPoint, cancellationToken);
                // Both registers must read validly before anything is written back.
                if (done is null || completed is null)
                {
                    Publish(_snapshot with { Message = "D200/D201 读取失败，未清除完成标志" });
                    return;
                }

                // Out-of-range values are reported without clearing either register, leaving them
                // for the PLC or an operator to resolve.
                if (done is not (0 or 1) || completed is < 0 or > 3)
                {
                    Publish(_snapshot with { Message = $"完成标志值异常：D200={done}，D201={completed}；未写入清零" });
                    return;
                }

                // An acknowledgement counts only if the readback is 0; otherwise the throw is
                // caught below, published and rethrown.
                if (done == 1)
                {
                    await _plc.WriteAsync(_settings.SingleTrayCompletedPoint, 0, cancellationToken);
                    var ack = await _plc.ReadIntAsync(_settings.SingleTrayCompletedPoint, cancellationToken);
                    if (ack != 0) throw new InvalidOperationException($"D200 清零读回为 {ack?.ToString() ?? "无效"}。");
                    Publish(_snapshot with { SingleTrayAcknowledgements = _snapshot.SingleTrayAcknowledgements + 1, Message = "收到单盘完成 D200=1，已清 0" });
                    Log("D200=1 已确认并清 0。");
                }

                // A positive stored count sets the batch size, otherwise 3 is assumed. With 2
                // trays stored, a completed reading of 2 clears the register and marks the batch
                // complete; with none or 0 stored, it waits for 3.
                var expected = _storedTrayCount is > 0 ? _storedTrayCount.Value : 3;
                if (completed == expected)
                {
                    await _plc.WriteAsync(_settings.CompletedTrayCountPoint, 0, cancellationToken);
                    var ack = await _plc.ReadIntAsync(_settings.CompletedTrayCountPoint, cancellationToken);
                    if (ack != 0) throw new InvalidOperationException($"D201 清零读回为 {ack?.ToString() ?? "无效"}。");
                    Publish(_snapshot with { CompletedTrayCount = expected, BatchCompleted = true, Message = $"{expected} 盘完成 D201={expected}，已清 0" });
                    Log($"D201={expected}，本轮 {expected} 盘完成，已确认并清 0。");
                }
                else if (!_snapshot.BatchCompleted)
                {
                    Publish(_snapshot with { CompletedTrayCount = completed.Value });
                }

                // Auto start needs a positive stored count, no start yet in this initialization,
                // both completion registers at 0 and no completed batch; StartCoreAsync then
                // rechecks its own conditions against fresh reads.
                if (AutoStartEnabled && _storedTrayCount is > 0 && !_startSentForInitialization && done == 0 && completed == 0 && !_snapshot.BatchCompleted)
                {
                    await StartCoreAsync(cancellationToken);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Publish(_snapshot with { Message = $"PLC 生产状态处理失败：{exception.GetBaseException().Message}" });
                throw;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            await StartCoreAsync(cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task PrepareStoredTrayCountAsync(int trayCount, CancellationToken cancellationToken = default)
    {
        // Checked before taking the gate, so a bad argument never waits.
        if (trayCount is < 0 or > 3) throw new ArgumentOutOfRangeException(nameof(trayCount), "D202 当前存放料盘数必须为 0～3。");
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Repeating the same value is a no-op; a different value after one write throws, so
            // the count is written once per initialization.
            if (_storedTrayCount == trayCount) return;
            if (_storedTrayCount is not null) throw new InvalidOperationException($"本次初始化已写 D202={_storedTrayCount}，不能再次改为 {trayCount}。");
            if (_startSentForInitialization && !_snapshot.BatchCompleted) throw new InvalidOperationException("本轮已启动，不能修改 D202 当前存放料盘数。");
            var initialized = await _plc.ReadBoolAsync(_settings.InitializationCompletePoint, cancellationToken);
            if (initialized != true) throw new InvalidOperationException("PLC 尚未完成 M65 初始化，暂不能写 D202；请稍后重新连接 B。");
            // The field is updated only after the readback matches, so a failed write can be
            // retried with any value.
            await _plc.WriteAsync(_settings.StoredTrayCountPoint, trayCount, cancellationToken);
            var read = await _plc.ReadIntAsync(_settings.StoredTrayCountPoint, cancellationToken);
            if (read != trayCount) throw new InvalidOperationException($"D202 写入 {trayCount} 后读回为 {read?.ToString() ?? "无效"}。");
            _storedTrayCount = trayCount;
            Publish(_snapshot with { StoredTrayCount = trayCount, Message = $"B 已连接，D202 当前存放料盘数已写入 {trayCount}（本轮仅写一次）" });
            Log($"B 会话建立后写 D202={trayCount} 并读回确认。");
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Writes the unload request without reading it back and changes no cycle state besides the
    /// message.
    /// </summary>
    public async Task RequestUnloadAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var initialized = await _plc.ReadBoolAsync(_settings.InitializationCompletePoint, cancellationToken);
            if (initialized != true) throw new InvalidOperationException("M65 未报告初始化完成，不能请求下料。");
            await _plc.WriteAsync(_settings.UnloadRequestPoint, true, cancellationToken);
            Publish(_snapshot with { Message = "已向 PLC 写 M77=1，请求当前料盘下料" });
            Log("已写 M77=1，请求当前料盘下料。");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Checks run in order and each throws on failure: initialization, stored count present and
    /// nonzero, and no start already pending unless the batch has completed.
    /// </summary>
    private async Task StartCoreAsync(CancellationToken cancellationToken)
    {
        var initialized = await _plc.ReadBoolAsync(_settings.InitializationCompletePoint, cancellationToken);
        if (initialized != true) throw new InvalidOperationException("M65 未报告初始化完成，不能写入 M189。");
        if (_storedTrayCount is null) throw new InvalidOperationException("尚未连接 B 并写入 D202，不能写入 M189。");
        if (_storedTrayCount == 0) throw new InvalidOperationException("D202=0，没有待处理料盘，不能写入 M189。");
        if (_startSentForInitialization && !_snapshot.BatchCompleted) throw new InvalidOperationException("本轮已写入 M189，正在等待料盘处理完成。");

        var done = await _plc.ReadIntAsync(_settings.SingleTrayCompletedPoint, cancellationToken);
        // The second read runs only when the first returned 0; a null read also fails the check,
        // because null compares unequal to 0.
        if (done != 0 || await _plc.ReadIntAsync(_settings.CompletedTrayCountPoint, cancellationToken) != 0) throw new InvalidOperationException("D200/D201 尚未清零或 PLC 已在执行批次，不能重复写入 M189。");

        // The start flag is set only after the write returns, and this code never writes the
        // request point back to false.
        await _plc.WriteAsync(_settings.ProductionStartRequestPoint, true, cancellationToken);
        _startSentForInitialization = true;
        Publish(_snapshot with { Connected = true, Initialized = true, StartSent = true, CompletedTrayCount = 0, BatchCompleted = false, Message = $"D202={_storedTrayCount} 已确认；已向 PLC 写 M189=1，等待自动上料/压合" });
        Log("M65=1 后已写 M189=1；PLC 将自行复位 M189。");
    }

    private void Publish(PlcProductionCycleSnapshot snapshot) => Volatile.Write(ref _snapshot, snapshot);

    private void Log(string message)
    {
        // Diagnostic failures are swallowed so logging can never abort a cycle step.
        try { _diagnostics?.Write("PLC 生产循环", message); } catch { }
    }
}

/// <summary>
/// Reads one point of the map by its key, for the services that drive the PLC by point name.
/// </summary>
internal static class PlcPointReads
{
    public static async Task<bool?> ReadBoolAsync(this IPlcPointService plc, string key, CancellationToken cancellationToken)
    {
        var value = await plc.ReadAsync(key, cancellationToken);
        // A missing or invalid value becomes null, which callers treat as no reading.
        return value?.IsValid == true ? Convert.ToBoolean(value.Value) : null;
    }

    public static async Task<int?> ReadIntAsync(this IPlcPointService plc, string key, CancellationToken cancellationToken)
    {
        var value = await plc.ReadAsync(key, cancellationToken);
        return value?.IsValid == true ? Convert.ToInt32(value.Value) : null;
    }

    private static Task<PlcPointValue?> ReadAsync(this IPlcPointService plc, string key, CancellationToken cancellationToken)
    {
        // Keys match ignoring case, and an unknown key throws instead of returning null, so a
        // point map without the key fails at the first read.
        var point = plc.PointDefinitions.FirstOrDefault(point => point.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"PLC 点表缺少 {key}。");
        return plc.ReadPointAsync(point, cancellationToken);
    }
}
