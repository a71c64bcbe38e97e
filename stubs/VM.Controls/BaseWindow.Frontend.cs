// Stand-in for the members of the vision platform's VM.Controls.BaseWindow that the designer (016)
// uses. The platform's window draws its own title bar; this one keeps the system's, so the header
// brushes are kept but draw nothing, SizeAble switches resizing, MoveAble is kept for the callers
// that read it and IsClosing tells that the window is closing.
using System.Windows;
using System.Windows.Media;

namespace VM.Controls
{
    public partial class BaseWindow
    {
        public static readonly DependencyProperty HeaderBrushProperty =
            DependencyProperty.Register("HeaderBrush", typeof(Brush), typeof(BaseWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty TopBorderBrushProperty =
            DependencyProperty.Register("TopBorderBrush", typeof(Brush), typeof(BaseWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty SizeAbleProperty =
            DependencyProperty.Register("SizeAble", typeof(bool), typeof(BaseWindow), new PropertyMetadata(true, OnSizeAbleChanged));

        public static readonly DependencyProperty MoveAbleProperty =
            DependencyProperty.Register("MoveAble", typeof(bool), typeof(BaseWindow), new PropertyMetadata(true));

        public Brush HeaderBrush
        {
            get { return (Brush)GetValue(HeaderBrushProperty); }
            set { SetValue(HeaderBrushProperty, value); }
        }

        public Brush TopBorderBrush
        {
            get { return (Brush)GetValue(TopBorderBrushProperty); }
            set { SetValue(TopBorderBrushProperty, value); }
        }

        public bool SizeAble
        {
            get { return (bool)GetValue(SizeAbleProperty); }
            set { SetValue(SizeAbleProperty, value); }
        }

        public bool MoveAble
        {
            get { return (bool)GetValue(MoveAbleProperty); }
            set { SetValue(MoveAbleProperty, value); }
        }

        /// <summary>Set once the window has begun to close (and not been kept open).</summary>
        public bool IsClosing { get; private set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            IsClosing = !e.Cancel;
        }

        private static void OnSizeAbleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseWindow)d).ResizeMode = (bool)e.NewValue ? ResizeMode.CanResize : ResizeMode.CanMinimize;
        }

        /// <summary>The platform's own title bar passes clicks to its header's controls; the system title bar has none.</summary>
        public void SetHeaderIsHitTestVisibleInChrome(bool isHitTestVisible)
        {
        }
    }
}
