/*
 * A Grid subclass that holds left content, right content and a left-column width as dependency
 * properties so they can be bound. Its code only initialises the component and does no layout
 * itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// LeftRightControl.xaml 的交互逻辑
    /// </summary>
    public partial class LeftRightControl : Grid
    {
        /// <summary>
        /// Accepts any object and defaults to null, like RightContent.
        /// </summary>
        public static readonly DependencyProperty LeftContentProperty =
            DependencyProperty.Register("LeftContent", typeof(object), typeof(LeftRightControl), new PropertyMetadata(null));

        public static readonly DependencyProperty RightContentProperty =
            DependencyProperty.Register("RightContent", typeof(object), typeof(LeftRightControl), new PropertyMetadata(null));

        /// <summary>
        /// The left width is a double and defaults to 100.
        /// </summary>
        public static readonly DependencyProperty ChildLeftWidthProperty =
            DependencyProperty.Register("ChildLeftWidth", typeof(double), typeof(LeftRightControl), new PropertyMetadata((double)100));

        public LeftRightControl()
        {
            InitializeComponent();
        }

        public object LeftContent
        {
            get
            {
                return GetValue(LeftContentProperty);
            }
            set
            {
                SetValue(LeftContentProperty, value);

            }
        }

        public object RightContent
        {
            get
            {
                return GetValue(RightContentProperty);
            }
            set
            {
                SetValue(RightContentProperty, value);

            }
        }

        public double ChildLeftWidth
        {
            get
            {
                return (double)GetValue(ChildLeftWidthProperty);
            }
            set
            {
                SetValue(ChildLeftWidthProperty, value);
            }
        }
    }
}
