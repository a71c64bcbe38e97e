/*
 * Holds an immutable AbProtocolSnapshot of protocol state, and event arguments that hand one
 * AbProtocolEnvelope to event handlers.
 */
using System.Text.Json;

namespace Dravavik.Supervisor.Domain;

/// <summary>
/// Record equality compares every field, but ExecutionPositionIndexes compares by list reference,
/// not by contents.
/// </summary>
public sealed record AbProtocolSnapshot(
    bool SessionEstablished,
    string? TestId,
    string State,
    string PointPhase,
    string? ActiveMotionRequestId,
    string? Mode,
    int? PositionIndex,
    string Channel,
    bool Homed,
    bool Pressed,
    bool InPosition,
    bool TestReady,
    bool SafetyLocked,
    string? SafetyLockReason,
    int ErrorCode,
    string? ErrorMessage,
    IReadOnlyList<int> ExecutionPositionIndexes);

public sealed class AbProtocolMessageEventArgs(AbProtocolEnvelope message) : EventArgs
{
    public AbProtocolEnvelope Message { get; } = message;
}
