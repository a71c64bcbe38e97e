/*
 * Loads the point map that ships beside the program through PlcPointMapRepository. The map must
 * pass PlcPointMapContract validation, contain every PlcPositionCatalog position at its address,
 * and survive a save and reload. Each BrokenMaps entry damages that map one way and names a
 * fragment of the error text that both Validate and EnsureValid must produce. A map file that does
 * not exist loads as an empty list.
 */
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcPointMapTests
{
    /// <summary>Resolved as App resolves the default PlcPointMapPath.</summary>
    private static readonly string ShippedMapPath = Path.Combine(AppContext.BaseDirectory, new AppSettings().PlcPointMapPath);

    [Fact]
    public async Task The_shipped_map_is_valid_and_survives_a_save()
    {
        var repository = new PlcPointMapRepository();
        var points = await repository.LoadAsync(ShippedMapPath);

        // Validate returns a list of error strings; empty means the map is valid for these
        // protocol settings.
        Assert.Empty(PlcPointMapContract.Validate(points, new AbProtocolSettings()));
        // Every catalog position must appear with the same key and register address.
        Assert.All(PlcPositionCatalog.Definitions, position => Assert.Contains(points, point => point.Key == position.Key && point.Address == position.Address));

        var copyPath = Path.Combine(Path.GetTempPath(), $"plc-point-map-{Guid.NewGuid():N}.json");
        try
        {
            await repository.SaveAsync(copyPath, points);
            // The reloaded list must equal the saved one element by element, which compares the
            // point records by value.
            Assert.Equal(points, await repository.LoadAsync(copyPath));
        }
        finally { File.Delete(copyPath); }
    }

    /// <summary>
    /// Each entry transforms the shipped map and names the error fragment it must cause: empty map,
    /// duplicate key, blank key, missing StoredTrayCount, read-only UnloadRequest, first point's
    /// type moved into the register area, overlap, and zero scale on D430.
    /// </summary>
    public static TheoryData<Func<List<PlcPointDefinition>, List<PlcPointDefinition>>, string> BrokenMaps => new()
    {
        { points => [], "为空" },
        { points => [.. points, points[0] with { Address = 900 }], "重复" },
        { points => [.. points, points[0] with { Key = " ", Address = 901 }], "空点名" },
        { points => points.Where(point => point.Key != "StoredTrayCount").ToList(), "缺少 StoredTrayCount" },
        { points => points.Select(point => point.Key == "UnloadRequest" ? point with { Access = "R" } : point).ToList(), "必须可写" },
        { points => [.. points, points[0] with { Key = "Flag", Area = PlcAddressArea.HoldingRegister, Address = 1 }], "不符" },
        { points => [.. points, points.Single(point => point.Key == "StoredTrayCount") with { Key = "Overlap", Address = 7247 }], "重叠" },
        { points => points.Select(point => point.Key == "D430" ? point with { Scale = 0 } : point).ToList(), "比例系数" }
    };

    [Theory]
    [MemberData(nameof(BrokenMaps))]
    public async Task A_broken_map_is_refused(Func<List<PlcPointDefinition>, List<PlcPointDefinition>> breakMap, string expected)
    {
        // The loaded points are copied into a List because the transforms take and return List.
        var points = breakMap([.. await new PlcPointMapRepository().LoadAsync(ShippedMapPath)]);

        Assert.Contains(PlcPointMapContract.Validate(points, new AbProtocolSettings()), error => error.Contains(expected));
        // EnsureValid must throw InvalidOperationException whose message carries the same error
        // that Validate listed.
        var refused = Assert.Throws<InvalidOperationException>(() => PlcPointMapContract.EnsureValid(points, new AbProtocolSettings()));
        Assert.Contains(expected, refused.Message);
    }

    [Fact]
    public async Task A_missing_map_file_loads_as_empty() =>
        Assert.Empty(await new PlcPointMapRepository().LoadAsync(Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}.json")));
}
