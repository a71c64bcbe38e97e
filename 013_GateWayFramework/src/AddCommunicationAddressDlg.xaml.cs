/*
 * A dialog window that sizes itself for English or for any other language when it is built. It
 * keeps the mouse wheel from scrolling its device list while a ComboBox should take the wheel.
 * When closing, it hands itself to its AddCommunicateAddress data context. The left-button handler
 * records in bClick whether the last press landed on a ComboBox under the mouse. The wheel handler
 * reads that flag, runs its own hit test, and only then scrolls scrViewDevList by hand in
 * half-delta steps, marking the event handled only when the offset moves.
 */
using GateWayCommonLib;
using VeldeDor.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GateWayFramework
{
    /// <summary>
    /// AddCommunicationAddressDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AddCommunicationAddressDlg : BaseWindow
    {
        /// <summary>
        /// Default 370. The constructor assigns the window's Width rather than this property, so it
        /// keeps this default there.
        /// </summary>
        public static readonly DependencyProperty CustomWidthProperty =
           DependencyProperty.Register("CustomWidth", typeof(double), typeof(AddCommunicationAddressDlg), new PropertyMetadata(370.0));//370

        public double CustomWidth
        {
            get { return (double)GetValue(CustomWidthProperty); }
            set { SetValue(CustomWidthProperty, value); }
        }

        /// <summary>
        /// Width of the parameter area. The constructor sets it 50 below the window width: 390 for
        /// English and 320 otherwise, which matches this default.
        /// </summary>
        public static readonly DependencyProperty CustomParamsWidthProperty =
           DependencyProperty.Register("CustomParamsWidth", typeof(double), typeof(AddCommunicationAddressDlg), new PropertyMetadata(320.0));

        public double CustomParamsWidth
        {
            get { return (double)GetValue(CustomParamsWidthProperty); }
            set { SetValue(CustomParamsWidthProperty, value); }
        }

        /// <summary>
        /// Width of the left column of child rows, set by the constructor to 160 for English and 89
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty ChildLeftWidthProperty =
           DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(AddCommunicationAddressDlg), new PropertyMetadata(89.0));

        public double ChildLeftWidth
        {
            get { return (double)GetValue(ChildLeftWidthProperty); }
            set { SetValue(ChildLeftWidthProperty, value); }
        }

        /// <summary>
        /// Window widths and left-column widths for each language, where CH covers anything that is
        /// not English. Only the constructor reads them.
        /// </summary>
        double CustomParamCHWidth = 370;
        double CustomParamENWidth = 440;
        double CustomChileLeftCHWidth = 89;
        double CustomChileLeftENWidth = 160;
        public AddCommunicationAddressDlg()
        {
            InitializeComponent();
            // The language is looked up separately for each of the three assignments. Any value
            // other than exactly "English" gets the CH widths.
            Width = Apps.Localization.AppLocalizationService.GetLang("Language") == "English"? CustomParamENWidth : CustomParamCHWidth;
            CustomParamsWidth = (Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth) - 50;
            ChildLeftWidth = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomChileLeftENWidth : CustomChileLeftCHWidth;
        }
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // exit becomes true when the hit test meets a ComboBox, so the wheel is left to that
            // control.
            bool exit = false;
            ComboBox curComboBox;
            var temp = sender as UIElement;
            VisualTreeHelper.HitTest(temp,
                   new HitTestFilterCallback(potentialHitTestTarget =>
                   {
                       // Adorner layers and their children are skipped, so decorations drawn above
                       // the list do not count as the hit.
                       if (potentialHitTestTarget is System.Windows.Documents.AdornerLayer)
                           return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                       if (potentialHitTestTarget is ComboBox)
                       {
                           curComboBox = potentialHitTestTarget as ComboBox;

                           exit = true;
                           return HitTestFilterBehavior.Stop;
                       }
                       return HitTestFilterBehavior.Continue;
                   }),
                   new HitTestResultCallback(result => HitTestResultBehavior.Stop),
                   new PointHitTestParameters(e.GetPosition(temp)));

            // bClick comes from the last left-button press. While it is true the list never
            // scrolls, and the event stays unhandled for the ComboBox.
            if (bClick|| exit)
            {
                return;
            }

            ScrollViewer scrViewTemp = scrViewDevList;
            if (scrViewTemp == null)
            {
                return;
            }

            // e.Delta is an int, so the halving is integer division done before Abs: a delta of
            // -120 gives 60, and 121 also gives 60.
            double dNum = Math.Abs(e.Delta / 2);

            double newOffset = 0;
            // A positive delta scrolls up and is clamped at 0; a negative delta scrolls down and
            // is clamped at ScrollableHeight. For example, offset 30 with delta 120 gives max(0,
            // 30 - 60) = 0.
            if (e.Delta > 0)
            {
                newOffset = Math.Max(0, scrViewTemp.VerticalOffset - dNum);
            }
            else
            {
                newOffset = Math.Min(scrViewTemp.ScrollableHeight, scrViewTemp.VerticalOffset + dNum);
            }

            // At either end the offset does not change, so the event stays unhandled and can go on
            // to other handlers.
            if (newOffset != scrViewTemp.VerticalOffset)
            {
                scrViewTemp.ScrollToVerticalOffset(newOffset);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Set on each left press in scrViewDevList and read by the wheel handler. It keeps its
        /// value until the next press.
        /// </summary>
        private bool bClick = false;
        private void scrViewDevList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool exit = false;
            ComboBox curComboBox;
            var temp = sender as UIElement;
            VisualTreeHelper.HitTest(temp,
                   new HitTestFilterCallback(potentialHitTestTarget =>
                   {
                       if (potentialHitTestTarget is System.Windows.Documents.AdornerLayer)
                           return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                       if (potentialHitTestTarget is ComboBox)
                       {
                           curComboBox = potentialHitTestTarget as ComboBox;
                           // Here a ComboBox counts only if the mouse is over it. Either way the
                           // filter stops at the first ComboBox it meets.
                           if(curComboBox.IsMouseOver)
                           {
                               exit = true;
                           }
                           
                           return HitTestFilterBehavior.Stop;
                       }
                       return HitTestFilterBehavior.Continue;
                   }),
                   new HitTestResultCallback(result => HitTestResultBehavior.Stop),
                   new PointHitTestParameters(e.GetPosition(temp)));
            bClick = exit;
        }

        private void dlgAddAddress_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With no AddCommunicateAddress as data context, closing goes ahead and nothing else
            // is done. Otherwise the dialog is passed to that object's Close.
            AddCommunicateAddress addAddress = this.DataContext as AddCommunicateAddress;
            if (addAddress == null)
            {
                return;
            }
            addAddress.Close(this);
        }
    }
}
