/*
 * Tests ModbusTcpPlcPointService against LocalModbusSlave, an in-process Modbus TCP server whose
 * coil and register arrays the tests set and inspect directly. The service gets a small point map:
 * three coils, the 32-bit StoredTrayCount resolved from D202, and a scaled Int16 level register.
 * ConnectAsync must run before any read or write. The tests check value encoding, the
 * business-versus-debug write rules, heartbeat change tracking, per-point exception reporting, and
 * disconnect handling when the slave drops its sockets.
 */
using System.Net;
using System.Net.Sockets;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class ModbusTcpPlcPointServiceTests : IAsyncDisposable
{
    private readonly LocalModbusSlave _slave = new();
    private readonly ModbusTcpPlcPointService _service;

    public ModbusTcpPlcPointServiceTests()
    {
        // D202 is resolved through PlcAddressResolver and renamed with `with`, which keeps its
        // register, type and word order. The bool result is ignored and trayCount! assumes it
        // resolved.
        PlcAddressResolver.TryResolve("D202", out var trayCount);
        _service = new ModbusTcpPlcPointService(
        [
            new("Ready", "就绪", PlcAddressArea.Coil, 10, PlcValueType.Boolean, "R"),
            new("PlcHeartbeat", "心跳", PlcAddressArea.Coil, 82, PlcValueType.Boolean, "R"),
            new("MotionEnabled", "互锁", PlcAddressArea.Coil, 64, PlcValueType.Boolean, "RW"),
            trayCount! with { Key = "StoredTrayCount" },
            new("Level", "液位", PlcAddressArea.HoldingRegister, 100, PlcValueType.Int16, "R", "mm", 0.5)
        ], 500);
    }

    public async ValueTask DisposeAsync()
    {
        await _service.DisposeAsync();
        await _slave.DisposeAsync();
    }

    private Task ConnectAsync() => _service.ConnectAsync(new PlcConnectionOptions("JMC101.ModbusTcp", "127.0.0.1", _slave.Port, 1, 1000, 500));

    [Fact]
    public async Task Writes_and_reads_the_point_map_over_modbus_tcp()
    {
        _slave.Coils[10] = true;
        // Register 100 holds -8 as its 16-bit pattern 0xFFF8, so the Int16 point must read it as
        // signed.
        _slave.Registers[100] = unchecked((ushort)-8);
        await ConnectAsync();

        await _service.WriteAsync("StoredTrayCount", 70_000);
        await _service.WriteAsync("D500", 3);
        // 70000 is 0x11170: the low word 0x1170 goes to 7246 and the high word 1 to 7247, low word
        // first. D500 is not in the map but still resolves to 7842; the expected registers step
        // two per D index (7842 - 7246 = 2 × 298).
        Assert.Equal((70_000 & 0xFFFF, 1), (_slave.Registers[7246], _slave.Registers[7247]));
        Assert.Equal(3, _slave.Registers[7842]);

        var snapshot = await _service.ReadSnapshotAsync();
        Assert.Equal((true, null), (snapshot.IsConnected, snapshot.Error));
        // The Level register is -8 × 0.5 = -4.0 mm, and the 32-bit tray count reads back whole as
        // 70000.
        Assert.Equal((true, 70_000, -4.0), ((bool)snapshot.Points["Ready"].Value!, (int)snapshot.Points["StoredTrayCount"].Value!, (double)snapshot.Points["Level"].Value!));
        // Keys match case-insensitively, so "ready" and "Ready" collapse to one point.
        var selected = await _service.ReadPointsAsync(["ready", "Ready"]);
        Assert.Single(selected.Points);
        var timing = _service.GetTiming();
        // One snapshot and one selected read each count once, while frame timing counts the
        // individual Modbus exchanges, hence more than five.
        Assert.Equal((1L, 1L, true), (timing.Snapshot.Samples, timing.SelectedRead.Samples, timing.Frame.Samples > 5));
    }

    [Fact]
    public async Task Business_writes_are_refused_on_m64_and_read_only_points_while_debug_writes_stay_on_the_map()
    {
        await ConnectAsync();
        // MotionEnabled is marked RW yet a business write is still refused, while Ready is refused
        // because it is read-only.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.WriteAsync("MotionEnabled", true));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.WriteAsync("Ready", true));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => _service.WriteAsync("Q1", true));
        // D500 resolves as an address, but debug writes accept only keys in the point map.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => _service.WriteDebugAsync("D500", 1));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => _service.ReadPointsAsync(["Ready", "Missing"]));

        // A debug write bypasses the business refusal and sets coil 64.
        await _service.WriteDebugAsync("MotionEnabled", true);
        Assert.True(_slave.Coils[64]);
    }

    [Fact]
    public async Task Follows_when_the_heartbeat_last_changed()
    {
        await ConnectAsync();
        var heartbeat = _service.PointDefinitions.Single(point => point.Key == "PlcHeartbeat");
        await _service.ReadPointAsync(heartbeat);
        // The first read only records a baseline; an unchanged false value leaves no change time.
        Assert.Null(_service.HeartbeatLastChangedAt);
        _slave.Coils[82] = true;
        await _service.ReadPointAsync(heartbeat);
        Assert.NotNull(_service.HeartbeatLastChangedAt);
        Assert.Equal(true, _service.HeartbeatSample.Value);
    }

    [Fact]
    public async Task A_refused_point_is_a_partial_failure_and_a_dropped_line_disconnects()
    {
        await ConnectAsync();
        // Address 100 now answers Modbus exception 2. Only Level fails, so the snapshot stays
        // connected with a partial-failure message and a per-point error naming code 2.
        _slave.Refused.Add(100);
        var snapshot = await _service.ReadSnapshotAsync();
        Assert.True(snapshot.IsConnected);
        Assert.Equal("部分 PLC 点位读取失败", snapshot.Error);
        Assert.Contains("异常码 2", snapshot.Points["Level"].Error);

        // Once the sockets are dropped, the next snapshot sees the broken line and marks both the
        // snapshot and the service disconnected.
        _slave.DropConnections();
        snapshot = await _service.ReadSnapshotAsync();
        Assert.False(snapshot.IsConnected);
        Assert.False(_service.IsConnected);
    }

    [Fact]
    public async Task A_slave_that_refuses_the_probe_leaves_no_connection()
    {
        // Address 10 is Ready's coil. Refusing it makes ConnectAsync throw and leaves the service
        // disconnected.
        _slave.Refused.Add(10);
        await Assert.ThrowsAsync<InvalidOperationException>(ConnectAsync);
        Assert.False(_service.IsConnected);
    }

    /// <summary>
    /// Modbus TCP slave on 127.0.0.1 over coil and holding-register tables (functions 1, 3, 5, 6
    /// and 16); an address in Refused answers exception 2.
    /// </summary>
    private sealed class LocalModbusSlave : IAsyncDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly CancellationTokenSource _stop = new();
        private readonly List<TcpClient> _clients = [];
        /// <summary>
        /// The accept loop's task is kept so DisposeAsync can wait for it to finish.
        /// </summary>
        private readonly Task _accepting;

        public LocalModbusSlave()
        {
            _listener.Start();
            _accepting = AcceptAsync();
        }

        /// <summary>
        /// 65536 entries cover the whole 16-bit Modbus address range.
        /// </summary>
        public bool[] Coils { get; } = new bool[65536];
        public ushort[] Registers { get; } = new ushort[65536];
        /// <summary>
        /// The check uses each request's start address, whatever the function code.
        /// </summary>
        public HashSet<int> Refused { get; } = [];
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void DropConnections()
        {
            // Locked because the accept loop adds clients from another task.
            lock (_clients) _clients.ForEach(client => client.Dispose());
        }

        public async ValueTask DisposeAsync()
        {
            // Cancelling and stopping the listener end the accept loop. Disposing the clients ends
            // each serve loop through a read failure, and then the accept task can be awaited.
            _stop.Cancel();
            _listener.Stop();
            DropConnections();
            await _accepting;
        }

        private async Task AcceptAsync()
        {
            try
            {
                while (true)
                {
                    var client = await _listener.AcceptTcpClientAsync(_stop.Token);
                    lock (_clients) _clients.Add(client);
                    // Each connection is served on its own task that is not awaited, so the accept
                    // loop goes straight back to accepting.
                    _ = ServeAsync(client.GetStream());
                }
            }
            catch (Exception exception) when (exception is OperationCanceledException or SocketException) { }
        }

        private async Task ServeAsync(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    // MBAP header: transaction id (2 bytes), protocol id (2), length (2), unit id
                    // (1).
                    var header = new byte[7];
                    await stream.ReadExactlyAsync(header, _stop.Token);
                    // The length field counts the unit id plus the PDU, so the PDU is length - 1
                    // bytes; for example, a length of 6 leaves a 5-byte read request.
                    var request = new byte[(header[4] << 8 | header[5]) - 1];
                    await stream.ReadExactlyAsync(request, _stop.Token);
                    var answer = Answer(request);
                    // The reply echoes the transaction id and unit id, uses protocol 0, and sets
                    // the length to answer + 1 with a zero high byte.
                    await stream.WriteAsync((byte[])[header[0], header[1], 0, 0, 0, (byte)(answer.Length + 1), header[6], .. answer], _stop.Token);
                }
            }
            catch (Exception) { }
        }

        private byte[] Answer(byte[] request)
        {
            // Every PDU starts with the function code, then a big-endian start address and a
            // big-endian quantity or value.
            int function = request[0], address = request[1] << 8 | request[2], value = request[3] << 8 | request[4];
            if (Refused.Contains(address)) return [(byte)(function | 0x80), 2];
            switch (function)
            {
                case 1:
                    // Coils are packed least-significant bit first; for example, 3 coils give (3 +
                    // 7) / 8 = 1 byte, with coil 0 in bit 0.
                    var bits = new byte[(value + 7) / 8];
                    for (var index = 0; index < value; index++) if (Coils[address + index]) bits[index / 8] |= (byte)(1 << index % 8);
                    return [1, (byte)bits.Length, .. bits];
                case 3:
                    // Registers go out big-endian, two bytes each, after a byte count of quantity
                    // × 2.
                    return [3, (byte)(value * 2), .. Registers.Skip(address).Take(value).SelectMany(register => new[] { (byte)(register >> 8), (byte)register })];
                case 5:
                    // Only 0xFF00 switches the coil on; any other value clears it. The request is
                    // echoed as the reply.
                    Coils[address] = value == 0xFF00;
                    return request;
                case 6:
                    Registers[address] = (ushort)value;
                    return request;
                case 16:
                    // request[5] is the byte count, so register data starts at index 6, two bytes
                    // per register.
                    for (var index = 0; index < value; index++) Registers[address + index] = (ushort)(request[6 + index * 2] << 8 | request[7 + index * 2]);
                    // The write-multiple reply echoes only the function code, start address and
                    // quantity.
                    return request[..5];
                default:
                    // Any other function gets exception code 1.
                    return [(byte)(function | 0x80), 1];
            }
        }
    }
}
