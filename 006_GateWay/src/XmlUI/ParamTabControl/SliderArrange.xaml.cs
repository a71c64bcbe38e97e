/*
 * Backs a WPF range control that sits in a combo box: the start and end text boxes show inline,
 * and a slider lives in the drop-down popup. When the popup opens, the slider is sized to the
 * combo box width. When it closes, the text box values are pushed to their sources and the start
 * and end change handlers run. The type-change buttons update the slider's visibility and set a
 * flag before handing off to the base handlers.
 */
using Apps.Localization;
using GateWayServer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GateWay.XmlUI.ParamTabControl
{
    /// <summary>
    /// SliderArrange.xaml 的交互逻辑
    /// </summary>
    public partial class SliderArrange : SliderArrangeBase
    {
        /// <summary>
        /// Both type-change handlers set this to true before calling the base handler.
        /// </summary>
        Boolean bTypeChange = false;
        readonly object _lock = new object();

        public SliderArrange()
        {
            InitializeComponent();
        }

        private void PART_Popup_Opened(object sender, EventArgs e)
        {
            // ActualWidth is truncated to int and must be set before ClipSilder runs.
            SilderWidth = (int)CBox.ActualWidth;
            ClipSilder();
        }

        private void PART_Popup_Closed(object sender, EventArgs e)
        {
            // Both text boxes push their sources before the two change calls below.
            T1?.ForceUpdateSource();
            T2?.ForceUpdateSource();
            DoStartValueChange();
            DoEndValueChange();
        }
        
        private void CBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose original source type name contains TextBoxView open the drop-down.
            if (e.OriginalSource?.ToString()?.Contains("TextBoxView") == true)
            {
                if (CBox.IsDropDownOpen == false)
                {
                    CBox.IsDropDownOpen = true;
                }
            }
        }

        private void TypeChangeLeft_Click(object sender, RoutedEventArgs e)
        {
            // Visibility is recomputed before the flag is set and the base handler runs.
            ChangedSliderVisibility();
            bTypeChange = true;
            base.TypeChangeLeft_Click(sender, e);
        }

        private void TypeChangeRight_Click(object sender, RoutedEventArgs e)
        {
            ChangedSliderVisibility();
            bTypeChange = true;
            base.TypeChangeRight_Click(sender, e);
        }

        /// <summary>
        /// 檢查選擇選項，來更改是否顯示濾波器調整Slider
        /// </summary>
        protected override void ChangedSliderVisibility()
        {
            // The slider is collapsed when either side is subscribed and shown only when neither
            // is.
            if (IsSubscribeLeft || IsSubscribeRight)
            {
                SliderVisibility = Visibility.Collapsed;
            }
            else
            {
                SliderVisibility = Visibility.Visible;
            }
        }
    }
}
