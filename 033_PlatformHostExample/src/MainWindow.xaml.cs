using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Apps.PcUI;
using Apps.XmlParser.ParamTab;
using Apps.XmlUI;
using Apps.XmlUI.ParamTab;
using Frontend.Base;
using FrontendUI.WPF;
using FrontendUI.WPF.Helper;
using LanvoTo.Controls;
using LanvoTo.ImageView;
using Mvvm.Commands;
using VisionMaster.ParamTab;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.Data;

namespace PlatformHostExample
{
    /// <summary>
    /// Each handler makes the hosted part's start the way the platform does, and nothing more.
    /// </summary>
    public partial class MainWindow : Window
    {
        // A module of the solution as the platform makes one: its parameter tabs come from
        // Module\ExampleModule\ExampleModuleAlgorithmTab.xml in the program folder.
        private readonly VmModule module = new VmModule
        {
            ID = 1,
            Name = "ExampleModule1",
            ModuleTypeName = "ExampleModule",
            ModuleDir = AppDomain.CurrentDomain.BaseDirectory + "Module\\ExampleModule",
        };

        private readonly VmGlobalToolData globalToolData = new VmGlobalToolData();

        /// <summary>The example's request to run the global script once (the platform's own number is not known here).</summary>
        private const int RunGlobalScriptCommand = 4025;

        /// <summary>Set once this window has closed; WPF then closes the designer too.</summary>
        private bool closed;

        public MainWindow()
        {
            InitializeComponent();
            Closed += (s, e) => closed = true;
            // The parameter items log their changes through the log bridge the platform hands in.
            NameValueItem.logManager = LogUIBridge.GetInstance();
            globalTools.ItemsSource = (IEnumerable)globalToolData.DecorateSource;
            globalToolData.Init();
            globalToolData.FunctionExecuteEvent += GlobalTool_Execute;
            ServerManager.Instance.ToolFunctionSources.Add(DesignerTools());
        }

        /// <summary>
        /// The functions the platform hands the designer (FrontendWindow reads each by name). This
        /// window stands for the platform's main window; the saves go to the solution, which answers
        /// its refusal's code; nobody is signed in (VM.User); the platform's user manager, solution
        /// manager and open-solution windows are not rebuilt, so they do nothing.
        /// </summary>
        private ToolFunctionSourceModle DesignerTools()
        {
            Action none = () => { };
            // Once this window has closed, the designer's close (which asks to show it) finds nothing to act on.
            Func<Action, Action> onWindow = act => () => { if (!closed) act(); };
            Func<string, int> save = path =>
            {
                try
                {
                    VmSolution.Save();
                    return 0;
                }
                catch (VmException ex)
                {
                    return ex.errorCode;
                }
            };
            var functions = new Dictionary<string, object>
            {
                ["usermanagercommand"] = new DelegateCommand(none),
                ["userlogincommand"] = new Func<bool?>(() => false),
                ["codemanager"] = VM.User.CodeManager.Instance,
                ["doclose"] = onWindow(Close),
                ["getrecentlysolution"] = new Func<List<SolutionFileInfo>>(() => new List<SolutionFileInfo>()),
                ["solutionActions"] = new object[] { none, new Func<string, bool>(path => false), null, null, none, none },
                ["solutionManager"] = none,
                ["getloginuser"] = new Func<int>(() => 0),
                ["hidewindow"] = onWindow(Hide),
                ["showwindow"] = onWindow(Show),
                ["savesolution"] = save,
                ["saveremotesolution"] = save,
                ["savelocalsolution"] = save,
            };
            var tool = new ToolFunctionSourceModle { strPubAddress = "tool" };
            foreach (var function in functions)
                tool.FunctionInfos.Add(new HostFunction(function.Key, function.Value));
            return tool;
        }

        private void ParamTabs_Click(object sender, RoutedEventArgs e)
        {
            new ParamsTabControl { DataContext = module.Params.GetParamRoot() }.Show();
        }

