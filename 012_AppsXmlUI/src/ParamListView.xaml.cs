/*
 * Picks the left width used for parameter names in the list according to the UI language. When
 * AppLocalizationService.GetLang("Language") returns "English", ChildLeftWidth takes
 * CustomParamENWidth, which defaults to 170; otherwise it takes CustomParamCHWidth, 89. The
 * constructor applies this once, and the CustomParamENWidth change callback applies it again, so a
 * width set after construction still takes effect.
 */
using Apps.Localization;
using System.Windows.Controls;
using System.Windows;

namespace Apps.XmlUI
{
    /// <summary>
    /// ParamListView.xaml 的交互逻辑
    /// </summary>
    public partial class ParamListView : ItemsControl
    {
        /// <summary>
        /// A plain private field, not a dependency property, so only code in this class can change
        /// it.
        /// </summary>
        private double CustomParamCHWidth = 89;

        public ParamListView()
        {
            InitializeComponent();
            ChildLeftWidth = AppLocalizationService.GetLang("Language") == "English" ? CustomParamENWidth : CustomParamCHWidth;
        }


        public double CustomParamENWidth
        {
            get { return (double)GetValue(CustomParamENWidthProperty); }
            set { SetValue(CustomParamENWidthProperty, value); }
        }
        public static readonly DependencyProperty CustomParamENWidthProperty =
            DependencyProperty.Register("CustomParamENWidth", typeof(double), typeof(ParamListView),
            new PropertyMetadata(170.0, CustomParamENWidthChanged));//Param参数名称左对齐效果

        /// <summary>
        /// Runs on each CustomParamENWidth change and re-evaluates the language, so under a
        /// non-English language it keeps the 89 width.
        /// </summary>
        private static void CustomParamENWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as ParamListView;
            if (ctrl != null)
            {
                double width = AppLocalizationService.GetLang("Language") == "English" ? ctrl.CustomParamENWidth : ctrl.CustomParamCHWidth;
                // Assigns only on a real change.
                if (ctrl.ChildLeftWidth != width)
                {
                    ctrl.ChildLeftWidth = width;
                }
            }
        }

        public double ChildLeftWidth
        {
            get { return (double)GetValue(ChildLeftWidthProperty); }
            set { SetValue(ChildLeftWidthProperty, value); }
        }
        public static readonly DependencyProperty ChildLeftWidthProperty =
            DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(ParamListView), new PropertyMetadata(89.0));

        /// <summary>
        /// Defaults to 34 left, 1 top, 40 right, 0 bottom; this class only stores the value.
        /// </summary>
        public Thickness ChildMargin
        {
            get { return (Thickness)GetValue(ChildMarginProperty); }
            set { SetValue(ChildMarginProperty, value); }
        }
        public static readonly DependencyProperty ChildMarginProperty =
            DependencyProperty.Register("ChildMargin", typeof(Thickness), typeof(ParamListView), new PropertyMetadata(new Thickness(34, 1, 40, 0)));
    }
}
