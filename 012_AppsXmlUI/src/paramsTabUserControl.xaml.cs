/*
 * A templated control that lays out a parameter tab beside an optional result or image area.
 * Everything happens in OnApplyTemplate: it looks up the template parts "myGrid", "tab" and
 * "imageRec" by name. When ShowModuleResultView is true, it sizes the two grid columns and moves
 * the ROIPartUI element into imageRec. Since the ROIPartUI change callback and both event handlers
 * are empty, ShowModuleResultView and ROIPartUI must already hold their values when the template
 * is applied. Values set later do not change the layout.
 */
using System.Windows;
using System.Windows.Controls;
using Apps.XmlParser.ParamTab;

namespace Apps.XmlUI
{
    /// <summary>
    /// ParamsTabUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParamsTabUserControl : Control
    {
        private Grid myGrid;

        private TabControlFx tab;

        /// <summary>
        /// Host grid for the ROI element; stays null until OnApplyTemplate runs or if the template
        /// has no part with that name.
        /// </summary>
        private Grid imageRec;

        /// <summary>
        /// Exposes the grid typed as object, so callers get null before the template is applied.
        /// </summary>
        public object ImageRec
        { get { return imageRec; } }


        #region 依赖属性
        public object ROIPartUI
        {
            get { return GetValue(ROIPartUIProperty); }
            set { SetValue(ROIPartUIProperty, value); }
        }

        /// <summary>
        /// The change callback is empty, so assigning a new element after the template is applied
        /// does not move it into imageRec.
        /// </summary>
        public static readonly DependencyProperty ROIPartUIProperty =
            DependencyProperty.Register("ROIPartUI", typeof(object), typeof(ParamsTabUserControl), new PropertyMetadata(null, OnROIPartUIChanged));

        private static void OnROIPartUIChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }


        public bool ShowModuleResultView
        {
            get { return (bool)GetValue(ShowModuleResultViewProperty); }
            set { SetValue(ShowModuleResultViewProperty, value); }
        }

        public static readonly DependencyProperty ShowModuleResultViewProperty =
            DependencyProperty.Register("ShowModuleResultView", typeof(bool), typeof(ParamsTabUserControl), new PropertyMetadata(false));

        public bool IsEditState
        {
            get { return (bool)GetValue(IsEditStateProperty); }
            set { SetValue(IsEditStateProperty, value); }
        }

        public static readonly DependencyProperty IsEditStateProperty =
            DependencyProperty.Register("IsEditState", typeof(bool), typeof(ParamsTabUserControl), new PropertyMetadata(true));

        #endregion

        public ParamsTabUserControl()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void CloseParamsTabControl_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName returns null when the template lacks the named part; the
            // ShowModuleResultView branch then dereferences myGrid and imageRec, so the template
            // must define both.
            myGrid = Template.FindName("myGrid", this) as Grid;

            tab = Template.FindName("tab", this) as TabControlFx;

            imageRec = Template.FindName("imageRec", this) as Grid;

            if (ShowModuleResultView)// 非自定义返回结果，按原来方式布局
            {
                // Falls back to 460 pixels when the DataContext is not an AlgorithmTabRoot;
                // otherwise it uses that object's CustomTabWidth.
                double tabItemWidth = (DataContext as AlgorithmTabRoot)?.CustomTabWidth ?? 460f;

                // Column 0 is fixed at the tab width and column 1 takes the rest. For example, a
                // 1000-pixel grid with the 460 default leaves 540 for the image area.
                myGrid.ColumnDefinitions[0].Width = new GridLength(tabItemWidth, GridUnitType.Pixel);
                myGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                // 把绑定的 ROI 内容放到 imageRec 里面
                UIElement roiElement = ROIPartUI as UIElement;
                // A WPF element can have only one visual parent, so an ROI element that is already
                // parented elsewhere makes Add throw.
                if (roiElement != null)
                    imageRec.Children.Add(roiElement);
            }
        }
    }
}
