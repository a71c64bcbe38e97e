/*
 * Supplies a Button that holds four state values, for normal, pressed, mouse-over and disabled, in
 * dependency properties for its XAML markup or a style to bind to. InitializeComponent in the
 * constructor loads that markup. Each property is typed object, so an image, a brush or any
 * content can be assigned without conversion. Every one defaults to null, and whether an unset
 * state falls back to another is left to whatever binds to these values.
 */
using System.Windows;
using System.Windows.Controls;
namespace Apps.PcUI.Common
{
    /// <summary>
    /// SuperImageButton.xaml 的交互逻辑
    /// 鼠标在按钮上时图片颜色加深的按钮样式
    /// </summary>
    public partial class SuperImageButton : Button
    {
        public SuperImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with an explicit null default. PressedConnent and MOverConnent pass an empty
        /// PropertyMetadata, which also gives null for object, so all four states start empty.
        /// </summary>
        public static readonly DependencyProperty NormalConnentProperty =
            DependencyProperty.Register("NormalConnent", typeof(object), typeof(SuperImageButton), new PropertyMetadata(null));

        /// <summary>
        /// 按钮正常的状态
        /// </summary>
        public object NormalConnent
        {
            // The wrapper is only a pass-through. Bindings and styles call SetValue directly, so
            // checks or side effects added to this setter would not run for them.
            get { return GetValue(NormalConnentProperty); }
            set { SetValue(NormalConnentProperty, value); }
        }


        public static readonly DependencyProperty PressedConnentProperty =
            DependencyProperty.Register("PressedConnent", typeof(object), typeof(SuperImageButton), new PropertyMetadata());

        /// <summary>
        /// 鼠标按下去的状态
        /// </summary>
        public object PressedConnent
        {
            get { return GetValue(PressedConnentProperty); }
            set { SetValue(PressedConnentProperty, value); }
        }

        public static readonly DependencyProperty MOverConnentProperty =
            DependencyProperty.Register("MOverConnent", typeof(object), typeof(SuperImageButton), new PropertyMetadata());

        /// <summary>
        /// 鼠标经过的状态
        /// </summary>
        public object MOverConnent
        {
            get { return GetValue(MOverConnentProperty); }
            set { SetValue(MOverConnentProperty, value); }
        }

        /// <summary>
        /// The disabled content stays null unless it is set. Nothing in this class reacts to
        /// changes in IsEnabled.
        /// </summary>
        public static readonly DependencyProperty DisableConnentProperty =
            DependencyProperty.Register("DisableConnent", typeof(object), typeof(SuperImageButton), new PropertyMetadata(null));

        /// <summary>
        /// 禁用状态时的背景
        /// </summary>
        public object DisableConnent
        {
            get { return GetValue(DisableConnentProperty); }
            set { SetValue(DisableConnentProperty, value); }
        }

    }
}
