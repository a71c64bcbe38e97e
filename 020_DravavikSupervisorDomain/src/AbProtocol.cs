/*
 * Models one protocol message as a mutable envelope with header fields and a raw JSON payload,
 * plus an immutable record of controller health whose trailing members have defaults, so only the
 * first seven values are required.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dravavik.Supervisor.Domain;

/// <summary>
/// DRAVAVIK-A-B protocol message envelope exchanged between the PC and the Electric Controller.
/// </summary>
public sealed class AbProtocolEnvelope
{
    /// <summary>
    /// Name and version start from shared constants, so new envelopes carry them without callers
    /// setting either.
    /// </summary>
    public string Protocol { get; set; } = AbProtocolConstants.Protocol;
    public string Version { get; set; } = AbProtocolConstants.Version;

    public string MessageType { get; set; } = string.Empty;
    public string MessageId { get; set; } = string.Empty;
    public string? RequestId { get; set; }
    public string Source { get; set; } = string.Empty;

    public string? Command { get; set; }
    public string? Event { get; set; }

    /// <summary>
    /// Set from the local clock when the envelope is constructed, not when it is sent.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.Now;
    public string? Status { get; set; }
    public int? ResultCode { get; set; }
    public string? Message { get; set; }
    /// <summary>
    /// If never assigned, this is a default JsonElement whose ValueKind is Undefined.
    /// </summary>
    public JsonElement Payload { get; set; }
}

/// <summary>
/// Lightweight view of the Electric Controller PLC health reports.
/// </summary>
public sealed record AbEquipmentStatus(
    bool Connected,
    bool SafetyReady,
    bool EmergencyStop,
    bool Homed,
    bool Pressed,
    bool InPosition,
    int? PositionIndex,
    int ErrorCode = 0,
    string ErrorMessage = "",
    bool AxisAlarm = false,
    bool MotionEnabled = false,
    bool PlcHeartbeatHealthy = true,
    int PlcRawAlarmCode = 0,
    bool ZAxisSafe = false,
    bool XAxisInPosition = false,
    bool ZAxisInPosition = false,
    int? XAxisPositionIndex = null,
    int? ZAxisPositionIndex = null,
    int HomePhase = 0);
