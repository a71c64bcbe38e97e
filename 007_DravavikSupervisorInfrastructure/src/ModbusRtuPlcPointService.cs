using System.IO.Ports;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using NModbus;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 通过本机串口（RS232）以 Modbus RTU 访问 PLC；点表读写、计时和心跳与 Modbus TCP 版共用。
/// The port and its framing come from the connection options' serial settings (the endpoint
/// address when they name no port), and the I/O timeout from their read timeout.
/// </summary>
public sealed class ModbusRtuPlcPointService : ModbusPlcPointService
{
    private SerialPort? _serialPort;

    public ModbusRtuPlcPointService(IReadOnlyList<PlcPointDefinition> pointDefinitions, IApplicationDiagnostics? diagnostics = null)
        : base(pointDefinitions, null, diagnostics)
    {
    }

    public override string DriverName => "JMC101.ModbusRtu / NModbus";
    protected override bool LineConnected => _serialPort?.IsOpen == true;

    protected override void ValidateConnectionOptions(PlcConnectionOptions options) =>
        ArgumentException.ThrowIfNullOrWhiteSpace(PortName(options), nameof(options.Serial));

    protected override Task<IModbusMaster> OpenLineAsync(PlcConnectionOptions options, CancellationToken cancellationToken)
    {
        var serial = options.Serial ?? new SerialChannelSettings();
        // Parity and stop bits are held as text ("None", "Even", "Odd"; "One", "Two").
        _serialPort = new SerialPort(PortName(options), serial.BaudRate, Enum.Parse<Parity>(serial.Parity, true),
            serial.DataBits, Enum.Parse<StopBits>(serial.StopBits, true));
        _serialPort.Open();
        return Task.FromResult(new ModbusFactory().CreateRtuMaster(_serialPort));
    }

    protected override string DescribeProbeFailure(PlcConnectionOptions options) =>
        $"串口 {PortName(options)} 已打开，但 JMC Modbus 从站没有返回有效响应。请检查站号、波特率、校验位和点表首地址。";

    protected override void CloseLine()
    {
        _serialPort?.Dispose();
        _serialPort = null;
    }

    private static string PortName(PlcConnectionOptions options) =>
        string.IsNullOrWhiteSpace(options.Serial?.PortName) ? options.Address : options.Serial.PortName;
}
