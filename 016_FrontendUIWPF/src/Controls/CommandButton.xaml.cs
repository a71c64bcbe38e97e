/*
 * A WPF button control that runs an action chosen by its BindingPath string when it is clicked.
 * The action is picked in OnMouseUp: a left press sets Pressed, and the release then calls
 * OnClick. OnClick can open a module parameter window, reset calculator modules, open a global
 * manager dialog, clear data queue modules or save the solution. CommandType and ValueTypeSource
 * map the button type to the ValueType strings "command" or "command2". CommandButtonContent
 * mirrors CommandButtonContentSource, and BindingPath mirrors DataSource. The open parameter
 * window is kept in the shared static FrontendWindowInstanceHelper._paramsTabControl, so clicking
 * a configuration button replaces any window already open.
 */
using Apps.Localization;
using ICSharpCode.WpfDesign.XamlDom;
using System;
using System.Windows;
using System.Windows.Input;
using Dorderix.Xml;
using System.Linq;
using Apps.Log;
using static Frontend.Base.Utility.Resource;
using VMControls.BaseInterface;
using VMControls.Interface;
using Path = System.IO.Path;
using log4net;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using Frontend.Base.Utility;
using Frontend.Base.Interface;
using Apps.XmlUI;
using Apps.XmlParser.ParamTab;
using VMControls.WPF;
using FrontendUI.WPF.Helper;
using System.Windows.Forms.Integration;
using Binding = System.Windows.Data.Binding;
namespace FrontendUI.WPF.Controls
{
    public partial class CommandButton : BaseControl
    {
        /// <summary>
        /// Content whose length is MaxLen or more is rejected, so the longest text the
        /// CommandButtonContent setter accepts is 254 characters.
        /// </summary>
        const int MaxLen = 255;
        #region 字段
        /// <summary>
        /// Backing field for CommandType. OnValueTypeSourceChanged also writes it directly, which
        /// skips the setter's data-context lookup and its change notification.
        /// </summary>
        private CommandType _type;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public CommandButton()
        {
            InitializeComponent();
            // Derives ValueType from whatever _type holds at construction, so ValueType is set
            // even if CommandType is never assigned.
            ValueType = CommandType == CommandType.ParameterConfiguration
                ? ParameterConfigurationValueType
                : ParameterResetValueType;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 是否是参数编辑状态
        /// </summary>
        public static readonly DependencyProperty IsParamsEditStateProperty =
            DependencyProperty.Register("IsParamsEditState", typeof(bool), typeof(CommandButton),
                new PropertyMetadata(true));
        /// <summary>
        /// Defaults to true. A parameter window opened by this button binds its own
        /// IsParamsEditState to this value, so the window follows later changes.
        /// </summary>
        public bool IsParamsEditState
        {
            get { return (bool)GetValue(IsParamsEditStateProperty); }
            set { SetValue(IsParamsEditStateProperty, value); }
        }
        /// <summary>
        /// 类型
        /// </summary>
        public CommandType CommandType
        {
            get { return _type; }
            set
            {
                // Assigning the current value returns early, so no notification is raised and
                // BindingPath is not cleared.
                if (Equals(_type, value))
                {
                    return;
                }
                _type = value;
                // In design mode, changing the type clears BindingPath. The overridden setter then
                // also writes the cleared path to XAML and sets DataSource to null.
                if (IsDesignMode)
                {
                    BindingPath = null;
                }
                // Only ParameterReset maps to "command2"; every other CommandType value maps to
                // "command".
                if (_type == CommandType.ParameterReset)
                {
                    ValueType = ParameterResetValueType;
                }
                else
                {
                    ValueType = ParameterConfigurationValueType;
                }

                // Only a reset-type button with a non-blank path looks up its data context,
                // through FindDataSource on the path.
                if (!string.IsNullOrWhiteSpace(BindingPath) && ValueType.Equals(ParameterResetValueType))
                {
                    BindingDataContext = BindingPath.FindDataSource(this);
                }
                OnPropertyChanged("CommandType");
            }
        }
        public object ValueTypeSource
        {
            get { return GetValue(ValueTypeSourceProperty); }
            set { SetValue(ValueTypeSourceProperty, value); }
        }
        public static readonly DependencyProperty ValueTypeSourceProperty =
            DependencyProperty.Register("ValueTypeSource", typeof(object), typeof(CommandButton),
                new PropertyMetadata(null, OnValueTypeSourceChanged));
        /// <summary>
        /// Converts the new value's string form with StringToCommandTypeConverts. A null value
        /// falls back to ParameterConfiguration and "command".
        /// </summary>
        private static void OnValueTypeSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandButton c = (CommandButton)d;

            var o = e.OldValue;
            var n = e.NewValue;
            if (e.NewValue != null)
            {
                c._type = StringToCommandTypeConverts(n.ToString());
                c.ValueType = c._type == CommandType.ParameterConfiguration
                    ? ParameterConfigurationValueType
                    : ParameterResetValueType;
            }
            else
            {
                c._type = CommandType.ParameterConfiguration;
                c.ValueType = ParameterConfigurationValueType;
            }
        }

