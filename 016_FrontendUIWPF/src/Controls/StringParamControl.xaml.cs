/*
 * Shows one string parameter from the VmSolution tree and writes user edits back to it. Setting
 * BindingPath resolves TextSource from the solution tree, and UpdateTextSource then follows one of
 * three kinds of source: a global variable (a two-segment path containing the global module's
 * name), an IVmIO that raises ValueChanged, or a module parameter (a path of four or more
 * segments). Background reads land in StringParamProperty, which is two-way bound to Text, and
 * Text feeds the inner StringTextBox. Losing focus pushes valid edits back to the global variable
 * or module parameter, and Loaded/Unloaded add and remove the subscriptions.
 */
using Apps.Localization;
using Apps.Data;
using Apps.ErrorCode;
using Apps.Interface;
using Apps.Log;
using Frontend.Base;
using Frontend.Base.Interface;
using Frontend.Base.Utility;
using FrontendUI.WPF.Extension;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign.XamlDom;
using System;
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
    /// <summary>
    /// 字符串类型参数
    /// </summary>
    [TemplatePart(Name = "StringTextBox", Type = typeof(StringTextBox))]
    public partial class StringParamControl : BaseControl
    { 
        /// <summary>
        /// Value shown in the inner StringTextBox; the constructor binds it two-way to
        /// StringParamProperty so values read on background threads reach the screen.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(StringParamControl), new PropertyMetadata(default(string)));

        /// <summary>
        /// Holds the object resolved from BindingPath; every change goes through
        /// OnTextSourceChanged, which moves the ValueChanged subscription to the new object.
        /// </summary>
        public static readonly DependencyProperty TextSourceProperty =
            DependencyProperty.Register("TextSource", typeof(object), typeof(StringParamControl), new PropertyMetadata(default(object), OnTextSourceChanged));
        /// <summary>
        /// 控件宽度
        /// </summary>
        public double OverRideWidth
        {
            get
            {
                return this.Width;
            }
            set
            {
                // Widths below 1, including 0 and negatives, are rejected: validation is notified,
                // a warning box is shown and Width keeps its old value.
                if (value < 1)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("OverRideWidth"));
                    DorderixMessageBox.Show("Lang_ParamErr", "Lang_OutOfRang", MessageIcons.Warning, true);
                    return;
                }
                this.Width = value;
            }
        }

        #region Fields
        /// <summary>
        /// Template part found in OnApplyTemplate; it stays null if the template has no such part,
        /// so OnLoaded, OnUnLoaded and the focus handlers check it first.
        /// </summary>
        private StringTextBox StringTextBox;
        private Frontend.Base.Utility.Resource.Pattern _paramType;
        /// <summary>
        /// Parameter item taken from BindingDataContext; its SetValueCompleted event refreshes
        /// Text, so the handler must be removed before the item is replaced.
        /// </summary>
        private IParamItem _paramItem;
        private IParamItem[] _paramItems;
        /// <summary>
        /// Position of the chosen item in _paramItems; IndexOf returns the first matching position.
        /// </summary>
        private int _paramItemIndex;
        public static string CValueType = "string";

        /// <summary>
        /// Node and module ID that the code treats as the global-variable module, compared with
        /// BindingDataContext.NodeId and with IVmModule.ID.
        /// </summary>
        private const int _globalVariableModulenNode = 13000;
        private const string _globalSciptKey = "GlobalScipt-";
        /// <summary>
        /// Number of background reads in flight; a new read starts only while it is below
        /// IMaxTaskCout (5), otherwise that request is skipped, not queued.
        /// </summary>
        private int iTaskCount = 0;
        private const int IMaxTaskCout = 5;
        #endregion
        /// <summary>
        /// Written from background tasks; the binding set in the constructor carries each new value
        /// into Text.
        /// </summary>
        private string _stringParamProperty = "";

        public string StringParamProperty
        {
            get { return _stringParamProperty; }
            set
            {
                // Only real changes raise PropertyChanged, so assigning the same string again does
                // not push it through the Text binding.
                if (value != _stringParamProperty)
                {
                    _stringParamProperty = value;
                    OnPropertyChanged("StringParamProperty");
                }
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// 绑定的数据源
        /// </summary>
        public object TextSource
        {
            get { return GetValue(TextSourceProperty); }
            set { SetValue(TextSourceProperty, value); }
        }

        /// <summary>
        /// Takes the ValueChanged handler off the old IVmIO, records the new path in _bingdingPath
        /// (the IVmIO's FullName, or else the object's string form) and resubscribes through
        /// UpdateTextSource; a null new value only clears the path.
        /// </summary>
        private static void OnTextSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (StringParamControl)d;
            var oldVal = e.OldValue as IVmIO;
            var newVal = e.NewValue as IVmIO;
         
            if (oldVal != null)
            {
                // Weak handlers keep the source object from holding this control alive after it
                // leaves the visual tree.
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(oldVal, "ValueChanged", control.VmIO_OnGetAllData);
            }
            if (e.NewValue != null)
            {
                control._bingdingPath = newVal != null ? newVal.FullName : e.NewValue.ToString();
                control.UpdateTextSource();
            }
            else
            {
                control._bingdingPath = null;
            }
        }

        private string _globalVariableModuleKey = string.Empty;

        public override string BindingPath
        {
            get
            {
                return base.BindingPath;
            }

            set
            {
                // Same-value assignments are ignored; otherwise the path is looked up in the
                // solution tree, and setting TextSource triggers OnTextSourceChanged, while an
                // empty path clears TextSource.
                if (base.BindingPath != value)
                {
                    base.BindingPath = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        TextSource = ((VmFrameTreeBase)VmSolution.Instance)?[value];
                    }
                    else
                    {
                        TextSource = null;
                    }
                }
            }
        }

        public string GlobalVariableModuleKey
        {
            get
            {
                // Looked up lazily among all modules of the solution by ID 13000 and cached by
                // name; while no such module exists the lookup repeats on every read and an empty
                // string is returned.
                if (string.IsNullOrWhiteSpace(_globalVariableModuleKey))
                {
                    var globalModule = ((IVmSolution)VmSolution.Instance).GetAllModule().FirstOrDefault(f => f.ID==_globalVariableModulenNode);
                    if (globalModule!=null)
                    {
                        _globalVariableModuleKey = globalModule.Name;
                    }
                }
                return _globalVariableModuleKey;
            }
        }
        #region Initialization
        /// <summary>
        /// Text starts empty, and subscriptions are tied to Loaded/Unloaded so handlers are removed
        /// when the control leaves the tree and restored when it returns.
        /// </summary>
        public StringParamControl()
        {
            InitializeComponent();
            Text ="";
            this.ValueType = "string";

            this.Unloaded += (s, e) =>
            {
                RemoveTextSource();
            };

            this.Loaded += (s, e) =>
            {
                UpdateTextSource();
            };

            // Two-way binding lets StringParamProperty, assigned off the UI thread, update Text,
            // and edits to Text flow back into StringParamProperty.
            this.SetBinding(TextProperty, new Binding("StringParamProperty") { Source = this, Mode = BindingMode.TwoWay });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ControlTemplate template = this.Template;
            // A template without the StringTextBox part leaves the field null, which the later
            // handlers check.
            this.StringTextBox = (StringTextBox)template.FindName("StringTextBox", this);
            
        }
        protected override void PreInit()
        {
            base.PreInit();
            _propertyFilters = new string[] 
            {
                "Foreground","Margin","Font",
                "Background","BindingPath", "OverRideWidth"
                ,"FitSize"
            };
        }

        /// <summary>
        /// Re-attaches to the parameter behind BindingDataContext: global-variable nodes are read
        /// through GetGlobalVarParamUnit; otherwise the context value is a single IParamItem or an
        /// array, of which the last element is used.
        /// </summary>
        protected override void OnDataContextChanged()
        {
            base.OnDataContextChanged();
            if(_paramItem!=null)
            {
                // Detach first so an item from the previous context can no longer overwrite Text.
                _paramItem.SetValueCompleted -= SetValue_Completed;
            }
            if(BindingDataContext is null)
            {
                _paramItem = null;
                Text = string.Empty;
                return;
            }
            // Nodes with the global-variable module's ID are read by path instead of through an
            // IParamItem.
            if (_globalVariableModulenNode == BindingDataContext?.NodeId)
            {
                GetGlobalVarParamUnit();
            }
            else
            {
                _paramItems = BindingDataContext.Value as IParamItem[];
                if (_paramItems != null && _paramItems.Length != 0)
                {
                    // Example: an array of three items picks the one at index 2, and
                    // _paramItemIndex is 2 unless an equal item appears earlier.
                    _paramItem = _paramItems.Last<IParamItem>();
                    _paramItemIndex = _paramItems.ToList<IParamItem>().IndexOf(_paramItem);
                }
                else
                {
                    _paramItem = BindingDataContext.Value as IParamItem;
                }
                // Text briefly shows the display name and ": " until GetParamUnit loads the value
                // that replaces it; with no item, Text is cleared and no handler is attached.
                Text = _paramItem != null ? _paramItem.DisplayNameA + ": " : string.Empty;
                if (_paramItem is null) return;
                // GetParamUnit runs before Value is read so Text receives the current value.
                _paramItem.GetParamUnit();
                Text =  _paramItem.Value;
                _paramItem.SetValueCompleted += SetValue_Completed;
            }
        }

        /// <summary>
        /// Reads a global variable in the background when BindingPath has exactly two segments,
        /// e.g. "G.Speed" passes "Speed" through RemoveExternParentheses to GetGlobalVar; the
        /// result, or an empty string on error, goes to StringParamProperty.
        /// </summary>
        private void GetGlobalVarParamUnit()
        {
            if (string.IsNullOrWhiteSpace(this.BindingPath))
            {
                return;
            }
            // Contains with an empty key is true for every path, so the empty-key test is what
            // stops non-global paths here.
            if (!this.BindingPath.Contains(GlobalVariableModuleKey) || string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
            {
                return;
            }
            var bindingInfo = this.BindingPath.Split('.');
            // Paths with more or fewer dots, such as "G.A.B", are not read as global variables.
            if (bindingInfo == null || bindingInfo.Length != 2)
            {
                return;
            }
            string displayValue = string.Empty;
            // When five reads are already running, this refresh is skipped.
            if (iTaskCount<IMaxTaskCout)
            {
                System.Threading.Interlocked.Increment(ref iTaskCount);
                Task.Run(() =>
                {

                    try
                    {                       
                        // Runs on a thread-pool thread; StringParamProperty then reaches Text
                        // through the binding.
                        displayValue = GrobalVariableHelper.GetGlobalVar(DataSourceHelper.RemoveExternParentheses(bindingInfo[1]));
                        StringParamProperty = displayValue;
                    }
                    catch (Exception ex)
                    {
                        StringParamProperty = "";
                        LogHelper.frontedLog.Error(ex);
                    }


                    // Decremented after the try/catch so a failed read still frees its slot.
                    System.Threading.Interlocked.Decrement(ref iTaskCount);


                });
               
            }

        }


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Sets Width back to the base size field's width of 1 when layout leaves Width below
            // 1.
            if (this.Width < 1 && _size.Width == 1)
            {
                this.Width = _size.Width;
            }
            //自适应高度
            this.Height = double.NaN;
        }

        /// <summary>
        /// Raised by the parameter item after a write; re-reads its unit and shows the stored
        /// value.
        /// </summary>
        private void SetValue_Completed(object sender, EventArgs e)
        {
            if(_paramItem is null)
            {
                return;
            }
            _paramItem.GetParamUnit();
            Text = _paramItem.Value;
        }
        /// <summary>
        /// Hooks the inner text box once the template exists: Enter moves focus, focus loss writes
        /// back, and its Text is bound to this control's Text (TextBox.Text binds two-way by
        /// default).
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (this.StringTextBox == null)
            {
                return;
            }
            this.StringTextBox.KeyUp += StringTextBox_KeyUp;
            this.StringTextBox.LostKeyboardFocus += StringTextBox_LostKeyboardFocus;
            this.StringTextBox.LostFocus += StringTextBox_LostFocus;
            this.StringTextBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this });
            // Removing before adding prevents a second subscription when OnLoaded runs more than
            // once.
            this.WorkStatusChanged -= StringParamControl_WorkStatusChanged;
            this.WorkStatusChanged += StringParamControl_WorkStatusChanged;
        }

        /// <summary>
        /// Writes a valid edit to the global variable on focus loss; module parameters are written
        /// only by StringTextBox_LostKeyboardFocus.
        /// </summary>
        private void StringTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.BindingPath))
                {
                    return;
                }
                if (this.StringTextBox == null)
                {
                    return;
                }
                if (!this.StringTextBox.Valid)
                {
                    return;
                }
                if (this.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    var bindingInfo = this.BindingPath.Split('.');
                    if (bindingInfo == null || bindingInfo.Length != 2)
                    {
                        return;
                    }
                    var moduleinfo = ((VmFrameTreeBase)VmSolution.Instance)?[bindingInfo[0]];
                    // Skips the write when the typed value equals Text, except when Text is "0",
                    // so "0" is written even when unchanged.
                    if (this.StringTextBox.Value == Text && Text != "0")
                    {
                        return;
                    }
                    // Exceptions from the write are logged by the catch below and not shown to the
                    // user.
                    GrobalVariableHelper.SetGlobalVar(DataSourceHelper.RemoveExternParentheses(bindingInfo[1]), this.StringTextBox.Value);
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Mirrors OnLoaded so the text box holds no handlers and no binding to this control while
        /// unloaded.
        /// </summary>
        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            if (this.StringTextBox == null)
            {
                return;
            }
            this.StringTextBox.KeyUp -= StringTextBox_KeyUp;
            this.StringTextBox.LostKeyboardFocus -= StringTextBox_LostKeyboardFocus;
            this.StringTextBox.LostFocus -= StringTextBox_LostFocus;
            BindingOperations.ClearBinding(this.StringTextBox, TextBox.TextProperty);
            this.WorkStatusChanged -= StringParamControl_WorkStatusChanged;
        }

        /// <summary>
        /// Re-reads the bound global variable when the work status becomes STOP or RUNONCE; for
        /// other paths GetGlobalVarParamUnit returns at once.
        /// </summary>
        private void StringParamControl_WorkStatusChanged(object sender, ProcessStatusArgs e)
        {
            if(e.Workstatus==WORKSTATUS.STOP|| e.Workstatus == WORKSTATUS.RUNONCE)
            {
                GetGlobalVarParamUnit();
            }
        }

        /// <summary>
        /// Writes the edit back when keyboard focus leaves the text box: global paths go to
        /// SetGlobalVar as in StringTextBox_LostFocus, other paths to the module parameter named by
        /// the last segment.
        /// </summary>
        private void StringTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.BindingPath))
                {
                    return;
                }
                if (this.StringTextBox == null)
                {
                    return;
                }
                bool isvalid = this.StringTextBox.Valid;
                if (!isvalid)
                {
                    return;
                }
                if (this.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    var bindingInfo = this.BindingPath.Split('.');
                    if (bindingInfo == null || bindingInfo.Length != 2)
                    {
                        return;
                    }
                    var moduleinfo = ((VmFrameTreeBase)VmSolution.Instance)?[bindingInfo[0]];
                    if (this.StringTextBox.Value == Text && Text != "0")
                    {
                        return;
                    }
                    GrobalVariableHelper.SetGlobalVar(DataSourceHelper.RemoveExternParentheses(bindingInfo[1]), this.StringTextBox.Value);
                }
                else
                {
                    Exception ex = null;
                    if (!isvalid)
                    {
                        DorderixMessageBox.Show("值错误", ex == null ? "设置数值错误" : string.Format(AppLocalizationService.GetLang("Lang_ErrorInfo"), ex.Message), MessageIcons.Error, true);
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(this.BindingPath))
                    {
                        return;
                    }
                    var orgKey = this.BindingPath;
                    var bindingInfo = BindingPath.Split('.');
                    // Fewer than four segments means the path is not a module parameter, so
                    // nothing is written.
                    if (bindingInfo == null || bindingInfo.Length < 4)
                    {
                        return;
                    }
                    // Example: "A.B.C.D" gives moduleIndex 2, moduleKey "A.B" and parameter key
                    // "D"; the segment "C" is skipped.
                    int moduleIndex = bindingInfo.Length - 2;
                    string moduleKey = "";
                    for (var i = 0; i < moduleIndex; i++)
                    {
                        moduleKey += bindingInfo[i] + ".";
                    }
                    moduleKey = moduleKey.TrimEnd('.');
                    if (string.IsNullOrWhiteSpace(moduleKey))
                    {
                        return;
                    }
                    // An object that is not an IVmModule with IUserStringData params makes the
                    // assignment below throw, and the catch logs it; the raw Text, not Value, is
                    // what gets written.
                    var moduleobj = ((VmFrameTreeBase)VmSolution.Instance)?[moduleKey];
                    if (moduleobj == null)
                    {
                        return;
                    }
                    ((IUserStringData)(moduleobj as IVmModule).Params)[bindingInfo[bindingInfo.Length - 1]] = this.StringTextBox.Text;
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// Enter calls Focus() on this control; if focus moves, the text box's focus-loss handlers
        /// write the value back.
        /// </summary>
        private void StringTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e != null && e.Key == Key.Return)
            {
                Focus();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// 取消接收canvas element数据 取消订阅接口的事件
        /// </summary>
        public void RemoveTextSource()
        {
            // Undoes UpdateTextSource by removing the IVmIO ValueChanged handler and the module's
            // ModuleParamChanged handler; if the path resolves to something other than an IVmIO,
            // it returns before the module handler is removed.
            IVmIO ivmio = null;
            if (!string.IsNullOrWhiteSpace(this.BindingPath))
            {
                ivmio = ((VmFrameTreeBase)VmSolution.Instance)?[this.BindingPath] as IVmIO;
                if (ivmio == null)
                {
                    return;
                }
                WeakEventManager<IVmIO, EventArgs>.RemoveHandler(ivmio, "ValueChanged", VmIO_OnGetAllData);
            }
            IVmModule modulebase = GetVmModule();
            if (modulebase != null)
            {
                WeakEventManager<IVmModule, EventArgs>.RemoveHandler(modulebase, "ModuleParamChanged", ModuleParamCallBack);
            }
        }

        /// <summary>
        /// 当数据源改变时
        /// </summary>
        public void UpdateTextSource()
        {
            // Global paths are read once now, IVmIO sources get a ValueChanged handler, and
            // otherwise the owning module's ModuleParamChanged handler is attached and the current
            // value is read in the background.
            try
            {
                if (string.IsNullOrWhiteSpace(this.BindingPath))
                {
                    return;
                }
                if (this.BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
                {
                    GetGlobalVarParamUnit();
                }
                else
                {
                    var ivmio = ((VmFrameTreeBase)VmSolution.Instance)?[this.BindingPath] as IVmIO;
                    if (ivmio == null)
                    {
                        if (string.IsNullOrWhiteSpace(this.BindingPath))
                        {
                            return;
                        }
                        var orgKey = this.BindingPath;
                        var bindingInfo = BindingPath.Split('.');
                        if (bindingInfo == null || bindingInfo.Length < 4)
                        {
                            return;
                        }

                        IVmModule moduleobj = GetVmModule();
                        if (moduleobj == null)
                        {
                            return;
                        }
                        // Remove-then-add keeps a single handler per module when this runs again,
                        // for example on each Loaded.
                        WeakEventManager<IVmModule, EventArgs>.RemoveHandler(moduleobj, "ModuleParamChanged", ModuleParamCallBack);
                        WeakEventManager<IVmModule, EventArgs>.AddHandler(moduleobj, "ModuleParamChanged", ModuleParamCallBack);

                        if (iTaskCount<IMaxTaskCout)
                        {
                            System.Threading.Interlocked.Increment(ref iTaskCount);
                            Task.Run(() =>
                            {
                                try
                                {
                                    // Reads the parameter named by the last path segment off the
                                    // UI thread; failures are only logged and leave the shown
                                    // value unchanged.
                                    StringParamProperty = ((IUserStringData)moduleobj.Params)[bindingInfo[bindingInfo.Length - 1]];

                                }
                                catch (VmException vmex)
                                {
                                    LogHelper.frontedLog.Error(vmex);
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
                        WeakEventManager<IVmIO, EventArgs>.RemoveHandler(ivmio, "ValueChanged", VmIO_OnGetAllData);
                        WeakEventManager<IVmIO, EventArgs>.AddHandler(ivmio, "ValueChanged", VmIO_OnGetAllData);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }
        }

        void ModuleParamCallBack(object sender, EventArgs e)
        {
            
            // The event value carries the changed parameter's key; only a key equal to the last
            // segment of BindingPath triggers a background re-read.
            ValueEventArgs valueEventArgs = e as ValueEventArgs;
            if (valueEventArgs == null)
            {
                return;
            }
            else
            {
                string key = valueEventArgs.Value as string;
                if(string.IsNullOrWhiteSpace(key))
                {
                    return;
                }
                if(string.IsNullOrWhiteSpace(this.BindingPath))
                {
                    return;
                }
                var bindingInfo = BindingPath.Split('.');
                if(bindingInfo == null || bindingInfo.Length < 4)
                {
                    return;
                }
                if(key!= bindingInfo[bindingInfo.Length-1])
                {
                    return;
                }
                IVmModule moduleobj = GetVmModule();
                if (moduleobj == null)
                {
                    return;
                }
                // Skipped when five reads are already running.
                if (iTaskCount<IMaxTaskCout)
                {
                    Task.Run(() =>
                    {
                        System.Threading.Interlocked.Increment(ref iTaskCount);
                        try
                        {
                            StringParamProperty = ((IUserStringData)moduleobj.Params)[bindingInfo[bindingInfo.Length - 1]];
                        }
                        catch (Exception ex)
                        {
                            LogHelper.frontedLog.Error(ex);
                        }
                        
                        System.Threading.Interlocked.Decrement(ref iTaskCount);

                    });
                   
                }
            }
        }

        /// <summary>
        /// 获取数据源的数值后立刻进行赋值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VmIO_OnGetAllData(object sender, EventArgs e)
        {
            ValueEventArgs valueEventArgs = e as ValueEventArgs;
            if(valueEventArgs!=null)
            {
                // Dispatcher.Invoke runs the update on the UI thread and waits for it;
                // GetVmIOValue converts the raw value using its ValueType, and events without
                // ValueEventArgs are ignored.
                Dispatcher.Invoke(() =>
                {
                    Text = GetVmIOValue(valueEventArgs.Value, valueEventArgs.ValueType);
                });
            }
        }
        private IVmModule GetVmModule()
        {
            // Finds the module that owns the parameter by dropping the last two path segments,
            // e.g. "A.B.C.D" looks up "A.B"; returns null for paths under four segments, failed
            // lookups or objects that are not IVmModule, and logs lookup exceptions.
            IVmModule moduleobj = null;
            if (string.IsNullOrWhiteSpace(this.BindingPath))
            {
                return moduleobj;
            }
            var orgKey = this.BindingPath;
            var bindingInfo = BindingPath.Split('.');
            if (bindingInfo == null || bindingInfo.Length < 4)
            {
                return moduleobj;
            }
            int moduleIndex = bindingInfo.Length - 2;
            string moduleKey = "";
            for (var i = 0; i < moduleIndex; i++)
            {
                moduleKey += bindingInfo[i] + ".";
            }
            moduleKey = moduleKey.TrimEnd('.');
            if (string.IsNullOrWhiteSpace(moduleKey))
            {
                return moduleobj;
            }
            try
            {
                moduleobj = ((VmFrameTreeBase)VmSolution.Instance)?[moduleKey] as IVmModule;
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
            }

            return moduleobj;
        }
        #endregion
    }
}