        private void Log_Click(object sender, RoutedEventArgs e)
        {
            new UILogManager(true).Show();
        }

        private void RunParams_Click(object sender, RoutedEventArgs e)
        {
            new RunParamsSelectWindow(new List<RunParamsBaseNode>(), new RunParamsSelectData { DecorateSource = module }).ShowDialog();
        }

        private void ImageView_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.bmp;*.png;*.jpg;*.jpeg;*.tif;*.tiff" };
            if (dialog.ShowDialog() != true)
                return;
            var view = new DorderixImageView
            {
                Source = new BitmapImage(new Uri(dialog.FileName)),
                RoiList = new ModuleResultViewData().ROIItemsData,
                // A drawn ROI is one the user may delete and copy, as a module's ROI list (Mul) makes it.
                OnGetExtendROIParam = (s, type) => Tagged(type switch
                {
                    RoiUIType.Rect => new DorderixCoverRoiParameter(),
                    RoiUIType.Circle => new DorderixCoverCircleRoiParameter(),
                    RoiUIType.Polygon => new DorderixPolygonRoiParameter(),
                    RoiUIType.DorderixXY => new DorderixXYParameter(),
                    _ => null,
                }),
            };
            // The ROI type the next press on the image draws.
            var draw = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var (name, type) in new[] { ("Rectangle", RoiUIType.Rect), ("Circle", RoiUIType.Circle), ("Polygon", RoiUIType.Polygon), ("Frame", RoiUIType.DorderixXY) })
            {
                var button = new Button { Content = name, Margin = new Thickness(2) };
                button.Click += (s, args) => view.DrawRoiUIType = type;
                draw.Children.Add(button);
            }
            DockPanel.SetDock(draw, Dock.Top);
            new Window { Title = dialog.FileName, Content = new DockPanel { Children = { draw, view } }, Width = 800, Height = 600 }.Show();
        }

        private static RoiParameter Tagged(RoiParameter roi)
        {
            if (roi != null)
                roi.Tag = CustomROITypeUIEnum.Mul;
            return roi;
        }

        private void ToolBox_Click(object sender, RoutedEventArgs e)
        {
            var tools = new ListBox { ItemsSource = (IEnumerable)ToolBoxData.Instance.ToolSource, DisplayMemberPath = "Name" };
            new Window { Title = "Tool box", Content = tools, Width = 300, Height = 500 }.Show();
        }

        private void GlobalTool_Execute(string function)
        {
            if (function == "GlobalScriptSet")
            {
                var editor = new GlobalScriptUI.MainWindow();
                editor.ExcuteEvent += RunGlobalScript;
                editor.GetShellParamer();
                editor.Show();
            }
            else if (function == "EditFrontendUI")
            {
                // One designer per process: a second click brings the open one forward.
                var designer = FrontendWindowInstanceHelper.GetWindow() ?? new FrontendWindow();
                designer.Show();
                designer.Activate();
            }
        }

        /// <summary>
        /// The script editor's Execute: the platform runs the global script module once. The request
        /// goes to the platform SDK, which with no platform refuses it; the refusal is shown.
        /// </summary>
        private void RunGlobalScript()
        {
            try
            {
                ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalSetParams("{\"head\":{\"command\":" + RunGlobalScriptCommand + ",\"type\":\"request\"}}");
            }
            catch (VmException ex)
            {
                ex.ShowVmExceptionMessage();
            }
        }

        private void Encryption_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Encryption();
            dialog.ShowDialog();
            MessageBox.Show(this, string.IsNullOrEmpty(dialog.AccessAdministatorCode) ? "Cancelled" : "Password set", "Encryption");
        }

        private void Decryption_Click(object sender, RoutedEventArgs e)
        {
            new Decryption { SolutionPath = "" }.ShowDialog();
        }

        private void FullScreen_Click(object sender, RoutedEventArgs e)
        {
            FullScreen.Instance.SetChild(new TextBlock { Text = "Escape or a double click hides the full screen." });
            FullScreen.Instance.ShowDialog();
        }
    }
}