        /// <summary>
        /// 按钮鼠标落下的状态
        /// </summary>
        public bool Pressed
        {
            get { return (bool)GetValue(PressedProperty); }
            set { SetValue(PressedProperty, value); }
        }
        public static readonly DependencyProperty PressedProperty =
            DependencyProperty.Register("Pressed", typeof(bool), typeof(CommandButton), new PropertyMetadata(false));

        private string _commandButtonContent;
        /// <summary>
        /// 按钮的内容
        /// </summary>
        public string CommandButtonContent
        {
            get { return _commandButtonContent; }
            set
            {
                if (_commandButtonContent == value)
                {
                    return;
                }
                // For example, a 300-character string fails this check. It raises the validation
                // event and shows an error box, and the stored content and the source property
                // stay unchanged.
                if (!string.IsNullOrEmpty(value) && value.Length >= MaxLen)
                {
                    XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("CommandButtonContent"));
                    VM.Controls.DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", MessageIcons.Error, true);
                    return;
                }
                _commandButtonContent = value;
                CommandButtonContentSource = value;
                OnPropertyChanged("CommandButtonContent");
            }
        }

        public object CommandButtonContentSource
        {
            get { return GetValue(CommandButtonContentSourceProperty); }
            set { SetValue(CommandButtonContentSourceProperty, value); }
        }

        public static readonly DependencyProperty CommandButtonContentSourceProperty =
            DependencyProperty.Register("CommandButtonContentSource", typeof(object), typeof(CommandButton),
                new PropertyMetadata(null, OnCommandButtonContentSourceChanged));

