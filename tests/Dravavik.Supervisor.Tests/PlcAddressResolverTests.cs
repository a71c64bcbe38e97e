/*
 * Checks PlcAddressResolver.TryResolve, which turns a text address into a PlcPointDefinition with
 * area, register, value type and word order. The expected registers show each area's base; for
 * example, S1 → 4097 and X5 → 7173 put S at 4096 and X at 7168. Input is normalized before lookup.
 * Malformed, out-of-range or unknown prefixes return false with a null definition.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcAddressResolverTests
{
    /// <summary>
    /// Bit areas resolve to Boolean coils, HM and HS to UInt16 holding registers, and D to an Int32
    /// in CDAB order. HS0 at 506 sits right after HM255 at 505.
    /// </summary>
    [Theory]
    [InlineData("M0", PlcAddressArea.Coil, 0, PlcValueType.Boolean, PlcDataOrder.ABCD)]
    [InlineData("S1", PlcAddressArea.Coil, 4097, PlcValueType.Boolean, PlcDataOrder.ABCD)]
    [InlineData("T2", PlcAddressArea.Coil, 5122, PlcValueType.Boolean, PlcDataOrder.ABCD)]
    [InlineData("C3", PlcAddressArea.Coil, 6147, PlcValueType.Boolean, PlcDataOrder.ABCD)]
    [InlineData("X5", PlcAddressArea.Coil, 7173, PlcValueType.Boolean, PlcDataOrder.ABCD)]
    [InlineData("Y2047", PlcAddressArea.Coil, 11263, PlcValueType.Boolean, PlcDataOrder.ABCD)]
    [InlineData("HM255", PlcAddressArea.HoldingRegister, 505, PlcValueType.UInt16, PlcDataOrder.ABCD)]
    [InlineData("HS0", PlcAddressArea.HoldingRegister, 506, PlcValueType.UInt16, PlcDataOrder.ABCD)]
    [InlineData("D10", PlcAddressArea.HoldingRegister, 6862, PlcValueType.Int32, PlcDataOrder.CDAB)]
    public void Resolves_each_area_from_its_base(string address, PlcAddressArea area, int register, PlcValueType type, PlcDataOrder order)
    {
        Assert.True(PlcAddressResolver.TryResolve(address, out var definition));
        Assert.Equal((area, (ushort)register, type, order, address), (definition!.Area, definition.Address, definition.ValueType, definition.DataOrder, definition.Key));
    }

    [Fact]
    public void Normalizes_case_spaces_and_leading_zeros()
    {
        // Input is trimmed, upper-cased and stripped of leading zeros. HM7 lands at 257, the same
        // base of 250 that HM255 → 505 implies.
        Assert.True(PlcAddressResolver.TryResolve(" hm007 ", out var definition));
        Assert.Equal(("HM7", "HM7", (ushort)257), (definition!.Key, definition.SourceAddress, definition.Address));
    }

    [Theory]
    [InlineData("M4096")]
    [InlineData("D-1")]
    [InlineData("HX0")]
    [InlineData("")]
    [InlineData("M")]
    [InlineData("M1.5")]
    [InlineData("Q5")]
    public void Refuses_out_of_range_malformed_and_unmapped_addresses(string address)
    {
        Assert.False(PlcAddressResolver.TryResolve(address, out var definition));
        Assert.Null(definition);
    }
}
