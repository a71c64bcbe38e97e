/*
 * Communication view whose code-behind handles mouse-wheel scrolling of scrViewDevList and keeps
 * the received-data box scrolled to its end. The wheel handler moves the list by half the wheel
 * delta, clamped to its scrollable range. It marks the event handled only when the offset actually
 * changes. The click and send-text handlers have empty bodies, so those actions do nothing here.
 */
using GateWay.Control;
using VeldeDor.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Apps.Log;

namespace GateWayFramework
{
    /// <summary>
    /// CommunicateMainUI.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicateMainUI : UserControl
    {
        public CommunicateMainUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preview handler, so it runs before nested controls see the wheel. Unlike the device
        /// dialog, it does no ComboBox check.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = scrViewDevList;
            if (scrollViewer == null)
            {
                return;
            }
            // Integer division before Abs; a delta of -120 gives a 60-pixel step downward.
            double scrollOffset = Math.Abs(e.Delta / 2);
            double offsetVal = 0;
            if (e.Delta > 0)
            {
                offsetVal = Math.Max(0, scrollViewer.VerticalOffset - scrollOffset);
            }
            else
            {
                offsetVal = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + scrollOffset);
            }
            // Leaving the event unhandled at the top or bottom edge lets outer scrollers react.
            if (offsetVal != scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(offsetVal);
                e.Handled = true;
            }
        }

        #region 新的发送和接收界面


        private void btnClear_Recv_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClear_Send_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {

        }

        private void tbxReceiveData_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the latest received text in view after each change.
            tbxRecvData.ScrollToEnd();
        }
        

        private void tbxSendData_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion
    }
}
