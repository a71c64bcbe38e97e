/*
 * Immutable records that describe PLC points, the values read for them, a timestamped string-keyed
 * snapshot of those values, and connection settings, with each value carrying its full point
 * definition.
 */
namespace Dravavik.Supervisor.Domain;

/// <summary>
/// Optional parameters default to Scale 1, Offset 0 and ABCD data order.
/// </summary>
public sealed record PlcPointDefinition(
    string Key,
    string DisplayName,
    PlcAddressArea Area,
    ushort Address,
    PlcValueType ValueType,
    string Access,
    string? Unit = null,
    double Scale = 1,
    double Offset = 0,
    PlcDataOrder DataOrder = PlcDataOrder.ABCD,
    string? SourceAddress = null);

/// <summary>
/// Value is typed only as object, so callers must check its runtime type.
/// </summary>
public sealed record PlcPointValue(
    PlcPointDefinition Definition,
    object? Value,
    DateTimeOffset UpdatedAt,
    bool IsValid,
    string? Error = null);

public sealed record PlcSnapshot(
    IReadOnlyDictionary<string, PlcPointValue> Points,
    DateTimeOffset Timestamp,
    bool IsConnected,
    string? Error = null);

/// <summary>
/// Serial settings default to null.
/// </summary>
public sealed record PlcConnectionOptions(
    string Driver,
    string Address,
    int Port,
    byte UnitId,
    int ConnectTimeoutMilliseconds,
    int ReadTimeoutMilliseconds,
    SerialChannelSettings? Serial = null);
