/*
 * A custom title bar that minimises, maximises, restores and closes the window set in WindowOwner,
 * which must be assigned before any of these handlers runs. Closing first asks
 * TitleMenueItemData.GWClose. Separately, a save event raised through EventHelper shows a success
 * message and then closes the window through the UI dispatcher.
 */
using GateWayCommonLib;
using VeldeDor.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// TitleBar.xaml 的交互逻辑
    /// </summary>
    public partial class TitleBar : UserControl
    {
        public BaseWindow WindowOwner { set; get; }

        //构造函数
        public TitleBar()
        {
            InitializeComponent();
            // A save made on closing reports here when it has finished.
            EventHelper.MainWindowEvent += SaveExecute;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 最小化程序窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMinimizeClick(object sender, RoutedEventArgs e)
        {
            // The minimise button toggles, so pressing it on a minimised window restores it to
            // Normal.
            WindowOwner.WindowState = WindowOwner.WindowState == WindowState.Minimized ? WindowState.Normal : WindowState.Minimized;
        }

        /// <summary>
        /// 最大化程序窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMaxmizeClick(object sender, RoutedEventArgs e)
        {
            SetWindowState();
        }

        /// <summary>
        /// 关闭程序窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            bool isExit = false;
            // The window closes only when GWClose returns true and leaves isExit false. With
            // isExit true it stays open here, and a false result from GWClose cancels the close.
            if (TitleMenueItemData.Instance.GWClose(ref isExit))
            {
                if (isExit)
                {
                    return;
                }
                Close();
            }
        }

        private void Close()
        {
            WindowOwner.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on the bar toggles between Maximized and Normal, just like the
            // maximise button.
            if (e.ClickCount == 2)
            {
                SetWindowState();
            }
        }

        /// <summary>
        /// 切换窗口的状态
        /// </summary>
        private void SetWindowState()
        {
            WindowOwner.WindowState = WindowOwner.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void SaveExecute(int nEventType, object eventParam)
        {
            // Every other MainWindowEvent id is ignored.
            if (nEventType != (int)EventHelper.MainWindowEventId.MainWindowEvent_Save)
                return;
            if ((int)EventHelper.MainWindowEventId.MainWindowEvent_Save == nEventType)
            {
                DorderixMessageBox.Show("保存成功！", MessageButtons.Normal, MessageIcons.Ok);

                // The close goes through CurrentUIHelper's dispatcher with Invoke, so it runs on
                // that dispatcher's thread while this handler waits for it.
                CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() =>
                {
                    Close();
                }));
            }
        }
    }
}
