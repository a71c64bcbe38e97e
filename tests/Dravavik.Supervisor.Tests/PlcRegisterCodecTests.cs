/*
 * Checks the codec that turns engineering values into 16-bit holding-register words and back, as
 * set by a point definition. The point's value type sets how the words are read. Its data order
 * sets which word comes first in a 32-bit value, and its scale and offset map raw register values
 * to engineering values. Values out of range, a zero scale and too few registers are refused with
 * exceptions.
 */
using Dravavik.Supervisor.Domain;
using Dravavik.Supervisor.Infrastructure;

namespace Dravavik.Supervisor.Tests;

public sealed class PlcRegisterCodecTests
{
    /// <summary>
    /// Builds a holding-register point at address 0 with the given type, order, scale and offset.
    /// </summary>
    private static PlcPointDefinition Point(PlcValueType type, PlcDataOrder order = PlcDataOrder.ABCD, double scale = 1, double offset = 0) =>
        new("P", "P", PlcAddressArea.HoldingRegister, 0, type, "RW", null, scale, offset, order);

    [Theory]
    [InlineData(PlcDataOrder.ABCD, new ushort[] { 0x1234, 0x5678 })]
    [InlineData(PlcDataOrder.CDAB, new ushort[] { 0x5678, 0x1234 })]
    public void Orders_the_two_words_of_a_32_bit_value(PlcDataOrder order, ushort[] registers)
    {
        var point = Point(PlcValueType.Int32, order);
        // ABCD keeps the high word first (0x1234, 0x5678), and CDAB swaps the two words.
        Assert.Equal(registers, PlcRegisterCodec.Encode(0x12345678, point));
        Assert.Equal(0x12345678, PlcRegisterCodec.Decode(registers, point));
    }

    [Fact]
    public void Signed_and_float_values_survive_a_round_trip()
    {
        Assert.Equal(-2, PlcRegisterCodec.Decode(PlcRegisterCodec.Encode(-2, Point(PlcValueType.Int32, PlcDataOrder.CDAB)), Point(PlcValueType.Int32, PlcDataOrder.CDAB)));
        // Int16 decodes to a short, so the expected value is cast to match.
        Assert.Equal((short)-300, PlcRegisterCodec.Decode(PlcRegisterCodec.Encode(-300, Point(PlcValueType.Int16)), Point(PlcValueType.Int16)));
        // Float32 decodes as a float, and 1.5 is exact in single precision, so plain equality
        // holds.
        Assert.Equal(1.5f, PlcRegisterCodec.Decode(PlcRegisterCodec.Encode(1.5, Point(PlcValueType.Float32)), Point(PlcValueType.Float32)));
    }

    [Fact]
    public void Scale_and_offset_map_raw_to_engineering_values_and_back()
    {
        var point = Point(PlcValueType.UInt16, scale: 0.1, offset: -5);
        // With scale 0.1 and offset -5, engineering 20 becomes raw (20 - (-5)) / 0.1 = 250.
        Assert.Equal([250], PlcRegisterCodec.Encode(20, point));
        // Decoding gives 250 × 0.1 - 5 = 20, compared to 9 decimal places because 0.1 is not exact
        // in a double.
        Assert.Equal(20.0, (double)PlcRegisterCodec.Decode([250], point), 9);
    }

    [Fact]
    public void Refuses_values_out_of_range_a_zero_scale_and_too_few_registers()
    {
        // 70000 does not fit a UInt16 (max 65535), and -40000 does not fit an Int16 (min -32768).
        Assert.Throws<OverflowException>(() => PlcRegisterCodec.Encode(70_000, Point(PlcValueType.UInt16)));
        Assert.Throws<OverflowException>(() => PlcRegisterCodec.Encode(-40_000, Point(PlcValueType.Int16)));
        // Unsigned types refuse negative values.
        Assert.Throws<OverflowException>(() => PlcRegisterCodec.Encode(-1, Point(PlcValueType.UInt32)));
        Assert.Throws<InvalidOperationException>(() => PlcRegisterCodec.Encode(1, Point(PlcValueType.UInt16, scale: 0)));
        // An Int32 needs two registers, so one is not enough.
        Assert.Throws<ArgumentException>(() => PlcRegisterCodec.Decode([1], Point(PlcValueType.Int32)));
    }
}
