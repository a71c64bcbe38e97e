/*
 * Tests the ReadPointsAsync that IPlcPointService supplies itself, using a recording service that
 * only answers ReadPointAsync over two coils. ReadPointsAsync looks up each key in
 * PointDefinitions while it reads, skips repeats regardless of case, and builds a snapshot keyed
 * case-insensitively. An unknown key throws partway through, and an empty key list yields a
 * snapshot marked not connected with an error.
 */
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcPointServiceReadPointsTests
{
    private readonly RecordingPlcPointService _service = new();
    /// <summary>
    /// Typed as the interface because RecordingPlcPointService declares no ReadPointsAsync, so the
    /// interface's default member is reached only through the interface.
    /// </summary>
    private IPlcPointService Service => _service;

    [Fact]
    public async Task Reads_each_key_once_ignoring_case_and_reports_a_valid_snapshot()
    {
        var snapshot = await Service.ReadPointsAsync(["AtHome", "athome", "Pressed"]);

        // The first spelling of a duplicate wins and request order is kept.
        Assert.Equal(["AtHome", "Pressed"], _service.ReadKeys);
        Assert.True(snapshot.IsConnected);
        Assert.Null(snapshot.Error);
        // The snapshot's dictionary ignores case, so "ATHOME" finds the AtHome point.
        Assert.True(snapshot.Points.ContainsKey("ATHOME"));
    }

    [Fact]
    public async Task An_unknown_key_throws_before_later_points_are_read()
    {
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Service.ReadPointsAsync(["AtHome", "Missing", "Pressed"]));
        // Keys are checked one at a time while reading, so AtHome has already been read when
        // Missing throws and Pressed is never read.
        Assert.Equal(["AtHome"], _service.ReadKeys);
    }

    [Fact]
    public async Task An_empty_key_list_gives_an_invalid_snapshot()
    {
        var snapshot = await Service.ReadPointsAsync([]);

        Assert.Empty(snapshot.Points);
        // Even though the service reports IsConnected true, an empty request gives a snapshot
        // marked not connected, with an error.
        Assert.False(snapshot.IsConnected);
        Assert.NotNull(snapshot.Error);
    }

    /// <summary>Connected point service over two coils; records which points were read.</summary>
    private sealed class RecordingPlcPointService : IPlcPointService
    {
        public List<string> ReadKeys { get; } = [];
        public string DriverName => "test";
        public bool IsConnected => true;
        public IReadOnlyList<PlcPointDefinition> PointDefinitions { get; } =
        [
            new("AtHome", "AtHome", PlcAddressArea.Coil, 1, PlcValueType.Boolean, "R"),
            new("Pressed", "Pressed", PlcAddressArea.Coil, 2, PlcValueType.Boolean, "R")
        ];

        public Task<PlcPointValue> ReadPointAsync(PlcPointDefinition definition, CancellationToken cancellationToken = default)
        {
            // Recording each key lets the tests check the order and count of reads.
            ReadKeys.Add(definition.Key);
            return Task.FromResult(new PlcPointValue(definition, true, DateTimeOffset.Now, true));
        }

        public Task ConnectAsync(PlcConnectionOptions options, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task DisconnectAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        /// <summary>
        /// These throw because the default ReadPointsAsync needs only PointDefinitions and
        /// ReadPointAsync; a call here would fail the test.
        /// </summary>
        public Task<PlcSnapshot> ReadSnapshotAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task WriteAsync(string pointKey, object? value, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
