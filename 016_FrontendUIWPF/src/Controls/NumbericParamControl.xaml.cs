/*
 * Shows and edits one numeric parameter of the vision solution, located by a dotted BindingPath.
 * It reads values in one of three ways: from an IVmIO found at the path (through its ValueChanged
 * event), from a module parameter (found by cutting the last two path segments, read on a
 * background task and refreshed on ModuleParamChanged), or from the global script module (node
 * 13000) through ServerSDKManager. Background reads write NumProperty, which is two-way bound to
 * Text, and the template's NumbericTextBox is bound to Text. When the text box loses keyboard
 * focus, Text_LostFocus checks ranges and writes the value back along the same route it was read
 * from.
 */
using Apps.Localization;
using Apps.Data;
using Apps.Interface;
using Apps.Log;
using Apps.XmlParser;
using Apps.XmlParser.ParamTab;
using Frontend.Base;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign.XamlDom;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.BaseInterface;
using VMControls.Interface;

namespace FrontendUI.WPF.Controls
{
    [TemplatePart(Name = "NumbericTextBox", Type = typeof(NumbericTextBox))]
    public partial class NumbericParamControl : BaseControl
    {
        /// <summary>
        /// Template part found in OnApplyTemplate; it stays null until the template is applied, so
        /// every handler that uses it checks for null first.
        /// </summary>
        private NumbericTextBox NumbericTextBox;

        /// <summary>
        /// Backing field for ParamType. It picks "int" or "float" for ValueType and chooses the
        /// parse branch in SwitchValue.
        /// </summary>
        private Frontend.Base.Utility.Resource.Pattern _paramType;

        /// <summary>
        /// Parameter item taken from BindingDataContext. Its SetValueCompleted event is hooked so
        /// that Text is refreshed after each write.
        /// </summary>
        private IParamItem _paramItem;

        /// <summary>
        /// Set when the data context value is an array. The last element of that array becomes
        /// _paramItem.
        /// </summary>
        private IParamItem[] _paramItems;

        /// <summary>
        /// Position of _paramItem found with IndexOf, which returns the first equal element. With
        /// duplicates in the array, this can be lower than Length - 1.
        /// </summary>
        private int _paramItemIndex;

        /// <summary>
        /// 全局脚本模块id
        /// </summary>
        private const int _globalVariableModulenNode = 13000;
        /// <summary>
        /// 全局脚本模块中参数前缀，如果是全局变量则显示值，否则不显示
        /// </summary>
        private const string _globalSciptKey = "GlobalScipt-";

        /// <summary>
        /// Cache for GlobalVariableModuleKey. It stays empty until a module with ID 13000 is found.
        /// </summary>
        private string _globalVariableModuleKey = string.Empty;

        /// <summary>
        /// 任务个数
        /// </summary>
        private int iTaskCount = 0;
        /// <summary>
        /// 最大任务数
        /// </summary>
        private const int IMaxTaskCout = 5;

        /// <summary>
        /// 小数位数
        /// </summary>
        private int _theNumberOfDecimalPlaces = 0;

        /// <summary>
        /// Sets Text to "0" and wires the lifecycle: Loaded subscribes to the data source and
        /// Unloaded unsubscribes. Text is bound two-way to NumProperty, so values that background
        /// tasks put into NumProperty reach Text and the text box.
        /// </summary>
        public NumbericParamControl()
        {
            InitializeComponent();
            Text = "0";
            ValueType = ParamType == Frontend.Base.Utility.Resource.Pattern.Int ? "int" : "float";
            Unloaded += (s, e) =>
            {
                RemoveSource();
            };

            Loaded += (s, e) => { UpdateSource(); };
            // The binding's source is this control, so Text and NumProperty mirror each other
            // inside the same object.
            SetBinding(TextProperty, new Binding("NumProperty") { Source = this, Mode = BindingMode.TwoWay });
        }

        private string _numProperty = "0";
        public string NumProperty
        {
            get { return _numProperty; }
            set
            {
                // Raises change notification only when the string actually differs. Writing the
                // same value twice therefore does not push it through the binding again.
                if (value != _numProperty)
                {
                    _numProperty = value;
                    OnPropertyChanged("NumProperty");//引发属性改变事件
                }
            }
        }

