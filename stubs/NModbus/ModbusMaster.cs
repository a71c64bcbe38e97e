// Stand-in for NModbus (not served by the package registry): Modbus application protocol
// (function codes 1-6 and 16) over TCP (MBAP header) or a serial line (RTU frame with CRC-16).
using System.IO.Ports;
using System.Net.Sockets;

namespace NModbus;

internal sealed class ModbusMaster(ModbusTransport transport) : IModbusMaster
{
    public IModbusTransport Transport => transport;

    public Task<bool[]> ReadCoilsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
        Task.Run(() => ReadBits(slaveAddress, 1, startAddress, numberOfPoints));

    public Task<bool[]> ReadInputsAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
        Task.Run(() => ReadBits(slaveAddress, 2, startAddress, numberOfPoints));

    public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
        Task.Run(() => ReadRegisters(slaveAddress, 3, startAddress, numberOfPoints));

    public Task<ushort[]> ReadInputRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints) =>
        Task.Run(() => ReadRegisters(slaveAddress, 4, startAddress, numberOfPoints));

    public Task WriteSingleCoilAsync(byte slaveAddress, ushort coilAddress, bool value) =>
        Task.Run(() => Write(slaveAddress, [5, .. Word(coilAddress), .. Word(value ? (ushort)0xFF00 : (ushort)0)]));

    public Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value) =>
        Task.Run(() => Write(slaveAddress, [6, .. Word(registerAddress), .. Word(value)]));

    public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data) =>
        Task.Run(() => Write(slaveAddress,
            [16, .. Word(startAddress), .. Word((ushort)data.Length), (byte)(data.Length * 2), .. data.SelectMany(Word)]));

    public void Dispose() => transport.Dispose();

    private bool[] ReadBits(byte slave, byte function, ushort start, ushort count)
    {
        var data = Read(slave, function, start, count, (count + 7) / 8);
        // Bits are packed low bit first, eight to a byte.
        return Enumerable.Range(0, count).Select(index => (data[index / 8] & (1 << (index % 8))) != 0).ToArray();
    }

    private ushort[] ReadRegisters(byte slave, byte function, ushort start, ushort count)
    {
        var data = Read(slave, function, start, count, count * 2);
        return Enumerable.Range(0, count).Select(index => (ushort)(data[index * 2] << 8 | data[index * 2 + 1])).ToArray();
    }

    private byte[] Read(byte slave, byte function, ushort start, ushort count, int byteCount)
    {
        var response = transport.Execute(slave, [function, .. Word(start), .. Word(count)]);
        if (response.Length != byteCount + 2 || response[1] != byteCount)
            throw new IOException($"Modbus 应答长度错误：功能码 {function} 期望 {byteCount} 字节数据。");
        return response[2..];
    }

    /// <summary>
    /// Single writes echo the whole request; a multiple write echoes its function, address and
    /// count, which are the first five bytes of either request.
    /// </summary>
    private void Write(byte slave, byte[] request)
    {
        var response = transport.Execute(slave, request);
        if (!response.AsSpan().SequenceEqual(request.AsSpan(0, 5)))
            throw new IOException($"Modbus 写入应答与请求不一致：功能码 {request[0]}。");
    }

    private static byte[] Word(ushort value) => [(byte)(value >> 8), (byte)value];
}

internal abstract class ModbusTransport : IModbusTransport, IDisposable
{
    private readonly object _sync = new();

    public abstract int ReadTimeout { get; set; }
    public abstract int WriteTimeout { get; set; }

    /// <summary>
    /// Sends one request PDU (function code first) and returns the answer PDU; one exchange at a
    /// time on the line.
    /// </summary>
    public byte[] Execute(byte slave, byte[] pdu)
    {
        byte[] response;
        lock (_sync) response = Exchange(slave, pdu);
        if (response.Length >= 2 && response[0] == (pdu[0] | 0x80))
            throw new IOException($"Modbus 从站异常应答：功能码 {pdu[0]}，异常码 {response[1]}。");
        if (response.Length < 2 || response[0] != pdu[0])
            throw new IOException($"Modbus 应答功能码不匹配：请求 {pdu[0]}。");
        return response;
    }

