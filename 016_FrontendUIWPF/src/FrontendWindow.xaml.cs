/*
 * Hosts a WPF window that edits, previews or runs a front-end layout stored as XAML in
 * DocumentManager's designer buffers. In Editing mode the layout is loaded into a design surface
 * with a toolbox and property grid. In Running and Preview modes it is parsed with XamlReader into
 * a Root placed in ContentControl, and the window's size, title, header and border follow that
 * Root. Setting DisplayMode closes the current host, which may prompt to save, and then reloads.
 * VmSolution load and save events drive a progress mask and a reload, and host delegates looked up
 * in the constructor supply login, saving, recent files and main-window show and hide. Closing
 * saves, detaches the handlers attached in the constructor and stores the window position in a
 * small data file.
 */
using GateWay.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using Apps.Data;
using Apps.Localization;
using Apps.Log;
using Apps.PcUI;
using Apps.PcUI.Controls;
using Apps.UIHelper.Extern;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.Designer.PropertyGrid;
using ICSharpCode.WpfDesign.Designer.Xaml;
using Frontend.Base;
using Frontend.Base.UpgradeCore;
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using FrontendUI.WPF.Helper;
using FrontendUI.WPF.Localized;
using VM.Controls;
using VM.Core;
using VM.User;
using VM.Utility;
using Mvvm.Commands;
using VMControls.Interface;

namespace FrontendUI.WPF
{
    /// <summary>
    /// FrontendWindow
    /// </summary>
    public partial class FrontendWindow : BaseWindow
    {
        /// <summary>
        /// Bound in the Loaded handler to a MultiBinding that ORs the solution's IsRunning and
        /// ContinuousRunEnable; OnClosing clears that binding.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof (bool),
            typeof (FrontendWindow), new PropertyMetadata(false));

        /// <summary>
        /// Holds the code returned by the login delegate in ChangeUser: 0 gives an empty user name,
        /// 1 to 3 give role names, and 3 also forces Running mode; Login and OnClosing branch on
        /// this value.
        /// </summary>
        public static readonly DependencyProperty UserTypeProperty = DependencyProperty.Register("UserType",
            typeof (int), typeof (FrontendWindow), new PropertyMetadata(0));

        /// <summary>
        /// The default is true, but the constructor sets it from CodeManager.Instance.IsAdmin; the
        /// Root built in Running and Preview binds its own IsParamsEditState to this property.
        /// </summary>
        public static readonly DependencyProperty IsParamsEditStateProperty =
            DependencyProperty.Register("IsParamsEditState", typeof (bool), typeof (FrontendWindow),
                new PropertyMetadata(true));

        /// <summary>
        /// Starts in Editing, so the first load builds the designer unless DisplayMode is set
        /// before the window is loaded, as the preview button does.
        /// </summary>
        private DisplayModeEnum _displaymode = DisplayModeEnum.Editing;

        /// <summary>
        /// Taken from designHost in the constructor; some methods check it for null and others use
        /// it directly.
        /// </summary>
        private readonly DesignSurface _mainDesignSurface;
        /// <summary>
        /// Last window size seen in Editing while the window was Normal; LoadSolution restores it
        /// when returning to Editing, because Running and Preview resize the window to fit their
        /// Root.
        /// </summary>
        private Size _eidtSize;
        /// <summary>
        /// These defaults are captured in the constructor right after InitializeComponent; the
        /// Editing branch of LoadSolution writes them back after Running or Preview replaced them
        /// with values from the Root.
        /// </summary>
        private readonly Thickness _defaultthick;
        private readonly string _defaultheader;
        private readonly Brush _defaulttitlebarcolor;
        private readonly Brush _backgroundColor;
        private readonly Brush _defaultHColor;
        private readonly Brush _defaultborderbursh;
        /// <summary>
        /// True while Login hands control to the main window; during that time OnClosing skips its
        /// prompt and OnClosed does not end the process.
        /// </summary>
        private bool _isOpenMainWindow;
        /// <summary>
        /// The mask element currently in MyView, or null when no mask is shown.
        /// </summary>
        private ProgressMask progressMask;
        private bool _isSDKMode;
        private DelegateCommand _logoutcommand;

