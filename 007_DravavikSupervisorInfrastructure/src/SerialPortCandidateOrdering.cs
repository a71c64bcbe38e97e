/*
 * Builds the ordered list of serial port names to try. The configured port comes first. When
 * detection is enabled, the detected ports follow, sorted by their COM number and then by name.
 * Names are trimmed and de-duplicated case-insensitively, so a detected port matching the
 * preferred one is not repeated.
 */
using System.Linq;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// 串口候选项排序，优先使用配置口，其余按 COM 编号排序
/// </summary>
public static class SerialPortCandidateOrdering
{
    public static IReadOnlyList<string> Create(
        string preferredPortName,
        IEnumerable<string> detectedPortNames,
        bool includeDetectedPorts)
    {
        var candidates = new List<string>();
        AddIfMissing(candidates, preferredPortName);
        if (includeDetectedPorts)
        {
            foreach (var port in detectedPortNames
                .Where(port => !string.IsNullOrWhiteSpace(port))
                .OrderBy(GetPortNumber)
                .ThenBy(port => port, StringComparer.OrdinalIgnoreCase))
            {
                AddIfMissing(candidates, port);
            }
        }

        return candidates;
    }

    private static void AddIfMissing(ICollection<string> candidates, string? portName)
    {
        var normalized = portName?.Trim();
        if (string.IsNullOrWhiteSpace(normalized) ||
            candidates.Contains(normalized, StringComparer.OrdinalIgnoreCase))
        {
            return;
        }

        candidates.Add(normalized);
    }

    /// <summary>
    /// Returns the number after a COM prefix, so COM3 (3) sorts before COM10 (10), unlike plain
    /// text order. Any other name, or COM followed by non-digits, gives int.MaxValue and sorts
    /// after all numbered ports.
    /// </summary>
    private static int GetPortNumber(string portName)
    {
        return portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase) &&
               int.TryParse(portName.AsSpan(3), out var number)
            ? number
            : int.MaxValue;
    }
}
