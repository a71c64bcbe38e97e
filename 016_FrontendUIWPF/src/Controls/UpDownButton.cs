/*
 * A button for the numeric box's up and down parts that keeps itself square: after each
 * render-size change it copies the dimension that changed relatively more onto the other one. IsUp
 * defaults to true, and the default style key is overridden so the theme style for this type
 * applies.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    ///     组件的按钮
    /// </summary>
    public sealed class UpDownButton : Button
    {
        public static readonly DependencyProperty IsUpProperty =
            DependencyProperty.Register("IsUp", typeof(bool), typeof(UpDownButton), new PropertyMetadata(true));

        static UpDownButton()
        {
            //get information,override metadata!
            var metadata = new FrameworkPropertyMetadata(typeof(UpDownButton));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownButton), metadata);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (sizeInfo == null)
                return;
            var newSize = sizeInfo.NewSize;
            var isWidthChanged = false;
            var oldv = sizeInfo.PreviousSize;
            // Going from 20 x 20 to 30 x 20 gives a = 0.5 and b = 0, so Height becomes 30; on a
            // tie, Width is set from Height.
            var a = Math.Abs(newSize.Width - oldv.Width)/oldv.Width;
            var b = Math.Abs(newSize.Height - oldv.Height)/oldv.Height;
            if (a > b)
                isWidthChanged = true;
            if (isWidthChanged) //改变是height
                Height = newSize.Width*1; //按比例处理!
            else
                Width = newSize.Height *1;
        }

        public bool IsUp
        {
            get { return (bool) GetValue(IsUpProperty); }
            set { SetValue(IsUpProperty, value); }
        }
    }
}
