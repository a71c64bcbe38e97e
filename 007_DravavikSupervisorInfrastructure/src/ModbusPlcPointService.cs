using System.Diagnostics;
using System.Net.Sockets;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using NModbus;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// Reads and writes the point map through a Modbus master; the TCP and the serial (RTU) drivers
/// share all of it and only open and close their own line. Every request is timed, and each read
/// of the PlcHeartbeat point is followed to tell when the heartbeat last changed.
/// </summary>
public abstract class ModbusPlcPointService : IPlcPointService, IPlcPointMapUpdater, IPlcDebugWriter,
    IPlcCommunicationTimingSource, IPlcHeartbeatSource, IAsyncDisposable
{
    private const string HeartbeatPointKey = "PlcHeartbeat";
    /// <summary>
    /// Single gate serialising connect, disconnect, reads, writes and point-map swaps; the private
    /// helpers below assume the caller already holds it and must never wait on it themselves.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly int? _ioTimeoutMilliseconds;
    private readonly IApplicationDiagnostics? _diagnostics;
    private readonly PlcTimingRecorder _queueWait = new();
    private readonly PlcTimingRecorder _frame = new();
    private readonly PlcTimingRecorder _selectedRead = new();
    private readonly PlcTimingRecorder _snapshot = new();
    private IReadOnlyList<PlcPointDefinition> _pointDefinitions;
    private IModbusMaster? _master;
    private byte _unitId = 1;
    /// <summary>Replaced as a whole, so readers on other threads see a sample and its change time together.</summary>
    private HeartbeatState _heartbeat = new(new PlcPointValue(
        new PlcPointDefinition(HeartbeatPointKey, "PLC 心跳", PlcAddressArea.Coil, 0, PlcValueType.Boolean, "R"),
        null, DateTimeOffset.MinValue, false, "尚未读取 PLC 心跳"), null);

    /// <summary>
    /// A null I/O timeout takes the read timeout of the connection options at each connect.
    /// </summary>
    protected ModbusPlcPointService(IReadOnlyList<PlcPointDefinition> pointDefinitions, int? ioTimeoutMilliseconds, IApplicationDiagnostics? diagnostics)
    {
        _pointDefinitions = pointDefinitions;
        _ioTimeoutMilliseconds = ioTimeoutMilliseconds;
        _diagnostics = diagnostics;
    }

    public abstract string DriverName { get; }
    public bool IsConnected => LineConnected && _master is not null;
    public IReadOnlyList<PlcPointDefinition> PointDefinitions => _pointDefinitions;
    public PlcPointValue HeartbeatSample => Volatile.Read(ref _heartbeat).Sample;
    public DateTimeOffset? HeartbeatLastChangedAt => Volatile.Read(ref _heartbeat).LastChangedAt;

    protected abstract bool LineConnected { get; }

    /// <summary>Checks the options before the gate is taken.</summary>
    protected abstract void ValidateConnectionOptions(PlcConnectionOptions options);

    /// <summary>Opens the line and returns a master on it; called under the gate.</summary>
    protected abstract Task<IModbusMaster> OpenLineAsync(PlcConnectionOptions options, CancellationToken cancellationToken);

    /// <summary>The message for a line that opened but whose slave did not answer the probe.</summary>
    protected abstract string DescribeProbeFailure(PlcConnectionOptions options);

    /// <summary>Closes the line, if open; called under the gate after the master is disposed.</summary>
    protected abstract void CloseLine();

    public PlcCommunicationTiming GetTiming() => new(_queueWait.Series, _frame.Series, _selectedRead.Series, _snapshot.Series);

    /// <summary>运行时更新点表配置；不改变当前连接地址。</summary>
    public async Task UpdatePointDefinitionsAsync(IReadOnlyList<PlcPointDefinition> definitions, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(definitions);
        await EnterAsync(cancellationToken);
        try { _pointDefinitions = definitions.ToArray(); }// 复制一份，避免页面后续编辑影响正在执行的读写
        finally { _gate.Release(); }
    }

    public async Task ConnectAsync(PlcConnectionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        ValidateConnectionOptions(options);
        // The first point is the connect probe, so an empty point map cannot be connected.
        if (_pointDefinitions.Count == 0) throw new InvalidOperationException("PLC 点表为空，无法执行 Modbus 响应探测。");

        await EnterAsync(cancellationToken);
        try
        {
            // Any previous connection is dropped first, so a reconnect to a new address never
            // leaks the old line or master.
            await DisconnectCoreAsync();
            _master = await OpenLineAsync(options, cancellationToken);
            // The same timeout is used for transport read and write.
            var ioTimeoutMilliseconds = _ioTimeoutMilliseconds ?? Math.Max(100, options.ReadTimeoutMilliseconds);
            _master.Transport.ReadTimeout = ioTimeoutMilliseconds;
            _master.Transport.WriteTimeout = ioTimeoutMilliseconds;
            _unitId = options.UnitId;

            // 打开线路只证明端口可达；必须读到首个点位才能证明 JMC Modbus 从站有效响应。
            try { await ReadValueAsync(_pointDefinitions[0], cancellationToken); }
            catch (Exception ex)
            {
                // Thrown inside the outer try, so the catch below disposes the half-built master
                // and line before rethrowing; a failed probe never leaves a connection in place.
                throw new InvalidOperationException(DescribeProbeFailure(options), ex);
            }
            Log($"{DriverName} 已连接，站号 {options.UnitId}。");
        }
        catch (Exception exception)
        {
            Log($"{DriverName} 连接失败。", exception);
            await DisconnectCoreAsync();
            throw;
        }
        finally { _gate.Release(); }
    }

    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await EnterAsync(cancellationToken);
        try { await DisconnectCoreAsync(); }
        finally { _gate.Release(); }
    }

    public Task<PlcSnapshot> ReadSnapshotAsync(CancellationToken cancellationToken = default) =>
        _snapshot.TimeAsync(() => ReadSnapshotCoreAsync(cancellationToken));

    private async Task<PlcSnapshot> ReadSnapshotCoreAsync(CancellationToken cancellationToken)
    {
        await EnterAsync(cancellationToken);
        try
        {
            if (_master is null) return new PlcSnapshot(new Dictionary<string, PlcPointValue>(), DateTimeOffset.Now, false, "PLC 未连接");
            var values = new Dictionary<string, PlcPointValue>(StringComparer.OrdinalIgnoreCase);
            foreach (var definition in _pointDefinitions)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    var value = await ReadValueAsync(definition, cancellationToken);
                    values[definition.Key] = new PlcPointValue(definition, value, DateTimeOffset.Now, true);
                }
                catch (Exception ex) { values[definition.Key] = new PlcPointValue(definition, null, DateTimeOffset.Now, false, ex.Message); }
            }
            // Counts are over keys; duplicate keys in the point map overwrite each other, so the
            // snapshot can hold fewer entries than definitions.
            var validCount = values.Values.Count(value => value.IsValid);
            var partialFailure = validCount != values.Count;
            // When every point fails the link is treated as dead and torn down, so IsConnected
            // goes false and the next call needs ConnectAsync again; a partial failure keeps the
            // connection and still reports the snapshot as connected.
            if (validCount == 0)
            {
                Log($"{DriverName} 全部点位读取失败，已断开连接。");
                await DisconnectCoreAsync();
                return new PlcSnapshot(values, DateTimeOffset.Now, false, "JMC Modbus 通讯中断，全部点位读取失败。");
            }
            return new PlcSnapshot(values, DateTimeOffset.Now, true, partialFailure ? "部分 PLC 点位读取失败" : null);
        }
        catch (Exception ex) when (ex is IOException or SocketException or TimeoutException)
        { return new PlcSnapshot(new Dictionary<string, PlcPointValue>(), DateTimeOffset.Now, false, ex.Message); }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// As the interface's default (keys once ignoring case, an unknown key throws before any read,
    /// valid only while connected with one valid point), but the selected points are read under one
    /// hold of the gate, so a poll waits for the line once. lowPriority is not used here either.
    /// </summary>
    public Task<PlcSnapshot> ReadPointsAsync(IReadOnlyCollection<string> pointKeys, CancellationToken cancellationToken = default, bool lowPriority = false) =>
        _selectedRead.TimeAsync(async () =>
        {
            ArgumentNullException.ThrowIfNull(pointKeys);
            var definitions = pointKeys.Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(key => _pointDefinitions.FirstOrDefault(point => point.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                    ?? throw new KeyNotFoundException($"PLC 点表缺少 {key}。"))
                .ToArray();
            await EnterAsync(cancellationToken);
            try
            {
                var values = new Dictionary<string, PlcPointValue>(StringComparer.OrdinalIgnoreCase);
                foreach (var definition in definitions) values[definition.Key] = await ReadPointCoreAsync(definition, cancellationToken);
                var hasValidValue = IsConnected && values.Values.Any(point => point.IsValid);
                return new PlcSnapshot(values, DateTimeOffset.Now, hasValidValue, hasValidValue ? null : "所需 PLC 点位均未返回有效数据");
            }
            finally { _gate.Release(); }
        });

    public async Task<PlcPointValue> ReadPointAsync(PlcPointDefinition definition, CancellationToken cancellationToken = default)
    {
        await EnterAsync(cancellationToken);
        try { return await ReadPointCoreAsync(definition, cancellationToken); }
        finally { _gate.Release(); }
    }

    private async Task<PlcPointValue> ReadPointCoreAsync(PlcPointDefinition definition, CancellationToken cancellationToken)
    {
        if (_master is null) return new PlcPointValue(definition, null, DateTimeOffset.Now, false, "PLC 未连接。");
        try
        {
            var value = await ReadValueAsync(definition, cancellationToken);
            return new PlcPointValue(definition, value, DateTimeOffset.Now, true);
        }
        catch (Exception ex) { return new PlcPointValue(definition, null, DateTimeOffset.Now, false, ex.GetBaseException().Message); }
    }

    /// <summary>写入 M/DM；业务不得写 M64。</summary>
    public Task WriteAsync(string pointKey, object? value, CancellationToken cancellationToken = default)
        => WriteCoreAsync(pointKey, value, debug: false, cancellationToken);

    /// <summary>仅用于设备调试窗口；仍只允许当前点表中已配置的点。</summary>
    public Task WriteDebugAsync(string pointKey, object? value, CancellationToken cancellationToken = default)
        => WriteCoreAsync(pointKey, value, debug: true, cancellationToken);

    private async Task WriteCoreAsync(string pointKey, object? value, bool debug, CancellationToken cancellationToken)
    {
        await EnterAsync(cancellationToken);
        try
        {
            if (_master is null) throw new InvalidOperationException("PLC 未连接。");
            // Debug writes must match a configured key or source address; unlike business writes
            // they never fall back to dynamic address resolution.
            var definition = debug
                ? _pointDefinitions.FirstOrDefault(point => point.Key.Equals(pointKey, StringComparison.OrdinalIgnoreCase) || string.Equals(point.SourceAddress, pointKey, StringComparison.OrdinalIgnoreCase))
                    ?? throw new KeyNotFoundException("调试写入只允许点表中已配置的点位：" + pointKey)
                : ResolveDefinition(pointKey);

            // 调试诊断仍要求命中当前点表，避免误写。业务层绕过 IPlcDebugWriter 写入 M64 时也会被拦截。
            if (!debug && definition is { Area: PlcAddressArea.Coil, Address: 64 })
                throw new InvalidOperationException("M64 是 PLC 控制的 Y 轴互锁许可，上位机不得写入或复位。");
            // Access is matched by containing 'W' anywhere, case-insensitive, so "RW" and "w" both
            // allow writes; debug writes skip this check and the M64 check.
            if (!debug && definition.Access.IndexOf('W', StringComparison.OrdinalIgnoreCase) < 0)
                throw new InvalidOperationException($"PLC 点位 {pointKey} 没有写权限。");

            var master = _master;
            if (definition.Area == PlcAddressArea.Coil)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await _frame.TimeAsync(() => master.WriteSingleCoilAsync(_unitId, definition.Address, Convert.ToBoolean(value)));
            }
            else if (definition.Area == PlcAddressArea.HoldingRegister)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The register count comes from the codec for the value type; one register uses
                // the single-register function, anything longer is written as one block starting
                // at Address.
                var registers = PlcRegisterCodec.Encode(value, definition);
                if (registers.Length == 1) await _frame.TimeAsync(() => master.WriteSingleRegisterAsync(_unitId, definition.Address, registers[0]));
                else await _frame.TimeAsync(() => master.WriteMultipleRegistersAsync(_unitId, definition.Address, registers));
            }
            else throw new InvalidOperationException($"PLC 区域 {definition.Area} 不支持写入。");
        }
        finally { _gate.Release(); }
    }

    public async ValueTask DisposeAsync()
    {
        // Waits without a token so disposal cannot skip teardown; the gate is disposed after
        // release, so any later call on this instance fails.
        await _gate.WaitAsync();
        try { await DisconnectCoreAsync(); }
        finally { _gate.Release(); _gate.Dispose(); }
    }

    /// <summary>Takes the gate and records how long the caller queued for the line.</summary>
    private async Task EnterAsync(CancellationToken cancellationToken)
    {
        var started = Stopwatch.GetTimestamp();
        await _gate.WaitAsync(cancellationToken);
        _queueWait.Add(Stopwatch.GetElapsedTime(started));
    }

    private async Task<object?> ReadValueAsync(PlcPointDefinition definition, CancellationToken cancellationToken)
    {
        var value = await _frame.TimeAsync(() => ReadRegisterValueAsync(definition, cancellationToken));
        if (definition.Key.Equals(HeartbeatPointKey, StringComparison.OrdinalIgnoreCase))
        {
            var previous = _heartbeat;
            var now = DateTimeOffset.Now;
            // The first valid sample only sets the baseline; a change is a value that differs from
            // the previous valid sample.
            var changed = previous.Sample.IsValid && !Equals(previous.Sample.Value, value);
            Volatile.Write(ref _heartbeat, new HeartbeatState(new PlcPointValue(definition, value, now, true), changed ? now : previous.LastChangedAt));
        }
        return value;
    }

    private async Task<object?> ReadRegisterValueAsync(PlcPointDefinition definition, CancellationToken cancellationToken)
    {
        if (_master is null) throw new InvalidOperationException("PLC 未连接。");
        var registerCount = PlcRegisterCodec.GetRegisterCount(definition.ValueType);
        switch (definition.Area)
        {
            case PlcAddressArea.Coil:
                // Cancellation is only checked before the request; a request already sent runs
                // until it completes or hits the transport timeout.
                cancellationToken.ThrowIfCancellationRequested();
                // Bit areas always read exactly one coil or input and return its element.
                return (await _master.ReadCoilsAsync(_unitId, definition.Address, 1))[0];
            case PlcAddressArea.DiscreteInput:
                cancellationToken.ThrowIfCancellationRequested();
                return (await _master.ReadInputsAsync(_unitId, definition.Address, 1))[0];
            case PlcAddressArea.HoldingRegister:
                cancellationToken.ThrowIfCancellationRequested();
                // Holding and input registers read as many registers as the value type needs, e.g.
                // a two-register type reads Address and Address+1 in one request.
                return PlcRegisterCodec.Decode(await _master.ReadHoldingRegistersAsync(_unitId, definition.Address, registerCount), definition);
            case PlcAddressArea.InputRegister:
                cancellationToken.ThrowIfCancellationRequested();
                return PlcRegisterCodec.Decode(await _master.ReadInputRegistersAsync(_unitId, definition.Address, registerCount), definition);
            default: throw new ArgumentOutOfRangeException();
        }
    }

    private PlcPointDefinition ResolveDefinition(string pointKey)
    {
        var definition = _pointDefinitions.FirstOrDefault(point => point.Key.Equals(pointKey, StringComparison.OrdinalIgnoreCase) || (point.SourceAddress?.Equals(pointKey, StringComparison.OrdinalIgnoreCase) ?? false));
        if (definition is not null) return definition;
        // 允许诊断写入未出现在图纸清单中的 M/DM 地址，但内部仍收敛为统一点位模型。
        return PlcAddressResolver.TryResolve(pointKey, out var dynamicDefinition)
            ? dynamicDefinition!
            : throw new KeyNotFoundException($"PLC 点位不存在：{pointKey}");
    }

    private Task DisconnectCoreAsync()
    {
        _master?.Dispose();
        _master = null;
        CloseLine();
        return Task.CompletedTask;
    }

    private void Log(string message, Exception? exception = null)
    {
        // Diagnostics failures are swallowed so logging can never break a PLC exchange.
        try { _diagnostics?.Write("PLC 通讯", message, exception); } catch { }
    }

    private sealed record HeartbeatState(PlcPointValue Sample, DateTimeOffset? LastChangedAt);
}
