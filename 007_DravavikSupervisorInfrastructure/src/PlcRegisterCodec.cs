/*
 * Converts between lists of 16-bit PLC registers and typed values according to a point definition.
 * The value type decides how many registers are used and how they are read, the data order decides
 * which register holds the high word of a 32-bit value, and scale and offset map raw numbers to
 * reported values. Encode reverses Decode for the same definition, up to rounding.
 */
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

public static class PlcRegisterCodec
{
    public static object Decode(IReadOnlyList<ushort> registers, PlcPointDefinition definition)
    {
        var registerCount = GetRegisterCount(definition.ValueType);
        // Extra registers are ignored; only the first one or two are read.
        if (registers.Count < registerCount) throw new ArgumentException($"点位 {definition.Key} 需要 {registerCount} 个寄存器。", nameof(registers));
        var raw = definition.ValueType switch
        {
            PlcValueType.Boolean => (object)(registers[0] != 0),
            PlcValueType.UInt16 => registers[0],
            PlcValueType.Int16 => unchecked((short)registers[0]),
            PlcValueType.UInt32 => Compose32(registers, definition.DataOrder),
            PlcValueType.Int32 => unchecked((int)Compose32(registers, definition.DataOrder)),
            PlcValueType.Float32 => BitConverter.Int32BitsToSingle(unchecked((int)Compose32(registers, definition.DataOrder))),
            _ => throw new InvalidOperationException($"不支持的数据类型 {definition.ValueType}。")
        };
        // Booleans and unscaled points keep their typed value; anything else becomes a double.
        // Example: Int16 register 0xFFFF decodes to -1, which with scale 0.1 and offset 0 gives
        // -0.1.
        return raw is bool || (definition.Scale == 1 && definition.Offset == 0) ? raw : Convert.ToDouble(raw) * definition.Scale + definition.Offset;
    }

    public static ushort[] Encode(object value, PlcPointDefinition definition)
    {
        // A zero scale would divide by zero in the inverse mapping below.
        if (definition.Scale == 0) throw new InvalidOperationException("点位 " + definition.Key + " 的比例系数不能为 0。 ");
        if (definition.ValueType == PlcValueType.Boolean) return [Convert.ToBoolean(value) ? (ushort)1 : (ushort)0];
        // Inverse of Decode: 25.0 with scale 0.1 and offset 0 gives 250.
        var raw = (Convert.ToDouble(value) - definition.Offset) / definition.Scale;
        return definition.ValueType switch
        {
            PlcValueType.UInt16 => [checked((ushort)Math.Round(raw))],
            PlcValueType.Int16 => [unchecked((ushort)checked((short)Math.Round(raw)))],
            PlcValueType.UInt32 => Split32(checked((uint)Math.Round(raw)), definition.DataOrder),
            PlcValueType.Int32 => Split32(unchecked((uint)checked((int)Math.Round(raw))), definition.DataOrder),
            PlcValueType.Float32 => Split32(unchecked((uint)BitConverter.SingleToInt32Bits((float)raw)), definition.DataOrder),
            _ => throw new InvalidOperationException($"不支持的数据类型 {definition.ValueType}。")
        };
    }

    public static ushort GetRegisterCount(PlcValueType valueType) => valueType is PlcValueType.UInt32 or PlcValueType.Int32 or PlcValueType.Float32 ? (ushort)2 : (ushort)1;

    /// <summary>
    /// With registers 0x0001, 0x0002, ABCD yields 0x00010002 (65538) and CDAB yields 0x00020001
    /// (131073).
    /// </summary>
    private static uint Compose32(IReadOnlyList<ushort> registers, PlcDataOrder dataOrder) => dataOrder switch
    {
        PlcDataOrder.ABCD => ((uint)registers[0] << 16) | registers[1],
        PlcDataOrder.CDAB => ((uint)registers[1] << 16) | registers[0],
        _ => throw new ArgumentOutOfRangeException(nameof(dataOrder))
    };

    private static ushort[] Split32(uint value, PlcDataOrder dataOrder)
    {
        var high = (ushort)(value >> 16);
        var low = (ushort)(value & 0xffff);
        return dataOrder switch
        {
            PlcDataOrder.ABCD => [high, low],
            PlcDataOrder.CDAB => [low, high],
            _ => throw new ArgumentOutOfRangeException(nameof(dataOrder))
        };
    }
}
