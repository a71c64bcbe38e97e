/*
 * Defines a PLC driver contract covering connection, the point table, single-point and
 * full-snapshot reads, and keyed writes. A default method builds a partial snapshot by reading the
 * requested points one at a time through ReadPointAsync.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Application;

public interface IPlcPointService
{
    string DriverName { get; }

    bool IsConnected { get; }

    IReadOnlyList<PlcPointDefinition> PointDefinitions { get; }

    Task ConnectAsync(
        PlcConnectionOptions options,
        CancellationToken cancellationToken = default);

    Task DisconnectAsync(CancellationToken cancellationToken = default);

    Task<PlcSnapshot> ReadSnapshotAsync(CancellationToken cancellationToken = default);

    Task<PlcPointValue> ReadPointAsync(
        PlcPointDefinition definition,
        CancellationToken cancellationToken = default);

    Task WriteAsync(
        string pointKey,
        object? value,
        CancellationToken cancellationToken = default);

    public async Task<PlcSnapshot> ReadPointsAsync(
        IReadOnlyCollection<string> pointKeys,
        CancellationToken cancellationToken = default,
        bool lowPriority = false)
    {
        ArgumentNullException.ThrowIfNull(pointKeys);

        Dictionary<string, PlcPointValue> values = new(StringComparer.OrdinalIgnoreCase);
        // Keys are deduplicated case-insensitively, so "Temp" and "temp" are read once and stored
        // under the first spelling.
        foreach (string key in pointKeys.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // An unknown key throws immediately, and values already read are discarded.
            PlcPointDefinition definition = PointDefinitions.FirstOrDefault(point =>
                point.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException($"PLC 点表缺少 {key}。");
            // Each read is awaited in turn, so points are never read concurrently.
            values[key] = await ReadPointAsync(definition, cancellationToken);
        }

        // The snapshot is valid only when the service reports a connection and at least one value
        // is valid, so an empty key list yields an invalid snapshot with the error message.
        bool hasValidValue = IsConnected && values.Values.Any(point => point.IsValid);
        return new PlcSnapshot(
            values,
            DateTimeOffset.Now,
            hasValidValue,
            hasValidValue ? null : "所需 PLC 点位均未返回有效数据");
    }
}
