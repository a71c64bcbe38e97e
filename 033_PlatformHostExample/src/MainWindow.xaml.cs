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
using LanvoTo.Controls;
using LanvoTo.ImageView;
using VisionMaster.ParamTab;
using VM.Core;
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

        public MainWindow()
        {
            InitializeComponent();
            // The parameter items log their changes through the log bridge the platform hands in.
            NameValueItem.logManager = LogUIBridge.GetInstance();
            globalTools.ItemsSource = (IEnumerable)globalToolData.DecorateSource;
            globalToolData.Init();
            globalToolData.FunctionExecuteEvent += GlobalTool_Execute;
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
            };
            new Window { Title = dialog.FileName, Content = view, Width = 800, Height = 600 }.Show();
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
                editor.GetShellParamer();
                editor.Show();
            }
            else if (function == "EditFrontendUI")
            {
                new FrontendUI.WPF.FrontendWindow().Show();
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