        /// <summary>
        /// Width as exposed to the designer. A value below 1 fails validation and shows a warning,
        /// and Width keeps its previous value.
        /// </summary>
        public double OverRideWidth
        {
            get
            {
                return Width;
            }
            set
            {
                if (value < 1)
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("OverRideWidth"));

                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Warning, true);
                    return;
                }
                Width = value;
            }
        }
        #region 属性

        /// <summary>
        /// Starts out null. The constructor then sets it to "0", and ParamType resets it to "0"
        /// whenever the type changes.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NumbericParamControl), new PropertyMetadata(null));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Changing the type resets Text to "0" and updates ValueType. In design mode it also
        /// clears BindingPath, so a different parameter has to be chosen. Setting the same value
        /// again does nothing.
        /// </summary>
        public Frontend.Base.Utility.Resource.Pattern ParamType
        {
            get
            {

                return _paramType;
            }
            set
            {
                if (this._paramType == value)
                {
                    return;
                }
                this._paramType = value;
                ValueType = ParamType == Frontend.Base.Utility.Resource.Pattern.Int ? "int" : "float";
                if (IsDesignMode)
                {
                    BindingPath = null;
                }
                Text = "0";
                OnPropertyChanged("ParamType");
            }
        }

        public static readonly DependencyProperty ParamTypeSourceProperty =
            DependencyProperty.Register("ParamTypeSource", typeof(object), typeof(NumbericParamControl), new PropertyMetadata(null, OnParamTypeSourceChanged));

        public object ParamTypeSource
        {
            get
            {
                return GetValue(ParamTypeSourceProperty);
            }
            set
            {
                SetValue(ParamTypeSourceProperty, value);
            }
        }

        /// <summary>
        /// Converts the new source value to a Pattern with StringToPatternTypeConverts and pushes
        /// it to the text box, if the template is already applied. A null source falls back to Int
        /// and "int". Unlike the ParamType setter, this path leaves Text as it is and raises no
        /// ParamType change notification.
        /// </summary>
        private static void OnParamTypeSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumbericParamControl paramControl = (NumbericParamControl)d;
            var nvb = e.NewValue;
            if (e.NewValue != null)
            {
                paramControl._paramType = Frontend.Base.Utility.Resource.StringToPatternTypeConverts(nvb.ToString());
                paramControl.ValueType = paramControl._paramType == Frontend.Base.Utility.Resource.Pattern.Int ? "int" : "float";
                if (paramControl.NumbericTextBox != null)
                {
                    paramControl.NumbericTextBox.CurrentPattern = paramControl._paramType;
                }

            }
            else
            {
                paramControl._paramType = Frontend.Base.Utility.Resource.Pattern.Int;
                paramControl.ValueType = "int";
            }
        }

        public static readonly DependencyProperty NumbericParamSourceProperty =
            DependencyProperty.Register("NumbericParamSource", typeof(object), typeof(NumbericParamControl), new PropertyMetadata(null, OnTextSourceChanged));

        public object NumbericParamSource
        {
            get
            {
                return GetValue(NumbericParamSourceProperty);
            }
            set
            {
                SetValue(NumbericParamSourceProperty, value);
            }
        }

        /// <summary>
        /// BindingPath 数据源变化时绑定变化
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnTextSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The old source is released first: its ValueChanged handler is removed and
            // RemoveSource runs. Only then is the new one subscribed through UpdateSource. This
            // order keeps a swapped source from leaving both old and new handlers attached.
            NumbericParamControl paramControl = (NumbericParamControl)d;
            var olb = e.OldValue;
            var nvb = e.NewValue;
            if (olb != null)
            {
                if (olb is IVmIO oldVmIO)
                {
                    WeakEventManager<IVmIO, EventArgs>.RemoveHandler(oldVmIO, "ValueChanged", paramControl.VmIO_OnGetAllData);
                }
                paramControl.RemoveSource();
            }
            if (nvb != null)
            {
                paramControl._bingdingPath = nvb.ToString();
                paramControl.UpdateSource();
            }
            else
            {
                paramControl._bingdingPath = null;
            }
        }

        /// <summary>
        /// A changed path is written to the XAML and then resolved through VmSolution. If the path
        /// is empty, or the lookup is not an IVmIO, NumbericParamSource becomes null, and
        /// OnTextSourceChanged then releases the previous source.
        /// </summary>
        public override string BindingPath
        {
            get { return base.BindingPath; }
            set
            {
                if (base.BindingPath != value)
                {
                    base.BindingPath = value;
                    SetValueToXaml("BindingPath", value);
                    if (!string.IsNullOrEmpty(value))
                    {
                        NumbericParamSource = VmSolution.Instance?[value] as IVmIO;
                    }
                    else
                    {
                        NumbericParamSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// 全局变量模块名称
        /// </summary>
        public string GlobalVariableModuleKey
        {
            get
            {
                // Looks the name up lazily on first use and caches it. If no module with ID 13000
                // exists, the cache stays empty and the lookup runs again on the next access.
                if(string.IsNullOrWhiteSpace(_globalVariableModuleKey))
                {
                    var mdl = VmSolution.Instance.GetAllModule().FirstOrDefault(f => f.ID == _globalVariableModulenNode);
                    if(mdl!=null)
                    {
                        _globalVariableModuleKey = mdl.Name;
                    }
                }
                return _globalVariableModuleKey;
            }
        }

        /// <summary>
        /// Number of digits shown after the decimal point for Float values. A negative value fails
        /// validation, shows a warning and leaves the count unchanged.
        /// </summary>
        public int TheNumberOfDecimalPlaces
        {
            get
            {
                return _theNumberOfDecimalPlaces;
            }
            set
            {
                if (value < 0)
                {
                    ICSharpCode.WpfDesign.XamlDom.XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("TheNumberOfDecimalPlacesSource"));

                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Warning, true);
                    return;
                }
                if(this._theNumberOfDecimalPlaces==value)
                {
                    return;
                }
                this._theNumberOfDecimalPlaces = value;
            }
        }

        /// <summary>
        /// 格式化为最小数的多少位
        /// </summary>
        public string FormatToStringKey
        {
            get
            {
                // Builds a standard .NET fixed-point format string. For example, 2 gives "F2", so
                // 3.14159 is shown as "3.14".
                return "F" + TheNumberOfDecimalPlaces.ToString();
            }
        }

        public static readonly DependencyProperty TheNumberOfDecimalPlacesSourceProperty =
            DependencyProperty.Register("TheNumberOfDecimalPlacesSource", typeof(object), typeof(NumbericParamControl), new PropertyMetadata(null, OnTheNumberOfDecimalPlacesSourceChanged));

        public object TheNumberOfDecimalPlacesSource
        {
            get
            {
                return GetValue(TheNumberOfDecimalPlacesSourceProperty);
            }
            set
            {
                SetValue(TheNumberOfDecimalPlacesSourceProperty, value);
            }
        }

        /// <summary>
        /// Writes the field directly, so the negative check and warning in TheNumberOfDecimalPlaces
        /// are not applied here. int.Parse throws if the source text is not an integer. A null
        /// source means zero decimals.
        /// </summary>
        private static void OnTheNumberOfDecimalPlacesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumbericParamControl paramControl = (NumbericParamControl)d;
            var nvb = e.NewValue;
            if (e.NewValue != null)
            {
                paramControl._theNumberOfDecimalPlaces = int.Parse(nvb.ToString());
            }
            else
            {
                paramControl._theNumberOfDecimalPlaces = 0;
            }
        }

        #endregion 属性

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ControlTemplate template = Template;
            // FindName returns null if the template has no element with this name. Every later use
            // of NumbericTextBox is guarded for that case.
            NumbericTextBox = (NumbericTextBox)template.FindName("NumbericTextBox", this);
        }

        protected override void PreInit()
        {
            base.PreInit();
            // Names of the properties this control hands to the base class through
            // _propertyFilters.
            _propertyFilters = new[] { "Foreground", "Margin", "Font", "Background", "ParamType", "BindingPath", "OverRideWidth", "FitSize", "TheNumberOfDecimalPlaces" };
        }

        /// <summary>
        /// Unsubscribes from the previous item before any early return, so a replaced context never
        /// keeps calling SetValue_Completed. A null context clears the item and the text. The
        /// global script node takes a separate path, and then no item is subscribed.
        /// </summary>
        protected override void OnDataContextChanged()
        {
            base.OnDataContextChanged();
            if (_paramItem != null)
            {
                _paramItem.SetValueCompleted -= SetValue_Completed;
            }
            if (BindingDataContext == null)
            {
                _paramItem = null;
                Text = string.Empty;
                return;
            }
            //当显示全局脚本变量时，用backtask去请求值
            if (BindingDataContext?.NodeId == _globalVariableModulenNode)
            {
                GetGlobalVarParamUnit();
                return;
            }
            // An array context uses its last element. Any other context value is used only if it
            // is a single IParamItem itself.
            _paramItems = BindingDataContext.Value as IParamItem[];
            if (_paramItems != null)
            {
                _paramItem = _paramItems[_paramItems.Length - 1];
                _paramItemIndex = _paramItems.ToList().IndexOf(_paramItem);
            }
            else
            {
                _paramItem = BindingDataContext.Value as IParamItem;
            }
            if (_paramItem == null)
            {
                Text = string.Empty;
                return;
            }
            // GetParamUnit runs before Value is read. SetValue_Completed keeps the same order.
            _paramItem.GetParamUnit();
            Text = _paramItem.Value;

            _paramItem.SetValueCompleted += SetValue_Completed;
        }

        //用backtask获取
        private void GetGlobalVarParamUnit()
        {
            if(string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }
            if (!BindingPath.Contains(GlobalVariableModuleKey) || string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
            {
                return;
            }
            var array = BindingPath.Split('.');
            if(array==null||array.Length!=2)
            {
                return;
            }
            string value = string.Empty;
            // At most IMaxTaskCout (5) reads are started while earlier ones are still counted.
            // Calls made above that limit return without reading.
            if (iTaskCount < IMaxTaskCout)
            {
                System.Threading.Interlocked.Increment(ref iTaskCount);
                Task.Run(() =>
                {
                    try
                    {
                        // value is filled through ref. On any exception the display falls back to
                        // "0". The counter is decremented after both the success and the failure
                        // branch.
                        VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(_globalVariableModulenNode, _globalSciptKey + array[1], ref value, false);
                        NumProperty = SwitchValue(ParamType, value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);
                        NumProperty = "0";
                    }
                    System.Threading.Interlocked.Decrement(ref iTaskCount);
                });
            }
        }

        /// <summary>
        /// Height is set to NaN so the control sizes its height automatically after each render
        /// size change. A width below 1 is set back to 1 when _size.Width is 1.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Height = double.NaN;
            if (Width < 1 && _size.Width == 1)
            {
                Width = _size.Width;
            }
        }

        /// <summary>
        /// Runs after the bound item finishes a write and reloads its unit and value into Text. It
        /// does nothing once OnDataContextChanged has cleared the item.
        /// </summary>
        private void SetValue_Completed(object sender, EventArgs e)
        {
            if (_paramItem == null)
            {
                return;
            }
            _paramItem.GetParamUnit();
            Text = _paramItem.Value;
        }

        private void text_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter asks for focus on the control itself. When that succeeds, the text box loses
            // keyboard focus and Text_LostFocus commits the typed value.
            if (e.Key == Key.Return)
            {
                Focus();
            }
        }
        /// <summary>
        /// 输入框输入参数变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_LostFocus(object sender, EventArgs e)
        {
            // Commits an edit. It rejects invalid text with an error box and skips the write when
            // the value equals Text. Otherwise it writes either to the global script module or to
            // the module's Params after range checks. Any exception, including the range-check
            // exceptions thrown below, is logged and shown as an error box built from the
            // localized Lang_ErrorInfo format.
            try
            {
                if(string.IsNullOrWhiteSpace(BindingPath))
                {
                    return;
                }
                if(NumbericTextBox==null)
                {
                    return;
                }
                if (!NumbericTextBox.Valid)
                {
                    DorderixMessageBox.Show("值错误", "设置数值错误", MessageIcons.Error, true);
                    return;
                }
                //修改时，将textbox限定为当前值，防止修改07，修改为7的问题,防止直接设置值
                NumbericTextBox.Text = NumbericTextBox.Value;
                if(NumbericTextBox.Value== Text)
                {
                    return;
                }
                // Global script route. It needs exactly two path segments, and the first segment
                // must resolve in VmSolution. The second segment, prefixed with "GlobalScipt-",
                // names the parameter on node 13000.
                if (BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    var arrays = BindingPath.Split('.');
                    if(arrays == null || arrays.Length != 2)
                    {
                        return;
                    }
                    if(VmSolution.Instance?[arrays[0]] == null)
                    {
                        return;
                    }
                    if (NumbericTextBox.Value == Text)
                    {
                        return;
                    }
                    ServerSDKManager.serverSDKManager.mModuleManager.SetParamValue(_globalVariableModulenNode, _globalSciptKey + arrays[1], NumbericTextBox.Value, true);
                }
                else
                {
                    // Module route. It needs at least four segments. Everything except the last
                    // two forms the module path, and the last segment is the parameter key. For
                    // example, "A.B.C.D" gives module "A.B" and key "D".
                    var sourceData = BindingPath;
                    string[] paths = BindingPath.Split('.');
                    if (paths == null || paths.Length < 4)
                    {
                        return;
                    }
                    int Num = paths.Length - 2;
                    string modulePath = "";
                    for (int i = 0; i < Num; i++)
                    {
                        modulePath = modulePath + paths[i] + ".";
                    }
                    modulePath = modulePath.TrimEnd('.');
                    if (string.IsNullOrWhiteSpace(modulePath))
                    {
                        return;
                    }
                    var vm = VmSolution.Instance?[modulePath];
                    if (vm == null)
                    {
                        return;
                    }
                    // Finds the edit description whose FullName equals the whole BindingPath. Its
                    // Tag decides which range rules apply. If there is no match and the module is
                    // dynamic, the suffix rules further down are used instead.
                    var editSource = Apps.XmlParser.ParamTab.VmModuleExtern.GetParamsDataEditSources(vm as VmModule, "", "").FirstOrDefault(f => f.FullName.Equals(sourceData));
                    double maxValue = 0, minValue = 0, curValue = 0;
                    if (editSource != null)
                    {
                        #region  Integer
                        if (editSource != null)
                        {
                            if (editSource.Tag != null)
                            {
                                // Integer and Float tags check the typed value against the fixed
                                // bounds in MaxValueA and MinValueA. A value equal to a bound is
                                // accepted.
                                if (editSource.Tag is Integer)
                                {
                                    maxValue = float.Parse((editSource.Tag as Integer).MaxValueA.ToString());
                                    minValue = float.Parse((editSource.Tag as Integer).MinValueA.ToString());
                                    curValue = float.Parse(NumbericTextBox.Value);
                                    if (curValue > maxValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                    if (curValue < minValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                }
                            }
                            if (editSource.Tag != null)
                            {
                                if (editSource.Tag is Float)
                                {
                                    maxValue = float.Parse((editSource.Tag as Float).MaxValueA.ToString());
                                    minValue = float.Parse((editSource.Tag as Float).MinValueA.ToString());
                                    curValue = float.Parse(NumbericTextBox.Value);
                                    if (curValue > maxValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                    if (curValue < minValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                }
                            }
                            if (editSource.Tag != null)
                            {
                                // A paired integer range. The key's position in IntegersA tells
                                // whether this is the lower bound (index 0), which must not exceed
                                // the current value of entry 1, or the upper bound (index 1),
                                // which must not fall below entry 0. The overall bounds are
                                // checked after that. A key that is not found gives index -1 and
                                // only the overall bounds apply.
                                if (editSource.Tag is IntegerBettween)
                                {
                                    var integerBette = editSource.Tag as IntegerBettween;
                                    maxValue = float.Parse(integerBette.MaxValueA.ToString());
                                    minValue = float.Parse(integerBette.MinValueA.ToString());
                                    curValue = float.Parse(NumbericTextBox.Value);
                                    var indexCur = -1;
                                    var key = paths[paths.Length - 1];
                                    for (int i = 0; i < (integerBette.IntegersA as List<object>).Count; i++)
                                    {
                                        if (((integerBette.IntegersA as List<object>)[i] as Integer).NameA == key)
                                        {
                                            indexCur = i;
                                            break;
                                        }
                                    }
                                    if (indexCur == 0)
                                    {
                                        // The partner's current value is read live from the
                                        // module's Params by the partner's NameA, so the check
                                        // uses what is set now rather than a cached value.
                                        var curMax = float.Parse((((vm as IVmModule).Params as IUserStringData)[((integerBette.IntegersA as List<object>)[1] as Integer).NameA]));
                                        if (curValue > curMax)
                                        {

                                            throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                        }
                                    }
                                    else if (indexCur == 1)
                                    {
                                        var curMin = float.Parse((((vm as IVmModule).Params as IUserStringData)[((integerBette.IntegersA as List<object>)[0] as Integer).NameA]));
                                        if (curValue < curMin)
                                        {
                                            throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                        }

                                    }

                                    if (curValue > maxValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                    if (curValue < minValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                }
                            }
                            if (editSource.Tag != null)
                            {
                                // Same paired-range rules as the integer case, applied to FloatsA.
                                if (editSource.Tag is FloatBettween)
                                {
                                    var floatBetween = editSource.Tag as FloatBettween;
                                    maxValue = float.Parse(floatBetween.MaxValueA.ToString());
                                    minValue = float.Parse(floatBetween.MinValueA.ToString());
                                    curValue = float.Parse(NumbericTextBox.Value);
                                    var indexCur = -1;
                                    var key = paths[paths.Length - 1];
                                    for (int i = 0; i < (floatBetween.FloatsA as List<object>).Count; i++)
                                    {
                                        if (((floatBetween.FloatsA as List<object>)[i] as Float).NameA == key)
                                        {
                                            indexCur = i;
                                            break;
                                        }
                                    }
                                    if (indexCur == 0)
                                    {
                                        var curMax = float.Parse((((vm as IVmModule).Params as IUserStringData)[((floatBetween.FloatsA as List<object>)[1] as Float).NameA]));
                                        if (curValue > curMax)
                                        {

                                            throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                        }
                                    }
                                    else if (indexCur == 1)
                                    {
                                        var curMin = float.Parse((((vm as IVmModule).Params as IUserStringData)[((floatBetween.FloatsA as List<object>)[0] as Float).NameA]));
                                        if (curValue < curMin)
                                        {
                                            throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                        }

                                    }

                                    if (curValue > maxValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                    if (curValue < minValue)
                                    {
                                        throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else if((vm as VmModule).IsDynamicModu)
                    {
                        curValue = float.Parse(NumbericTextBox.Value);
                        if (paths[paths.Length - 1].EndsWith("_Min"))
                        {
                            var maxkey = paths[paths.Length - 1].Replace("Min", "Max");
                            var curMax = float.Parse((((vm as IVmModule).Params as IUserStringData)[maxkey]));
                            if (curValue > curMax)
                            {
                                throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                            }
                        }
                        else if (paths[paths.Length - 1].EndsWith("_Max"))
                        {
                            var minkey = paths[paths.Length - 1].Replace("Max", "Min");
                            var curMin = float.Parse((((vm as IVmModule).Params as IUserStringData)[minkey]));
                            if (curValue < curMin)
                            {
                                throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                            }
                        }
                        // Fixed limits by ValueType: int values must lie within ±999999999, and
                        // float values within ±100000 (10 to the power 5).
                        if (this.ValueType.Equals("int"))
                        {
                            if (curValue > 999999999)
                            {
                                throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                            }
                            if (curValue < -999999999)
                            {
                                throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                            }
                        }
                        else if (this.ValueType.Equals("float"))
                        {
                            if (curValue > (Math.Pow(10, 5)))
                            {
                                throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                            }
                            if (curValue < -(Math.Pow(10, 5)))
                            {
                                throw new Exception(AppLocalizationService.GetLang("Lang_OutOfRang"));
                            }
                        }
                    }
                   
                    ((vm as IVmModule).Params as IUserStringData)[paths[paths.Length - 1]] = NumbericTextBox.Value;
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
                DorderixMessageBox.Show("值错误",
                    ex == null ? "设置数值错误" : string.Format(AppLocalizationService.GetLang("Lang_ErrorInfo"), ex.Message),
                    MessageIcons.Error, true);
            }
        }

        /// <summary>
        /// Wires the text box once the template part exists. The binding is created without an
        /// explicit mode, so it follows the default of TextBox.Text, which is two-way in WPF. Edits
        /// therefore flow back into Text and NumProperty.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            if (NumbericTextBox == null)
            {
                return;
            }
            NumbericTextBox.KeyUp += text_KeyUp;
            NumbericTextBox.LostKeyboardFocus += Text_LostFocus;
            NumbericTextBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this });

            // Removing the handler before adding it keeps repeated loads from attaching
            // WorkStatusChanged more than once.
            WorkStatusChanged -= NumbericParamControl_WorkStatusChanged;
            WorkStatusChanged += NumbericParamControl_WorkStatusChanged;
        }

        /// <summary>
        /// Undoes each subscription and the binding made in OnLoaded. It returns early if the
        /// template part was never found.
        /// </summary>
        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            if (NumbericTextBox == null)
            {
                return;
            }
            NumbericTextBox.KeyUp -= text_KeyUp;
            NumbericTextBox.LostKeyboardFocus -= Text_LostFocus;
            BindingOperations.ClearBinding(NumbericTextBox, TextBox.TextProperty);

            WorkStatusChanged -= NumbericParamControl_WorkStatusChanged;
        }

        /// <summary>
        /// 运行状态变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumbericParamControl_WorkStatusChanged(object sender, ProcessStatusArgs e)
        {
            // Refreshes a global script value when the solution starts running or keeps running.
            // GetGlobalVarParamUnit ignores paths that are not global, so other bindings are
            // unaffected. STOP and any other status do nothing.
            switch (e.Workstatus)
            {
                case WORKSTATUS.PREPARE_RUN:
                case WORKSTATUS.CONTINUES_RUN:
                    GetGlobalVarParamUnit();
                    break;
                //程序退出running
                case WORKSTATUS.STOP:
                default:
                    break;
            }
        }

        /// <summary>
        /// 移除数据绑定
        /// </summary>
        public void RemoveSource()
        {
            if(!string.IsNullOrWhiteSpace(BindingPath))
            {
                if (!(VmSolution.Instance?[BindingPath] is IVmIO vmIO))
                {
                    return;
                }
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(vmIO, "ValueChanged", VmIO_OnGetAllData);
            }
            var myModule = GetVmModule();
            if (myModule == null)
            {
                return;
            }
            WeakEventManager<IVmModule, EventArgs>.RemoveHandler(myModule, "ModuleParamChanged", ModuleParamCallBack);
        }

        /// <summary>
        /// 更新数据绑定，在加载时
        /// </summary>
        public void UpdateSource()
        {
            try
            {
                if(string.IsNullOrWhiteSpace(BindingPath))
                {
                    return;
                }
                if (BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    GetGlobalVarParamUnit();
                }
                else
                {
                    if (!(VmSolution.Instance?[BindingPath] is IVmIO vmIO))
                    {
                        if (string.IsNullOrWhiteSpace(BindingPath))
                        {
                            return;
                        }
                        var paths = BindingPath.Split('.');

                        if (paths == null || paths.Length < 4)
                        {
                            return;
                        }

                        var myModule = GetVmModule();
                        if (myModule == null)
                        {
                            return;
                        }
                        // Remove-then-add leaves exactly one handler even when UpdateSource runs
                        // again, for example on Loaded and again on a source change.
                        // WeakEventManager holds the handler weakly, so the subscription alone
                        // does not keep the control alive.
                        WeakEventManager<IVmModule, EventArgs>.RemoveHandler(myModule, "ModuleParamChanged", ModuleParamCallBack);
                        WeakEventManager<IVmModule, EventArgs>.AddHandler(myModule, "ModuleParamChanged", ModuleParamCallBack);
                        if (iTaskCount < IMaxTaskCout)
                        {
                            System.Threading.Interlocked.Increment(ref iTaskCount);
                            Task.Run(() =>
                            {
                                try
                                {
                                    // The raw string from Params goes through SwitchValue, so an
                                    // unparsable value shows as "0".
                                    NumProperty = SwitchValue(ParamType, (myModule.Params as IUserStringData)[paths[paths.Length - 1]]);
                                }
                                catch (VmException ex)
                                {
                                    LogHelper.frontedLog.Error(ex.errorCode.ToString() + ":" + ex.errorMessage);
                                    LogHelper.frontedLog.Error(ex.Message);
                                    LogHelper.frontedLog.Error(ex.StackTrace);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.frontedLog.Error(ex);
                                }
                                System.Threading.Interlocked.Decrement(ref iTaskCount);
                            });
                        }
                    }
                    else
                    {
                        WeakEventManager<IVmIO, EventArgs>.RemoveHandler(vmIO, "ValueChanged", VmIO_OnGetAllData);
                        WeakEventManager<IVmIO, EventArgs>.AddHandler(vmIO, "ValueChanged", VmIO_OnGetAllData);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// 数据源值变化时，更新显示的值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            // GetVmIOValue turns the raw value and its type into display text. Dispatcher.Invoke
            // then sets Text on the control's thread, because a dependency property must be set on
            // the thread that owns the control.
            if (e is ValueEventArgs argse)
            {
                var attributeValue = GetVmIOValue(argse.Value, argse.ValueType);
                Dispatcher.Invoke(() =>
                {
                    Text = attributeValue;
                });
            }
        }

        /// <summary>
        /// 模块中的参数变化回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModuleParamCallBack(object sender, EventArgs e)
        {
            // The event value is taken as the name of the changed parameter. Only a change whose
            // name equals the last BindingPath segment triggers a reload, so other parameters of
            // the same module are ignored.
            if (e is ValueEventArgs argse)
            {
                var data = argse.Value as string;
                if (string.IsNullOrWhiteSpace(data))
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(BindingPath))
                {
                    return;
                }
                var paths = BindingPath.Split('.');

                if (paths == null || paths.Length < 4)
                {
                    return;
                }
                if (data != paths[paths.Length - 1])
                {
                    return;
                }
                var myModule = GetVmModule();
                if (myModule == null)
                {
                    return;
                }
                // Unlike the reads in UpdateSource, the counter is incremented inside the task.
                // The limit check and the increment therefore happen at different times.
                if (iTaskCount < IMaxTaskCout)
                {
                    Task.Run(() =>
                    {
                        {
                            System.Threading.Interlocked.Increment(ref iTaskCount);
                            try
                            {
                                NumProperty = SwitchValue(ParamType, (myModule.Params as IUserStringData)[paths[paths.Length - 1]]);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.frontedLog.Error(ex);
                            }
                            System.Threading.Interlocked.Decrement(ref iTaskCount);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 获取模块
        /// </summary>
        private IVmModule GetVmModule()
        {
            // Returns the module that owns the bound parameter, or null when the path is empty,
            // has fewer than four segments, or the lookup fails. A failed lookup is logged. For
            // the shown example, the two leading segments, "DynamicConfig_0.OutputValue_9", form
            // the module path.
            IVmModule imodule = null;
            if(string.IsNullOrWhiteSpace(BindingPath))
            {
                return imodule;
            }
            string[] paths = BindingPath.Split('.');

            //DynamicConfig_0.OutputValue_9.DynamicData.xs
            if (paths == null || paths.Length < 4)
            {
                return imodule;
            }
            int Num = paths.Length - 2;
            string modulePath = "";
            for (int i = 0; i < Num; i++)
            {
                modulePath = modulePath + paths[i] + ".";
            }
            modulePath = modulePath.TrimEnd('.');
            if (string.IsNullOrWhiteSpace(modulePath))
            {
                return imodule;
            }
            try
            {
                imodule = VmSolution.Instance?[modulePath] as IVmModule;
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
            return imodule;
        }

        /// <summary>
        /// 转换数据类型
        /// </summary>
        /// <param name="paramType"></param>
        /// <param name="inputValue"></param>
        private string SwitchValue(Frontend.Base.Utility.Resource.Pattern paramType, string inputValue)
        {
            // "0" is returned when parsing fails and for any pattern other than Int or Float.
            string returvalue = "0";
            // Int needs a whole-number string: "12" gives "12", while "1.5" fails int.TryParse and
            // gives "0". For Float, a zero decimal count keeps the default double formatting.
            // Otherwise FormatToStringKey rounds, so "2.345" with 1 decimal gives "2.3".
            switch (paramType)
            {
                case Frontend.Base.Utility.Resource.Pattern.Int:
                    int valueInt = 0;
                    if (int.TryParse(inputValue, out valueInt))
                    {
                        returvalue = valueInt.ToString();
                    }
                    break;

                case Frontend.Base.Utility.Resource.Pattern.Float:
                    double value = 0;

                    if (double.TryParse(inputValue, out value))
                    {
                        if (TheNumberOfDecimalPlaces <= 0)
                        {
                            returvalue = value.ToString();
                        }
                        else
                        {
                            returvalue = value.ToString(FormatToStringKey);
                        }
                    }
                    break;
            }
            return returvalue;
        }
    }
}
