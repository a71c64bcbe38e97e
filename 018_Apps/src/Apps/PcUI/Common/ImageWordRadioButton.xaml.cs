/*
 * Supplies a RadioButton with four dependency properties for its XAML markup or a style to bind
 * to: an unchecked picture, a checked picture, a caption and a checked background.
 * InitializeComponent in the constructor loads that markup. All four default to null. Three are
 * typed object, so images, brushes or other content can be assigned freely. Only the caption is
 * limited to string.
 */
using System.Windows;
using System.Windows.Controls;
namespace Apps.PcUI.Common
{
    /// <summary>
    /// ImageWordRadioButton.xaml 的交互逻辑
    /// </summary>
    public partial class ImageWordRadioButton : RadioButton
    {
        public ImageWordRadioButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With a null default, an unset picture leaves anything bound to it with nothing to show.
        /// </summary>
        public static readonly DependencyProperty NormalImage2Property =
            DependencyProperty.Register("NormalImage2", typeof(object), typeof(ImageWordRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// 正常状态时的背景图片
        /// </summary>
        public object NormalImage2
        {
            get { return GetValue(NormalImage2Property); }
            set { SetValue(NormalImage2Property, value); }
        }

        public static readonly DependencyProperty CheckedImage2Property =
           DependencyProperty.Register("CheckedImage2", typeof(object), typeof(ImageWordRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// 选中状态时的背景图片
        /// </summary>
        public object CheckedImage2
        {
            get { return GetValue(CheckedImage2Property); }
            set { SetValue(CheckedImage2Property, value); }
        }

        public static readonly DependencyProperty Word2Property =
            DependencyProperty.Register("Word2", typeof(string), typeof(ImageWordRadioButton), new PropertyMetadata(null));

        /// <summary>
        /// 选中状态时的背景文字
        /// </summary>
        public string Word2
        {
            // This cast cannot fail on a stored value. Registering the property as typeof(string)
            // makes SetValue throw for any other type, and null passes through the cast unchanged.
            get { return (string)GetValue(Word2Property); }
            set { SetValue(Word2Property, value); }
        }

        /// <summary>
        /// Typed as object rather than Brush. Any value is stored as given, and only whatever binds
        /// to it decides whether that value is usable.
        /// </summary>
        public static readonly DependencyProperty CheckedBorderBackground2Property =
            DependencyProperty.Register("CheckedBorderBackground2", typeof(object), typeof(ImageWordRadioButton), new PropertyMetadata(null));
        /// <summary>
        /// 选中状态时的背景颜色
        /// </summary>
        public object CheckedBorderBackground2
        {
            get { return GetValue(CheckedBorderBackground2Property); }
            set { SetValue(CheckedBorderBackground2Property, value); }
        }
    }
}
