/*
 * Dialog that widens itself and its left column when the "Language" setting is exactly "English"
 * and otherwise uses the narrower sizes. The constructor picks these values once after
 * InitializeComponent.
 */
using GateWay.Control;
using VeldeDor.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GateWayFramework
{
    /// <summary>
    /// AddEventDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AddEventDlg : BaseWindow
    {
        /// <summary>
        /// Defaults to 370 and is not assigned in this class.
        /// </summary>
        public static readonly DependencyProperty CustomWidthProperty = DependencyProperty.Register("CustomWidth", typeof(double), typeof(AddEventDlg), new PropertyMetadata(370d));

        public double CustomWidth
        {
            get { return (double)GetValue(CustomWidthProperty); }
            set { SetValue(CustomWidthProperty, value); }
        }


        public static readonly DependencyProperty ChildLeftWidthProperty = DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(AddEventDlg), new PropertyMetadata(89d));

        public double ChildLeftWidth
        {
            get { return (double)GetValue(ChildLeftWidthProperty); }
            set { SetValue(ChildLeftWidthProperty, value); }
        }

        /// <summary>
        /// English selects a window width of 390 and a left column of 110. Any other language
        /// selects 370 and 89.
        /// </summary>
        private double CustomParamCHWidth = 370;
        private double CustomParamENWidth = 390;
        private double CustomChileLeftCHWidth = 89;
        private double CustomChileLeftENWidth = 110;
        public AddEventDlg()
        {
            InitializeComponent();

            // The language is read separately for each property; both reads use the same
            // "Language" key.
            this.Width = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth;
            this.ChildLeftWidth = Apps.Localization.AppLocalizationService.GetLang("Language") == "English" ? CustomChileLeftENWidth : CustomChileLeftCHWidth;

        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
          
        }

        
    }
}
