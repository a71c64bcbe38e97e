using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Infrastructure;

/// <summary>
/// What a point map must hold before a Modbus driver runs on it: unique named points whose value
/// type fits their area, no two points on one bit or register, and the points that the production
/// cycle and the equipment controller always use under the AbProtocolSettings names, writable
/// where A writes them. Optional points (home, sequence numbers, per-axis handshakes) are not
/// required; the controller uses them where the map has them.
/// </summary>
public static class PlcPointMapContract
{
    public static IReadOnlyList<string> Validate(IReadOnlyList<PlcPointDefinition> points, AbProtocolSettings settings)
    {
        ArgumentNullException.ThrowIfNull(points);
        ArgumentNullException.ThrowIfNull(settings);
        if (points.Count == 0) return ["PLC 点表为空。"];
        var errors = new List<string>();
        foreach (var group in points.GroupBy(point => point.Key?.Trim() ?? string.Empty, StringComparer.OrdinalIgnoreCase))
        {
            if (group.Key.Length == 0) errors.Add("PLC 点表存在空点名。");
            else if (group.Count() > 1) errors.Add($"PLC 点名 {group.Key} 重复。");
        }

        foreach (var point in points)
        {
            var bitArea = point.Area is PlcAddressArea.Coil or PlcAddressArea.DiscreteInput;
            if (bitArea != (point.ValueType == PlcValueType.Boolean)) errors.Add($"{point.Key} 的数据类型 {point.ValueType} 与区域 {point.Area} 不符。");
            if (point.Scale == 0) errors.Add($"{point.Key} 的比例系数不能为 0。");
        }

        // A 32-bit point spans Address and Address+1, so the next point of its area must start
        // after both.
        foreach (var area in points.GroupBy(point => point.Area))
        {
            var ordered = area.OrderBy(point => point.Address).ToArray();
            for (var index = 1; index < ordered.Length; index++)
            {
                if (ordered[index].Address < ordered[index - 1].Address + PlcRegisterCodec.GetRegisterCount(ordered[index - 1].ValueType))
                    errors.Add($"{ordered[index - 1].Key} 与 {ordered[index].Key} 的地址重叠。");
            }
        }

        foreach (var (setting, key, writable) in RequiredPoints(settings))
        {
            var point = points.FirstOrDefault(candidate => string.Equals(candidate.Key, key, StringComparison.OrdinalIgnoreCase));
            if (point is null) errors.Add($"PLC 点表缺少 {key}（{setting}）。");
            else if (writable && point.Access?.Contains('W', StringComparison.OrdinalIgnoreCase) != true) errors.Add($"{key}（{setting}）必须可写。");
        }
        return errors;
    }

    public static void EnsureValid(IReadOnlyList<PlcPointDefinition> points, AbProtocolSettings settings)
    {
        var errors = Validate(points, settings);
        if (errors.Count > 0) throw new InvalidOperationException("PLC 点表无效：" + string.Join("；", errors));
    }

    private static (string Setting, string Key, bool Writable)[] RequiredPoints(AbProtocolSettings settings) =>
    [
        (nameof(settings.InitializationCompletePoint), settings.InitializationCompletePoint, false),
        (nameof(settings.ProductionStartRequestPoint), settings.ProductionStartRequestPoint, true),
        (nameof(settings.StoredTrayCountPoint), settings.StoredTrayCountPoint, true),
        (nameof(settings.SingleTrayCompletedPoint), settings.SingleTrayCompletedPoint, true),
        (nameof(settings.CompletedTrayCountPoint), settings.CompletedTrayCountPoint, true),
        (nameof(settings.UnloadRequestPoint), settings.UnloadRequestPoint, true),
        (nameof(settings.TargetPositionPoint), settings.TargetPositionPoint, true),
        (nameof(settings.CurrentPositionPoint), settings.CurrentPositionPoint, false),
        (nameof(settings.InPositionPoint), settings.InPositionPoint, false),
        (nameof(settings.PressedPoint), settings.PressedPoint, false),
        (nameof(settings.StopRequestPoint), settings.StopRequestPoint, true)
    ];
}
