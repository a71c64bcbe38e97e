using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;
using Microsoft.Extensions.Hosting;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// Serves the B peer on AbProtocolSettings.ListenAddress:Port, one session at a time: a second
/// connection waits in the listen backlog until the first ends. A frame is a 4-byte big-endian
/// length, then that many bytes (1 to MaximumFrameBytes) of UTF-8 JSON holding one envelope. Each
/// request goes to IAbProtocolService.HandleAsync and every envelope it returns is written back;
/// EventPublished envelopes go to the connected peer. A frame that is not UTF-8 JSON of an envelope
/// is rejected with 1001 and the session goes on; a length out of range is rejected with 1001 and
/// the session ends, since the stream can no longer be trusted. A peer silent for
/// HeartbeatMilliseconds × MissedHeartbeatLimit is dropped, and every drop calls
/// HandleDisconnectedAsync.
/// </summary>
public sealed class AbProtocolTcpServer : BackgroundService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    private readonly IAbProtocolService _protocol;
    private readonly AbProtocolSettings _settings;
    private readonly IApplicationDiagnostics _diagnostics;
    private readonly IApplicationFaultSink _faultSink;
    private readonly object _sendLock = new();
    private TcpListener? _listener;
    /// <summary>
    /// The connected peer's outgoing queue, drained by one writer; null while no peer is connected,
    /// and events raised then are dropped (a repeated request still gets them from the cache).
    /// </summary>
    private Channel<AbProtocolEnvelope>? _outgoing;
    /// <summary>
    /// Events raised while a request is handled are held and sent after its responses, so a fast
    /// action's final result never reaches B before the "accepted" response.
    /// </summary>
    private List<AbProtocolEnvelope>? _heldEvents;

    public AbProtocolTcpServer(IAbProtocolService protocol, AppSettings settings, IApplicationDiagnostics diagnostics, IApplicationFaultSink faultSink)
    {
        _protocol = protocol;
        _settings = settings.AbProtocol;
        _diagnostics = diagnostics;
        _faultSink = faultSink;
    }

    /// <summary>
    /// The listener is bound here, so the port is open once the host has started; a failure to bind
    /// is reported as a fault and leaves the host running without the server.
    /// </summary>
    public override Task StartAsync(CancellationToken cancellationToken)
    {
        if (!_settings.Enabled)
        {
            _diagnostics.Write("A/B", "A/B TCP 服务已禁用。");
        }
        else
        {
            try
            {
                _listener = new TcpListener(IPAddress.Parse(_settings.ListenAddress), _settings.Port);
                _listener.Start();
                _protocol.EventPublished += OnEventPublished;
                _diagnostics.Write("A/B", $"A/B TCP 服务监听 {_listener.LocalEndpoint}。");
            }
            catch (Exception exception) when (exception is SocketException or FormatException)
            {
                _listener = null;
                _faultSink.Report("A/B TCP 服务监听", exception);
            }
        }
        return base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (_listener is null) return;
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                using var client = await _listener.AcceptTcpClientAsync(stoppingToken);
                await RunSessionAsync(client, stoppingToken);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
        finally
        {
            _protocol.EventPublished -= OnEventPublished;
            _listener.Stop();
        }
    }

    private async Task RunSessionAsync(TcpClient client, CancellationToken stoppingToken)
    {
        var peer = client.Client.RemoteEndPoint;
        _diagnostics.Write("A/B", $"B 已连接：{peer}。");
        client.NoDelay = true;
        var stream = client.GetStream();
        var outgoing = Channel.CreateUnbounded<AbProtocolEnvelope>(new UnboundedChannelOptions { SingleReader = true });
        using var session = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
        lock (_sendLock) _outgoing = outgoing;
        var writer = WriteLoopAsync(stream, outgoing.Reader, session);
        string reason;
        try { reason = await ReadLoopAsync(stream, outgoing.Writer, session.Token); }
        catch (OperationCanceledException) { reason = stoppingToken.IsCancellationRequested ? "服务停止" : "写入失败"; }
        catch (Exception exception) when (exception is IOException or SocketException)
        { reason = exception.GetBaseException().Message; }
        lock (_sendLock) { _outgoing = null; _heldEvents = null; }
        // What is still queued (such as the answer to a bad frame) gets one heartbeat interval to
        // go out before the socket closes.
        outgoing.Writer.TryComplete();
        session.CancelAfter(_settings.HeartbeatMilliseconds);
        await writer;
        client.Close();
        _diagnostics.Write("A/B", $"B 已断开：{peer}，{reason}。");
        try { await _protocol.HandleDisconnectedAsync(CancellationToken.None); }
        catch (Exception exception) { _diagnostics.Write("A/B", "断线处理失败。", exception); }
    }

    /// <summary>
    /// Returns why the session ended: the peer closed, fell silent, or sent a length out of range.
    /// </summary>
    private async Task<string> ReadLoopAsync(NetworkStream stream, ChannelWriter<AbProtocolEnvelope> outgoing, CancellationToken cancellationToken)
    {
        var header = new byte[4];
        while (true)
        {
            byte[] body;
            using (var heartbeat = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // Any frame counts as a beat; the limit covers the header and the body together.
                heartbeat.CancelAfter(TimeSpan.FromMilliseconds((long)_settings.HeartbeatMilliseconds * _settings.MissedHeartbeatLimit));
                try
                {
                    if (await stream.ReadAtLeastAsync(header, 4, false, heartbeat.Token) < 4) return "B 关闭连接";
                    var length = BinaryPrimitives.ReadInt32BigEndian(header);
                    if (length <= 0 || length > _settings.MaximumFrameBytes)
                    {
                        outgoing.TryWrite(Reply(null, null, "rejected", 1001, $"报文长度 {length} 不在 1-{_settings.MaximumFrameBytes} 字节内"));
                        return "报文长度无效";
                    }
                    body = new byte[length];
                    if (await stream.ReadAtLeastAsync(body, length, false, heartbeat.Token) < length) return "B 关闭连接";
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    return $"{_settings.MissedHeartbeatLimit} 个心跳周期内未收到报文";
                }
            }

            if (ParseFrame(body) is not { } request)
            {
                continue;
            }
            await HandleRequestAsync(request, outgoing, cancellationToken);
        }

        AbProtocolEnvelope? ParseFrame(byte[] body)
        {
            string? requestId = null, command = null;
            try
            {
                using var document = JsonDocument.Parse(StrictUtf8.GetString(body));
                var root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object) throw new JsonException("报文不是 JSON 对象");
                requestId = root.TryGetProperty("requestId", out var id) && id.ValueKind == JsonValueKind.String ? id.GetString() : null;
                command = root.TryGetProperty("command", out var name) && name.ValueKind == JsonValueKind.String ? name.GetString() : null;
                var request = root.Deserialize<AbProtocolEnvelope>(JsonOptions)!;
                // A missing timestamp is left at its default, which HandleAsync rejects; without
                // this the envelope's own initial value (now) would stand in for it.
                if (!root.TryGetProperty("timestamp", out _)) request.Timestamp = default;
                return request;
            }
            catch (Exception exception) when (exception is JsonException or DecoderFallbackException)
            {
                outgoing.TryWrite(Reply(requestId, command, "rejected", 1001, "报文不是有效的 UTF-8 JSON 信封：" + exception.Message));
                return null;
            }
        }
    }

    private async Task HandleRequestAsync(AbProtocolEnvelope request, ChannelWriter<AbProtocolEnvelope> outgoing, CancellationToken cancellationToken)
    {
        IReadOnlyList<AbProtocolEnvelope> replies = [];
        lock (_sendLock) _heldEvents = [];
        try
        {
            replies = await _protocol.HandleAsync(request, cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            _diagnostics.Write("A/B", $"{request.Command} 处理失败。", exception);
            replies = [Reply(request.RequestId, request.Command, "failed", 9001, exception.GetBaseException().Message)];
        }
        finally
        {
            lock (_sendLock)
            {
                foreach (var message in replies.Concat(_heldEvents ?? [])) outgoing.TryWrite(message);
                _heldEvents = null;
            }
        }
    }

    /// <summary>
    /// A failed write cancels the session, so the read loop ends as it would on a closed socket.
    /// </summary>
    private static async Task WriteLoopAsync(NetworkStream stream, ChannelReader<AbProtocolEnvelope> outgoing, CancellationTokenSource session)
    {
        try
        {
            await foreach (var message in outgoing.ReadAllAsync(session.Token))
            {
                var body = JsonSerializer.SerializeToUtf8Bytes(message, JsonOptions);
                var frame = new byte[4 + body.Length];
                BinaryPrimitives.WriteInt32BigEndian(frame, body.Length);
                body.CopyTo(frame, 4);
                await stream.WriteAsync(frame, session.Token);
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or IOException or SocketException or ObjectDisposedException)
        {
            try { session.Cancel(); } catch (ObjectDisposedException) { }
        }
    }

    private void OnEventPublished(object? sender, AbProtocolMessageEventArgs e)
    {
        lock (_sendLock)
        {
            if (_heldEvents is not null) _heldEvents.Add(e.Message);
            else _outgoing?.Writer.TryWrite(e.Message);
        }
    }

    private static AbProtocolEnvelope Reply(string? requestId, string? command, string status, int code, string message) => new()
    {
        MessageType = "response", MessageId = $"MSG-A-{Guid.NewGuid():N}", RequestId = requestId,
        Command = command, Source = "A", Timestamp = DateTimeOffset.Now,
        Status = status, ResultCode = code, Message = message,
        Payload = JsonSerializer.SerializeToElement(new { }, JsonOptions)
    };
}
