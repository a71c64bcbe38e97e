/*
 * Code-behind for a combo box drop-down. Opening the popup copies the box's rendered width into
 * SilderWidth before ClipSilder runs. Closing it flushes T1 and T2 and then raises the start and
 * end value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Apps.XmlUI.ParamTabControl
{
    public partial class SliderArrange : SliderArrangeBase
    {
        private readonly object _lock = new object();
        
        public SliderArrange()
        {
            InitializeComponent();
        }

        private void PART_Popup_Opened(object sender, EventArgs e)
        {
            SilderWidth = (int)CBox.ActualWidth;        
            ClipSilder();
        }

        private void PART_Popup_Closed(object sender, EventArgs e)
        {
            // ForceUpdateSource runs on T1 and T2 first, so the start and end change methods run
            // after both have been flushed.
            T1?.ForceUpdateSource();
            T2?.ForceUpdateSource();
            DoStartValueChange();
            DoEndValueChange();
        }

        private void CBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose source reports TextBoxView open the drop-down, and only when it is
            // closed.
            if (e.OriginalSource?.ToString()?.Contains("TextBoxView") == true)
            { 
                if (CBox.IsDropDownOpen == false)
                {
                    CBox.IsDropDownOpen = true;
                }
            }
        }
    }
}
