/*
 * Builds a fixed list of named position registers and merges it into another point list without
 * duplicating entries already there.
 */
namespace Dravavik.Supervisor.Domain;

public static class PlcPositionCatalog
{
    /// <summary>
    /// D430 to D449 become Y-axis points 01 to 20 (430 - 429 = 1), plus D345 for the Z-axis press
    /// position and D355 for the X-axis position. All are in the D range, so resolution succeeds
    /// and the null-forgiving use holds.
    /// </summary>
    public static IReadOnlyList<PlcPointDefinition> Definitions { get; } =
        Enumerable.Range(430, 20).Concat([345, 355])
            .Select(index =>
            {
                PlcAddressResolver.TryResolve($"D{index}", out var definition);
                return definition! with
                {
                    DisplayName = index switch
                    {
                        >= 430 => $"Y 轴点位 {index - 429:00} 位置",
                        345 => "Z 轴下压位置",
                        _ => "X 轴到压合位置"
                    }
                };
            })
            .ToArray();

    /// <summary>
    /// Caller entries keep their order and win. A position is skipped if its key matches
    /// case-insensitively or if it shares area and address.
    /// </summary>
    public static IReadOnlyList<PlcPointDefinition> IncludePositions(IReadOnlyList<PlcPointDefinition> definitions) =>
        definitions
            .Concat(Definitions.Where(position =>
                !definitions.Any(existing => existing.Key.Equals(position.Key, StringComparison.OrdinalIgnoreCase) ||
                                             existing.Area == position.Area && existing.Address == position.Address)))
            .ToArray();
}
