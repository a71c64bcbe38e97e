/*
 * Borderless, topmost window, hidden from the taskbar, that hosts elements in its grid and closes
 * on Escape or any double-click. Callers add content with SetChild and clear all of it with
 * RemoveChild.
 */
using System.Windows;
using System.Windows.Input;
using Apps.PcUI;

namespace GateWay.Xml.Controls
{
    /// <summary>
    /// Interaction logic for FullScreen.xaml
    /// </summary>
    public partial class FullScreen : Window
    {
        void FullScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        void FullScreen_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
            // Handled in the preview phase, so the double-click does not reach the hosted content.
            e.Handled = true;
        }

        public FullScreen()
        {
            InitializeComponent();

            ShowInTaskbar = false;
            Topmost = true;

            this.KeyDown += FullScreen_KeyDown;
            this.PreviewMouseDoubleClick += FullScreen_PreviewMouseDoubleClick;

            WpfScreen scr = WpfScreen.GetScreenFrom(Owner);
            // When no screen is found the constructor returns early and keeps the normal border,
            // though OnApplyTemplate still maximizes the window.
            if (scr == null)
                return;
            Left = scr.WorkingArea.Left;
            Top = scr.WorkingArea.Top;

            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            WindowState = WindowState.Maximized;
        }

        public void SetChild(UIElement uiElm)
        {
            m_Grid.Children.Add(uiElm);
        }

        public void RemoveChild()
        {
            m_Grid.Children.Clear();
        }
    }
}
