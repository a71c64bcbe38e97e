/*
 * Button subclass that holds four separate content values, one per button state named by each
 * property, as dependency properties that markup can set or bind. The code here only stores them
 * and switches nothing itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace GateWay.Xml.Controls
{
    /// <summary>
    /// SuperImageButton.xaml 的交互逻辑
    /// </summary>
    public partial class SuperImageButton : Button
    {
        /// <summary>
        /// Typed as object, so each can hold an image, text or any element; each defaults to null.
        /// </summary>
        public static readonly DependencyProperty NormalConnentProperty =
            DependencyProperty.Register("NormalConnent", typeof(object), typeof(SuperImageButton));

        public static readonly DependencyProperty PressedConnentProperty =
            DependencyProperty.Register("PressedConnent", typeof(object), typeof(SuperImageButton));

        public static readonly DependencyProperty MOverConnentProperty =
            DependencyProperty.Register("MOverConnent", typeof(object), typeof(SuperImageButton));

        public static readonly DependencyProperty DisableConnentProperty =
            DependencyProperty.Register("DisableConnent", typeof(object), typeof(SuperImageButton));

        /// <summary>
        /// The properties only wrap GetValue and SetValue, so bindings and styles set the same
        /// stored values.
        /// </summary>
        public object NormalConnent
        {
            get { return GetValue(NormalConnentProperty); }
            set { SetValue(NormalConnentProperty, value); }
        }

        public object PressedConnent
        {
            get { return GetValue(PressedConnentProperty); }
            set { SetValue(PressedConnentProperty, value); }
        }

        public object MOverConnent
        {
            get { return GetValue(MOverConnentProperty); }
            set { SetValue(MOverConnentProperty, value); }
        }

        public object DisableConnent
        {
            get { return GetValue(DisableConnentProperty); }
            set { SetValue(DisableConnentProperty, value); }
        }

        /// <summary>
        /// InitializeComponent loads the markup paired with this partial class.
        /// </summary>
        public SuperImageButton()
        {
            InitializeComponent();
        }
    }
}
