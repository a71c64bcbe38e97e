/*
 * Parses PLC address text such as "D100" into a prefix and index, checks it against a fixed table
 * of address types and ranges, and maps it to a coil or holding-register point definition.
 * TrySplit normalizes and validates the text, TryGetType looks up the type, and TryResolve
 * combines both. TryResolve then tries coil blocks first, then double-width D registers, then
 * single HM/HS registers.
 */
namespace Dravavik.Supervisor.Domain;

public sealed record PlcAddressTypeDefinition(
    string Prefix,
    string DisplayName,
    int Minimum,
    int Maximum,
    bool SupportsDirectAccess = true)
{
    /// <summary>
    /// Shows the valid span, e.g. "D0 - D10239".
    /// </summary>
    public string RangeText => $"{Prefix}{Minimum} - {Prefix}{Maximum}";
    /// <summary>
    /// Types without direct access get a note that a point-table mapping is needed.
    /// </summary>
    public string SelectionText => SupportsDirectAccess
        ? $"{DisplayName}  ({Minimum}-{Maximum})"
        : $"{DisplayName}  ({Minimum}-{Maximum}，需点表映射)";
}

public static class PlcAddressCatalog
{
    /// <summary>
    /// Prefixes are stored uppercase; TrySplit depends on that because it uppercases input and
    /// compares ordinally.
    /// </summary>
    public static IReadOnlyList<PlcAddressTypeDefinition> Types { get; } =
    [
        new("M", "M · 中间继电器", 0, 4095),
        new("S", "S · 状态继电器", 0, 1023),
        new("T", "T · 定时器触点", 0, 1023),
        new("C", "C · 计数器触点", 0, 1023),
        new("X", "X · 输入点", 0, 2047),
        new("Y", "Y · 输出点", 0, 2047),
        new("HM", "HM · 保持型 M 区", 0, 255),
        new("HS", "HS · 保持型 S 区", 0, 63),
        new("HX", "HX · 保持型输入区", 0, 255, false),
        new("HY", "HY · 保持型输出区", 0, 255, false),
        new("D", "D · 数据寄存器", 0, 10239)
    ];

    public static bool TryGetType(string prefix, out PlcAddressTypeDefinition definition)
    {
        // Matching ignores case; with no match FirstOrDefault yields null, so the result is false
        // and the definition is null despite the annotation.
        definition = Types.FirstOrDefault(type =>
            type.Prefix.Equals(prefix, StringComparison.OrdinalIgnoreCase))!;
        return definition is not null;
    }

    public static bool TrySplit(string sourceAddress, out string prefix, out int index)
    {
        prefix = string.Empty;
        index = 0;
        if (string.IsNullOrWhiteSpace(sourceAddress))
        {
            return false;
        }

        var normalized = sourceAddress.Trim().ToUpperInvariant();
        // Trying longer prefixes first lets a two-letter prefix win over any one-letter prefix it
        // begins with.
        var type = Types
            .OrderByDescending(candidate => candidate.Prefix.Length)
            .FirstOrDefault(candidate => normalized.StartsWith(candidate.Prefix, StringComparison.Ordinal));
        if (type is null)
        {
            return false;
        }

        var numberText = normalized.AsSpan(type.Prefix.Length);
        // The remainder must parse as an integer within the type's inclusive range, e.g. " m12"
        // gives M and 12, while "M4096" or a bare "M" fails.
        if (numberText.IsEmpty ||
            !int.TryParse(numberText, out index) ||
            index < type.Minimum ||
            index > type.Maximum)
        {
            return false;
        }

        prefix = type.Prefix;
        return true;
    }
}

public static class PlcAddressResolver
{
    public static bool TryResolve(string sourceAddress, out PlcPointDefinition? definition)
    {
        definition = null;
        if (!PlcAddressCatalog.TrySplit(sourceAddress, out var prefix, out var index))
        {
            return false;
        }

        // HX and HY split successfully but are refused here, since they need a point-table mapping
        // instead.
        if (!PlcAddressCatalog.TryGetType(prefix, out var type) || !type.SupportsDirectAccess)
        {
            return false;
        }

        // Rebuilding from the parsed parts normalizes the text, so " d007 " becomes "D7".
        var normalized = $"{prefix}{index}";
        if (TryResolveCoil(prefix, index, out var coilAddress))
        {
            definition = new PlcPointDefinition(
                normalized,
                normalized,
                PlcAddressArea.Coil,
                coilAddress,
                PlcValueType.Boolean,
                "RW",
                null,
                1,
                0,
                PlcDataOrder.ABCD,
                normalized);
            return true;
        }

        if (prefix == "D")
        {
            // Each D index takes two registers for a 32-bit value starting at 6842: D100 maps to
            // 6842 + 200 = 7042. checked would throw OverflowException past 65535, though D10239
            // only reaches 27320.
            var registerAddress = checked((ushort)(6842 + (index * 2)));
            definition = new PlcPointDefinition(
                normalized,
                normalized,
                PlcAddressArea.HoldingRegister,
                registerAddress,
                PlcValueType.Int32,
                "RW",
                null,
                1,
                0,
                PlcDataOrder.CDAB,
                normalized);
            return true;
        }

        if (TryResolveHoldingRegister(prefix, index, out var registerOnlyAddress))
        {
            definition = new PlcPointDefinition(
                normalized,
                normalized,
                PlcAddressArea.HoldingRegister,
                registerOnlyAddress,
                PlcValueType.UInt16,
                "RW",
                null,
                1,
                0,
                PlcDataOrder.ABCD,
                normalized);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Coil blocks laid end to end: M0 is coil 0, Y10 is 9216 + 10 = 9226. An unknown prefix gives
    /// address 0 and false.
    /// </summary>
    private static bool TryResolveCoil(string prefix, int index, out ushort address)
    {
        var baseAddress = prefix switch
        {
            "M" => 0,
            "S" => 4096,
            "T" => 5120,
            "C" => 6144,
            "X" => 7168,
            "Y" => 9216,
            _ => -1
        };
        address = baseAddress < 0 ? (ushort)0 : checked((ushort)(baseAddress + index));
        return baseAddress >= 0;
    }

    /// <summary>
    /// HM and HS become single 16-bit registers, e.g. HM3 maps to 253 and HS0 to 506.
    /// </summary>
    private static bool TryResolveHoldingRegister(string prefix, int index, out ushort address)
    {
        var baseAddress = prefix switch
        {
            "HM" => 250 + index,
            "HS" => 506 + index,
            _ => -1
        };
        address = baseAddress < 0 ? (ushort)0 : checked((ushort)baseAddress);
        return baseAddress >= 0;
    }
}
