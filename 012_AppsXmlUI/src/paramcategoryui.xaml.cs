/*
 * A ListView that presents one category of parameters and exposes two styling values for its XAML
 * to bind to: a left column width defaulting to 89 and a margin defaulting to (34,1,40,0).
 */
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI
{
    /// <summary>
    /// ParamCategoryUI.xaml 的交互逻辑
    /// </summary>
    public partial class ParamCategoryUI : ListView
    {
        /// <summary>
        /// CLR wrapper over ChildLeftWidthProperty; reading it unboxes the stored double.
        /// </summary>
        public double ChildLeftWidth
        {
            get { return (double)GetValue(ChildLeftWidthProperty); }
            set { SetValue(ChildLeftWidthProperty, value); }
        }
        public static readonly DependencyProperty ChildLeftWidthProperty =
            DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(ParamCategoryUI), new PropertyMetadata(89D));



        public Thickness ChildMargin
        {
            get { return (Thickness)GetValue(ChildMarginProperty); }
            set { SetValue(ChildMarginProperty, value); }
        }
        /// <summary>
        /// The default Thickness is left, top, right, bottom: 34, 1, 40, 0.
        /// </summary>
        public static readonly DependencyProperty ChildMarginProperty =
            DependencyProperty.Register("ChildMargin", typeof(Thickness), typeof(ParamCategoryUI), new PropertyMetadata(new Thickness(34, 1, 40, 0)));


        public ParamCategoryUI()
        {
            // Loads the markup; no further setup is done here.
            InitializeComponent();
        }
    }

}
