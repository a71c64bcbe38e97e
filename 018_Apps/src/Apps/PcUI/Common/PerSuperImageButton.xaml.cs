/*
 * Supplies a Button with four image addresses as Uri dependency properties, for the normal,
 * pressed, mouse-over and disabled looks. Its XAML markup, loaded by InitializeComponent, or a
 * style can bind to them. Because the values must be Uri, text written in XAML is converted to a
 * Uri. SetValue rejects other objects. Each address is null until it is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Apps.PcUI.Common
{
    /// <summary>
    /// PerSuperImageButton.xaml 的交互逻辑
    /// 鼠标在按钮上时图片颜色加深的按钮样式
    /// </summary>
    public partial class PerSuperImageButton : Button
    {
        public PerSuperImageButton()
        {
            // Loads the paired XAML markup. Anything bound to these properties in that markup is
            // applied from this point on.
            InitializeComponent();
        }
        public static readonly DependencyProperty NormalSourceProperty =
            DependencyProperty.Register("NormalSource", typeof(Uri), typeof(PerSuperImageButton), new PropertyMetadata(null));

        public Uri NormalSource
        {
            // The cast cannot fail on a stored value, because the registration limits the property
            // to Uri or null.
            get { return (Uri)GetValue(NormalSourceProperty); }
            set { SetValue(NormalSourceProperty, value); }
        }

        /// <summary>
        /// An empty PropertyMetadata still gives a reference type like Uri a null default, the same
        /// as the explicit null passed for NormalSource.
        /// </summary>
        public static readonly DependencyProperty PressedSourceProperty =
            DependencyProperty.Register("PressedSource", typeof(Uri), typeof(PerSuperImageButton), new PropertyMetadata());

        public Uri PressedSource
        {
            get { return (Uri)GetValue(PressedSourceProperty); }
            set { SetValue(PressedSourceProperty, value); }
        }

        public static readonly DependencyProperty MoveOverSourceProperty =
            DependencyProperty.Register("MoveOverSource", typeof(Uri), typeof(PerSuperImageButton), new PropertyMetadata());

        /// <summary>
        /// 鼠标经过的路径
        /// </summary>
        public Uri MoveOverSource
        {
            get { return (Uri)GetValue(MoveOverSourceProperty); }
            set { SetValue(MoveOverSourceProperty, value); }
        }

        /// <summary>
        /// With the null default, no address exists for the disabled look until one is set.
        /// </summary>
        public static readonly DependencyProperty DisableSourceProperty =
            DependencyProperty.Register("DisableSource", typeof(Uri), typeof(PerSuperImageButton), new PropertyMetadata(null));

        /// <summary>
        /// 禁用状态时的背景
        /// </summary>
        public Uri DisableSource
        {
            get { return (Uri)GetValue(DisableSourceProperty); }
            set { SetValue(DisableSourceProperty, value); }
        }
    }
}
