using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Apps.PcUI
{
    /// <summary>
    /// The monitor a window stands on, as FullScreen needs it to cover that monitor.
    /// </summary>
    public class WpfScreen
    {
        private readonly Screen screen;

        private WpfScreen(Screen screen)
        {
            this.screen = screen;
        }

        /// <summary>
        /// The screen that holds most of the window; with no window (or one not shown yet) the
        /// primary screen.
        /// </summary>
        public static WpfScreen GetScreenFrom(Window window)
        {
            IntPtr handle = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            return new WpfScreen(handle == IntPtr.Zero ? Screen.PrimaryScreen : Screen.FromHandle(handle));
        }

        /// <summary>The screen without the task bar.</summary>
        public Rect WorkingArea
        {
            get
            {
                var area = screen.WorkingArea;
                return new Rect(area.Left, area.Top, area.Width, area.Height);
            }
        }
    }
}