        /// <summary>
        /// Writes the field directly, so text arriving through this property does not pass the
        /// length check or the message box in the CommandButtonContent setter. A null value clears
        /// the field without raising a notification.
        /// </summary>
        private static void OnCommandButtonContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CommandButton)d;

            var o = e.OldValue;
            var n = e.NewValue;
            if (n != null)
            {
                c._commandButtonContent = n.ToString();
                c.OnPropertyChanged("CommandButtonContent");
            }
            else
            {
                c._commandButtonContent = null;
            }
        }

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// Mirrors the path into DataSource, and OnDataSourceChanged mirrors it back. For example,
        /// setting "SaveSolution" stores it, writes it to XAML and sets DataSource to
        /// "SaveSolution". The callback then assigns the same path, and the inequality check here
        /// ends the loop.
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
                        DataSource = value;
                    }
                    else
                    {
                        DataSource = null;
                    }
                }
            }

        }

        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(object), typeof(CommandButton), new PropertyMetadata(null, OnDataSourceChanged));

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (CommandButton)d;

            var o = e.OldValue;
            var n = e.NewValue;
            // A null DataSource leaves BindingPath as it is. Clearing the path is done only
            // through the BindingPath setter.
            if (n != null)
            {
                c.BindingPath = n.ToString();
            }
        }

        #endregion

        #region 重写

        protected override void PreInit()
        {
            base.PreInit();
            // Assigned after base.PreInit, so this list replaces any filter list the base class
            // set.
            _propertyFilters = new[] { "Margin", "BindingPath", "Font", "CornerRadius", "BorderBrush", "Background", "CommandType", "CommandButtonContent", "Foreground", "Size", "FitSize" };
        }

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
        }

        protected override void OnDataContextChanged()
        {
            base.OnDataContextChanged();
        }
        #endregion

        private const int CommunicationMgrID = 11000;
        private const string ParameterConfigurationValueType = "command";
        private const string ParameterResetValueType = "command2";
        private const string ParameterConfigurationTypeKey = "ParameterSetting";
        private const string ParameterResetTypeKey = "ParameterReset";
        /// <summary>
        /// Dispatches on BindingPath. The two substring checks come first, so a path containing
        /// "ParameterSetting" anywhere takes the configuration branch even if it also contains
        /// "ParameterReset". The other actions need an exact match. Any exception in a branch is
        /// logged and not rethrown.
        /// </summary>
        protected virtual void OnClick()
        {
            if (string.IsNullOrWhiteSpace(BindingPath))
            {
                return;
            }
            try
            {
                if (BindingPath.Contains(ParameterConfigurationTypeKey))
                {
                    // Replace removes every occurrence of the key. For example,
                    // "Flow1.Blob1ParameterSetting" becomes "Flow1.Blob1", which is then looked up
                    // in the solution.
                    string moduleFullName = BindingPath.Replace(ParameterConfigurationTypeKey, string.Empty);
                    if (string.IsNullOrWhiteSpace(moduleFullName))
                    {
                        return;
                    }
                    // Both a missing name and an entry that is not a VmModule give null here. That
                    // case shows a localized "module does not exist" message.
                    VmModule curVmModule = VmSolution.Instance[moduleFullName] as VmModule;
                    if (curVmModule == null)
                    {
                        DorderixMessageBox.Show(AppLocalizationService.GetLang("模块不存在"), MessageIcons.Error, MessageButtons.OK, 1000u);
                        return;
                    }
                    // Closes and drops the previously tracked parameter window before a new one
                    // opens. Close runs while the Closed handler is still attached, so that
                    // handler's group reset runs for the old window before it is detached.
                    if (FrontendWindowInstanceHelper._paramsTabControl != null)
                    {
                        if (FrontendWindowInstanceHelper._paramsTabControl.Visibility ==
                            Visibility.Visible)
                        {
                            FrontendWindowInstanceHelper._paramsTabControl.Close();
                        }

                        FrontendWindowInstanceHelper._paramsTabControl.Closed -=
                            ParamsConfigWithRender_Closed;
                        FrontendWindowInstanceHelper._paramsTabControl = null;
                    }

                    var curWindow = FrontendWindowInstanceHelper.GetFrontendWindow();

                    // Passes this button so the new window can bind its edit state to
                    // IsParamsEditState.
                    ParamsConfigWithRenderControlBaseShow(curVmModule, curWindow, this);
                }
                else if (BindingPath.Contains(ParameterResetTypeKey))
                {
                    string moduleFullName = BindingPath.Replace(ParameterResetTypeKey, string.Empty);
                    if (string.IsNullOrWhiteSpace(moduleFullName))
                    {
                        return;
                    }
                    VmModule curVmModule = VmSolution.Instance[moduleFullName] as VmModule;
                    if (curVmModule == null)
                    {
                        DorderixMessageBox.Show(AppLocalizationService.GetLang("模块不存在"), MessageIcons.Error, MessageButtons.OK, 1000u);
                        return;
                    }
                    // Wraps the module's parameters and runs the "CalculatorPro" node as an
                    // IBottomCommand. If the node is missing or is not a command, nothing runs,
                    // but the label reset is still broadcast with this module's name.
                    AlgorithmTabRoot curAlgorithmTabRoot = new AlgorithmTabRoot(curVmModule.Params);
                    var bottomCommandBase = curAlgorithmTabRoot.FindBaseNodeByName("CalculatorPro") as IBottomCommand;
                    bottomCommandBase?.ExecuteFunction(null);
                    ResetLabelControlShow(moduleFullName);
                }
                else if (BindingPath.Equals("AllCalculators"))//计数器模块判断
                {
                    //获取全局模块遍历重置IMV模块
                    foreach (var curMVS in VmSolution.Instance.Modules.OfType<VmProcedure>())
                    {
                        // Walks only the modules of top-level procedures. Module sets are reset
                        // recursively, and plain modules go through the same CalculatorModule
                        // filter.
                        if (curMVS == null) continue;
                        if (curMVS.Modules == null) continue;
                        if (curMVS.Modules.Count == 0) continue;
                        foreach (var module in curMVS.Modules)
                        {
                            VmModuleSet imvGroup = module as VmModuleSet;
                            if (imvGroup != null)
                            {
                                //调用递归接口，重置枚举子模块
                                ResetGroupCalculators(imvGroup);
                            }
                            else
                            {
                                ResetOneCalculators(module);
                            }
                        }
                    }
                    // Broadcasts the label reset with an empty module name rather than a specific
                    // module.
                    ResetLabelControlShow("");
                }
                else if (BindingPath.Equals("GlobalCameraManager"))//相机参数配置按钮
                {
                    ToolControl.CameraSet();
                }
                else if (BindingPath.Equals("GlobalCommunicationManager"))//通讯设备参数配置
                {
                    ToolControl.CommSetWithNoHide();
                }
                else if (BindingPath.Equals("GlobalLightSourceManagement"))//光源参数配置
                {
                    ToolControl.LightSet();
                }
                else if (BindingPath.Equals("GlobalVariableManagement"))//全局变量
                {
                    ToolControl.GlobalVariable();
                }
                else if (BindingPath.Equals("UILogManager"))//用户管理配置按钮
                {
                    // ShowDialog is modal, so OnClick does not return until the user-management
                    // dialog closes.
                    UILogManager form = new UILogManager(true);
                    form.ShowDialog();
                }
                else if (BindingPath.Equals("AllDataQueueModules"))
                {
                    // Scans only top-level solution modules whose StrModuleName is exactly
                    // "DataQueueModule", and writes "1" to each one's "Clear" parameter.
                    foreach (var curModule in VmSolution.Instance.Modules.Where(w => w.StrModuleName.Equals("DataQueueModule")))
                    {
                        if (curModule == null) continue;
                        var dataQueueModul = curModule as IVmModule;
                        if (dataQueueModul != null)
                        {
                            dataQueueModul.Params["Clear"] = "1";
                        }
                    }
                }
                else if (BindingPath.Equals("SaveSolution"))
                {
                    // While the solution is running or continuous run is enabled, the save request
                    // is silently ignored.
                    if (VmSolution.Instance.IsRunning || VmSolution.Instance.ContinuousRunEnable)
                    {
                        return;
                    }
                    VmSolution.Save();
                }
            }
            catch (Exception ex)
            {
                // Logging here keeps a failing action from escaping the mouse-up handler.
                LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        ///【参数配置】弹出模块参数配置界面
        /// </summary>
        /// <param name="module">切换到相应模块</param>
        /// <param name="curFrontendWindow">父类窗体</param>
        private static void ParamsConfigWithRenderControlBaseShow(VmModule module, FrontendWindow curFrontendWindow, CommandButton commandButton = null)
        {
            // Builds a modeless parameter window for the module and registers it as the shared
            // instance that the next configuration click closes.
            var paramsWithRenderControl = new ParamsConfigWithResultViewControl()
            {
                ModuleSource = module
            };
            if (module is VmModuleSet)
            {
                // For a module set, the result view binds to SelectedModule on the group's
                // parameter node, so it follows whichever child module is selected.
                BaseNode curBaseNode = (module.Params.Data as AlgorithmTabRoot).FindBaseNodeByName(VmModuleExtern.GroupParamsName);
                Binding bin = new Binding("SelectedModule");
                bin.Source = curBaseNode;
                paramsWithRenderControl.ChangeResultViewModuleSourceBinding(bin);
            }
            // The window has a fixed 1080 by 600 size and takes the module's name as its title.
            paramsWithRenderControl.Width = 1080;
            paramsWithRenderControl.Height = 600;
            paramsWithRenderControl.Title = module.Name;
            paramsWithRenderControl.Closed += ParamsConfigWithRender_Closed;
            if (curFrontendWindow != null)
            {
                paramsWithRenderControl.Owner = curFrontendWindow;
            }
            if (commandButton != null)
                paramsWithRenderControl.SetBinding(ParamsConfigWithResultViewControl.IsParamsEditStateProperty, new Binding("IsParamsEditState") { Source = commandButton });
            // Lets this modeless WPF window receive keyboard input correctly when it is opened
            // from a Windows Forms message loop.
            ElementHost.EnableModelessKeyboardInterop(paramsWithRenderControl);
            paramsWithRenderControl.Show();
            FrontendWindowInstanceHelper._paramsTabControl = paramsWithRenderControl;
        }
        /// <summary>
        /// When a parameter window for a module set closes, this calls ResetModule on the group's
        /// parameter node if that node implements IResetConfig. Windows for other modules need no
        /// cleanup here.
        /// </summary>
        private static void ParamsConfigWithRender_Closed(object sender, EventArgs e)
        {
            var module = (sender as ParamsConfigWithResultViewControl).ModuleSource;
            if (module is IVmModuleSet)
            {
                BaseNode curBaseNode = ((module as VmModule).Params.Data as AlgorithmTabRoot).FindBaseNodeByName(VmModuleExtern.GroupParamsName);
                var curStepNode = curBaseNode as IResetConfig;
                curStepNode?.ResetModule();
            }
        }

        /// <summary>
        /// Sends a "ResetLabelControlShow" action to controls of kind "Label" through the shared
        /// ControlsActionHelper, passing the module name as the argument.
        /// </summary>
        private void ResetLabelControlShow(string moduleFullName = "")
        {
            ControlsActionHelper.Instance.OnControlsActionChanged("Label", "ResetLabelControlShow", moduleFullName);
        }

        /// <summary>
        /// Checking Pressed first ignores a release that did not follow a press on this control.
        /// Requiring ClickCount 1 keeps the second release of a double-click from running the
        /// action again.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (!Pressed)
            {
                return;
            }
            Pressed = false;
            if (e.ClickCount == 1)
            {
                OnClick();
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button arms the click; presses with other buttons leave Pressed
            // unchanged.
            if (e.ChangedButton == MouseButton.Left)
            {
                Pressed = true;
            }
        }
        #region 方法

        //递归子模块调用重置接口
        private void ResetGroupCalculators(VmModuleSet qualaVexGroup)
        {
            // Walks depth first. Nested module sets recurse to any depth, and leaf modules go to
            // ResetOneCalculators.
            if (qualaVexGroup == null) return;
            foreach (var curModule in qualaVexGroup.Modules)
            {
                VmModuleSet tempGroup = curModule as VmModuleSet;
                if (tempGroup != null)
                {
                    //调用递归接口，重置枚举子模块
                    ResetGroupCalculators(tempGroup);
                }
                else
                {
                    ResetOneCalculators(curModule);
                }
            }
        }

        //重置模块方法
        private void ResetOneCalculators(VmModule module)
        {
            // Only modules whose StrModuleName is exactly "CalculatorModule" are reset; others,
            // and modules with no name, are skipped. The reset uses the same "CalculatorPro"
            // command as the ParameterReset branch of OnClick.
            if (module == null)
                return;
            if (module.StrModuleName == null) return;
            if (!module.StrModuleName.Equals("CalculatorModule"))
            {
                return;
            }
            AlgorithmTabRoot curAlgorithmTabRoot = new AlgorithmTabRoot(module.Params);
            var bottomCommandBase =
                curAlgorithmTabRoot.FindBaseNodeByName("CalculatorPro") as IBottomCommand;
            bottomCommandBase?.ExecuteFunction(null);
        }
        #endregion
    }
}
