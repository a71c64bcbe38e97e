/*
 * Supplies a RadioButton whose XAML part, loaded by InitializeComponent, gets two picture values
 * to bind to: one for the unchecked state and one for the checked state. Both are dependency
 * properties typed as object, so an image resource, a brush or any other value can be set in
 * markup or by a style. Each starts as null until it is assigned.
 */
using System.Windows;
using System.Windows.Controls;
namespace Apps.PcUI.Common
{
    /// <summary>
    /// ImageRadioButton.xaml 的交互逻辑
    /// 自定义的RadioButton,自定义了正常时候和选择时候的背景图片
    /// 使用方法：
    /// 1、引进以下命名空间：xmlns:common="clr-namespace:Apps.PcUI.Common"
    ///2、使用下面的代码显示自定义的图片到界面
    ///<common:ImageRadioButton MinWidth="29" MinHeight="29" NormalImage="{StaticResource icon_main_huaxian_n}" CheckedImage="{StaticResource icon_main_huaxian_p}"
    /// GroupName="MainMenu" IsChecked="true" ToolTip="到货" Style="{StaticResource V5MainMenuRadioButtonStyle}"/>
    /// </summary>
    public partial class ImageRadioButton : RadioButton
    {
        public ImageRadioButton()
        {
            // InitializeComponent loads the paired XAML markup, so any template or resources
            // defined there take effect only after this call.
            InitializeComponent();
        }
       

        /// <summary>
        /// A null default means no unchecked picture exists until one is set. Typing it as object
        /// lets SetValue accept any value with no conversion or type check.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(object), typeof(ImageRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// 正常状态时的背景图片
        /// </summary>
        public object NormalImage
        {
            // The wrapper only forwards to GetValue and SetValue. XAML and bindings set the
            // dependency property directly, so code added here would not run for them.
            get { return GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        

        

        /// <summary>
        /// Has the same null default as NormalImage, so the checked picture stays empty unless it
        /// is assigned.
        /// </summary>
        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register("CheckedImage", typeof(object), typeof(ImageRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// 选中状态时的背景图片
        /// </summary>
        public object CheckedImage
        {
            get { return GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

    }
}
