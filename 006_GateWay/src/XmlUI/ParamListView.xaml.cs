using System.Windows;
using System.Windows.Controls;
using Apps.Localization;

namespace GateWay.XmlUI
{
    /// <summary>
    /// ParamListView.xaml 的交互逻辑
    /// </summary>
    public partial class ParamListView : ListView
    {
        public ParamListView()
        {
            InitializeComponent();
            //如果Child都是TextBlock,设置ParamListView.ChildLeftWidth值,来达到自动对齐
            ChildLeftWidth = AppLocalizationService.GetLang("Language") == "English" ?  CustomParamENWidth : CustomParamCHWidth;
            // The language is read only here, so a later language switch does not resize a view
            // that already exists. Only the exact string "English" picks the EN widths; any other
            // value picks the CH widths.
            CustomWidth = AppLocalizationService.GetLang("Language") == "English" ? CustomParamENAllWidth : CustomParamCHAllWidth;
        }

        /// <summary>
        /// Width of the left column that children align to. The constructor always overwrites the
        /// default of 100.
        /// </summary>
        public double ChildLeftWidth
        {
            get { return (double)GetValue(ChildLeftWidthProperty); }
            set { SetValue(ChildLeftWidthProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ChildLeftWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChildLeftWidthProperty =
            DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(ParamListView), new PropertyMetadata(100.0));


        public Thickness ChildMargin
        {
            get { return (Thickness)GetValue(ChildMarginProperty); }
            set { SetValue(ChildMarginProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ChildMargin.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChildMarginProperty =
            DependencyProperty.Register("ChildMargin", typeof(Thickness), typeof(ParamListView), new PropertyMetadata(new Thickness(10, 1, 15, 0)));


        /// <summary>
        /// The total width. Each language adds 210 to its left width: 100 + 210 = 310 and 170 + 210
        /// = 380.
        /// </summary>
        public double CustomWidth
        {
            get { return (double)GetValue(CustomWidthProperty); }
            set { SetValue(CustomWidthProperty, value); }
        }
        // Using a DependencyProperty as the backing store for CustomWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CustomWidthProperty =
            DependencyProperty.Register("CustomWidth", typeof(double), typeof(ParamListView), new PropertyMetadata(310.0));

        /// <summary>
        /// Keep these in step with the property defaults of 100 and 310.
        /// </summary>
        private double CustomParamCHWidth = 100;
        private double CustomParamENWidth = 170;
        private double CustomParamCHAllWidth = 310;
        private double CustomParamENAllWidth = 380;
    }
}
