/*
 * Combo box subclass that adds four dependency properties, a button style, a data template for sub
 * content, and horizontal and vertical offset values, so markup can set or bind them. The shown
 * code only stores these values and applies none of them itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GateWay.Data;
using GateWay.Xml.Controls;

namespace GateWay.Xml.Controls
{
    /// <summary>
    /// PopupButton.xaml 的交互逻辑
    /// </summary>
    public partial class PopupButton : ComboBox
    {
        /// <summary>
        /// The style and the template default to null when not set.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(PopupButton));

        public static readonly DependencyProperty SubContentProperty =
            DependencyProperty.Register("SubContent", typeof(DataTemplate), typeof(PopupButton));

        /// <summary>
        /// Registered without metadata, so the value is 0.0 until set.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetValProperty =
            DependencyProperty.Register("HorizontalOffsetVal", typeof(double), typeof(PopupButton));

        public static readonly DependencyProperty VerticalOffsetValProperty =
            DependencyProperty.Register("VerticalOffsetVal", typeof(double), typeof(PopupButton));

        /// <summary>
        /// InitializeComponent loads the markup paired with this partial class.
        /// </summary>
        public PopupButton()
        {
            InitializeComponent();
        }

        public Style ButtonStyle
        {
            get { return (Style) GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        public DataTemplate SubContent
        {
            get { return (DataTemplate) GetValue(SubContentProperty); }
            set { SetValue(SubContentProperty, value); }
        }

        public double HorizontalOffsetVal
        {
            // The unboxing cast relies on the property being registered as double, which SetValue
            // enforces.
            get { return (double) GetValue(HorizontalOffsetValProperty); }
            set { SetValue(HorizontalOffsetValProperty, value); }
        }

        public double VerticalOffsetVal
        {
            get { return (double) GetValue(VerticalOffsetValProperty); }
            set { SetValue(VerticalOffsetValProperty, value); }
        }
    }
}
