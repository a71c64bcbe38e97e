/*
 * Implements a WPF label that shows a value from the vision solution through a user format such as
 * "Width:<%1.3f>". Setting BindingPath resolves a TextSource. Its change handler then either
 * subscribes to the IO's ValueChanged event or reads a module parameter, a global script variable
 * or the solution path. Each value is rendered through _outputFormat and _formatters, which
 * ValidFormat builds when a format arrives through FormatSource; while the format is invalid, its
 * error message is shown instead. Work-status events refresh global variables and may reset the
 * text, and a control-action event restores calculator initial values.
 */
using Apps.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Apps.Data;
using Frontend.Base;
using Frontend.Base.Interface;
using Frontend.Base.Utility;
using FrontendUI.WPF.Extension;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign.XamlDom;
using VM.Core;
using VMControls.BaseInterface;
using VMControls.Interface;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// Text is bound two-way to LabelProperty in the constructor. Pool-thread code writes
    /// LabelProperty and UI-thread code writes Text, and both end up as the same displayed string.
    /// </summary>
    public sealed class Label : BaseControl
    {
        /// <summary>
        /// Matches one placeholder: an integer spec such as &lt;%0d&gt;, a fixed-point spec such as
        /// &lt;%1.3f&gt;, or &lt;%s&gt;. ValidFormat strips the angle brackets from each match
        /// (giving, for example, "%1.3f") and replaces the matches with {0}, {1} and so on, in
        /// order.
        /// </summary>
        private const string FormatDecimalPattern = @"<%(\d+d|\d+\.\d+f|s)>";
        /// <summary>
        /// Length limit shared by two setters: Format rejects text longer than 256 characters, and
        /// ResetShowValue rejects text of 256 characters or more.
        /// </summary>
        private const int MaxLen = 256;
        /// <summary>
        /// One entry per placeholder, in the order the placeholders appear; entry i feeds {i} of
        /// _outputFormat. Paths that render a single value use only _formatters[0].
        /// </summary>
        private readonly List<Formatter> _formatters = new List<Formatter>();
        /// <summary>
        /// Error text from the last ValidFormat call; every render path shows it in place of a
        /// value while _isvalid is false.
        /// </summary>
        private string _formatmsg = string.Empty;
        /// <summary>
        /// The format with its placeholders replaced by composite indices; for example
        /// "W:&lt;%0d&gt; H:&lt;%0d&gt;" becomes "W:{0} H:{1}".
        /// </summary>
        private string _outputFormat = string.Empty;
        private string _format;
        /// <summary>
        /// Previous format, which TryValidFormat restores when validation throws. In the Format
        /// setter, a null here marks the first assignment.
        /// </summary>
        private string _orginFormat;
        /// <summary>
        /// Result of the last validation; every render path checks it first.
        /// </summary>
        private bool _isvalid;
        private string _labelProperty = "Label";
        private Frontend.Base.Utility.Resource.EnumValueType _vtype;
        /// <summary>
        /// ID of the module whose Name the GlobalVariableModuleKey getter looks up and caches.
        /// </summary>
        private const int _globalVariableModulenNode = 13000;
        private const string _globalSciptKey = "GlobalScipt-";
        private string _globalVariableModuleKey = string.Empty;
        private static readonly string solutionPathKey = "SolutionPath";
        /// <summary>
        /// Number of background global-variable reads in flight, changed with Interlocked;
        /// GetGlobalVarParamUnit starts no new read once it reaches IMaxTaskCout (5).
        /// </summary>
        private int iTaskCount = 0;
        private const int IMaxTaskCout = 5;
        /// <summary>
        /// Mirror of KeepLastResultProperty, kept in step by OnKeepLastResultChanged. When it is
        /// false, CheckLastValue clears or resets the text on a new execution.
        /// </summary>
        private bool _KeepLastResult = true;
        private string _ResetShowValue = string.Empty;

        /// <summary>
        /// A string naming the value type. Its callback parses it into _vtype and ValueType, and a
        /// null value falls back to string.
        /// </summary>
        public static readonly DependencyProperty ValueTypeSourceProperty =
            DependencyProperty.Register("ValueTypeSource", typeof(object), typeof(Label),
                new PropertyMetadata(null, OnValueTypeSourceChanged));

        /// <summary>
        /// The displayed text. Its default "Label" is also the placeholder UpdateTextSource shows
        /// until the first IO value arrives.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof (string), typeof (Label), new PropertyMetadata("Label"));

        public static readonly DependencyProperty TextDataSourceProperty =
            DependencyProperty.Register("TextDataSource", typeof (object), typeof (Label),
                new PropertyMetadata(null, OnTextDataSourceChanged));

        /// <summary>
        /// Resolved binding target: an IVmIO from the solution, or the plain string "SolutionPath".
        /// Its callback moves the subscription from the old target to the new one.
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty =
            DependencyProperty.Register("TextSource", typeof(object), typeof(Label),
                new PropertyMetadata(null, OnTextSourceChanged));

        /// <summary>
        /// Backing store for Format. Validation runs in its change callback, and that callback
        /// fires only when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty FormatSourceProperty =
            DependencyProperty.Register("FormatSource", typeof (object), typeof (Label),
                new PropertyMetadata(null, OnFormatSourceChanged));

        public static readonly DependencyProperty KeepLastResultProperty =
           DependencyProperty.Register("KeepLastResult", typeof(bool), typeof(Label),
              new PropertyMetadata(true, OnKeepLastResultChanged));
        static Label()
        {
            StyleHelper.OverrideMetadata(FrameworkElement.StyleProperty, typeof(Label));
        }

        /// <summary>
        /// Sets ValueType from the current _vtype, binds Text to this instance's LabelProperty and
        /// attaches the control-action handler. The handler is removed before it is added, so it is
        /// attached at most once. The weak event manager keeps the shared
        /// ControlsActionHelper.Instance from holding the label alive.
        /// </summary>
        public Label()
        {
            this.ValueType = Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(LabelValueType);
            this.SetBinding(Label.TextProperty, new Binding("LabelProperty")
            {
                Source = this,
                Mode = BindingMode.TwoWay
            });
            WeakEventManager<IControlsActionHelper, EventArgs>.RemoveHandler(
                ControlsActionHelper.Instance, "ControlsActionEvnetChangedCallBack", Label_ControlsActionEvnetChangedCallBack);
            WeakEventManager<IControlsActionHelper, EventArgs>.AddHandler(
                ControlsActionHelper.Instance, "ControlsActionEvnetChangedCallBack", Label_ControlsActionEvnetChangedCallBack);
            _curVmProcedureID = 0;
        }

        /// <summary>
        /// Undoes what UpdateTextSource and the constructor attached: detaches from the bound IO,
        /// which lowers its owner's SubscribeCount, and from the control-action event.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            RemoveTextSource(this.BindingPath);
            WeakEventManager<IControlsActionHelper, EventArgs>.RemoveHandler(
                ControlsActionHelper.Instance, "ControlsActionEvnetChangedCallBack", Label_ControlsActionEvnetChangedCallBack);
        }
        /// <summary>
        /// Renders the BindingDataContext value. It does nothing without a context and shows the
        /// validation message when the format is invalid. Otherwise every formatter renders the
        /// same value into its own {i} slot.
        /// </summary>
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            if (BindingDataContext == null)
            {
                return;
            }
            if (!_isvalid)
            {
                Text = _formatmsg;
                return;
            }

            // Doubles every brace so literal braces survive string.Format, then turns {{n}} back
            // into {n} index tokens. Example: "a{b} {0}" becomes "a{{b}} {{0}}" and then "a{{b}}
            // {0}", which formats to "a{b} " followed by the value. ValidFormat refuses formats
            // that already contain {n}, so only generated indices are restored.
            var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                @"\{\{\d+\}\}",
                m => string.Format("{0}",
                    m.Value.Replace("{{", "{").Replace("}}", "}")));
            Text =
                _formatters.Count == 0
                    ? _outputFormat
                    : string.Format(format, _formatters.Select(p => p.GetValue(BindingDataContext.Value)).ToArray());
        }

        /// <summary>
        /// In design mode on a loaded control, builds a default Format from the context: the
        /// localized FilterName, a colon, and a placeholder chosen by Type (int gives &lt;%0d&gt;,
        /// float &lt;%1.3f&gt;, string &lt;%s&gt;). Any other type leaves only the name and colon,
        /// which ValidFormat then rejects because it has no placeholder.
        /// </summary>
        private void Label_BindingDataContextChanged(object sender, EventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            if (!base.IsDesignMode)
            {
                return;
            }
            Format = string.Empty;
            if (BindingDataContext != null)
            {
                Format = AppLocalizationService.GetLang(BindingDataContext.FilterName) + ":";
                switch (BindingDataContext.Type)
                {
                    case "int":
                        Format += "<%0d>";
                        break;
                    case "float":
                        Format += "<%1.3f>";
                        break;
                    case "string":
                        Format += "<%s>";
                        break;
                }
            }

        }

        /// <summary>
        /// Design-mode counterpart keyed on a path: the label part of the default Format comes from
        /// the path and the placeholder from ValueType. For example "P.M.Width" with float gives
        /// the localized "Width" followed by ":&lt;%1.3f&gt;". Exceptions are logged and not
        /// rethrown.
        /// </summary>
        private void Label_BindingDataChanged(string bingdingPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(bingdingPath))
                {
                    return;
                }
                if (!this.IsLoaded)
                {
                    return;
                }
                if (!base.IsDesignMode)
                {
                    return;
                }
                // While GlobalVariableModuleKey is empty, Contains returns true for any path, so
                // only the emptiness check keeps other paths out. A global-variable path must be
                // exactly "key.name"; the name, with outer parentheses removed and passed through
                // Convert100SignValue, becomes the label.
                if (bingdingPath.Contains(GlobalVariableModuleKey) && (!string.IsNullOrWhiteSpace(GlobalVariableModuleKey)))
                {
                    var strs = bingdingPath.Split('.');
                    if (strs == null || strs.Length != 2)
                    {
                        return;
                    }
                    Format = Frontend.Base.Utility.DataSourceHelper.Convert100SignValue(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(strs[1])) + ":";
                }
                else if (bingdingPath.Contains(solutionPathKey))
                {
                    Format = AppLocalizationService.GetLang("Lang_SolutionPath") + ":";
                }
                else
                {
                    // Other paths need at least two segments, and the localized last segment
                    // (outer parentheses removed) becomes the label.
                    var strs = bingdingPath.Split('.');
                    if (strs == null)
                    {
                        return;
                    }
                    int len = strs.Length;
                    if (len < 2)
                    {
                        return;
                    }
                    Format = AppLocalizationService.GetLang(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(strs[len - 1])) + ":";
                }
                switch (ValueType)
                {
                    case "int":
                        Format += "<%0d>";
                        break;
                    case "float":
                        Format += "<%1.3f>";
                        break;
                    case "string":
                        Format += "<%s>";
                        break;
                }
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Sets the property names held in the base _propertyFilters for this control.
        /// </summary>
        protected override void PreInit()
        {
            base.PreInit();
            _propertyFilters = new string[] { "Foreground", "Margin", "Font", "Text", "Format", "LabelValueType", "BindingPath", "KeepLastResult", "ResetShowValue" };
        }

        /// <summary>
        /// Resets Width and Height to NaN after every size change, so the label keeps sizing to its
        /// content.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Width = Height = Double.NaN;
        }

        /// <summary>
        /// Parses a format into _formatters and _outputFormat and returns whether it can render;
        /// otherwise msg carries a localized error. Empty or whitespace input, any literal {n}
        /// token, or no placeholder at all fails. Example: "X:&lt;%1.3f&gt; Y:&lt;%0d&gt;" yields
        /// the formatters "%1.3f" and "%0d" and the output "X:{0} Y:{1}". The formatter list is
        /// cleared first, so a failed check never keeps formatters from an earlier format.
        /// </summary>
        public bool ValidFormat(string format, out string msg)
        {
            try
            {
                this._formatters.Clear();
                this._outputFormat = string.Empty;
                msg = string.Empty;
                if (string.IsNullOrEmpty(format) || format.Trim() == string.Empty)
                {
                    msg = string.Format("{0}:{1}!", AppLocalizationService.GetLang("Lang_Err"), AppLocalizationService.GetLang("Lang_InputEpt"));
                    return false;
                }
                this._outputFormat = format;
                MatchCollection collection = Regex.Matches(format, FormatDecimalPattern);
                // Literal {n} tokens would clash with the generated indices, so they are refused.
                if (Regex.IsMatch(format, @"\{\d+\}"))
                {
                    msg = string.Format("{0}:{1}!", AppLocalizationService.GetLang("Lang_Err"), AppLocalizationService.GetLang("Lang_UnSptChar"));
                    return false;
                }
                bool longnum = false;
                foreach (var item in collection)
                {
                    string fmt = item.ToString();
                    fmt = fmt.Substring(1);
                    fmt = fmt.Substring(0, fmt.Length - 1);
                    var formatter = new Formatter { Format = fmt };
                    _formatters.Add(formatter);
                    // The flag is set by the first formatter whose numbers from
                    // DecimalFormatter.GeInt exceed 10. The truncation warning therefore appears
                    // once per call, and only in design mode.
                    if (!longnum)
                    {
                        if (DecimalFormatter.GeInt(formatter.Format).Any(p => p > 10))
                        {
                            longnum = true;
                        }
                    }
                }
                if (longnum && IsDesignMode)
                {
                    VM.Controls.DorderixMessageBox.Show("Format Check", "Lang_Truncate", VM.Controls.MessageIcons.Warning, true);
                }
                var index = 0;
                if (_formatters.Count <= 0)
                {
                    msg = string.Format("{0}:{1}!", AppLocalizationService.GetLang("Lang_Err"), AppLocalizationService.GetLang("无效的格式化字符串"));
                    return false;
                }
                // index++ numbers the placeholders from left to right, matching the order of
                // _formatters.
                _outputFormat = Regex.Replace(format, FormatDecimalPattern,
                    m => string.Format("{{{0}}}", index++));
                return true;
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.frontedLog.Error(ex);
                // Exceptions are logged and reported as an invalid format with an empty message.
                msg = string.Empty;
                return false;
            }

        }

        //从VmSolution中获取当前全局脚本变量的值
        private void GetGlobalVarParamUnit()
        {
            // Acts only on a "key.name" global-variable path with non-empty Format and
            // _outputFormat. The variable is read on a pool thread and written to LabelProperty,
            // which reaches Text through the constructor's binding. A string type or an empty
            // value is shown as is; any other value is converted to double and rendered with the
            // first formatter.
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(Format) || string.IsNullOrWhiteSpace(_outputFormat))
            {
                return;
            }
            string tempValue;
            string[] strs;
            if (BindingPath.Contains(GlobalVariableModuleKey) && (!string.IsNullOrWhiteSpace(GlobalVariableModuleKey)))
            {
                strs = BindingPath.Split('.');
                if (strs == null || strs.Length != 2)
                {
                    return;
                }
                tempValue = string.Empty;

                // Concurrent reads are capped at five. Further requests are dropped, not queued,
                // so a later Loaded or Save status is what refreshes the value.
                if (iTaskCount >= IMaxTaskCout)
                {
                    return;
                }

                System.Threading.Interlocked.Increment(ref iTaskCount);

                Task.Run(() =>
                {
                    try
                    {
                        tempValue = Frontend.Base.Utility.GrobalVariableHelper.
                            GetGlobalVar(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(strs[1]));
                        if (!_isvalid)
                        {
                            LabelProperty = this._formatmsg;
                            return;
                        }

                        // Same brace escaping as in OnValueChanged.
                        var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                            @"\{\{\d+\}\}",
                            m => string.Format("{0}",
                                m.Value.Replace("{{", "{").Replace("}}", "}")));
                        LabelProperty =
                            _formatters.Count == 0
                                ? _outputFormat
                                : string.Format(format,
                                    Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(_vtype) == "string" || string.IsNullOrWhiteSpace(tempValue)
                                        ? tempValue
                                        : DecimalFormatter.toString(System.Convert.ToDouble(tempValue), _formatters[0].Format));
                    }
                    catch (Exception ex)
                    {
                        Apps.Log.LogHelper.frontedLog.Error(ex);
                    }

                    System.Threading.Interlocked.Decrement(ref iTaskCount);
                });
            }
        }

        /// <summary>
        /// Renders VmSolution.Instance.SolutionPath when BindingPath contains "SolutionPath", using
        /// the same type rule as the global-variable path. It runs synchronously and writes Text
        /// directly.
        /// </summary>
        private void GetSolutionPath()
        {
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(Format) || string.IsNullOrWhiteSpace(_outputFormat))
            {
                return;
            }
            if (BindingPath.Contains(solutionPathKey))
            {
                var tempValue = VmSolution.Instance?.SolutionPath;

                var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                    @"\{\{\d+\}\}",
                    m => string.Format("{0}",
                        m.Value.Replace("{{", "{").Replace("}}", "}")));
                Text =
                    _formatters.Count == 0
                        ? _outputFormat
                        : string.Format(format,
                            Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(_vtype) == "string" || string.IsNullOrWhiteSpace(tempValue) ? tempValue : DecimalFormatter.toString(System.Convert.ToDouble(tempValue), _formatters[0].Format));
            }
        }

        /// <summary>
        /// Restores a calculator label to the module's initial values, on the dispatcher. Text with
        /// no colon is replaced by a zero rendered through the format. Otherwise Text is split at
        /// its first colon into a name and a value part. A value part lacking either ':' or ';' is
        /// one value looked up by the name; for example "Sum:5" with {Sum:0} becomes "Sum:0", and
        /// an unknown name leaves Text unchanged.
        /// </summary>
        internal void ClearTextForCalculator()
        {
            var dicKeyValues = GetDefaultValueOneCalculators();
            if (dicKeyValues == null || dicKeyValues.Count() == 0)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var strText = Text;
                if (string.IsNullOrWhiteSpace(strText))
                {
                    return;
                }
                if (strText.LastIndexOf(':') == -1)
                {
                    var tempValue = "0";
                    var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                        @"\{\{\d+\}\}",
                        m => string.Format("{0}", m.Value.Replace("{{", "{").Replace("}}", "}")));
                    Text =
                        _formatters.Count == 0
                            ? _outputFormat
                            : string.Format(format,
                                Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(_vtype) == "string" || string.IsNullOrWhiteSpace(tempValue)
                                    ? tempValue
                                    : DecimalFormatter.toString(System.Convert.ToDouble(tempValue), _formatters[0].Format));
                    return;
                }
                var index = strText.IndexOf(':');
                var currentValues = strText.Substring(index + 1);
                string strContext = "";
                if (currentValues.IndexOf(':') == -1
                    || currentValues.IndexOf(';') == -1)
                {
                    float fValue;
                    if (!dicKeyValues.TryGetValue(strText.Substring(0, index), out fValue))
                    {
                        return;
                    }
                    strContext = fValue.ToString();
                }
                else
                {
                    // Multi-value text has the form "name:k1:v1;k2:v2". Each pair whose key is in
                    // the dictionary gets its initial value, other pairs stay, fragments without a
                    // colon are dropped, and every kept pair is followed by ';'. Example:
                    // "Out:a:1;b:2" with {a:0} becomes "Out:a:0;b:2;".
                    string[] strList = currentValues.Split(';');
                    if (strList == null || strList.Count() == 0)
                    {
                        return;
                    }
                    var textCount = strList.Count();

                    for (int i = 0; i < textCount; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(strList[i]))
                        {
                            string[] strUint = strList[i].Split(':');
                            if (strUint != null)
                            {
                                if (strUint.Count() >= 2)
                                {
                                    float fValue;
                                    if (dicKeyValues.TryGetValue(strUint[0], out fValue))
                                    {
                                        strList[i] = strUint[0] + ":" + fValue.ToString();
                                    }
                                    strContext = strContext + strList[i] + ";";
                                }
                            }
                        }
                    }
                }
                Text = strText.Substring(0, index) + ":" + strContext;
            }), null);
        }

        /// <summary>
        /// True only when both strings are non-empty and BindingPath contains inputPath as a
        /// substring, so a module name also matches longer names that contain it.
        /// </summary>
        internal bool CheckBindingPath(string inputPath)
        {
            bool bClear = false;
            if (string.IsNullOrWhiteSpace(inputPath) || string.IsNullOrWhiteSpace(BindingPath))
            {
                return bClear;
            }
            return BindingPath.Contains(inputPath);
        }
        /// <summary>
        /// Entry point for the ResetLabelControlShow action. With no module name, the label's own
        /// module must be named CalculatorModule; with a name, BindingPath must contain it.
        /// ClearTextForCalculator still does nothing unless initial values are found.
        /// </summary>
        public void CheckClearForCalculator(string ModuleName)
        {
            if (string.IsNullOrWhiteSpace(ModuleName))
            {
                var module = GetVmModule() as VmModule;

                if (module == null || module.StrModuleName == null)
                {
                    return;
                }

                if (!module.StrModuleName.Equals("CalculatorModule"))
                {
                    return;
                }
            }
            else
            {
                if (!this.CheckBindingPath(ModuleName))
                {
                    return;
                }
            }


            this.ClearTextForCalculator();
        }

        /// <summary>
        /// Asks the calculator module that owns BindingPath for its initial values. The path needs
        /// at least three segments and must not end with ".ModuStatus". All segments but the last
        /// form the module key, for example "P.Calc.Out" gives "P.Calc". The module must be a
        /// VmModule named CalculatorModule, and its CalculatorPro parameter node runs
        /// GetInitialValueCommand for the last segment. Null is returned when any step fails or the
        /// result is not a Dictionary&lt;string, float&gt;.
        /// </summary>
        private Dictionary<string, float> GetDefaultValueOneCalculators()
        {
            Dictionary<string, float> dicKeyValues = null;
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return dicKeyValues;
            }
            if (BindingPath.EndsWith(".ModuStatus"))
            {
                return dicKeyValues;
            }
            string[] strings = BindingPath.Split('.');
            if (strings == null || strings.Length < 3)
            {
                return dicKeyValues;
            }
            var count = strings.Length - 1;
            string strKeyPath = "";
            for (int i = 0; i < count; i++)
            {
                strKeyPath += strings[i] + ".";
            }
            strKeyPath = strKeyPath.TrimEnd('.');
            if (string.IsNullOrWhiteSpace(strKeyPath))
            {
                return dicKeyValues;
            }
            var tempModule = VM.Core.VmSolution.Instance?[strKeyPath];
            if (tempModule == null)
            {
                return dicKeyValues;
            }
            if (tempModule == null || !(tempModule is VmModule) || (tempModule as VmModule).StrModuleName == null)
            {
                return dicKeyValues;
            }

            if (!(tempModule as VmModule).StrModuleName.Equals("CalculatorModule"))
            {
                return dicKeyValues;
            }
            var bottomCommand = new Apps.XmlParser.ParamTab.AlgorithmTabRoot((IParamsConfig)(tempModule as VmModule).Params)?.FindBaseNodeByName("CalculatorPro") as Apps.XmlParser.ParamTab.IBottomCommand;
            var tempValue = bottomCommand?.ExecuteFunction(new string[] { "GetInitialValueCommand", Frontend.Base.Utility.DataSourceHelper.Convert100SignValue(Frontend.Base.Utility.DataSourceHelper.RemoveExternParentheses(strings[strings.Length - 1])) });

            if (tempValue != null && tempValue is Dictionary<string, float>)
            {
                dicKeyValues = tempValue as Dictionary<string, float>;
            }
            return dicKeyValues;
        }

        /// <summary>
        /// 获取当前Label所属模块，如果Label所属模块为project，则获取其相对应的模块,如果Label在像素级界面，则返回null
        /// </summary>
        private VMControls.Interface.IVmModule GetVmModule()
        {
            VMControls.Interface.IVmModule vmModule = null;
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return vmModule;
            }
            // Derives the module key the same way as GetDefaultValueOneCalculators. Paths with
            // fewer than three segments give null, and lookup exceptions are logged and give null.
            string[] strings = BindingPath.Split('.');
            if (strings == null || strings.Length < 3)
            {
                return vmModule;
            }
            var count = strings.Length - 1;
            string strKeyPath = "";
            for (int i = 0; i < count; i++)
            {
                strKeyPath += strings[i] + ".";
            }
            strKeyPath = strKeyPath.TrimEnd('.');
            if (string.IsNullOrWhiteSpace(strKeyPath))
            {
                return vmModule;
            }
            try
            {
                vmModule = VmSolution.Instance?[strKeyPath] as VMControls.Interface.IVmModule;
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.frontedLog.Error(ex);
            }
            return vmModule;
        }

        /// <summary>
        /// Applies only to events from the procedure that UpdateTextSource recorded in
        /// _curVmProcedureID. When KeepLastResult is off and a value has been cached, an execution
        /// count that differs from the cached one replaces the text with ResetShowValue, or with
        /// empty text when that is blank.
        /// </summary>
        private void CheckLastValue(ProcessStatusArgs processStatusArgs)
        {
            if (_curVmProcedureID != processStatusArgs.ProcessId)
            {
                return;
            }
            if (!_KeepLastResult && _lastCacheValueEventArgs != null)
            {
                if (processStatusArgs.NExecuteCount != _lastCacheValueEventArgs.ExecuteCount)
                {
                    if (string.IsNullOrWhiteSpace(_ResetShowValue))
                    {
                        this.LabelProperty = string.Empty;
                    }
                    else
                    {
                        this.LabelProperty = _ResetShowValue;
                    }
                }
            }
        }

        public object ValueTypeSource
        {
            get
            {
                return GetValue(ValueTypeSourceProperty);
            }

            set
            {
                SetValue(ValueTypeSourceProperty, value);
            }
        }

        /// <summary>
        /// A null source resets the type to string. Otherwise the text is parsed into _vtype, and
        /// ValueType is rebuilt from the enum.
        /// </summary>
        private static void OnValueTypeSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Label)d;
            var newValue = e.NewValue;
            if (e.NewValue != null)
            {
                control._vtype = Frontend.Base.Utility.Resource.StringToEnumValueTypeConverts(newValue.ToString());
                control.ValueType = Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(control._vtype);
            }
            else
            {
                control._vtype = Frontend.Base.Utility.Resource.EnumValueType.@string;
                control.ValueType = "string";
            }
        }

        /// <summary>
        /// VmIO_OnGetAllData ignores values whose type differs from ValueType; changing the type in
        /// design mode drops BindingPath, and in a loaded designer also clears Format. The change
        /// notification is raised only after that designer path completes or after a swallowed
        /// exception, not at runtime or before the control loads.
        /// </summary>
        public Frontend.Base.Utility.Resource.EnumValueType LabelValueType
        {
            get
            {
                return _vtype;
            }
            set
            {
                if (_vtype == value)
                {
                    return;
                }
                _vtype = value;
                this.ValueType = Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(_vtype);
                try
                {
                    if (this.IsDesignMode)
                    {
                        this.BindingPath = null;
                    }
                    if (!this.IsDesignMode || !this.IsLoaded)
                    {
                        return;
                    }
                    this.Format = null;
                }
                catch
                {
                }
                OnPropertyChanged("LabelValueType");
            }
        }

        /// <summary>
        /// Text longer than 256 characters is rejected with a warning and the format stays
        /// unchanged. A new value is written to XAML in the designer and then pushed through
        /// FormatSource, whose callback validates it. On the first runtime assignment,
        /// global-variable and solution-path labels render at once, since UpdateTextSource
        /// subscribes no IO events for those paths.
        /// </summary>
        public string Format
        {
            get { return _format; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length > MaxLen)
                    {
                        XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                            new PropertyTransValidateEventArgs("Format"));
                        VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", VM.Controls.MessageIcons.Warning, true);
                        return;
                    }
                }
                if (_format == value)
                {
                    return;
                }
                _orginFormat = this._format;
                _format = value;
                if (IsDesignMode && Apps.UIHelper.Extern.UIExtern.IsInDesignMode(this))
                {
                    SetValueToXaml("Format", _format);
                }
                _formatmsg = string.Empty;
                FormatSource = value;
                if (_orginFormat == null)
                {
                    if (!base.IsDesignMode)
                    {
                        UpdateTextSourceFromFirstLaodWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Validates the current format into _isvalid and _formatmsg. If validation throws, it
        /// warns and revalidates the previous format passed in as orgin.
        /// </summary>
        private void TryValidFormat(string orgin)
        {
            try
            {
                _isvalid = this.ValidFormat(this._format, out _formatmsg);
            }
            catch
            {
                VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_InvalidValue", VM.Controls.MessageIcons.Warning, true);
                this._format = orgin;
                this.ValidFormat(this._format, out _formatmsg);
            }
        }

        /// <summary>
        /// Raises change notification only on a real change; through the two-way binding it and
        /// Text stay equal.
        /// </summary>
        public string LabelProperty
        {
            get { return _labelProperty; }
            set
            {
                if (value != _labelProperty)
                {
                    _labelProperty = value;
                    OnPropertyChanged("LabelProperty");
                }
            }
        }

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

        public object TextDataSource
        {
            get
            {
                return GetValue(TextDataSourceProperty);
            }
            set
            {
                SetValue(TextDataSourceProperty, value);
            }
        }
        /// <summary>
        /// Plain-text source: shows its string form, or "Label" for null.
        /// </summary>
        private static void OnTextDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Label)d;
            var newValue = e.NewValue;
            if (newValue != null)
            {
                control.Text = newValue.ToString();
            }
            else
            {
                control.Text = "Label";
            }
        }

        public object TextSource
        {
            get
            {
                return GetValue(TextSourceProperty);
            }
            set
            {
                SetValue(TextSourceProperty, value);
            }
        }
        /// <summary>
        /// Unsubscribes from the old IO and records the new path: the IO's FullName, or the
        /// object's string form such as "SolutionPath". It then derives a design-time default
        /// Format and loads or subscribes to the value. A null new source only clears the path.
        /// </summary>
        private static void OnTextSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Label)d;
            var oldValue = e.OldValue as IVmIO;
            var newValue = e.NewValue as IVmIO;
            if (e.OldValue != null)
            {
                control.RemoveTextSource(oldValue?.FullName);
            }

            control._bingdingPath = null;
            if (e.NewValue != null)
            {
                control._bingdingPath = newValue?.FullName ?? e.NewValue.ToString();
                control.Label_BindingDataChanged(control._bingdingPath);
                control.UpdateTextSource();
            }
        }

        /// <summary>
        /// Acts only on real changes and writes the path to XAML. "SolutionPath" is kept as a
        /// string source, any other non-empty path is resolved through VmSolution.Instance, and an
        /// empty path clears TextSource, which detaches the old IO.
        /// </summary>
        public override string BindingPath
        {
            get
            {
                return base.BindingPath;
            }
            set
            {
                if (base.BindingPath != value)
                {
                    base.BindingPath = value;
                    SetValueToXaml("BindingPath", value);
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (value == solutionPathKey)
                        {
                            this.TextSource = value;
                            return;
                        }
                        this.TextSource = VmSolution.Instance?[value];
                    }
                    else
                    {
                        this.TextSource = null;
                    }
                }
            }
        }

        public object FormatSource
        {
            get
            {
                return GetValue(FormatSourceProperty);
            }
            set
            {
                SetValue(FormatSourceProperty, value);
            }
        }
        /// <summary>
        /// Keeps _format in step with FormatSource and records the old value as _orginFormat. A
        /// non-null value raises the Format change and revalidates. A null value only clears
        /// _format and leaves the previous validation results in place.
        /// </summary>
        private static void OnFormatSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Label)d;
            var oldValue = e.OldValue;
            var newValue = e.NewValue;
            if (oldValue != null)
            {
                control._orginFormat = oldValue.ToString();
            }
            if (newValue != null)
            {
                control._format = newValue.ToString();
                control.OnPropertyChanged("Format");
                control.TryValidFormat(control._orginFormat);
            }
            else
            {
                control._format = null;
            }
        }

        /// <summary>
        /// Looks up the name of the module with ID 13000 on first use and caches it. While no such
        /// module exists, the key stays empty and the lookup repeats on every read.
        /// </summary>
        public string GlobalVariableModuleKey
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._globalVariableModuleKey))
                {
                    var tempVmModule = (VmSolution.Instance as IVmSolution)?.GetAllModule()?.FirstOrDefault(f => f.ID == _globalVariableModulenNode);
                    if (tempVmModule != null)
                    {
                        this._globalVariableModuleKey = tempVmModule.Name;
                    }
                }
                return _globalVariableModuleKey;
            }
        }

        /// <summary>
        /// Copies the new value into _KeepLastResult, which CheckLastValue reads.
        /// </summary>
        private static void OnKeepLastResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Label)d;
            if (e.NewValue != null)
            {
                Boolean.TryParse(e.NewValue.ToString(), out control._KeepLastResult);
            }
        }

        public bool KeepLastResult
        {
            set
            {
                SetValue(KeepLastResultProperty, value);
            }
            get
            {
                return (bool)GetValue(KeepLastResultProperty);
            }
        }

        /// <summary>
        /// Text that CheckLastValue shows when results are not kept. Values of 256 characters or
        /// more are rejected with a warning.
        /// </summary>
        public string ResetShowValue
        {
            set
            {
                if (_ResetShowValue == value)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.Length >= MaxLen)
                    {
                        XamlPropertyValidationFunc.OnPropertyTransValidate(new object(),
                            new PropertyTransValidateEventArgs("ResetShowValue"));
                        VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", VM.Controls.MessageIcons.Warning, true);
                        return;
                    }
                }
                _ResetShowValue = value;
            }
            get
            {
                return _ResetShowValue;
            }
        }
        /// <summary>
        /// Removes the handler before adding it, so repeated Loaded events leave a single
        /// WorkStatusChanged subscription; OnUnLoaded removes it.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.WorkStatusChanged -= Label_WorkStatusChanged;
            this.WorkStatusChanged += Label_WorkStatusChanged;
        }

        /// <summary>
        /// On Loaded or Save status, refreshes a global-variable value and then applies the reset
        /// rule; other statuses are ignored.
        /// </summary>
        private void Label_WorkStatusChanged(object sender, ProcessStatusArgs e)
        {
            switch (e.Workstatus)
            {
                case WORKSTATUS.Loaded:
                case WORKSTATUS.Save:
                    {
                        GetGlobalVarParamUnit();
                        #region 判断是否需要清空上一次显示结果
                        CheckLastValue(e);
                        #endregion
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            this.WorkStatusChanged -= Label_WorkStatusChanged;
        }

        /// <summary>
        /// Reverses UpdateTextSource's subscription for the IO at the given path: it lowers the
        /// owner's SubscribeCount, never below zero, and removes the ValueChanged handler. A path
        /// that does not resolve to an IO with an owner is ignored.
        /// </summary>
        public void RemoveTextSource(string tempBindingPath)
        {
            if (string.IsNullOrWhiteSpace(tempBindingPath))
            {
                return;
            }
            var tempIO = VmSolution.Instance?[tempBindingPath] as IVmIO;
            if (tempIO == null)
            {
                return;
            }
            if (tempIO.Owner == null)
            {
                return;
            }

            if (tempIO.Owner.SubscribeCount > 0)
            {
                tempIO.Owner.SubscribeCount--;
            }
            WeakEventManager<IVmIO, EventArgs>.RemoveHandler(tempIO, "ValueChanged",
                VmIO_OnGetAllData);
        }
        /// <summary>
        /// Loads or subscribes to the current BindingPath. Global-variable and solution-path paths
        /// are rendered directly. Other paths need at least three segments, and the first two must
        /// name an IVmModule; its root module's ID becomes _curVmProcedureID for CheckLastValue.
        /// </summary>
        public void UpdateTextSource()
        {
            if (string.IsNullOrWhiteSpace(this.BindingPath))
            {
                return;
            }
            if (BindingPath.Contains(GlobalVariableModuleKey) && (!string.IsNullOrWhiteSpace(GlobalVariableModuleKey)))
            {
                GetGlobalVarParamUnit();
                return;
            }
            if (BindingPath.Contains(solutionPathKey))
            {
                GetSolutionPath();
                return;
            }

            IVmIO tempIO = VmSolution.Instance?[this.BindingPath] as IVmIO;
            var strs = BindingPath.Split('.');
            if (strs == null)
            {
                return;
            }
            var len = strs.Length;
            if (len < 3)
            {
                return;
            }

            var tempModule = VmSolution.Instance?[strs[0] + "." + strs[1]];
            if (tempModule == null)
            {
                return;
            }
            var vmModule = tempModule as IVmModule;
            if (vmModule == null)
            {
                return;
            }
            if (vmModule.Root is IVmModule)
            {
                this._curVmProcedureID = (vmModule.Root as IVmModule).ID;
            }

            // A path that is not an IO is read once, on the dispatcher, from the module's string
            // parameters using its last segment.
            if (tempIO == null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var tempValue = ((IUserStringData)vmModule.Params)[strs[len - 1]];

                        if (!_isvalid)
                        {
                            this.Text = this._formatmsg;
                            return;
                        }
                        var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                            @"\{\{\d+\}\}",
                            m => string.Format("{0}",
                                m.Value.Replace("{{", "{").Replace("}}", "}")));
                        Text =
                            _formatters.Count == 0
                                ? _outputFormat
                                : string.Format(format,
                                    Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(_vtype) == "string" || string.IsNullOrWhiteSpace(tempValue)
                                        ? tempValue
                                        : DecimalFormatter.toString(System.Convert.ToDouble(tempValue), _formatters[0].Format));
                    }
                    catch (Exception ex)
                    {
                        Apps.Log.LogHelper.frontedLog.Error(ex);
                    }
                }), null);
            }
            else
            {
                // For an IO, each call raises the owner's SubscribeCount, and Text shows the
                // "Label" placeholder until the first value event arrives.
                if (tempIO.Owner == null)
                {
                    return;
                }
                tempIO.Owner.SubscribeCount++;
                //订阅一次IO模型改变之后事件多次（WeakEventManager.AddListener不是线程安全）
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(tempIO, "ValueChanged", VmIO_OnGetAllData);
                WeakEventManager<IVmIO, EventArgs>.AddHandler(tempIO, "ValueChanged",
                    VmIO_OnGetAllData);
                if (Text != "Label")
                {
                    Text = "Label";
                }
            }
        }

        /// <summary>
        /// First runtime refresh for the paths that get no IO events; other paths wait for
        /// UpdateTextSource.
        /// </summary>
        private void UpdateTextSourceFromFirstLaodWindow()
        {
            if (string.IsNullOrWhiteSpace(this.BindingPath))
            {
                return;
            }
            if (BindingPath.Contains(GlobalVariableModuleKey) && (!string.IsNullOrWhiteSpace(GlobalVariableModuleKey)))
            {
                GetGlobalVarParamUnit();
                return;
            }
            if (BindingPath.Contains(solutionPathKey))
            {
                GetSolutionPath();
                return;
            }


        }

        /// <summary>
        /// Last accepted IO value; CheckLastValue compares its ExecuteCount.
        /// </summary>
        private ValueEventArgs _lastCacheValueEventArgs;

        /// <summary>
        /// Root procedure ID set by UpdateTextSource; it stays 0 until a module path resolves.
        /// </summary>
        private uint _curVmProcedureID = 0;

        /// <summary>
        /// Handles IO ValueChanged events. Only ValueEventArgs with a non-null value and a
        /// ValueType equal to the label's are accepted and cached. Rendering runs on a pool task
        /// that invokes onto the dispatcher, so the raising thread does not wait for the UI.
        /// </summary>
        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            var valueEventArgs = e as ValueEventArgs;
            if (valueEventArgs != null)
            {
                if (valueEventArgs.Value == null)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(valueEventArgs.ValueType) || valueEventArgs.ValueType != ValueType)
                {
                    return;
                }
                _lastCacheValueEventArgs = valueEventArgs;
                Task.Run(() =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (!_isvalid)
                            {
                                this.Text = this._formatmsg;
                                return;
                            }
                            if (valueEventArgs.ValueType == "string")
                            {
                                var tempValue = GetAllVmIOValue(valueEventArgs.Value, valueEventArgs.ValueType);

                                var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                                    @"\{\{\d+\}\}",
                                    m => string.Format("{0}",
                                        m.Value.Replace("{{", "{").Replace("}}", "}")));
                                Text =
                                    _formatters.Count == 0
                                        ? _outputFormat
                                        : string.Format(format,
                                            Frontend.Base.Utility.Resource.EnumValueTypeConvertsToString(_vtype) == "string" || string.IsNullOrWhiteSpace(tempValue)
                                                ? tempValue
                                                : DecimalFormatter.toString(System.Convert.ToDouble(tempValue), _formatters[0].Format));
                            }
                            else
                            {
                                // int and float values are expected as an Array. Each non-null
                                // element is rendered with the first formatter and the results are
                                // joined by ';', so three elements give "a;b;c". The joined string
                                // fills {0}, and a non-array value leaves it empty. Any other
                                // value type leaves Text unchanged.
                                var stringBuilder = new StringBuilder();
                                if (ValueType == "int" || ValueType == "float")
                                {
                                    var array = valueEventArgs.Value as Array;
                                    if (array != null)
                                    {
                                        foreach (var item in array)
                                        {
                                            if (item != null)
                                            {
                                                stringBuilder.Append(
                                                    DecimalFormatter.toString(System.Convert.ToDouble(item.ToString()),
                                                        _formatters[0].Format)).Append(";");
                                            }
                                        }
                                    }
                                    if (stringBuilder.Length > 0)
                                    {
                                        stringBuilder.Remove(stringBuilder.Length - 1, 1);
                                    }
                                    var tempValue = stringBuilder.ToString();
                                    var format = Regex.Replace(_outputFormat.Replace("{", "{{").Replace("}", "}}"),
                                       @"\{\{\d+\}\}",
                                       m => string.Format("{0}",
                                           m.Value.Replace("{{", "{").Replace("}}", "}")));
                                    Text =
                                        _formatters.Count == 0
                                            ? _outputFormat
                                            : string.Format(format,   tempValue);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Apps.Log.LogHelper.frontedLog.Error(ex);
                        }
                    }));
                });
            }
        }


        /// <summary>
        /// Reacts only to ControlActionEventArgs whose ParamName is "ResetLabelControlShow",
        /// passing ParamValue on as the module-name filter.
        /// </summary>
        private void Label_ControlsActionEvnetChangedCallBack(object sender, EventArgs e)
        {
            ControlActionEventArgs controlActionEventArgs = e as ControlActionEventArgs;
            if (controlActionEventArgs != null)
            {
                if (controlActionEventArgs.ParamName == "ResetLabelControlShow")
                {
                    this.CheckClearForCalculator(controlActionEventArgs.ParamValue);
                }
            }
        }
    }

}
