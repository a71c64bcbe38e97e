/*
 * Supplies the TCP line for a Modbus PLC point service: options are checked, a TcpClient is
 * connected and wrapped in an NModbus master, and CloseLine disposes it. The single _tcpClient
 * field is the only state, read by LineConnected and cleared on close.
 */
using System.Net.Sockets;
using Dravavik.Supervisor.Domain;
using NModbus;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 通过 Modbus TCP 访问 PLC，不包含任何工单/SQLite 网关业务。
/// </summary>
public sealed class ModbusTcpPlcPointService : ModbusPlcPointService
{
    private TcpClient? _tcpClient;

    /// <summary>
    /// The I/O timeout is clamped to at least 100 ms, so 50 becomes 100 while the default 1000
    /// passes through.
    /// </summary>
    public ModbusTcpPlcPointService(IReadOnlyList<PlcPointDefinition> pointDefinitions, int ioTimeoutMilliseconds = 1_000)
        : base(pointDefinitions, Math.Max(100, ioTimeoutMilliseconds), null)
    {
    }

    public override string DriverName => "JMC101.ModbusTcp / NModbus";
    /// <summary>
    /// This is false when no client exists, including after CloseLine.
    /// </summary>
    protected override bool LineConnected => _tcpClient?.Connected == true;

    protected override void ValidateConnectionOptions(PlcConnectionOptions options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(options.Address);
        // A port of 0 or 70000 throws, while 502 passes.
        if (options.Port is < 1 or > 65535) throw new ArgumentOutOfRangeException(nameof(options.Port));
    }

    protected override async Task<IModbusMaster> OpenLineAsync(PlcConnectionOptions options, CancellationToken cancellationToken)
    {
        // Held before connecting, so a failed connect is still disposed by CloseLine.
        _tcpClient = new TcpClient();
        await _tcpClient.ConnectAsync(options.Address, options.Port, cancellationToken);
        return new ModbusFactory().CreateMaster(_tcpClient);
    }

    protected override string DescribeProbeFailure(PlcConnectionOptions options) =>
        $"TCP 已连接到 {options.Address}:{options.Port}，但 JMC Modbus 从站没有返回有效响应。请检查站号、端口和点表首地址。";

    protected override void CloseLine()
    {
        _tcpClient?.Dispose();
        // Nulling the field makes LineConnected report false and turns a repeated CloseLine into a
        // no-op.
        _tcpClient = null;
    }
}
