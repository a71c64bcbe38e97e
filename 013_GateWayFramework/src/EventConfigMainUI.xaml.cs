/*
 * Event configuration view with a bindable ParamTitle and mouse-wheel handling for its scrollable
 * list. The wheel handler scrolls scrViewDevList by half the wheel delta, clamped between 0 and
 * ScrollableHeight. It marks the event handled only when the offset changes, so at an edge the
 * wheel passes on.
 */
using GateWay.Control;
using VeldeDor.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// EventConfigMainUI.xaml 的交互逻辑
    /// </summary>
    public partial class EventConfigMainUI : UserControl
    {
        /// <summary>
        /// The default is an empty string.
        /// </summary>
        public static readonly DependencyProperty ParamTitleProperty = DependencyProperty.Register(
            "ParamTitle", typeof(object), typeof(EventConfigMainUI), new PropertyMetadata("")
        );

        public string ParamTitle
        {
            get { return (string)this.GetValue(ParamTitleProperty); }
            set { this.SetValue(ParamTitleProperty, value); }
        }

        public EventConfigMainUI()
        {
            InitializeComponent();
        }

       /// <summary>
       /// 解决数据源设备列表的鼠标滚轮问题
       /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = scrViewDevList;
            if (scrollViewer == null)
            {
                return;
            }
            // A 120 delta moves 60 pixels; the integer division truncates odd deltas.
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
            // An unchanged offset means the list is at an edge, so the event is left for others.
            if (offsetVal != scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(offsetVal);
                e.Handled = true;
            }
        }
    }
}
