// Stand-in for NModbus (not served by the package registry): creates the Modbus masters that
// Dravavik.Supervisor.Infrastructure uses, one over a TCP client and one over a serial port (RTU).
using System.IO.Ports;
using System.Net.Sockets;

namespace NModbus;

public class ModbusFactory
{
    /// <summary>Master over an already connected TCP client (MBAP framing).</summary>
    public IModbusMaster CreateMaster(TcpClient client) => new ModbusMaster(new ModbusTcpTransport(client.GetStream()));

    /// <summary>Master over an open serial port (RTU framing with CRC-16).</summary>
    public IModbusMaster CreateRtuMaster(SerialPort serialPort) => new ModbusMaster(new ModbusRtuTransport(serialPort));
}
