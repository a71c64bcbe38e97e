/*
 * Supplies the view-model items for a PLC maintenance screen: position rows, motion modules that
 * group positions with three status points, manual debug register items, point-table editor rows
 * and a recipe list. ObservableObject gives them all change notification. Point definitions are
 * matched to items by key, ignoring case, in ResolveDefinition(s) or ApplyDefinition, and live
 * PlcPointValue readings become display text through ApplyValue or the Set*Value methods. Computed
 * text properties have no backing field, so each resolve step raises their change notifications
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Dravavik.Supervisor.Application;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

/// <summary>
/// One selectable position of a motion module, bound to an optional register key that is resolved
/// later against the point table.
/// </summary>
public sealed class PositionMaintenanceItem : ObservableObject
{
    private string? name;
    public PositionMaintenanceItem(int PositionIndex, string Channel, string? Name = null, string? RegisterKey = null)
    {
        name = Name;
        this.PositionIndex = PositionIndex;
        this.Channel = Channel;
        this.RegisterKey = RegisterKey;
        _valueText = "尚未读取";
        _editValue = string.Empty;
    }

    public int PositionIndex { get; }
    public string Channel { get; }
    public string? RegisterKey { get; }
    /// <summary>
    /// Falls back to the raw key until a definition is resolved, and is null when neither exists.
    /// </summary>
    public string? RegisterAddress => RegisterDefinition?.SourceAddress ?? RegisterKey;
    /// <summary>
    /// Precedence is the debug point's label, then the constructor name, then a numbered default.
    /// For example, index 3 with neither set gives "点位 03".
    /// </summary>
    public string DisplayName => DebugPoint?.Label ?? name ?? $"点位 {PositionIndex:00}";
    public ManualDebugRegisterItem? DebugPoint { get; private set; }
    public PlcPointDefinition? RegisterDefinition { get; private set; }
    /// <summary>
    /// False while unresolved. Otherwise true when the Access string contains W in either case.
    /// </summary>
    public bool IsWritable => RegisterDefinition?.Access.Contains('W', StringComparison.OrdinalIgnoreCase) == true;
    /// <summary>
    /// Three cases: no key at all, a key with no matching definition, and a resolved definition. A
    /// non-writable definition also gets a read-only suffix.
    /// </summary>
    public string RegisterText => RegisterDefinition is null
        ? RegisterKey is null ? "位置寄存器待确认" : $"{RegisterKey} · 点表未配置"
        : $"{RegisterDefinition.SourceAddress} · Modbus {RegisterDefinition.Address} · {RegisterDefinition.ValueType}{(IsWritable ? string.Empty : " · 只读反馈")}";

    private string _valueText;
    public string ValueText { get => _valueText; private set => SetProperty(ref _valueText, value); }

    private string _editValue;
    public string EditValue { get => _editValue; set => SetProperty(ref _editValue, value); }

    public void SetDebugPoint(ManualDebugRegisterItem point)
    {
        DebugPoint = point;
        // Forwards only Label changes, because DisplayName reads the debug point's label first.
        point.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(ManualDebugRegisterItem.Label))
            {
                OnPropertyChanged(nameof(DisplayName));
            }
        };
        // Raised at once because assigning DebugPoint can change the DisplayName precedence.
        OnPropertyChanged(nameof(DisplayName));
    }

    public void ResolveDefinition(IReadOnlyList<PlcPointDefinition> definitions)
    {
        // When several definitions share the key, the first one wins. With no match,
        // RegisterDefinition goes back to null.
        RegisterDefinition = definitions.FirstOrDefault(point => string.Equals(point.Key, RegisterKey, StringComparison.OrdinalIgnoreCase));
        // These properties are computed from RegisterDefinition, so they need explicit
        // notifications.
        OnPropertyChanged(nameof(IsWritable));
        OnPropertyChanged(nameof(RegisterAddress));
        OnPropertyChanged(nameof(RegisterText));
    }

    public void ApplyValue(PlcPointValue? value)
    {
        // A null value means not configured, an invalid value shows its Error text, and a valid
        // value whose text is null shows a dash.
        ValueText = value is null ? "未配置" : value.IsValid ? Convert.ToString(value.Value) ?? "—" : "无效：" + value.Error;
        // EditValue is filled only while it is empty, so later polls never overwrite what the user
        // has typed.
        if (EditValue.Length == 0 && value?.IsValid == true)
        {
            EditValue = Convert.ToString(value.Value) ?? string.Empty;
        }
    }
}
/// <summary>
/// A motion module: its position list plus target, current and in-position points, each looked up
/// by key.
/// </summary>
public sealed class MotionModuleMaintenanceItem : ObservableObject
{
    private string _targetValue = "—";
    private string _currentValue = "—";
    private string _inPositionValue = "—";
    private string _readStatus = "尚未读取";

    public ObservableCollection<ManualDebugRegisterItem> DebugPoints { get; } = new ObservableCollection<ManualDebugRegisterItem>();

    public MotionModuleMaintenanceItem(string key, string displayName, string description, IEnumerable<PositionMaintenanceItem> positions, string targetPointKey, string currentPointKey, string inPositionPointKey, MaintenanceMotionAxis axis, bool supportsMotion, int gridColumns)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        Positions = new ObservableCollection<PositionMaintenanceItem>(positions);
        TargetPointKey = targetPointKey;
        CurrentPointKey = currentPointKey;
        InPositionPointKey = inPositionPointKey;
        Axis = axis;
        SupportsMotion = supportsMotion;
        GridColumns = gridColumns;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public ObservableCollection<PositionMaintenanceItem> Positions { get; }
    public ManualDebugRegisterItem? TargetDebugPoint { get; set; }
    public ManualDebugRegisterItem? CurrentDebugPoint { get; set; }
    public ManualDebugRegisterItem? InPositionDebugPoint { get; set; }
    public string TargetPointKey { get; }
    public string CurrentPointKey { get; }
    public string InPositionPointKey { get; }
    public MaintenanceMotionAxis Axis { get; }
    public bool SupportsMotion { get; }
    public int GridColumns { get; }
    public int PositionCount => Positions.Count;
    public PlcPointDefinition? TargetDefinition { get; private set; }
    public PlcPointDefinition? CurrentDefinition { get; private set; }
    public PlcPointDefinition? InPositionDefinition { get; private set; }
    public string TargetRegister => FormatRegister(TargetDefinition, TargetPointKey);
    public string CurrentRegister => FormatRegister(CurrentDefinition, CurrentPointKey);
    public string InPositionRegister => FormatRegister(InPositionDefinition, InPositionPointKey);

    public string TargetValue { get => _targetValue; private set => SetProperty(ref _targetValue, value); }
    public string CurrentValue { get => _currentValue; private set => SetProperty(ref _currentValue, value); }
    public string InPositionValue { get => _inPositionValue; private set => SetProperty(ref _inPositionValue, value); }
    public string ReadStatus { get => _readStatus; private set => SetProperty(ref _readStatus, value); }
    /// <summary>
    /// True only when all three points have definitions.
    /// </summary>
    public bool IsConfigured => TargetDefinition is not null && CurrentDefinition is not null && InPositionDefinition is not null;

    public void ResolveDefinitions(IReadOnlyList<PlcPointDefinition> definitions)
    {
        foreach (var position in Positions)
        {
            // Positions are resolved before the module's own points, so all definition lookups
            // finish before ReadStatus is set.
            position.ResolveDefinition(definitions);
        }
        TargetDefinition = definitions.FirstOrDefault(item => item.Key.Equals(TargetPointKey, StringComparison.OrdinalIgnoreCase));
        CurrentDefinition = definitions.FirstOrDefault(item => item.Key.Equals(CurrentPointKey, StringComparison.OrdinalIgnoreCase));
        InPositionDefinition = definitions.FirstOrDefault(item => item.Key.Equals(InPositionPointKey, StringComparison.OrdinalIgnoreCase));
        // For example, if the target and in-position keys are missing, the status lists both keys
        // in that order, joined by "、".
        ReadStatus = IsConfigured ? "等待 PLC 实时值" : "点表待配置：" + string.Join("、", MissingPointKeys());
        OnPropertyChanged(nameof(TargetRegister));
        OnPropertyChanged(nameof(CurrentRegister));
        OnPropertyChanged(nameof(InPositionRegister));
        OnPropertyChanged(nameof(IsConfigured));
    }

    public void SetTargetValue(PlcPointValue value) => TargetValue = FormatValue(value);
    public void SetCurrentValue(PlcPointValue value) => CurrentValue = FormatValue(value);
    public void SetInPositionValue(PlcPointValue value) => InPositionValue = FormatValue(value);

    public void UpdateReadStatus(bool plcConnected)
    {
        // A missing configuration takes precedence over connection state. A connected read is
        // stamped with the local time.
        ReadStatus = !IsConfigured ? "点表待配置：" + string.Join("、", MissingPointKeys()) : plcConnected ? $"寄存器已读取 · {DateTime.Now:HH:mm:ss}" : "PLC 离线，寄存器值无效";
    }

    /// <summary>
    /// Yields keys in a fixed order (target, current, in-position), which keeps status texts
    /// stable.
    /// </summary>
    private IEnumerable<string> MissingPointKeys()
    {
        if (TargetDefinition is null) yield return TargetPointKey;
        if (CurrentDefinition is null) yield return CurrentPointKey;
        if (InPositionDefinition is null) yield return InPositionPointKey;
    }

    private static string FormatRegister(PlcPointDefinition? definition, string key)
    {
        // Prefers the source address and falls back to the definition key.
        return definition is null ? key + " · 未配置" : $"{definition.SourceAddress ?? definition.Key} · Modbus {definition.Address}";
    }

    private static string FormatValue(PlcPointValue value)
    {
        // An invalid value with no Error text gets a generic failure text.
        return value.IsValid ? Convert.ToString(value.Value) ?? "—" : "无效：" + (value.Error ?? "读取失败");
    }
}

/// <summary>
/// One debug register row. Reading and saving are delegated to the owner's callbacks, which receive
/// this item.
/// </summary>
public sealed class ManualDebugRegisterItem : ObservableObject
{
    private string _label;
    private string _addressInput;
    /// <summary>
    /// Fixed at construction. When false, IsPlcRegister is never true, so writing stays disabled.
    /// </summary>
    private readonly bool _allowDebugWrite;
    private string _currentValue = "—";
    private string _editValue = string.Empty;

    public ManualDebugRegisterItem(
        string key,
        string label,
        PlcPointDefinition? definition,
        IApplicationFaultSink faultSink,
        Func<ManualDebugRegisterItem, Task> write,
        Func<ManualDebugRegisterItem, Task> save,
        Func<bool> canWrite, bool allowDebugWrite = true)
    {
        Key = key;
        _label = label;
        _addressInput = definition?.SourceAddress ?? string.Empty;
        Definition = definition;
        _allowDebugWrite = allowDebugWrite;
        // The write command can execute only for a writable-area register and while the owner's
        // canWrite callback agrees. Its label falls back to the key when there is no source
        // address.
        WriteCommand = new AsyncRelayCommand(faultSink, "调试写入 " + (definition?.SourceAddress ?? key), () => write(this), () => IsPlcRegister && canWrite());
        SaveCommand = new AsyncRelayCommand(faultSink, "保存功能点 " + key, () => save(this));
    }

    public string Key { get; }
    public PlcPointDefinition? Definition { get; private set; }
    public string Label { get => _label; set => SetProperty(ref _label, value); }
    public string AddressInput { get => _addressInput; set => SetProperty(ref _addressInput, value); }
    public bool HasPlcAddress => Definition is not null;
    public string CurrentValue { get => _currentValue; private set => SetProperty(ref _currentValue, value); }
    public string EditValue { get => _editValue; set => SetProperty(ref _editValue, value); }
    /// <summary>
    /// The "or" pattern applies to Definition?.Area, so a null definition gives false. Only coil
    /// and holding-register areas qualify.
    /// </summary>
    public bool IsPlcRegister => _allowDebugWrite && Definition?.Area is PlcAddressArea.Coil or PlcAddressArea.HoldingRegister;
    /// <summary>
    /// The feedback suffix marks definitions whose Access lacks W.
    /// </summary>
    public string RegisterInfo => Definition is null ? "计算状态 · 无单独 PLC 地址" : $"{Definition.SourceAddress ?? Definition.Key} · Modbus {Definition.Address} · {Definition.ValueType}{(Definition.Access.Contains('W', StringComparison.OrdinalIgnoreCase) ? string.Empty : " · PLC 反馈")}";
    public AsyncRelayCommand WriteCommand { get; }
    public AsyncRelayCommand SaveCommand { get; }

    /// <summary>
    /// Replaces AddressInput with the definition's address, which discards any unsaved typed
    /// address.
    /// </summary>
    public void ApplyDefinition(PlcPointDefinition definition)
    {
        Definition = definition;
        AddressInput = definition.SourceAddress ?? string.Empty;
        OnPropertyChanged(nameof(HasPlcAddress));
        OnPropertyChanged(nameof(IsPlcRegister));
        OnPropertyChanged(nameof(RegisterInfo));
        // Needed because IsPlcRegister can change here and the write button's enabled state
        // depends on it.
        WriteCommand.NotifyCanExecuteChanged();
    }

    public void ApplyValue(PlcPointValue? value)
    {
        CurrentValue = value is null ? "未读取" : !value.IsValid ? "无效：" + (value.Error ?? "读取失败") : Convert.ToString(value.Value) ?? "—";
        if (EditValue.Length == 0 && value?.IsValid == true)
        {
            // Boolean points are seeded as "1" or "0" (true gives "1"). Other types use their
            // plain string form.
            EditValue = Definition?.ValueType == PlcValueType.Boolean ? (Convert.ToBoolean(value.Value) ? "1" : "0") : Convert.ToString(value.Value) ?? string.Empty;
        }
    }

    /// <summary>
    /// For rows with no PLC address, whose value is computed elsewhere.
    /// </summary>
    public void ApplyComputed(object? value) => CurrentValue = Convert.ToString(value) ?? "—";
}
/// <summary>
/// Minimal INotifyPropertyChanged base shared by every item here.
/// </summary>
public abstract class ObservableObject : System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        // Equal values raise no notification. The false result lets callers such as SourceAddress
        // skip their dependent notifications.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// Editable copy of a point definition. Only DisplayName and SourceAddress can change, and
/// everything else is copied through to the rebuilt definition.
/// </summary>
public sealed class PlcPointEditorItem : ObservableObject
{
    private string _displayName;
    private string _sourceAddress;

    public PlcPointEditorItem(PlcPointDefinition definition)
    {
        Key = definition.Key;
        _displayName = definition.DisplayName;
        _sourceAddress = definition.SourceAddress ?? string.Empty;
        Access = definition.Access;
        Unit = definition.Unit;
        Scale = definition.Scale;
        Offset = definition.Offset;
    }

    public string Key { get; }
    public string Access { get; }
    public string Unit { get; }
    public double Scale { get; }
    public double Offset { get; }
    public string DisplayName { get => _displayName; set => SetProperty(ref _displayName, value); }
    public string SourceAddress
    {
        get => _sourceAddress;
        set
        {
            // Dependent texts are refreshed only when the address actually changed.
            if (!SetProperty(ref _sourceAddress, value))
            {
                return;
            }
            OnPropertyChanged(nameof(AreaText));
            OnPropertyChanged(nameof(ModbusAddressText));
            OnPropertyChanged(nameof(ValueTypeText));
            OnPropertyChanged(nameof(AddressIsValid));
        }
    }
    /// <summary>
    /// Each of these properties re-parses SourceAddress on every read; nothing is cached.
    /// </summary>
    public bool AddressIsValid => PlcAddressResolver.TryResolve(SourceAddress, out _);
    /// <summary>
    /// Every resolved area other than a coil is shown as a D register.
    /// </summary>
    public string AreaText => TryResolve(out var definition) ? (definition.Area == PlcAddressArea.Coil ? "M 位" : "D 寄存器") : "无效";
    public string ModbusAddressText => TryResolve(out var definition) ? definition.Address.ToString() : "—";
    public string ValueTypeText => TryResolve(out var definition) ? definition.ValueType.ToString() : "—";

    /// <summary>
    /// Checks the name first, then the address, and returns the first failure. On failure,
    /// definition is left null.
    /// </summary>
    public bool TryBuildDefinition(out PlcPointDefinition definition, out string error)
    {
        definition = null!;
        error = string.Empty;
        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            error = Key + " 的功能名称不能为空。";
            return false;
        }
        if (!TryResolve(out var resolved))
        {
            error = Key + " 的 PLC 地址“" + SourceAddress + "”无效，应填写 M51、D385 这类地址。";
            return false;
        }
        // The resolver supplies area, address and value type, and the editor's fields override the
        // rest. The stored address is trimmed and upper-cased, so " d385 " becomes "D385".
        definition = resolved with { Key = Key, DisplayName = DisplayName.Trim(), Access = Access, Unit = Unit, Scale = Scale, Offset = Offset, SourceAddress = SourceAddress.Trim().ToUpperInvariant() };
        return true;
    }

    private bool TryResolve(out PlcPointDefinition definition) => PlcAddressResolver.TryResolve(SourceAddress, out definition);
}
/// <summary>
/// Recipe list with fixed sample rows; editing is gated by the EditRecipes permission, which is
/// checked once at construction.
/// </summary>
public sealed class RecipesViewModel : ObservableObject
{
    public RecipesViewModel(AuthenticatedUser user)
    {
        CanEdit = user.Permissions.Contains(Permission.EditRecipes);
        Recipes = new ObservableCollection<RecipeRow>
        {
            new("14P-A03", "NK-14P-A03", "V2.4", "已启用", 18, 68, 0.92, DateTimeOffset.Now.AddDays(-3)),
            new("14P-A02", "NK-14P-A02", "V1.9", "已启用", 18, 62, 0.90, DateTimeOffset.Now.AddDays(-12)),
            new("3P-B01", "NK-3P-B01", "V3.1", "验证中", 17, 54, 0.94, DateTimeOffset.Now.AddHours(-8)),
        };
        SelectedRecipe = Recipes[0];
        // Clone needs edit permission and a selection. Activate only updates the status text.
        CloneCommand = new RelayCommand(Clone, () => CanEdit && SelectedRecipe is not null);
        ActivateCommand = new RelayCommand(() => Status = "配方启用请求已进入变更审计", () => CanEdit);
    }

    public ObservableCollection<RecipeRow> Recipes { get; }
    public bool CanEdit { get; }
    /// <summary>
    /// Assigned in the constructor, so it is never null after construction.
    /// </summary>
    private RecipeRow selectedRecipe = null!;
    public RecipeRow SelectedRecipe { get => selectedRecipe; set => SetProperty(ref selectedRecipe, value); }

    private string _status = "当前生产配方已锁定，修改将生成新版本";
    public string Status { get => _status; private set => SetProperty(ref _status, value); }
    public RelayCommand CloneCommand { get; }
    public RelayCommand ActivateCommand { get; }

    /// <summary>
    /// Copies every field of the selected row, renames it, marks it as a draft and selects the
    /// copy. Cloning again therefore copies the draft, so "14P-A03" becomes "14P-A03-COPY" and then
    /// "14P-A03-COPY-COPY".
    /// </summary>
    private void Clone()
    {
        if (SelectedRecipe is null)
        {
            return;
        }
        var draft = SelectedRecipe with { Name = SelectedRecipe.Name + "-COPY", Version = "草稿", State = "草稿", UpdatedAt = DateTimeOffset.Now };
        Recipes.Add(draft); SelectedRecipe = draft; Status = "已创建可编辑草稿，原生产版本保持不变";
    }
}

/// <summary>
/// A record, so Clone can use a with-expression and rows compare by value.
/// </summary>
public sealed record RecipeRow(string Name, string ProductCode, string Version, string State, int DutPinCount,
    int LightIntensity, double VisionThreshold, DateTimeOffset UpdatedAt);
