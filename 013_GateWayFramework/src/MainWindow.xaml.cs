using Apps.Log;
using VeldeDor.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace GateWayFramework
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        public MainWindowData CurMainWidowData;

        public MainWindow()
        {
            // Sets the default culture for threads created after this point, so number and date
            // formatting on them follows en-US; the current thread keeps its own culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US");
            CurMainWidowData = MainWindowData.GetInstance();
           
            // The DataContext is set before InitializeComponent so bindings resolve against the
            // shared data as soon as the XAML is built.
            this.DataContext = CurMainWidowData;
            InitializeComponent();

            m_TitleMy.WindowOwner = this;
            SetWindowSize();
            // 初始化资源: starts the gateway SDK at the address the settings name (App.config), as a
            // hosting program does; a failed start is reported and the window still opens.
            GateWayParams gateWayParams = new GateWayParams { SdkIP = ConfigurationHelper.GetConfig("SdkIP") ?? "127.0.0.1" };
            int.TryParse(ConfigurationHelper.GetConfig("SdkPort"), out gateWayParams.SdkPort);
            int.TryParse(ConfigurationHelper.GetConfig("ThirdOwnr"), out gateWayParams.ThirdOwnr);
            int.TryParse(ConfigurationHelper.GetConfig("RemoteMode"), out gateWayParams.RemoteMode);
            try
            {
                mainArea.InitSource(gateWayParams);
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error("InitSource failed," + ex.ToString());
                DorderixMessageBox.Show("Gateway SDK: " + ex.Message, MessageButtons.Normal, MessageIcons.Error);
            }
            // The language last chosen in the menu (saved as LangSet), at first the one MenuItems.xml names.
            mainArea.UpdateLanguage(ConfigurationHelper.GetConfig("LangSet") ?? mainArea.GetLangType());
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SysParamLoad()
        {
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsaved work is offered for saving as the title bar's close does (whose GWClose leaves
            // nothing unsaved); cancelling keeps the window open.
            bool isCancel = false;
            if (TitleMenueItemData.Instance.NeedSave() && !TitleMenueItemData.Instance.GWClose(ref isCancel))
            {
                e.Cancel = true;
                return;
            }
            // Only MainWindowData is disposed; any other DataContext type is left alone, and a
            // null one is skipped.
            if (DataContext != null)
            {
                MainWindowData context;
                if ((context = this.DataContext as MainWindowData) != null)
                    context.Dispose();
            }
        }

        /// <summary>
        /// 方案保存完成后关闭软件的方法
        /// </summary>
        /// <param name="IsSuccess"></param>
        private void SolutionSaved(bool IsSuccess)
        {
            if(!IsSuccess)
            {
                // A failed save is reported, but the window still proceeds to shut down.
                System.Windows.MessageBox.Show("Save Solution Failed");
            }

            // 将主窗体关闭
            ShutDown();

        }

        internal void ShutDown()
        { 
            
        }

        private void SetWindowSize()
        {
        }
    }
}
