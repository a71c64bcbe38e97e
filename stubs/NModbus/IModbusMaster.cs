// Stand-in for NModbus (not served by the package registry): the master and transport members
// that Dravavik.Supervisor.Infrastructure calls.
namespace NModbus;

/// <summary>
/// Modbus master; each call sends one request to the slave and waits for its answer. An exception
/// answer or a malformed frame throws IOException, a silent slave the line's timeout exception.
/// </summary>
public interface IModbusMaster : IDisposable
{
    IModbusTransport Transport { get; }
    Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
    Task WriteSingleCoilAsync(byte slaveAddress, ushort coilAddress, bool value);
    Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value);
    Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
}

/// <summary>Line timeouts in milliseconds.</summary>
public interface IModbusTransport
{
    int ReadTimeout { get; set; }
    int WriteTimeout { get; set; }
}
