using System.Net.Sockets;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using NModbus;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 通过 Modbus TCP 访问 PLC，不包含任何工单/SQLite 网关业务。
/// </summary>
public sealed class ModbusTcpPlcPointService : IPlcPointService, IPlcPointMapUpdater, IPlcDebugWriter, IAsyncDisposable
{
    /// <summary>
    /// Single gate serialising connect, disconnect, reads, writes and point-map swaps; the private
    /// helpers below assume the caller already holds it and must never wait on it themselves.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly int _ioTimeoutMilliseconds;
    private IReadOnlyList<PlcPointDefinition> _pointDefinitions;
    private TcpClient? _tcpClient;
    private IModbusMaster? _master;
    private byte _unitId = 1;

    public ModbusTcpPlcPointService(IReadOnlyList<PlcPointDefinition> pointDefinitions, int ioTimeoutMilliseconds = 1_000)
    {
        _pointDefinitions = pointDefinitions;
        // Timeout is clamped to at least 100 ms, e.g. 20 becomes 100; the same value is used for
        // transport read and write.
        _ioTimeoutMilliseconds = Math.Max(100, ioTimeoutMilliseconds);
    }

    public string DriverName => "JMC101.ModbusTcp / NModbus";
    public bool IsConnected => _tcpClient?.Connected == true && _master is not null;
    public IReadOnlyList<PlcPointDefinition> PointDefinitions => _pointDefinitions;

    /// <summary>运行时更新点表配置；不改变当前 TCP 连接地址。</summary>
    public async Task UpdatePointDefinitionsAsync(IReadOnlyList<PlcPointDefinition> definitions, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(definitions);
        await _gate.WaitAsync(cancellationToken);
        try { _pointDefinitions = definitions.ToArray(); }// 复制一份，避免页面后续编辑影响正在执行的读写
        finally { _gate.Release(); }
    }

    public async Task ConnectAsync(PlcConnectionOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentException.ThrowIfNullOrWhiteSpace(options.Address);
        if (options.Port is < 1 or > 65535) throw new ArgumentOutOfRangeException(nameof(options.Port));
        // The first point is the connect probe, so an empty point map cannot be connected.
        if (_pointDefinitions.Count == 0) throw new InvalidOperationException("PLC 点表为空，无法执行 Modbus 响应探测。");

        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Any previous connection is dropped first, so a reconnect to a new address never
            // leaks the old socket or master.
            await DisconnectCoreAsync();
            var client = new TcpClient();
            await client.ConnectAsync(options.Address, options.Port, cancellationToken);
            _tcpClient = client;
            _master = new ModbusFactory().CreateMaster(client);
            _master.Transport.ReadTimeout = _ioTimeoutMilliseconds;
            _master.Transport.WriteTimeout = _ioTimeoutMilliseconds;
            _unitId = options.UnitId;

            // 连接到端口只证明 TCP 可达；必须读到首个点位才能证明 JMC Modbus 从站有效响应。
            try { await ReadValueAsync(_pointDefinitions[0], cancellationToken); }
            catch (Exception ex)
            {
                // Thrown inside the outer try, so the catch below disposes the half-built master
                // and client before rethrowing; a failed probe never leaves a connection in place.
                throw new InvalidOperationException($"TCP 已连接到 {options.Address}:{options.Port}，但 JMC Modbus 从站没有返回有效响应。请检查站号、端口和点表首地址。", ex);
            }
        }
        catch { await DisconnectCoreAsync(); throw; }
        finally { _gate.Release(); }
    }

    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try { await DisconnectCoreAsync(); }
        finally { _gate.Release(); }
    }

    public async Task<PlcSnapshot> ReadSnapshotAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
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
                await DisconnectCoreAsync();
                return new PlcSnapshot(values, DateTimeOffset.Now, false, "JMC Modbus 通讯中断，全部点位读取失败。");
            }
            return new PlcSnapshot(values, DateTimeOffset.Now, true, partialFailure ? "部分 PLC 点位读取失败" : null);
        }
        catch (Exception ex) when (ex is IOException or SocketException or TimeoutException)
        { return new PlcSnapshot(new Dictionary<string, PlcPointValue>(), DateTimeOffset.Now, false, ex.Message); }
        finally { _gate.Release(); }
    }

    public async Task<PlcPointValue> ReadPointAsync(PlcPointDefinition definition, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (_master is null) return new PlcPointValue(definition, null, DateTimeOffset.Now, false, "PLC 未连接。");
            try
            {
                var value = await ReadValueAsync(definition, cancellationToken);
                return new PlcPointValue(definition, value, DateTimeOffset.Now, true);
            }
            catch (Exception ex) { return new PlcPointValue(definition, null, DateTimeOffset.Now, false, ex.GetBaseException().Message); }
        }
        finally { _gate.Release(); }
    }

    /// <summary>写入 M/DM；业务不得写 M64。</summary>
    public Task WriteAsync(string pointKey, object? value, CancellationToken cancellationToken = default)
        => WriteCoreAsync(pointKey, value, debug: false, cancellationToken);

    /// <summary>仅用于设备调试窗口；仍只允许当前点表中已配置的点。</summary>
    public Task WriteDebugAsync(string pointKey, object? value, CancellationToken cancellationToken = default)
        => WriteCoreAsync(pointKey, value, debug: true, cancellationToken);

    private async Task WriteCoreAsync(string pointKey, object? value, bool debug, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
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

            if (definition.Area == PlcAddressArea.Coil)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await _master.WriteSingleCoilAsync(_unitId, definition.Address, Convert.ToBoolean(value));
            }
            else if (definition.Area == PlcAddressArea.HoldingRegister)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The register count comes from the codec for the value type; one register uses
                // the single-register function, anything longer is written as one block starting
                // at Address.
                var registers = PlcRegisterCodec.Encode(value, definition);
                if (registers.Length == 1) await _master.WriteSingleRegisterAsync(_unitId, definition.Address, registers[0]);
                else await _master.WriteMultipleRegistersAsync(_unitId, definition.Address, registers);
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

    private async Task<object?> ReadValueAsync(PlcPointDefinition definition, CancellationToken cancellationToken)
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
        _tcpClient?.Dispose();
        _tcpClient = null;
        return Task.CompletedTask;
    }
}