        public bool IsBusy
        {
            get { return (bool) GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public int UserType
        {
            get { return (int) GetValue(UserTypeProperty); }
            set { SetValue(UserTypeProperty, value); }
        }

        public bool IsParamsEditState
        {
            get { return (bool) GetValue(IsParamsEditStateProperty); }
            set { SetValue(IsParamsEditStateProperty, value); }
        }

        public DisplayModeEnum DisplayMode
        {
            get { return _displaymode; }
            set
            {
                // Assigning the current mode does nothing, so no save prompt and no reload happen.
                if (_displaymode == value)
                    return;

                //只保存原来的，加载保存
                if (!CloseHost(true))
                    return;

                // The size is stored before _displaymode changes, and only in Normal state, so a
                // maximized size never becomes the edit size.
                if (_displaymode == DisplayModeEnum.Editing && WindowState == WindowState.Normal)
                    _eidtSize = new Size(Width, Height);

                _displaymode = value;
                // Before the window is loaded only the field changes; the Loaded handler calls
                // ReLoad, which then builds the new mode.
                if (IsLoaded)
                {
                    Dispatcher.Invoke(new Action(ReLoad));
                }
                OnPropertyChanged("DisplayMode");
                // Runs only when the window is visible and back in Editing; it returns early when
                // the designer has no root item or the root is not a Grid.
                if (IsVisible && DisplayMode == DisplayModeEnum.Editing)
                {
                    if (_mainDesignSurface.DesignContext.RootItem == null)
                        return;
                    var rootGrid = _mainDesignSurface.DesignContext.RootItem.Component as Grid;
                    if (rootGrid == null)
                        return;
                    //手动触发布局更新
                    var width = rootGrid.Width;
                    // For a width of 800 the grid is set to 799, laid out, then set back to 800,
                    // so it changes Width twice and gets a fresh layout pass at its original size.
                    rootGrid.Width = width - 1;
                    rootGrid.UpdateLayout();
                    rootGrid.Width = width;
                }
            }
        }

        #region 解决方案和进度条

        /// <summary>
        /// Used as the DataContext of the design root in Editing and of ContentControl in Preview;
        /// VmSolution_InstanceChanged keeps it equal to VmSolution.Instance.
        /// </summary>
        public static readonly DependencyProperty SolutionProperty = DependencyProperty.Register("Solution",
            typeof (IVmSolution), typeof (FrontendWindow), new PropertyMetadata());

        public IVmSolution Solution
        {
            get { return (IVmSolution) GetValue(SolutionProperty); }
            set { SetValue(SolutionProperty, value); }
        }

        /// <summary>
        /// Every change goes through OnIsShowProgressMaskChanged, which adds or removes the mask
        /// element; CreateCodeAsBtn_Click also binds this property to the code builder.
        /// </summary>
        public static readonly DependencyProperty IsShowProgressMaskProperty =
            DependencyProperty.Register("IsShowProgressMask", typeof (bool), typeof (FrontendWindow),
                new PropertyMetadata(false, OnIsShowProgressMaskChanged));

        public bool IsShowProgressMask
        {
            get { return (bool) GetValue(IsShowProgressMaskProperty); }
            set { SetValue(IsShowProgressMaskProperty, value); }
        }

        /// <summary>
        /// Set from the uint parameter of the load and save progress callbacks, and bound into the
        /// mask's value.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof (double), typeof (FrontendWindow), new PropertyMetadata(0.0));

        public double Progress
        {
            get { return (double) GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }


        public static readonly DependencyProperty MaskMessageProperty = DependencyProperty.Register("MaskMessage",
            typeof (string), typeof (FrontendWindow), new PropertyMetadata());

        public string MaskMessage
        {
            get { return (string) GetValue(MaskMessageProperty); }
            set { SetValue(MaskMessageProperty, value); }
        }

        #endregion

        /// <summary>
        /// Setting true always builds a new mask, removing an existing one first, so at most one
        /// mask sits in MyView; setting false removes it.
        /// </summary>
        private static void OnIsShowProgressMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrontendWindow _this = (FrontendWindow) d;
            if ((bool) e.NewValue)
            {
                if (_this.progressMask != null)
                    _this.RemoveMask();
                _this.AddMask();
            }
            else
            {
                _this.RemoveMask();
            }
        }

        private void RemoveMask()
        {
            MyView.Children.Remove(progressMask);
            // Dropping the reference keeps progressMask null while no mask is shown, which the
            // changed-callback relies on.
            progressMask = null;
        }

        private void AddMask()
        {
            progressMask = new ProgressMask();
            // Message and value are bound to this window's MaskMessage and Progress, so later
            // assignments to those properties update the mask without touching it; the two-by-two
            // span lets it cover the grid.
            progressMask.SetBinding(ProgressMask.MessageProperty,
                new Binding("MaskMessage") {Source = this});
            progressMask.SetBinding(ProgressMask.ValueProperty,
                new Binding("Progress") {Source = this});
            progressMask.SetValue(Grid.ColumnSpanProperty, 2);
            progressMask.SetValue(Grid.RowSpanProperty, 2);
            MyView.Children.Add(progressMask);
        }

        /// <summary>
        /// 启动时加载方案
        /// </summary>
        public bool StartWithSolution { get; set; }

        /// <summary>
        /// Fixed at construction: a preview window is not registered as the single instance, its
        /// close does not end the process, and OnClosing does not prompt for it.
        /// </summary>
        private readonly bool _showInpreview;

        public bool ShowInPreview
        {
            get { return _showInpreview; }
        }

        private string _username;

        public string UserName
        {
            get { return _username; }
            set
            {
                if (_username == value)
                    return;
                _username = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Like the other host delegates it is assigned only in the constructor and stays null when
        /// no tool function sources exist.
        /// </summary>
        private readonly Action _solutionManager;

        public bool IsRemoteMode
        {
            // Read straight from the remote-operate singleton on each access; no change
            // notification is raised for it here.
            get { return VM.Utility.SingleInstance.RemoteOperate.IsRemoteMode; }
        }

        public bool IsSDKMode
        {
            get { return _isSDKMode; }
            set
            {
                if (_isSDKMode == value)
                    return;
                _isSDKMode = value;
                OnPropertyChanged("IsSDKMode");
            }
        }

        public DelegateCommand LogoutCommand
        {
            get { return _logoutcommand; }
            set
            {
                if (_logoutcommand != null && _logoutcommand == value)
                    return;
                _logoutcommand = value;
                OnPropertyChanged("LogoutCommand");
            }
        }


        /// <summary>
        /// Appended to the application startup path to give the file that holds the window's Left
        /// and Top as two doubles.
        /// </summary>
        string _partialFilePath = "\\myLibs\\FrontendUI.WPF\\FrontendWindowData.dat";

        /// <summary>
        /// Relative file name, so it resolves against the current directory; GetInitPath reads it
        /// and SaveInitPath writes through ConfigurationHelper.SaveConfig.
        /// </summary>
        private string CFGPath = ConfigurationHelper.GetConfig("ApplicationName") + ".cfg";

        public FrontendWindow(bool showInpreview = false)
        {
            // A synchronous Invoke of an empty action, which returns only after the UI helper's
            // dispatcher has run it.
            GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(new Action(() => { }));
            DocumentManager.Instance().isSolutionDesignerBuffer_Loaded = false;
            _showInpreview = showInpreview;

            // Only one non-preview window may exist: if the helper already has one, this instance
            // closes itself and returns before InitializeComponent, so no events or handlers below
            // are attached.
            if (!ShowInPreview)
            {
                if (FrontendWindowInstanceHelper.Existing)
                {
                    Close();
                    return;
                }
                FrontendWindowInstanceHelper.AddWindow(this);
            }
            LocalizedHelper.Reset();
            InitializeComponent();
            // Parameter editing in Running and Preview follows the admin flag at construction; the
            // binding in LoadSolution passes it on to the Root.
            IsParamsEditState = CodeManager.Instance.IsAdmin;
            Solution = VmSolution.Instance;
            // These are static events, so they hold a reference to this window until OnClosing
            // detaches each one.
            VmSolution.InstanceChanged += new System.EventHandler(this.VmSolution_InstanceChanged);

            VmSolution.OnSolutionLoadBeginCallBack += new ObjectEventHandler(this.VmSolution_OnSolutionLoadBeginCallBack);
            VmSolution.OnSolutionLoadProgressCallBack +=
                new ObjectEventHandler(this.VmSolution_OnSolutionLoadProgressCallBack);
            VmSolution.OnSolutionLoadEndCallBack += new EndEventHandler(this.VmSolution_OnSolutionLoadEndCallBack);

            VmSolution.OnSolutionSaveBeginCallBack += new ObjectEventHandler(this.VmSolution_OnSolutionSaveBeginCallBack);
            VmSolution.OnSolutionSaveEndCallBack += new EndEventHandler(this.VmSolution_OnSolutionSaveEndCallBack);
            VmSolution.OnSolutionSaveProgressCallBack +=
                new ObjectEventHandler(this.VmSolution_OnSolutionSaveProgressCallBack);
            // The designer events keep the toolbox tied to the current tool service and route
            // deletions through OnComponentsDeleting.
            _mainDesignSurface = designHost.MainDesignSurface;
            if (_mainDesignSurface != null)
            {
                _mainDesignSurface.DesignerLoaded += DesignerLoaded;
                _mainDesignSurface.DesignerUnLoading += DesignerUnLoaded;
                _mainDesignSurface.ComponentsDeleting += OnComponentsDeleting;
            }
            designHost.SelectionChanged += DesignSurfaceChanged;
            InitPropertyGrid();
            _defaultHColor = HeaderBrush;
            _backgroundColor = MyView.Background;
            _defaulttitlebarcolor = TitleBar.Background;
            _defaultborderbursh = BorderBrush;
            _defaultthick = BorderThickness;
            _defaultheader = Title;
            // Host delegates are looked up by filter name in the "tool" source; Single throws
            // unless exactly one source has that address, each First throws if its name is
            // missing, and `as` yields null when a value has another type. With no sources at all
            // every delegate stays null and the null-checking handlers do nothing.
            ToolFunctionSourceModle[] toolFunctionModels = ServerManager.Instance.GetToolFunctionSources();
            if (toolFunctionModels.Length > 0)
            {
                ToolFunctionSourceModle tool =
                    toolFunctionModels.Single(p => p.strPubAddress == "tool");
                LogoutCommand = tool.FunctionInfos.First(p => p.FilterName == "usermanagercommand").Value
                    as DelegateCommand;
                _userLogin = tool.FunctionInfos.First(p => p.FilterName == "userlogincommand").Value
                    as Func<bool?>;
                _codemanager =
                    tool.FunctionInfos.First(p => p.FilterName == "codemanager").Value as INotifyPropertyChanged;
                _doClose = tool.FunctionInfos.First(p => p.FilterName == "doclose").Value as Action;
                _getRecentSolution = tool.FunctionInfos.First(p => p.FilterName == "getrecentlysolution").Value
                    as Func<List<SolutionFileInfo>>;
                _solutionActions =
                    tool.FunctionInfos.First(p => p.FilterName == "solutionActions").Value
                        as object[];
                _solutionManager = tool.FunctionInfos.First(p => p.FilterName == "solutionManager").Value
                    as Action;
                _getlogincode = tool.FunctionInfos.First(p => p.FilterName == "getloginuser").Value as Func<int>;

                _hideMain = tool.FunctionInfos.First(p => p.FilterName == "hidewindow").Value as Action;
                _showMain = tool.FunctionInfos.First(p => p.FilterName == "showwindow").Value as Action;

                _saveAction = tool.FunctionInfos.First(p => p.FilterName == "savesolution").Value as Func<string, int>;
                _saveRemoteAction =
                    tool.FunctionInfos.First(p => p.FilterName == "saveremotesolution").Value as Func<string, int>;
                _saveLocalAction =
                    tool.FunctionInfos.First(p => p.FilterName == "savelocalsolution").Value as Func<string, int>;
            }
            // Caches the helper's global-variable selection function for use elsewhere in the
            // front end.
            FrontendWindowInstanceHelper._globalvariableselectdlgFunction =
                FrontendWindowInstanceHelper.GetFuncGlobalVariableSelectDlg();

            // OnLoinUserChanged reacts only to LoginUser changes and refreshes UserType and
            // UserName; OnClosing detaches it.
            if (_codemanager != null)
                _codemanager.PropertyChanged += OnLoinUserChanged;
            // Order on load: store the edit size, refresh the user (code 3 switches to Running),
            // offer to take changes from the main interface into the buffer, build the mode's UI
            // with ReLoad, bind IsBusy, then restore the saved position.
            Loaded += (s, e) =>
            {
                OnPropertyChanged("ShowInPreview");

                if (DisplayMode == DisplayModeEnum.Editing)
                    _eidtSize = new Size(Width, Height);
                ChangeUser();

                this.LoadTempDesignerBufferFromVM();

                ReLoad();
                // IsBusy is true when the solution is running or continuous run is enabled; the
                // converter returns false unless it receives exactly two bool values.
                var multiBinding = new MultiBinding
                {
                    Bindings =
                    {
                        new Binding
                        {
                            Source = VmSolution.Instance,
                            Path = new PropertyPath("IsRunning"),
                            Mode = BindingMode.OneWay
                        },
                        new Binding
                        {
                            Source = VmSolution.Instance,
                            Path = new PropertyPath("ContinuousRunEnable"),
                            Mode = BindingMode.OneWay

                        }
                    },
                    Converter = new MulitBoolOrConvert(),
                    Mode = BindingMode.OneWay
                };
                SetBinding(IsBusyProperty, multiBinding);
                // Runs last, after ReLoad has set the mode's size and styling.
                GetFrontendWindowData();
            };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            SetHeaderIsHitTestVisibleInChrome(true);
        }

        void VmSolution_InstanceChanged(object sender, EventArgs e)
        {
            // InstanceChanged may be raised off the UI thread, and dependency properties can only
            // be set on the window's thread, so the assignment is marshalled through Invoke.
            Dispatcher.Invoke(() => { Solution = VmSolution.Instance; });
        }

        private void VmSolution_OnSolutionLoadBeginCallBack(object sender, ObjectEventArgs args)
        {
            // At load start the current host is torn down without a save prompt, then the mask is
            // shown with a localized message.
            Dispatcher.Invoke(() =>
            {
                CloseHost(false);
                IsShowProgressMask = true;
                MaskMessage = AppLocalizationService.GetLang("方案加载中");
            });
        }

        private void VmSolution_OnSolutionLoadProgressCallBack(object sender, ObjectEventArgs args)
        {
            // The parameter is unboxed as uint on the calling thread; a boxed value of any other
            // type throws InvalidCastException before the dispatcher call.
            uint progress = (uint)args.Param;
            Dispatcher.Invoke(() => { Progress = progress; });
        }

        private void VmSolution_OnSolutionLoadEndCallBack(object sender, EventArgs e)
        {
            DocumentManager.Instance().isSolutionDesignerBuffer_Loaded = false;
            // At load end the window is shown if it was waiting for a solution, and _loadnew is
            // set so the save prompt in DoSave uses its new-solution message; the mask is hidden
            // and SolutionPath notified in every case.
            Dispatcher.Invoke(() =>
            {
                if (StartWithSolution)
                {
                    Show();
                    StartWithSolution = false;
                }
                _loadnew = true;
                //加载新方案
                if (CloseHost(true))
                {
                    ResetBuffer();
                    ReLoad();
                    GC.Collect();
                }
                if (IsShowProgressMask)
                    IsShowProgressMask = false;
                OnPropertyChanged("SolutionPath");
            });
        }

        public string SolutionPath
        {
            // Gives just the file name without folder or extension, e.g. C:\work\Line1.sol gives
            // Line1; an empty or null solution path gives an empty string.
            get
            {
                if (string.IsNullOrEmpty(VmSolution.Instance.SolutionPath))
                    return "";
                return Path.GetFileNameWithoutExtension(VmSolution.Instance.SolutionPath);
            }
        }

        /// <summary>
        /// While true, the three save callbacks return at once and leave the mask alone.
        /// </summary>
        private bool _isCodeCreating;

        public bool IsCodeCreating
        {
            get { return _isCodeCreating; }
            set
            {
                if (_isCodeCreating == value)
                    return;
                _isCodeCreating = value;
                OnPropertyChanged("IsCodeCreating");
            }
        }

        private void VmSolution_OnSolutionSaveBeginCallBack(object sender, ObjectEventArgs args)
        {
            // The check runs on the calling thread before anything is dispatched.
            if (IsCodeCreating)
                return;
            Dispatcher.Invoke(() =>
            {
                MaskMessage = AppLocalizationService.GetLang("方案保存中");
                IsShowProgressMask = true;
            });
        }

        private void VmSolution_OnSolutionSaveProgressCallBack(object sender, ObjectEventArgs args)
        {
            if (IsCodeCreating)
                return;
            // Same unboxing rule as the load progress callback: the parameter must be a boxed
            // uint.
            uint progress = (uint)args.Param;
            Dispatcher.Invoke(() => { Progress = progress; });
        }

        private void VmSolution_OnSolutionSaveEndCallBack(object sender, EndEventArgs args)
        {
            if (IsCodeCreating)
                return;
            Dispatcher.Invoke(() =>
            {
                // Hides the mask only if one is showing; the changed-callback removes the element.
                if (IsShowProgressMask)
                    IsShowProgressMask = false;
            });
        }
        /// <summary>
        /// 删除前事件响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComponentsDeleting(object sender, DesignSurface.ComponentsDeletingArgs e)
        {
            // Only deletions raised by a DesignSurface are handled; anything else returns without
            // removing items.
            var surface = sender as DesignSurface;
            if (surface == null)
                return;
            // A direct deletion that includes a SubWindow asks for confirmation, and any answer
            // but OK cancels the whole deletion so no item is removed; non-direct deletions skip
            // the prompt.
            if (e.Direct)
            {
                if (e.Items.Any(p => p.ComponentType == typeof(SubWindow)))
                {
                    if (DorderixMessageBox.Show("Lang_Notice", "Lang_FrontendDeleteSubWindow", MessageButtons.OKCancel,
                        MessageIcons.Questoin) != VM.Controls.DialogResult.OK)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            // Each deleted component is also removed from designHost, passing on whether the
            // deletion was direct.
            foreach (var item in e.Items)
            {
                designHost.Remove(item.Component, e.Direct);
            }
        }

        private void DesignerUnLoaded(object sender, EventArgs e)
        {
            // Detaching on unload and attaching on load keeps the toolbox pointed at the tool
            // service of whichever designer context is current.
            toolBox.RemoveToolService(_mainDesignSurface.DesignContext.Services.Tool);
        }

        private void DesignerLoaded(object sender, EventArgs e)
        {
            toolBox.InitToolBox(_mainDesignSurface.DesignContext.Services.Tool);
        }

        public void ReLoad()
        {
            // If loading fails the temporary buffer is dropped and loading is retried once; with
            // TempDesignerBuffer null both loaders read SolutionDesignerBuffer, so the retry falls
            // back to the solution's design, and its result is ignored.
            if (!LoadSolution())
            {
                ResetBuffer();
                LoadSolution();
            }
        }

        private void ResetBuffer()
        {
            // With the temporary buffer null, InitDesignerSurface and ParseXaml read
            // SolutionDesignerBuffer instead.
            DocumentManager.Instance().TempDesignerBuffer = null;
            DocumentManager.Instance().isSolutionDesignerBuffer_Loaded = false;
        }

        private bool InitDesignerSurface()
        {
            var settings = new XamlLoadSettings();
            settings.DesignerAssemblies.Add(GetType().Assembly);
            // The temporary buffer wins whenever it is set; only when it is null is the solution's
            // designer buffer used.
            var isSolution = DocumentManager.Instance().TempDesignerBuffer == null;

            Frontend.Base.UpgradeCore.XmlParser layoutUpgrader = new Frontend.Base.UpgradeCore.XmlParser();
            {
                // Obsolete layouts are upgraded to XAML and the result replaces the same buffer it
                // came from, so later loads skip the upgrade; if the upgrader returns null or an
                // error text, the original buffer is loaded unchanged.
                if (layoutUpgrader.Obsolete(isSolution
                    ? DocumentManager.Instance().SolutionDesignerBuffer
                    : DocumentManager.Instance().TempDesignerBuffer))
                {
                    string strerr;
                    XDocument m_NewXDocument = layoutUpgrader.UpgradeToXAML(isSolution
                        ? DocumentManager.Instance().SolutionDesignerBuffer
                        : DocumentManager.Instance().TempDesignerBuffer, out strerr);
                    if (m_NewXDocument != null && string.IsNullOrEmpty(strerr))
                    {
                        using (MemoryStream Convert2MS = new MemoryStream())
                        {
                            m_NewXDocument.Save(Convert2MS);
                            // ToArray copies the saved bytes, and the new stream is publicly
                            // visible so later GetBuffer calls in Save and SaveAsBtn_Click work on
                            // it; a stream built without that flag would throw on GetBuffer.
                            var buffer = Convert2MS.ToArray();
                            if (isSolution)
                            {
                                DocumentManager.Instance().SolutionDesignerBuffer = new MemoryStream(buffer, 0,
                                    buffer.Length, writable: true, publiclyVisible: true);
                            }
                            else
                            {
                                DocumentManager.Instance().TempDesignerBuffer = new MemoryStream(buffer, 0, buffer.Length,
                                    writable: true, publiclyVisible: true);
                            }
                        }
                    }
                }
            }
            // XmlReader.Create reads from the stream's current position; a freshly upgraded stream
            // starts at position zero.
            using (XmlReader reader = XmlReader.Create(isSolution
                ? DocumentManager.Instance().SolutionDesignerBuffer
                : DocumentManager.Instance().TempDesignerBuffer))
            {
                _mainDesignSurface.LoadDesigner(reader, settings);
            }
            if (_mainDesignSurface.DesignContext != null)
            {
                // The property grid is registered with the surface only when loading produced a
                // design context.
                _mainDesignSurface.AddService(typeof(PropertyGridView), propertyGrid);
            }
            // The result is true only when the surface reports no errors. Errors from the solution
            // buffer also offer a reinitialization, and on OK the document manager runs
            // Init(true); errors from the temporary buffer just return false, after which ReLoad
            // clears that buffer and retries.
            var errresult = _mainDesignSurface.GetErrorsMessage(!isSolution);
            if (errresult && isSolution)
            {
                if (DorderixMessageBox.Show("界面设计不兼容", "显示异常:界面设计版本不兼容!是否将界面初始化?", MessageButtons.OKCancel,
                    MessageIcons.Error) == VM.Controls.DialogResult.OK)
                {
                    DocumentManager.Instance().Init(true);
                }
                return false;
            }
            return !errresult;
        }

        public bool LoadSolution()
        {
            // The whole switch runs synchronously on the window's dispatcher, and its bool is
            // passed back through Invoke.
            return Dispatcher.Invoke(() =>
            {
                switch (DisplayMode)
                {
                    case DisplayModeEnum.Editing:

                        // Editing shows the designer chrome and loads the surface; a failed load
                        // returns false before the window is resized or restyled.
                        TitleBar.Visibility =
                         Menu.Visibility =
                         ExitBtn.Visibility =
                         PreViewBtn.Visibility =
                         Designer.Visibility = Visibility.Visible;

                        if (!InitDesignerSurface())
                        {
                            return false;
                        }

                        // Restores the size captured before leaving Editing together with the
                        // default styling captured in the constructor.
                        Height = _eidtSize.Height;
                        Width = _eidtSize.Width;
                        SizeAble = true;
                        BorderThickness = _defaultthick;
                        Title = _defaultheader;
                        TitleBar.Background = _defaulttitlebarcolor;
                        MyView.Background = _backgroundColor;
                        HeaderBrush = _defaultHColor;
                        // The design root gets Solution as its DataContext so bindings in the
                        // design resolve against the solution, and it becomes the property grid's
                        // selection.
                        var rootele = _mainDesignSurface.DesignContext.RootItem.Component as FrameworkElement;
                        if (rootele != null)
                            rootele.DataContext = Solution;
                        var rootItem = _mainDesignSurface.DesignContext.RootItem;
                        if (rootItem != null)
                        {
                            propertyGrid.SelectedItems = new List<DesignItem> {rootItem};
                        }
                        BorderThickness = new Thickness(_defaultthick.Left, _defaultthick.Top, _defaultthick.Right,
                            _defaultthick.Bottom);
                        BorderBrush = _defaultborderbursh;
                        TitleBar.BorderThickness = new Thickness(0, 0, 0, 1);
                        break;
                    case DisplayModeEnum.Running:

                        // Running hides the designer and title bar and shows the parsed Root; a
                        // failed parse or a root that is not a Root returns false.
                        TitleBar.Visibility = Designer.Visibility = Visibility.Collapsed;
                        ContentControl.Visibility = Visibility.Visible;
                        var frontRoot = ParseXaml() as Root;
                        if (frontRoot == null)
                            return false;
                        frontRoot.SetBinding(Root.IsParamsEditStateProperty,
                            new Binding("IsParamsEditState") {Source = this});
                        ContentControl.Content = frontRoot;

                        if (frontRoot != null && WindowState != WindowState.Normal)
                        {
                            WindowState=WindowState.Normal;
                        }

                        // The window is sized to the Root plus fixed margins, capped at
                        // GetMaxSize: a 600 by 800 root with a 1080 by 1920 limit gives Height 634
                        // and Width 804, while a root height of 1100 gives Height 1080.
                        double height = frontRoot.Height;
                        double width = frontRoot.Width;
                        Size size = BaseControl.GetMaxSize();
                        Height = (height + 34 <= System.Convert.ToDouble(size.Height)) ? (height + 34) : System.Convert.ToDouble(size.Height);
                        Width = (width + 4 <= System.Convert.ToDouble(size.Width)) ? (width + 4) : System.Convert.ToDouble(size.Width);
                        this.SizeAble = false;
                        BorderBrush = new SolidColorBrush(Color.FromRgb(33, 33, 33));
                        if (frontRoot.HeaderBrush != null)
                        {
                            this.HeaderBrush = frontRoot.HeaderBrush;
                            BorderThickness = new Thickness(_defaultthick.Left, 0, _defaultthick.Right, _defaultthick.Bottom);
                        }
                        else
                        {
                            this.HeaderBrush = _defaultHColor;
                        }
                        Title = string.IsNullOrEmpty(frontRoot.Title) ? string.Empty : frontRoot.Title;
                        // After the window is sized, the Root's explicit size is cleared to Auto
                        // and it stretches, so it fills the window and follows later resizes.
                        frontRoot.Height = Double.NaN;
                        frontRoot.Width = Double.NaN;
                        frontRoot.VerticalAlignment = VerticalAlignment.Stretch;
                        // The Root's flags set the two toggles, whose Checked and Unchecked
                        // handlers then apply Topmost and MoveAble.
                        topWindowBtn.IsChecked = frontRoot.FrontendTopmostAble;
                        windowMoveBtn.IsChecked = frontRoot.FrontendWindowMoveAble;

                        // With the taskbar hidden the system min and max buttons are collapsed,
                        // and maximizing goes through the manual OnMaxed and OffMaxed methods.
                        IsHideTaskBar = frontRoot.HideTaskBarEnable;
                        MaxButtonVisibility = frontRoot.HideTaskBarEnable ? Visibility.Collapsed : Visibility.Visible;
                        MinButtonVisibility = frontRoot.HideTaskBarEnable ? Visibility.Collapsed : Visibility.Visible;

                        break;
                    case DisplayModeEnum.Preview:

                        // Preview assigns the parsed root to ContentControl before the null check,
                        // so a failed parse leaves the content empty and returns false.
                        TitleBar.Visibility = Designer.Visibility = Visibility.Collapsed;
                        ContentControl.Visibility = Visibility.Visible;
                        WindowState=WindowState.Normal;
                        var previewroot = ParseXaml() as Root;
                        if (previewroot != null && WindowState != WindowState.Normal)
                        {
                            WindowState=WindowState.Normal;
                        }
                        ContentControl.Content = previewroot;
                        ContentControl.DataContext = Solution;
                        if (previewroot == null)
                            return false;
                        previewroot.SetBinding(Root.IsParamsEditStateProperty,
                            new Binding("IsParamsEditState") { Source = this });
                        double previewheight = previewroot.Height;
                        double previewwidth = previewroot.Width;
                        Size previewsize = BaseControl.GetMaxSize();
                        // Preview also counts the title bar's actual height plus 2: a 600 high
                        // root with a 30 high title bar gives 666 when under the limit; the width
                        // rule matches Running.
                        Height = (previewheight + 34 + TitleBar.ActualHeight + 2 <= System.Convert.ToDouble(previewsize.Height)) ? (previewheight + 34+TitleBar.ActualHeight+2) : System.Convert.ToDouble(previewsize.Height);
                        Width = (previewwidth + 4 <= System.Convert.ToDouble(previewsize.Width)) ? (previewwidth + 4) : System.Convert.ToDouble(previewsize.Width);
                        this.SizeAble = false;

                        if (previewroot.HeaderBrush != null)
                        {
                            this.HeaderBrush = previewroot.HeaderBrush;
                            BorderThickness = new Thickness(_defaultthick.Left, 0, _defaultthick.Right, _defaultthick.Bottom);
                        }
                        else
                        {
                            this.HeaderBrush = _defaultHColor;
                        }
                        // Only Preview paints the title bar with the Root's background and removes
                        // its bottom border.
                        TitleBar.Background = previewroot.Background;
                        BorderBrush = new SolidColorBrush(Color.FromRgb(33, 33, 33));
                        Title = string.IsNullOrEmpty(previewroot.Title) ? string.Empty : previewroot.Title;
                        previewroot.Height = Double.NaN;
                        previewroot.Width = Double.NaN;
                        previewroot.VerticalAlignment = VerticalAlignment.Stretch;
                        TitleBar.BorderThickness = new Thickness(0);
                        topWindowBtn.IsChecked = previewroot.FrontendTopmostAble;
                        windowMoveBtn.IsChecked = previewroot.FrontendWindowMoveAble;
                        IsHideTaskBar = previewroot.HideTaskBarEnable;
                        MaxButtonVisibility = previewroot.HideTaskBarEnable ? Visibility.Collapsed : Visibility.Visible;
                        MinButtonVisibility = previewroot.HideTaskBarEnable ? Visibility.Collapsed : Visibility.Visible;
                        break;
                }
                // These steps run only for a loaded window; WindowHelper.DoEvents is called on its
                // dispatcher before the maximize decision.
                if (IsLoaded)
                {
                    WindowHelper.DoEvents(Dispatcher);
                    if (DisplayMode == DisplayModeEnum.Running)
                    {
                        try
                        {
                            // In Running mode the config key decides maximizing: with the taskbar
                            // hidden the window covers the primary screen by hand, otherwise it
                            // restores its stored bounds and uses WindowState. A missing or
                            // non-boolean value makes bool.Parse throw, which is logged and leaves
                            // the window at its computed size.
                            if (bool.Parse(ConfigurationHelper.GetConfig("IsMaximizedWhenFrontendIndependently")))
                            {
                                if (IsHideTaskBar)
                                {
                                    OnMaxedShowWindowWithHideTaskBar();
                                }
                                else
                                {
                                    OffMaxedShowWindowWithHideTaskBar();
                                    WindowState = WindowState.Maximized;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogHelper.frontedLog.Error(e);
                        }
                    }

                }

                InvalidateVisual();
                return true;
            });
        }

        /// <summary>
        /// 引用的方法
        /// </summary>
        /// <returns></returns>
        public static object ParseXaml()
        {
            // Applies the same buffer choice and upgrade as InitDesignerSurface, but turns the
            // XAML into live objects with XamlReader.Load instead of loading it into a designer.
            var isSolution = DocumentManager.Instance().TempDesignerBuffer == null;
            try
            {
                var isSolutionV1 = DocumentManager.Instance().TempDesignerBuffer == null;

                Frontend.Base.UpgradeCore.XmlParser layoutUpgrader = new Frontend.Base.UpgradeCore.XmlParser();
                {
                    if (layoutUpgrader.Obsolete(isSolutionV1
                        ? DocumentManager.Instance().SolutionDesignerBuffer
                        : DocumentManager.Instance().TempDesignerBuffer))
                    {
                        string strerr;
                        XDocument m_NewXDocument = layoutUpgrader.UpgradeToXAML(isSolutionV1
                            ? DocumentManager.Instance().SolutionDesignerBuffer
                            : DocumentManager.Instance().TempDesignerBuffer, out strerr);
                        if (m_NewXDocument != null && string.IsNullOrEmpty(strerr))
                        {
                            using (MemoryStream Convert2MS = new MemoryStream())
                            {
                                m_NewXDocument.Save(Convert2MS);
                                var buffer = Convert2MS.ToArray();
                                if (isSolutionV1)
                                {
                                    DocumentManager.Instance().SolutionDesignerBuffer = new MemoryStream(buffer, 0,
                                        buffer.Length, writable: true, publiclyVisible: true);
                                }
                                else
                                {
                                    DocumentManager.Instance().TempDesignerBuffer = new MemoryStream(buffer, 0, buffer.Length,
                                        writable: true, publiclyVisible: true);
                                }
                            }
                        }
                    }
                }
                // The reader is disposed when the method returns, after XamlReader.Load has built
                // the object tree.
                using (XmlReader reader = XmlReader.Create(isSolution
                    ? DocumentManager.Instance().SolutionDesignerBuffer
                    : DocumentManager.Instance().TempDesignerBuffer))
                {
                    return System.Windows.Markup.XamlReader.Load(reader);
                }
            }
            catch (Exception e)
            {
                // Any failure, including the upgrade and parse, is logged and returns null; for
                // the solution buffer the user is also offered Init(true) on the document manager.
                LogHelper.frontedLog.Error(e);
                if (isSolution)
                {
                    if (DorderixMessageBox.Show("界面设计不兼容", "显示异常:界面设计版本不兼容!是否将界面初始化?", MessageButtons.OKCancel,
                        MessageIcons.Error) == VM.Controls.DialogResult.OK)
                    {
                        DocumentManager.Instance().Init(true);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 加载从vm发来的数据
        /// </summary>
        private void LoadTempDesignerBufferFromVM()
        {
            // While a conversion from the main interface is running, an info message without
            // buttons is shown before waiting on the helper's lock.
            if(SolutionFileHelper.GetInstance().IsConvertFromVMDoing)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("正在加载数据"), MessageIcons.Info,
                        MessageButtons.None, 1000);
            }
            // Entering and leaving the helper's lock at once makes this thread wait until any
            // current holder has released it, so the modified flag below is read only after that.
            lock (SolutionFileHelper.GetInstance()._Lock)
            {
                
            }
            // Nothing happens unless the main interface reported changes; on OK the helper saves
            // its designer buffer and the loaded flag is cleared before the Loaded handler calls
            // ReLoad.
            if (!SolutionFileHelper.GetInstance().IsModifyFromVM)
            {
                return;
            }
            if (DorderixMessageBox.Show("Lang_LogTips", "检测到修改:是否同步主界面修改?", MessageButtons.OKCancel,
                        MessageIcons.Questoin) == VM.Controls.DialogResult.OK)
            {
                SolutionFileHelper.GetInstance().SaveDesingerBuffer();
                DocumentManager.Instance().isSolutionDesignerBuffer_Loaded = false;
            }
        }

        internal FrontTabControl GetTabControl()
        {
            return designHost;
        }

        internal PropertyGridView GetPropertyGrid()
        {
            return propertyGrid;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }

        #region 保存
        public void Save(bool save2Solution, string path=null, bool isExcuteAction = true, bool save2Design = false)
        {
            try
            {
                // Returns without saving when no design is loaded, which is always the case
                // outside Editing.
                if (_mainDesignSurface == null || _mainDesignSurface.DesignContext == null)
                    return;
                // First-level sub tabs save themselves first, then the main surface is serialized
                // and stored as UTF-8 bytes in the temporary buffer.
                foreach (var subTab in designHost.Items.OfType<FrontTabItem>().Where(p => p.Depth == 1))
                {
                    subTab.Save(true);
                }
                var xaml = _mainDesignSurface.SaveDesignerToXamlCode(); //界面保存
                var buffer = Encoding.UTF8.GetBytes(xaml);
                MemoryStream seralMemory = new MemoryStream(buffer, 0, buffer.Length,
                    writable: true, publiclyVisible: true);
                DocumentManager.Instance().TempDesignerBuffer = seralMemory;//保存为临时buffer
                if (save2Design)
                {
                    // DesignerBuffer receives the same MemoryStream instance as
                    // TempDesignerBuffer, not a copy.
                    DocumentManager.Instance().DesignerBuffer = seralMemory;
                }
                // Without save2Solution only the temporary buffer, and DesignerBuffer when asked,
                // are updated.
                if (!save2Solution)
                    return;
                // The new solution stream wraps the same byte array rather than copying it; Length
                // bounds it so any unused capacity in the array is excluded.
                var designerBytes = DocumentManager.Instance().TempDesignerBuffer.GetBuffer();
                var length = DocumentManager.Instance().TempDesignerBuffer.Length;
                DocumentManager.Instance().SolutionDesignerBuffer = new MemoryStream(designerBytes, 0, (int)length,
                    writable: true, publiclyVisible: true);
                // Clearing the temporary buffer makes later loads read the solution buffer just
                // written.
                DocumentManager.Instance().TempDesignerBuffer = null;
                // The host save delegate runs with the given path only when isExcuteAction is
                // true; DoSave passes false so only the in-memory buffers change.
                if (_saveAction == null || !isExcuteAction)
                    return;
                _saveAction(path);
            }
            catch (Exception exception)
            {
                // A failure at any step is logged and reported, leaving the buffers as far as the
                // save got.
                LogHelper.frontedLog.Error(exception);
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_DsgnErr"),
                    string.Format("{0}! {1}", AppLocalizationService.GetLang("Lang_FileSaveFail"), exception.Message),
                    MessageIcons.Error, false);
            }
        }
        #endregion
        #region 操作
        private bool CloseHost(bool dosave)
        {
            // Prompting happens only when asked and the window is visible; on Cancel nothing is
            // closed and false tells the caller to stop.
            if (dosave && IsVisible && DoSave() == VM.Controls.DialogResult.Cancel)
                return false;
            // Teardown follows the current mode, so this must run before _displaymode changes, as
            // the DisplayMode setter does.
            if (DisplayMode == DisplayModeEnum.Editing)
                CloseDesigner();
            else
                CloseContent();
            return true;
        }

        private void CloseDesigner()
        {
            // The design root is disposed when it implements IDisposable.
            var disp = _mainDesignSurface.DesignContext?.RootItem.Component as IDisposable;
            if (disp != null)
                disp.Dispose();
            // Nested tabs are removed deepest first, and the outer loop repeats the pass until
            // only one tab is left before the main surface unloads.
            while (designHost != null && designHost.Items.Count > 1)
            {
                foreach (var item in designHost.Items.OfType<FrontTabItem>().Where(p => p.Depth > 0)
                    .OrderByDescending(p => p.Depth).ToArray())
                {
                    item.RemoveSelf(true);
                }
            }
            if (_mainDesignSurface != null)
            {
                _mainDesignSurface.UnloadDesigner();
            }
        }

        private void CloseContent()
        {
            // Does nothing when there is no content; otherwise disposable content is disposed and
            // detached, then dispatcher work is pumped through WindowHelper.DoEvents.
            if (ContentControl == null || ContentControl.Content == null)
                return;
            var disp = ContentControl.Content as IDisposable;
            if (disp != null)
                disp.Dispose();
            ContentControl.Content = null;
            WindowHelper.DoEvents(Dispatcher);
        }

        private void Login(bool needClose = true)
        {
            // User type 0 skips the login dialog; any other type must get true from the login
            // delegate or nothing happens.
            if (_userLogin == null)
                return;
            if (UserType != 0)
            {
                if (_userLogin() != true)
                {
                    return;
                }
            }
            // Only types 0, 1 and 2 open the main window; other codes do nothing after a
            // successful login.
            switch (UserType)
            {
                case 0:
                case 1:
                case 2:
                    _isOpenMainWindow = true;

                    _showMain();
                    if (needClose)
                    {
                        // With needClose the hide and close are queued from a worker task back
                        // onto the dispatcher, so they run after the current handler returns; the
                        // flag set above keeps OnClosing and OnClosed from prompting or ending the
                        // process.
                        Task.Run(() =>
                        {
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Visibility = Visibility.Hidden;
                                Close();
                                _isOpenMainWindow = false;
                            }));
                        });
                    }
                    break;
            }
        }


        #endregion

        #region 切换用户

        /// <summary>
        /// Host delegates assigned once in the constructor; each is null when no tool sources exist
        /// or the stored value has another type.
        /// </summary>
        private readonly Func<int> _getlogincode;
        private readonly Action _doClose;
        private readonly Func<List<SolutionFileInfo>> _getRecentSolution;
        /// <summary>
        /// Index 0 is invoked by OpenSol_OnClick, index 1 as Func&lt;string, bool&gt; by the
        /// recent-file items, and indexes 4 and 5 by the remote and local open handlers only when
        /// the array has exactly six entries.
        /// </summary>
        private readonly object[] _solutionActions;
        private readonly Action _hideMain;
        private readonly Func<string, int> _saveAction;
        private readonly Func<string, int> _saveRemoteAction;
        private readonly Func<string, int> _saveLocalAction;
        private readonly Action _showMain;
        private readonly Func<bool?> _userLogin;
        /// <summary>
        /// Set when a new solution finishes loading; DoSave uses it to pick its prompt text and
        /// clears it after asking.
        /// </summary>
        private bool _loadnew;

        private void ChangeUser()
        {
            // Without the login delegate the user type stays at its current value.
            if (_getlogincode == null)
                return;
            var code = _getlogincode();
            UserType = code;
            // UserType is notified explicitly, and IsOperatorEnabled is pushed to every control in
            // the current Root so they re-read it.
            OnPropertyChanged("UserType");
            NotifyPropertyChanged("IsOperatorEnabled");
            switch (code)
            {
                case 0:
                    this.UserName = string.Empty;
                    break;
                case 1:
                    this.UserName = AppLocalizationService.GetLang("Lang_Role_Admin");
                    break;
                case 2:
                    this.UserName = AppLocalizationService.GetLang("Lang_Role_Tech");
                    break;
                case 3:
                    this.UserName = AppLocalizationService.GetLang("Lang_Role_Operator");

                    // Code 3 goes through the DisplayMode setter, so it may prompt to save before
                    // switching to Running, and then hides the main window; codes outside 0 to 3
                    // leave UserName unchanged.
                    DisplayMode = DisplayModeEnum.Running;
                    _hideMain();
                    break;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Only a Root in ContentControl, as in Running or Preview, is walked; BaseControl and
            // Tab elements raise the named property and other elements are skipped.
            if (this.ContentControl.Content != null && this.ContentControl.Content is Root)
            {
                if ((this.ContentControl.Content as Root)?.Children != null)
                {
                    foreach (var element in (this.ContentControl.Content as Root)?.GetAllUIElementList())
                    {
                        var baseContorl = element as BaseControl;
                        if (baseContorl != null)
                        {
                            baseContorl.OnPropertyChanged(propertyName);
                            continue;
                        }
                        var tabControl = element as Tab;
                        tabControl?.OnPropertyChanged(propertyName);
                    }
                }
            }
        }
        #endregion

        #region CloseHandler
        private DialogResult DoSave(bool isShowCancelBtn = true)
        {
            // Outside Editing there is nothing to save, so OK is returned without prompting.
            if (DisplayMode != DisplayModeEnum.Editing)
                return VM.Controls.DialogResult.OK;
            // Save(false) refreshes the temporary buffer so NeedSave can compare the current
            // design; with no changes OK is returned without a prompt.
            Save(false);
            if (!DocumentManager.Instance().NeedSave())
                return VM.Controls.DialogResult.OK;

            // The message depends on _loadnew, which is cleared right after; isShowCancelBtn picks
            // a Yes/No button set when true and OK/Cancel when false.
            var result = DorderixMessageBox.Show("Lang_Notice", _loadnew ?  "当前设计与新方案不一致，是否将当前设计文档替换到新方案中？" : "Lang_IfDesignSave",
                isShowCancelBtn ? MessageButtons.YesNo : MessageButtons.OKCancel, MessageIcons.Info);
            _loadnew = false;
            switch (result)
            {
                // OK writes the design into the solution buffer without running the host save
                // delegate and marks the solution's designer as modified; No drops the temporary
                // buffer; every other result is returned as Cancel.
                case VM.Controls.DialogResult.OK:
                    Save(true, null, false);
                    SolutionFileHelper.GetInstance().IsSolutionDesignerModified = true;
                    return VM.Controls.DialogResult.OK;
                case VM.Controls.DialogResult.No:
                    ResetBuffer();
                    return VM.Controls.DialogResult.No;
                default:
                    return VM.Controls.DialogResult.Cancel;
            }
        }

        private DialogResult DoSave2Design()
        {
            // Same flow as DoSave, but compared with NeedSaveForDesigner, and OK refreshes both
            // the temporary buffer and DesignerBuffer instead of the solution buffer.
            if (DisplayMode != DisplayModeEnum.Editing)
                return VM.Controls.DialogResult.OK;
            Save(false);
            if (!DocumentManager.Instance().NeedSaveForDesigner())
                return VM.Controls.DialogResult.OK;

            var result = DorderixMessageBox.Show("Lang_Notice", "Lang_IfDesignSave2DesignBuffer", MessageButtons.YesNo,
                MessageIcons.Info);
            switch (result)
            {
                case VM.Controls.DialogResult.OK:
                    Save(false,null, true, true);
                    return VM.Controls.DialogResult.OK;
                case VM.Controls.DialogResult.No:
                    return VM.Controls.DialogResult.No;
                default:
                    return VM.Controls.DialogResult.Cancel;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Only the main editing window ends the process: preview windows and a window handing
            // over to the main window just close.
            if (DisplayMode == DisplayModeEnum.Editing && !ShowInPreview && !_isOpenMainWindow)
            {
                if (_doClose != null)
                    _doClose();
                Environment.Exit(0);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The prompt appears only for the main editing window when no hand-over is running;
            // user type 3 gets a different message and three buttons.
            if (DisplayMode == DisplayModeEnum.Editing && !_isOpenMainWindow && !_showInpreview)
            {
                string message = AppLocalizationService.GetLang("是否") + AppLocalizationService.GetLang("Open") +
                                 AppLocalizationService.GetLang("Lang_MainWindow") + "?";
                MessageButtons button = MessageButtons.YesNo;
                if (UserType == 3)
                {
                    message = AppLocalizationService.GetLang("Lang_Sure") + AppLocalizationService.GetLang("Off") + "?";
                    button = MessageButtons.YesNoCancel;
                }
                // Yes and No let closing continue, OK logs into the main window without scheduling
                // a second close, and any other result cancels closing with nothing below run.
                switch (DorderixMessageBox.Show(message, button, MessageIcons.Questoin))
                {
                    case VM.Controls.DialogResult.No:
                        break;
                    case VM.Controls.DialogResult.Yes:
                        break;
                    case VM.Controls.DialogResult.OK:
                        Login(false);
                        break;
                    default:
                        e.Cancel = true;
                        return;
                }
            }
            base.OnClosing(e);
            if (DisplayMode == DisplayModeEnum.Editing)
            {
                // The save result is ignored here, and the design root's DataContext is cleared so
                // it no longer refers to the solution.
                DoSave(false);
                var element = (_mainDesignSurface?.DesignContext?.RootItem.Component as FrameworkElement);
                if (element != null)
                {
                    if (element.DataContext != null)
                    {
                        element.DataContext = null;
                    }
                }
            }
            if (designHost != null)
                designHost.SelectionChanged -= DesignSurfaceChanged;
            if (_mainDesignSurface != null)
            {
                _mainDesignSurface.DesignerLoaded -= DesignerLoaded;
                _mainDesignSurface.DesignerUnLoading -= DesignerUnLoaded;
                _mainDesignSurface.ComponentsDeleting -= OnComponentsDeleting;
            }
            // A new delegate with the same target and method compares equal to the one attached in
            // the constructor, so these removals detach the originals.
            VmSolution.OnSolutionLoadBeginCallBack -= new ObjectEventHandler(this.VmSolution_OnSolutionLoadBeginCallBack);
            VmSolution.OnSolutionLoadProgressCallBack -=
                new ObjectEventHandler(this.VmSolution_OnSolutionLoadProgressCallBack);
            VmSolution.OnSolutionLoadEndCallBack -= new EndEventHandler(this.VmSolution_OnSolutionLoadEndCallBack);

            VmSolution.OnSolutionSaveBeginCallBack -= new ObjectEventHandler(this.VmSolution_OnSolutionSaveBeginCallBack);
            VmSolution.OnSolutionSaveEndCallBack -= new EndEventHandler(this.VmSolution_OnSolutionSaveEndCallBack);
            VmSolution.OnSolutionSaveProgressCallBack -=
                new ObjectEventHandler(this.VmSolution_OnSolutionSaveProgressCallBack);
            VmSolution.InstanceChanged -= new System.EventHandler(this.VmSolution_InstanceChanged);

            if (_codemanager != null)
                _codemanager.PropertyChanged -= OnLoinUserChanged;
            if (DisplayMode == DisplayModeEnum.Editing)
                CloseDesigner();
            else
            {
                CloseContent();
            }

            // Only the registered window clears the single-instance entry and the temporary
            // buffer; a preview window leaves both for its owner.
            var currentwindow = FrontendWindowInstanceHelper.GetWindow();
            if (currentwindow != null && Equals(currentwindow, this))
            {
                FrontendWindowInstanceHelper.Clear();
                DocumentManager.Instance().TempDesignerBuffer = null;
            }
            BindingOperations.ClearBinding(this, IsBusyProperty);
            // Storing the position is the last step of closing.
            SetFrontendWindowData();
        }
        #endregion

        #region Topbar

        #region TopMenu

        #region CodeCreate

        private void CreateCodeAsBtn_Click(object sender, RoutedEventArgs e)
        {
            // Pending design edits are stored first, then the mask properties are bound to the
            // builder, replacing any local values; those bindings stay after generation ends.
            DoSave(false);
            var code = new Coding.CodeCreateBuilder
            {
                Solution = Solution
            };
            SetBinding(IsShowProgressMaskProperty, new Binding("IsShowProgressMask") { Source = code });
            SetBinding(MaskMessageProperty, new Binding("ProgressMessage") { Source = code });
            code.FrontCreateCode(this);
        }
        #endregion

        #region New/Open
        private void PreViewBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Save(false) puts the current design into the temporary buffer, which the preview
            // window reads, so it shows unsaved edits.
            Save(false);
            FrontendWindow window = new FrontendWindow(true);
            window.Owner = this;
            // The mode is set before the window is shown; since it is not visible yet no save
            // prompt appears, and its Loaded handler builds the preview.
            window.DisplayMode = DisplayModeEnum.Preview;
            window.ShowInTaskbar = true;
            FrontendWindowInstanceHelper.StartPreview = true;
            // ShowDialog blocks until the preview closes, so StartPreview is true for exactly that
            // time.
            window.ShowDialog();
            FrontendWindowInstanceHelper.StartPreview = false;
        }

        private void EditBtn_OnClick(object sender, RoutedEventArgs e)
        {
            DisplayMode = DisplayModeEnum.Editing;
        }
        #endregion

        #region Exit
        private void ExitBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ExitEditMode();
        }

        public bool ExitEditMode()
        {
            // Returns false when the user cancels the save prompt, leaving the window open.
            if (!DoSaveAction())
                return false;
            Close();
            return true;
        }

        public bool DoSaveAction()
        {
            // A hidden window skips the prompt and counts as saved.
            if (IsVisible)
            {
                if (DoSave() == VM.Controls.DialogResult.Cancel)
                    return false;
            }
            return true;
        }
        #endregion

        #endregion

        #region Action

        private void DesignSurfaceChanged(object sender, RoutedEventArgs e)
        {
            // The property grid is cleared unless the current surface has a selection whose
            // primary item has a component.
            var ds = designHost.CurrentDesignSurface;
            if(ds == null || ds.DesignContext == null || ds.DesignContext.Services.Selection == null || ds.DesignContext.Services.Selection.PrimarySelection == null
                || ds.DesignContext.Services.Selection.PrimarySelection.Component == null)
            {
                propertyGrid.SelectedItems = null;
                return;
            }
            // Only a single selected item is shown in the grid; a multiple selection clears it.
            propertyGrid.SelectedItems = ds.DesignContext.Services.Selection.SelectionCount == 1 ? new List<DesignItem> { ds.DesignContext.Services.Selection.PrimarySelection } : null;
        }
        #endregion

        #region loginUser

        private readonly INotifyPropertyChanged _codemanager;

        private void OnLoinUserChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property change, or a missing login delegate, leaves the user unchanged.
            if (e.PropertyName != "LoginUser")
                return;
            if (_getlogincode == null)
                return;
            ChangeUser();
        }
        #endregion

        #region 工具箱/属性栏

        /// <summary>
        /// Set from the Root's HideTaskBarEnable in Running and Preview; while true, maximize,
        /// minimize and header double-click use the manual handling below.
        /// </summary>
        public bool IsHideTaskBar
        {
            get { return (bool) GetValue(IsHideTaskBarProperty); }
            set { SetValue(IsHideTaskBarProperty, value); }
        }


        /// <summary>
        /// True only while OnMaxedShowWindowWithHideTaskBar has made the window cover the primary
        /// screen.
        /// </summary>
        public bool IsMaxed
        {
            get { return (bool) GetValue(IsMaxedProperty); }
            set { SetValue(IsMaxedProperty, value); }
        }

        public static readonly DependencyProperty IsHideTaskBarProperty =
            DependencyProperty.Register("IsHideTaskBar", typeof(bool), typeof(FrontendWindow),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsMaxedProperty =
            DependencyProperty.Register("IsMaxed", typeof (bool), typeof (FrontendWindow), new PropertyMetadata(false));

        protected void WindowMaxBtn_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the taskbar is hidden.
            if (IsHideTaskBar)
            {
                SwitchMaxedShowWindowWithHideTaskBar();
            }
        }

        private void SwitchMaxedShowWindowWithHideTaskBar()
        {
            if (IsMaxed)
            {
                OffMaxedShowWindowWithHideTaskBar();
            }
            else
            {
                OnMaxedShowWindowWithHideTaskBar();
            }
        }

        private void OnMaxedShowWindowWithHideTaskBar()
        {
            // The current bounds go into normalPosition before the window takes the whole primary
            // screen and is locked against moving.
            normalPosition = new Rect(Left, Top, Width, Height);
            Left = 0;
            Top = 0;
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
            MoveAble = false;
            IsMaxed = true;
        }

        private void OffMaxedShowWindowWithHideTaskBar()
        {
            // A zero-size normalPosition, as before any manual maximize, keeps the current bounds.
            if (normalPosition.Width > 0 && normalPosition.Height > 0)
            {
                Left = normalPosition.Left;
                Top = normalPosition.Top;
                Width = normalPosition.Width;
                Height = normalPosition.Height;
            }
            // Moving is unlocked again only when the move-lock toggle is unchecked.
            if (windowMoveBtn.IsChecked == false)
            {
                MoveAble = true;
            }
            IsMaxed = false;
        }

        private Rect normalPosition;

        private void WindowMinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing here applies only while the taskbar is hidden.
            if (IsHideTaskBar)
            {
                WindowState = WindowState.Minimized;
            }
        }
        /// <summary>
        /// 标题双击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Header_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With the taskbar hidden the manual maximize is toggled; otherwise Normal and
            // Maximized swap only when the max button is visible, and the event is marked handled
            // in every case.
            if (IsHideTaskBar)
            {
                SwitchMaxedShowWindowWithHideTaskBar();
            }
            else
            {
                //如果禁止最大化
                if (MaxButtonVisibility != Visibility.Visible)
                    return;
                switch (WindowState)
                {
                    //普通-》最大化
                    case WindowState.Normal:
                        WindowState = WindowState.Maximized;
                        break;
                    //最大化-》普通
                    case WindowState.Maximized:
                        WindowState = WindowState.Normal;
                        break;
                }
            }
            e.Handled = true;
        }

        #endregion

        #region 获取和保存设计数据
        private void GetFrontendWindowData()
        {
            //最大化时，不起用获取数据的方式移动屏幕位置
            if (IsHideTaskBar && IsMaxed)
            {
                // A manually maximized window keeps its full-screen bounds instead of a stored
                // position.
                return;
            }

            //设置窗口出现的位置
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            //dat文件不存在时，窗口居中显示在当前屏幕
            string fileName = System.Windows.Forms.Application.StartupPath + _partialFilePath;
            // From here the window is placed by hand, so WindowStartupLocation must be Manual.
            FileStream fs = null;
            try
            {
                // Without a data file the window is centred on its screen: the working area is
                // scaled by 96/dpi, e.g. 1920 pixels at 144 dpi give 1280, and an 800 wide window
                // at WorkingArea.Left 0 gets Left (1280 - 800) / 2 = 240.
                if (!File.Exists(fileName))
                {
                    //目的：获取按像素显示的缩放比
                    float dpiX = 96;
                    float dpiY = 96;
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    {
                        dpiX = graphics.DpiX;
                        dpiY = graphics.DpiY;
                    }

                    double Left;
                    double Top;
                    WpfScreen screen = WpfScreen.GetScreenFrom(this);
                    Left = (screen.WorkingArea.Width * 96 / dpiX - ActualWidth) / 2 + screen.WorkingArea.Left;
                    Top = (screen.WorkingArea.Height * 96 / dpiY - ActualHeight) / 2 + screen.WorkingArea.Top;
                    this.Left = Left;
                    this.Top = Top;
                    return;
                }

                // The file holds two doubles, Left then Top, as SetFrontendWindowData writes them;
                // a shorter file makes ReadDouble throw, which is logged and leaves the position
                // unchanged.
                fs = new FileStream(fileName, FileMode.Open);
                FrontendWindowData obj;
                using (BinaryReader reader = new BinaryReader(fs, Encoding.UTF8, true))
                {
                    obj = new FrontendWindowData
                    {
                        Left = reader.ReadDouble(),
                        Top = reader.ReadDouble()
                    };
                }

                // The stored point is used only if it is non-negative and inside the primary work
                // area's size; otherwise the current Left and Top stay.
                if (obj.Left < SystemParameters.WorkArea.Width &&
                    obj.Top < SystemParameters.WorkArea.Height &&
                    obj.Left >= 0 && obj.Top >= 0)
                {
                    //恢复窗体的位置
                    this.Left = obj.Left;
                    this.Top = obj.Top;
                }

                
            }
            catch (Exception exception)
            {
                LogHelper.frontedLog.Error(exception);
            }
            finally
            {
                if (fs != null)
                    fs.Dispose();
            }

        }

        private void SetFrontendWindowData()
        {
                // Nothing is written for a manually maximized window in Editing; otherwise
                // FileMode.Create replaces the file with the current Left and Top, and a write
                // failure is only logged.
                if (!(DisplayMode == DisplayModeEnum.Editing && IsHideTaskBar && IsMaxed))
                {
                    double Left = this.Left;
                    double Top = this.Top;
                    string fileName = System.Windows.Forms.Application.StartupPath + _partialFilePath;
                    FileStream fs = null;
                    try
                    {
                        fs = new FileStream(fileName, FileMode.Create);
                        FrontendWindowData obj = new FrontendWindowData()
                        {
                            Left = Left,
                            Top = Top
                        };
                        using (BinaryWriter writer = new BinaryWriter(fs, Encoding.UTF8, true))
                        {
                            writer.Write(obj.Left);
                            writer.Write(obj.Top);
                        }
                    }

                    catch (Exception exception)
                    {
                        LogHelper.frontedLog.Error(exception);

                    }

                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                            fs.Dispose();
                        }
                    }
                }
        }

        /// <summary>
        /// The reads and writes here store the two doubles by hand and do not depend on the
        /// Serializable attribute.
        /// </summary>
        [Serializable]
        public class FrontendWindowData
        {
            public double Left { get; set; }
            public double Top { get; set; }
        }

        private class MulitBoolOrConvert : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // A null array, a count other than two, or a non-bool value gives false, so unset
                // bindings read as not busy.
                if (values == null)
                    return false;
                if (values.Length != 2)
                    return false;
                if (!(values[0] is bool) || !(values[1] is bool))
                    return false;
                return (bool) values[0] || (bool) values[1];
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // The IsBusy binding is OneWay, so nothing converts back.
                throw new NotSupportedException();
            }
        }
        #endregion