    public abstract void Dispose();

    protected abstract byte[] Exchange(byte slave, byte[] pdu);
}

/// <summary>
/// MBAP header: transaction id, protocol 0, length of unit id plus PDU, unit id.
/// </summary>
internal sealed class ModbusTcpTransport(NetworkStream stream) : ModbusTransport
{
    private ushort _transactionId;

    public override int ReadTimeout { get => stream.ReadTimeout; set => stream.ReadTimeout = value; }
    public override int WriteTimeout { get => stream.WriteTimeout; set => stream.WriteTimeout = value; }

    protected override byte[] Exchange(byte slave, byte[] pdu)
    {
        var transactionId = ++_transactionId;
        var length = pdu.Length + 1;
        stream.Write([(byte)(transactionId >> 8), (byte)transactionId, 0, 0, (byte)(length >> 8), (byte)length, slave, .. pdu]);
        while (true)
        {
            var header = new byte[7];
            stream.ReadExactly(header);
            var answerLength = header[4] << 8 | header[5];
            if (header[2] != 0 || header[3] != 0 || answerLength is < 2 or > 254)
                throw new IOException("Modbus TCP 应答帧头无效。");
            var answer = new byte[answerLength - 1];
            stream.ReadExactly(answer);
            // A late answer to an earlier request that timed out is skipped.
            if ((header[0] << 8 | header[1]) != transactionId) continue;
            if (header[6] != slave) throw new IOException($"Modbus TCP 应答站号 {header[6]} 与请求 {slave} 不一致。");
            return answer;
        }
    }

    public override void Dispose() => stream.Dispose();
}

/// <summary>
/// RTU frame: slave address, PDU, CRC-16 (polynomial 0xA001, initial 0xFFFF) low byte first. The
/// answer's length follows from its function code.
/// </summary>
internal sealed class ModbusRtuTransport(SerialPort port) : ModbusTransport
{
    public override int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }
    public override int WriteTimeout { get => port.WriteTimeout; set => port.WriteTimeout = value; }

    protected override byte[] Exchange(byte slave, byte[] pdu)
    {
        // Bytes of an answer that came after its timeout would be read as the start of this one.
        port.DiscardInBuffer();
        byte[] frame = [slave, .. pdu, 0, 0];
        WriteCrc(frame);
        port.Write(frame, 0, frame.Length);
        var head = new byte[3];
        port.BaseStream.ReadExactly(head);
        // Exception answers carry one code byte, reads a byte count, writes address and value.
        var dataLength = (head[1] & 0x80) != 0 ? 1 : head[1] <= 4 ? head[2] + 1 : 4;
        var answer = new byte[2 + dataLength + 2];
        head.CopyTo(answer, 0);
        port.BaseStream.ReadExactly(answer.AsSpan(3));
        var crc = Crc16(answer.AsSpan(0, answer.Length - 2));
        if (answer[^2] != (byte)crc || answer[^1] != (byte)(crc >> 8)) throw new IOException("Modbus RTU 应答 CRC 校验失败。");
        if (answer[0] != slave) throw new IOException($"Modbus RTU 应答站号 {answer[0]} 与请求 {slave} 不一致。");
        return answer[1..^2];
    }

    public override void Dispose() => port.Dispose();

    private static void WriteCrc(byte[] frame)
    {
        var crc = Crc16(frame.AsSpan(0, frame.Length - 2));
        frame[^2] = (byte)crc;
        frame[^1] = (byte)(crc >> 8);
    }

    private static ushort Crc16(ReadOnlySpan<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (var value in data)
        {
            crc ^= value;
            for (var bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }
}
