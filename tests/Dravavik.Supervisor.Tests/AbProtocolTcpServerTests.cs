/*
 * Drives a live AbProtocolTcpServer over loopback TCP, framing each message as a 4-byte big-endian
 * length followed by a UTF-8 JSON envelope. InitializeAsync finds a free port, starts the server
 * on it and connects one client, so every test shares that single connection. RequestAsync writes
 * a request and reads one reply frame. ReadFrameOrEndAsync separates a server-side close from a
 * real frame. The tests cover a normal hello, vision and move exchange with its pushed events,
 * rejection codes for bad frames, and the drop of a peer that stops sending heartbeats.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class AbProtocolTcpServerTests : IAsyncLifetime
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads; the same options serialize
    /// outgoing requests and parse every reply.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly AbProtocolRig _rig = new();
    private readonly TcpClient _client = new();
    private AbProtocolTcpServer _server = null!;
    private NetworkStream _stream = null!;

    public async Task InitializeAsync()
    {
        // Binding port 0 lets the OS choose a free loopback port. The probe is stopped at once so
        // the server can bind that port itself.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _rig.Settings.AbProtocol.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _rig.Settings.AbProtocol.ListenAddress = "127.0.0.1";
        _server = new AbProtocolTcpServer(_rig.Service, _rig.Settings, new FileApplicationDiagnostics(Path.Combine(_rig.Folder, "supervisor.log")), new FaultRecorder());
        await _server.StartAsync(CancellationToken.None);
        await _client.ConnectAsync(IPAddress.Loopback, _rig.Settings.AbProtocol.Port);
        _stream = _client.GetStream();
    }

    public async Task DisposeAsync()
    {
        _client.Dispose();
        await _server.StopAsync(CancellationToken.None);
        _rig.Dispose();
    }

    /// <summary>
    /// The optional length lets a test announce a size that differs from the body it actually
    /// sends.
    /// </summary>
    private async Task WriteFrameAsync(byte[] body, int? length = null)
    {
        var header = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(header, length ?? body.Length);
        await _stream.WriteAsync(header.Concat(body).ToArray());
    }

    private async Task<AbProtocolEnvelope> RequestAsync(string command, object payload)
    {
        await WriteFrameAsync(JsonSerializer.SerializeToUtf8Bytes(AbProtocolRig.Request(command, payload), JsonOptions));
        return await ReadFrameAsync();
    }

    /// <summary>The next frame from the server, or null once it has closed the connection.</summary>
    private async Task<AbProtocolEnvelope?> ReadFrameOrEndAsync()
    {
        // A 5 s cap makes a server that never answers fail the test instead of hanging it.
        using var timeout = new CancellationTokenSource(5_000);
        var header = new byte[4];
        // With throwOnEndOfStream false, a closed connection yields fewer than 4 bytes instead of
        // an exception, so a clean close comes back as null.
        if (await _stream.ReadAtLeastAsync(header, 4, false, timeout.Token) < 4) return null;
        var body = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
        await _stream.ReadExactlyAsync(body, timeout.Token);
        return JsonSerializer.Deserialize<AbProtocolEnvelope>(body, JsonOptions);
    }

    private async Task<AbProtocolEnvelope> ReadFrameAsync() => await ReadFrameOrEndAsync() ?? throw new EndOfStreamException();

    [Fact]
    public async Task Serves_hello_and_a_move_pushes_its_events_and_handles_a_drop()
    {
        var hello = await RequestAsync("session.hello", AbProtocolRig.Hello());
        // With default settings the hello reply reports a 2000 ms heartbeat.
        Assert.Equal(("completed", 2000), (hello.Status, hello.Payload.GetProperty("heartbeatMilliseconds").GetInt32()));
        // The simulated vision finishes inside the request; its final still follows the response.
        await _rig.Vision.InitializeAsync(_rig.Settings.Vision);
        Assert.Equal("accepted", (await RequestAsync("vision.run", new { testId = "T1", procedureName = "定位流程" })).Status);
        Assert.Equal("completed", (await ReadFrameAsync()).Status);

        // The cycle must be running before the move; Cycle is nullable, so it is forced here.
        await _rig.Cycle!.StartAsync();
        var move = await RequestAsync("motion.moveSphere", new { testId = "T1", mode = "single", positionIndex = 3 });
        Assert.Equal("accepted", move.Status);
        var arrived = await ReadFrameAsync();
        Assert.Equal(("motion.statusChanged", "CH03"), (arrived.Event, arrived.Payload.GetProperty("channel").GetString()));

        // Closing the socket while the cycle runs must end the session and latch the safety lock
        // with the disconnect-during-point-test reason.
        _client.Close();
        await TestHelpers.WaitUntilAsync(() => _rig.Service.Snapshot is { SessionEstablished: false, SafetyLocked: true, SafetyLockReason: "AB_DISCONNECTED_DURING_POINT_TEST" });
    }

    [Fact]
    public async Task A_bad_frame_gets_1001_and_a_length_out_of_range_also_ends_the_session()
    {
        // This envelope has requestId and timestamp but no command. It is rejected with 1001, and
        // the reply still echoes R1.
        await WriteFrameAsync(Encoding.UTF8.GetBytes("{\"requestId\":\"R1\",\"timestamp\":\"now\"}"));
        var rejected = await ReadFrameAsync();
        Assert.Equal(("rejected", 1001, "R1"), (rejected.Status, rejected.ResultCode, rejected.RequestId));
        // A two-byte body that is no JSON envelope is also answered with 1001, on the same
        // connection.
        await WriteFrameAsync([0xC3, 0x28]);
        Assert.Equal(1001, (await ReadFrameAsync()).ResultCode);
        var noTimestamp = JsonSerializer.SerializeToNode(AbProtocolRig.Request("session.hello", AbProtocolRig.Hello()), JsonOptions)!.AsObject();
        noTimestamp.Remove("timestamp");
        await WriteFrameAsync(Encoding.UTF8.GetBytes(noTimestamp.ToJsonString()));
        Assert.Equal(1001, (await ReadFrameAsync()).ResultCode);
        // The connection stays open after the three 1001 rejections, but a ping before any hello
        // gets 1003.
        Assert.Equal(1003, (await RequestAsync("session.ping", new { })).ResultCode);

        // The header announces one byte more than MaximumFrameBytes and no body follows. The
        // server answers 1001 without waiting for the body and then closes, which the null read
        // below confirms.
        await WriteFrameAsync([], _rig.Settings.AbProtocol.MaximumFrameBytes + 1);
        Assert.Equal(1001, (await ReadFrameAsync()).ResultCode);
        Assert.Null(await ReadFrameOrEndAsync());
    }

    [Fact]
    public async Task A_silent_peer_is_dropped_after_the_missed_heartbeats()
    {
        // The short limit is set once the first frame is answered, so a slow first serialization
        // cannot count as silence; the ping is read under it.
        Assert.Equal("completed", (await RequestAsync("session.hello", AbProtocolRig.Hello())).Status);
        // Two missed 200 ms beats fit well inside the 5 s read timeout used to wait for the close.
        _rig.Settings.AbProtocol.HeartbeatMilliseconds = 200;
        _rig.Settings.AbProtocol.MissedHeartbeatLimit = 2;
        Assert.Equal("completed", (await RequestAsync("session.ping", new { })).Status);
        // Nothing is sent after the ping reply, so the next read ends when the server drops the
        // silent peer.
        Assert.Null(await ReadFrameOrEndAsync());
        await TestHelpers.WaitUntilAsync(() => !_rig.Service.Snapshot.SessionEstablished);
    }
}