        private void TopWindowBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TopWindowBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Topmost changes through a queued dispatcher call, after the toggle's Checked event
            // has finished.
            Dispatcher.BeginInvoke(new Action(() => { Topmost = true; }));
        }

        private void TopWindowBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => { Topmost = false; }));
        }

        #region 默认路径
        
        /// <summary>
        /// Reads Root/OpenDialogPath/&lt;key&gt; from CFGPath; a missing file or element, a
        /// duplicate (SingleOrDefault throws and the exception is caught) or a folder that no
        /// longer exists gives null.
        /// </summary>
        private string GetInitPath(string strkey)
        {
            string path = null;
            try
            {
                if (!File.Exists(CFGPath))
                    return null;
                var doc = XDocument.Load(CFGPath);
                if (doc == null)
                    return null;
                var xml = doc.Root.Elements().SingleOrDefault(p => p.Name == "OpenDialogPath");
                if (xml == null)
                    return null;
                xml = xml.Elements().SingleOrDefault(p => p.Name == strkey);
                if (xml == null)
                    return null;
                path = xml.Value;
                if (!Directory.Exists(path))
                    return null;
                return path;
            }
            catch (Exception exception)
            {
                LogHelper.frontedLog.Error(exception);
                return null;
            }
        }

        /// <summary>
        /// Stores the folder of an existing file under the given key; a file not yet on disk, or a
        /// key element absent from the config, leaves the file untouched.
        /// </summary>
        private void SaveInitPath(string strkey, string path)
        {
            if (string.IsNullOrEmpty(strkey))
                return;
            if (string.IsNullOrEmpty(path))
                return;
            if (!File.Exists(path))
                return;
            try
            {
                var parent = Path.GetDirectoryName(path);
                if (parent == null)
                    return;
                if (!File.Exists(CFGPath))
                    return;
                var doc = XDocument.Load(CFGPath);
                if (doc == null)
                    return;
                var xml = doc.Root.Elements().SingleOrDefault(p => p.Name == "OpenDialogPath");
                if (xml == null)
                    return;
                xml = xml.Elements().SingleOrDefault(p => p.Name == strkey);
                if (xml == null)
                    return;
                xml.Value = parent;
                ConfigurationHelper.SaveConfig(doc);
            }
            catch (Exception exception)
            {
                LogHelper.frontedLog.Error(exception);
            }
        }
        #endregion

        #region PropertyGrid

        public ToolBox GeToolBox()
        {
            return toolBox;
        }

        private void InitPropertyGrid()
        {
            // Removing before adding keeps a single subscription even if this runs more than once.
            propertyGrid.PropertyValidateTipTrans -= PropertyGrid_PropertyValidateTipTrans;
            propertyGrid.PropertyValidateTipTrans += PropertyGrid_PropertyValidateTipTrans;
        }

        private void PropertyGrid_PropertyValidateTipTrans(object sender, EventArgs e)
        {
            DorderixMessageBox.Show("Lang_ParamErr", "Lang_FrontFmtError", MessageIcons.Info, true);
        }

        private void PropertyValueChanged(object sender, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            // Applies a WinForms grid change to the primary selection's design property with the
            // same name, returning when the descriptor, the selection or the property is missing.
            if (e.ChangedItem.PropertyDescriptor == null)
                return;
            if (designHost.CurrentDesignSurface.DesignContext.Services.Selection.PrimarySelection == null)
                return;
            var prop = designHost.CurrentDesignSurface?.DesignContext.Services.Selection.PrimarySelection.Properties
                .GetProperty(e.ChangedItem.PropertyDescriptor.Name);
            if (prop == null)
                return;
            var value = e.ChangedItem.Value;
            //先修改字符串
            if (e.OldValue != null && prop.TextValue == null)
                prop.CreatePropertyValue(e.OldValue);
            prop.SetValue(value);
        }

        #endregion

        #region 顶栏

        public void PerformAction(ICommand command)
        {
            // Focus moves to the designer first because RoutedCommand.Execute without a target
            // acts on the element with keyboard focus.
            designHost.FocusDesigner();
            if (command != null)
                command.Execute(null);
        }

        private void WindowMoveBtn_Checked(object sender, RoutedEventArgs e)
        {
            // A checked toggle locks the window in place and unchecking unlocks it.
            MoveAble = false;
        }

        private void WindowMoveBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            MoveAble = true;
        }

        private void TitleMenu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
        }

        private void IconMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The recent list is rebuilt each time the submenu opens; old items have their click
            // handler detached before removal.
            if (_getRecentSolution == null)
            {
                return;
            }

            var menuItem = subSol;
            if (menuItem == null)
                return;
            var rseList = _getRecentSolution().ToList(); // 最近解决方案的文件列表

            while (menuItem.Items.Count > 0)
            {
                IconMenuItem oldItem = menuItem.Items[0] as IconMenuItem;
                if (oldItem != null)
                {
                    oldItem.Click -= item_OnClick;
                }
                menuItem.Items.RemoveAt(0);
            }
            foreach (var rse in rseList)
            {
                // The full path goes into Tag for opening and into ToolTip, while the header shows
                // the shortened file name.
                var item = new IconMenuItem()
                {
                    Tag = rse.FilePath,
                    ToolTip = rse.FilePath,
                    Header = ShortString(rse.FileName)
                };
                item.Click += item_OnClick;
                menuItem.Items.Add(item);
            }
        }

        /// <summary>
        /// Drops one character at a time and appends "..." until the measured width is at most 156
        /// at size 16; a name that already fits is returned unchanged, and an empty one gives an
        /// empty string.
        /// </summary>
        private string ShortString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            MeasureText measure = new MeasureText(input, 16, "Microsoft YaHei");
            var len = input.Length;
            while (measure.Width > 156)
            {
                len--;
                measure = new MeasureText(input.Substring(0, len) + "...", 16, "Microsoft YaHei");
            }
            if (len != input.Length)
                return input.Substring(0, len) + "...";
            else
                return input;
        }

        private void item_OnClick(object sender, RoutedEventArgs e)
        {
            // At least three actions must exist; index 1 is used as Func<string, bool> with the
            // item's path, and its result is ignored.
            if (_solutionActions == null || _solutionActions.Count() < 3)
                return;
            var button = sender as IconMenuItem;
            if (button == null)
                return;
            var action = _solutionActions[1] as Func<string, bool>;
            if (action == null)
                return;
            action(button.Tag.ToString());
        }

        private void User_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is cleared through the toggle, whose Unchecked handler resets the property.
            if (Topmost)
                topWindowBtn.IsChecked = false;
        }

        private void Login_OnClick(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void SolPath_OnClick(object sender, RoutedEventArgs e)
        {
            // Remote mode and an unsaved solution do nothing.
            if (VM.Utility.SingleInstance.RemoteOperate.IsRemoteMode)
            {
                return;
            }
            if (string.IsNullOrEmpty(SolutionPath))//如果当前为NOSAVE状态
            {
                return;
            }
            //检查专案路径存不存在
            if (!System.IO.Directory.Exists(VmSolution.Instance.SolutionPath.Replace("\\" + SolutionPath + "." + AppFileExtension.Solution, "")))
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("方案路径不存在!"), MessageIcons.Error, false);
                return;
            }
            //检查专案存不存在
            if (!System.IO.File.Exists(VmSolution.Instance.SolutionPath))
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("方案不存在!"), MessageIcons.Error, false);
                return;
            }
            String argument = "\"" + VmSolution.Instance.SolutionPath + "\"";
            System.Diagnostics.Process.Start("Explorer", "/select," + argument);
        }

        private void OpenSol_OnClick(object sender, RoutedEventArgs e)
        {
            // Index 0 is cast straight to Action.
            if (_solutionActions == null)
                return;
            ((Action) _solutionActions[0])();
        }

        private void OpenSolRemote_OnClick(object sender, RoutedEventArgs e)
        {
            // The remote and local open actions exist only when the array has exactly six entries.
            if (_solutionActions == null || _solutionActions.Count() != 6)
                return;
            ((Action)_solutionActions[4])();
        }
        private void OpenSolLocal_OnClick(object sender, RoutedEventArgs e)
        {
            if (_solutionActions == null || _solutionActions.Count() != 6)
                return;
            ((Action)_solutionActions[5])();
        }

        private void SaveSolution_Click(object sender, RoutedEventArgs e)
        {
            if (_saveAction == null)
                return;
            // A null path is passed to the host save delegate, as with the remote and local
            // variants below.
            _saveAction(null);
        }

        private void SaveSolutionRemote_Click(object sender, RoutedEventArgs e)
        {
            if (_saveRemoteAction == null)
                return;
            _saveRemoteAction(null);
        }

        private void SaveSolutionLocal_Click(object sender, RoutedEventArgs e)
        {
            if (_saveLocalAction == null)
                return;
            _saveLocalAction(null);
        }

        private void Solset_OnClick(object sender, RoutedEventArgs e)
        {
            if (_solutionManager == null)
                return;
            // Topmost is cleared through the toggle before the host's solution manager runs.
            if (Topmost)
                topWindowBtn.IsChecked = false;
            _solutionManager();
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenBtn_OnClick(object sender, RoutedEventArgs e)
        {
            using (var ofd = new System.Windows.Forms.OpenFileDialog())
            {
                ofd.Title = AppLocalizationService.GetLang("打开设计");
                ofd.Filter = string.Format("{0}.vmd|*.vmd", AppLocalizationService.GetLang("设计文件"));
                // The dialog starts in the folder last stored under "OpenSol" when that folder
                // still exists.
                var path = GetInitPath("OpenSol");
                if (path != null)
                    ofd.InitialDirectory = path;
                if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                var filename = ofd.FileName;
                if (!File.Exists(filename))
                {
                    DorderixMessageBox.Show("Lang_OpenFileErr", "Lang_FileNotEixt", MessageIcons.Error,
                        true);
                    return;
                }
                SaveInitPath("OpenSol", filename);
                // DoSave2Design may store the current design in DesignerBuffer first; Cancel stops
                // before the file is read.
                if (DoSave2Design() == VM.Controls.DialogResult.Cancel)
                    return;
                // The file text becomes the UTF-8 temporary buffer, so the reload below shows it;
                // the host closes without a save prompt because the prompt already ran.
                string fileStr = File.ReadAllText(filename);
                byte[] buffer = Encoding.UTF8.GetBytes(fileStr);
                DocumentManager.Instance().TempDesignerBuffer = new MemoryStream(buffer, 0, buffer.Length,
                    writable: true, publiclyVisible: true);
                //打开新的
                CloseHost(false);
                ReLoad();
            }
        }

        private void SaveAsBtn_Click(object sender, RoutedEventArgs e)
        {
            FileStream fs = null;
            try
            {
                using (var sfd = new System.Windows.Forms.SaveFileDialog())
                {
                    sfd.Title = AppLocalizationService.GetLang("Lang_DesignSave");
                    sfd.OverwritePrompt = true;
                    sfd.Filter = string.Format("{0}.vmd|*.vmd", AppLocalizationService.GetLang("设计文件"));
                    var path = GetInitPath("OpenSol");
                    if (path != null)
                        sfd.InitialDirectory = path;
                    if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;
                    // Names longer than 260 characters are ignored without a message.
                    if (string.IsNullOrEmpty(sfd.FileName) || sfd.FileName.Length > 260)
                    {
                        return;
                    }

                    SaveInitPath("OpenSol", sfd.FileName);
                    using (fs = new FileStream(sfd.FileName, FileMode.OpenOrCreate))
                    {
                        // OpenOrCreate keeps an existing file's bytes, so the length is cut to
                        // zero before writing.
                        fs.SetLength(0);
                        // Refreshes the temporary buffer and DesignerBuffer from the designer;
                        // only the first Length bytes of the underlying array are written.
                        Save(false, null, true, true);
                        //保存窗口设计文件到使用的文件路径
                        var length = DocumentManager.Instance().TempDesignerBuffer.Length;
                        byte[] buffer = DocumentManager.Instance().TempDesignerBuffer.GetBuffer();
                        fs.Write(buffer, 0, (int)length);
                        fs.Flush(true);
                        fs.Seek(0, SeekOrigin.Begin);
                    }
                    // The using block has already disposed the stream, so clearing the reference
                    // stops finally from disposing it again.
                    fs = null;
                }
                DorderixMessageBox.Show("Lang_DesignSave", "Lang_DesignSaveOK", MessageIcons.Success, true);
                return;
            }
            catch (Exception exception)
            {
                LogHelper.frontedLog.Error(exception);
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_DesignSave"),
                    string.Format("{0} {1}", AppLocalizationService.GetLang("Savefailed"), exception.Message),
                    MessageIcons.Error, false);
                return;
            }
            finally
            {
                if (fs != null)
                    fs.Dispose();
            }
        }

        private void SetTopBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Each arrangement button runs its designer command on the focused design surface
            // through PerformAction.
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.BringToFrontCommand);
        }

        private void SetFrontBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.ForwardCommand);
        }

        private void SetBottomBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.SendToBackCommand);
        }

        private void SetBackBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.BackwardCommand);
        }

        private void AlignLeftBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.AlignLeftCommand);
        }

        private void AlignCentertBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.AlignCenterCommand);
        }

        private void AlignRightBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.AlignRightCommand);
        }

        private void AlignUptBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.AlignTopCommand);
        }

        private void AlignVCentertBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.AlignMiddleCommand);
        }

        private void AlignDowntBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.AlignBottomCommand);
        }

        private void HCenter_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.HorizSpaceMakeEqual);
        }

        private void VCenter_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ICSharpCode.WpfDesign.Designer.Commands.VertSpaceMakeEqual);
        }

        private void UndoBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Undo, Redo and Delete use the standard application commands, which the designer
            // handles once it has focus.
            PerformAction(ApplicationCommands.Undo);
        }

        private void RedoBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ApplicationCommands.Redo);
        }

        private void DeleteBtn_OnClick(object sender, RoutedEventArgs e)
        {
            PerformAction(ApplicationCommands.Delete);
        }

        #endregion

        #endregion
    }
}
