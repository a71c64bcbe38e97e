/*
 * Sizes the device dialog for the current UI language and scrolls its device list with the mouse
 * wheel without fighting ComboBox drop-downs. The constructor reads the "Language" setting and
 * picks wider English or narrower default widths for the window and its bound width properties. A
 * left-button press inside the list records in bClick whether it landed on a ComboBox under the
 * mouse. The wheel handler then hit-tests for a ComboBox and leaves the wheel to it when bClick is
 * set or one is found. Otherwise it scrolls scrViewDevList itself.
 */
using GateWay.Control;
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
    /// AddCommunicationDeviceDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AddCommunicationDeviceDlg : BaseWindow
    {
        /// <summary>
        /// Bindable width that defaults to 370; the constructor never assigns it, so it keeps that
        /// default unless set from outside.
        /// </summary>
        public static readonly DependencyProperty CustomWidthProperty = DependencyProperty.Register("CustomWidth", typeof(double), typeof(AddCommunicationDeviceDlg), new PropertyMetadata(370d));

        public double CustomWidth
        {
            get { return (double)GetValue(CustomWidthProperty); }
            set { SetValue(CustomWidthProperty, value); }
        }

        /// <summary>
        /// Bindable width for the parameter area; the constructor sets it to the chosen window
        /// width minus 50.
        /// </summary>
        public static readonly DependencyProperty CustomParamsWidthProperty = DependencyProperty.Register("CustomParamsWidth", typeof(double), typeof(AddCommunicationDeviceDlg), new PropertyMetadata(320d));

        public double CustomParamsWidth
        {
            get { return (double)GetValue(CustomParamsWidthProperty); }
            set { SetValue(CustomParamsWidthProperty, value); }
        }

        /// <summary>
        /// Bindable width for the left column of child rows, chosen per language in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty ChildLeftWidthProperty = DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(AddCommunicationDeviceDlg), new PropertyMetadata(89d));

        public double ChildLeftWidth
        {
            get { return (double)GetValue(ChildLeftWidthProperty); }
            set { SetValue(ChildLeftWidthProperty, value); }
        }

        /// <summary>
        /// Language-specific sizes. English selects 440 for the window (390 for parameters) and 160
        /// for the left column. Any other language selects 370 (320) and 89.
        /// </summary>
        private double CustomParamCHWidth = 370;
        private double CustomParamENWidth = 440;
        private double CustomChileLeftCHWidth = 89;
        private double CustomChileLeftENWidth = 160;
        public AddCommunicationDeviceDlg()
        {
            InitializeComponent();

            // Only the exact string "English" selects the wider set; every other value, including
            // an unset one, falls back to the narrower set.
            this.Width = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth;
            this.CustomParamsWidth = (Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth) - 50;
            this.ChildLeftWidth = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomChileLeftENWidth : CustomChileLeftCHWidth;
        }

        private void DlgAdd_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 解决ScrollView下的ComboBox下拉框滚动的问题
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ComboBox cmb = null;
            bool exit = false;
            UIElement element = sender as UIElement;
            // The filter callback runs during the hit test and picks up the first ComboBox it
            // reaches. The result callback ends the test at the first hit, so no hit results are
            // gathered.
            VisualTreeHelper.HitTest(
                    element,
                    (DependencyObject potentialHitTestTarget) =>
                    {
                        // Adorner layers and their children are skipped, so overlays do not hide
                        // the controls beneath them.
                        if (potentialHitTestTarget is AdornerLayer)
                        {
                            return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                        }
                        if (potentialHitTestTarget is ComboBox)
                        {
                            cmb = potentialHitTestTarget as ComboBox;
                            exit = true;
                            return HitTestFilterBehavior.Stop;
                        }
                        return HitTestFilterBehavior.Continue;
                    }, (HitTestResult result) =>
                    {
                        // Only the filter's outcome matters here, so hit testing stops at the
                        // first result.
                        return HitTestResultBehavior.Stop;
                    },
                    new PointHitTestParameters(e.GetPosition(element)));

            // bClick comes from the last left-button press and stays set until the next press
            // lands elsewhere. Until then the wheel is left entirely to the ComboBox.
            if (bClick || exit)
            {
                return;
            }
            ScrollViewer scrollViewer = scrViewDevList;
            if (scrollViewer == null)
            {
                return;
            }
            // The step is half the wheel delta, using integer division before Abs; a notch of 120
            // or -120 moves 60 pixels.
            double scrollOffset = Math.Abs(e.Delta / 2);
            double offsetVal = 0;
            // A positive delta scrolls up, clamped at 0. From offset 30 with delta 120, Max(0, 30
            // - 60) gives 0.
            if (e.Delta > 0)
            {
                offsetVal = Math.Max(0, scrollViewer.VerticalOffset - scrollOffset);
            }
            else
            {
                // A negative delta scrolls down, clamped at ScrollableHeight. From offset 200 with
                // height 220 and delta -120, Min(220, 260) gives 220.
                offsetVal = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + scrollOffset);
            }
            // At an edge the offset does not change, so the event is left unhandled and can reach
            // an outer scroller.
            if (offsetVal != scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(offsetVal);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set by the left-button handler below and read by the wheel handler above.
        /// </summary>
        private bool bClick = false;

        /// <summary>
        /// Runs on the preview press, before any control handles the click, so the flag is current
        /// for later wheel events.
        /// </summary>
        private void scrViewDevList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ComboBox cmb = null;
            bool exit = false;
            UIElement element = sender as UIElement;
            VisualTreeHelper.HitTest(
                    element,
                    (DependencyObject potentialHitTestTarget) =>
                    {
                        if (potentialHitTestTarget is AdornerLayer)
                        {
                            return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                        }
                        if (potentialHitTestTarget is ComboBox)
                        {
                            cmb = potentialHitTestTarget as ComboBox;
                            // Unlike the wheel handler, this only counts a ComboBox the mouse is
                            // actually over.
                            if (cmb.IsMouseOver)
                            {
                                exit = true;
                            }
                            return HitTestFilterBehavior.Stop;
                        }
                        return HitTestFilterBehavior.Continue;
                    }, (HitTestResult result) =>
                    {
                        return HitTestResultBehavior.Stop;
                    },
                    new PointHitTestParameters(e.GetPosition(element)));
            // Overwritten on every press, so clicking outside a ComboBox turns list scrolling back
            // on.
            bClick = exit;
        }
    }
}
