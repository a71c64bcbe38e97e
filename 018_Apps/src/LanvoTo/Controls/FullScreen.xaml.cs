/*
 * Lazily created, topmost, taskbar-less window that shows hosted elements full screen. Callers add
 * content with SetChild on the shared Instance and then show it. Escape, or a double-click on a
 * mouse-captured element, clears the content and DataContext and hides the window. Closing the
 * window resets the shared instance, so the next access builds a new one.
 */
using System.Windows;
using System.Windows.Input;
using Apps.PcUI;

namespace LanvoTo.Controls
{
    public partial class FullScreen : Window
    {
        private static FullScreen instance;

        public static FullScreen Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (obj)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from creating two windows.
                        if (instance == null)
                        {
                            instance = new FullScreen();
                        }
                    }
                }
                return instance;
            }
        }

        static readonly object obj = new object();

        private void FullScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                RemoveChild();
                DataContext = null;
                Hide();
            }
        }

        public FullScreen()
        {
            InitializeComponent();

            this.ShowInTaskbar = false;
            this.Topmost = true;

            this.KeyDown += new System.Windows.Input.KeyEventHandler(FullScreen_KeyDown);
            this.MouseDoubleClick += new MouseButtonEventHandler(FullScreen_MouseDoubleClick);
            this.PreviewMouseDoubleClick += new MouseButtonEventHandler(FullScreen_PreviewMouseDoubleClick);
            this.Closing += new System.ComponentModel.CancelEventHandler(FullScreen_Closing);

            // When no screen is found, the constructor returns early and the window keeps its XAML
            // position and style; otherwise it is placed at the working area's corner, borderless
            // and maximized.
            WpfScreen wpfScreen = WpfScreen.GetScreenFrom(this.Owner);
            if (wpfScreen == null)
                return;
            this.Left = wpfScreen.WorkingArea.Left;
            this.Top = wpfScreen.WorkingArea.Top;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
        }

        private void FullScreen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            instance = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.WindowState = WindowState.Maximized; // this will maximize the window on startup
        }

        public void SetChild(UIElement uiElm)
        {
            // Adds rather than replaces, so earlier children stay until RemoveChild clears the
            // grid.
            m_Grid.Children.Add(uiElm);
        }

        public void RemoveChild()
        {
            m_Grid.Children.Clear();
        }

        private void FullScreen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement).IsMouseCaptured)
            {
                RemoveChild();
                DataContext = null;
                Hide();
            }
        }

        private void FullScreen_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The preview event is raised first. Marking it handled stops the MouseDoubleClick
            // handler, which therefore runs only when the source has mouse capture. This path
            // hides the window but keeps its content and DataContext.
            if (!(e.OriginalSource as FrameworkElement).IsMouseCaptured)
            {
                Hide();
                e.Handled = true;
            }
        }
    }
}
