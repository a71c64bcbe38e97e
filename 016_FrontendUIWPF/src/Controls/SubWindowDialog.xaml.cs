/*
 * Shows the contents of a SubWindow's document in its own window. When its template is applied, it
 * parses the XAML of the SubWindow in its DataContext into a RootControl, sizes itself around that
 * control, takes its header brush and centres itself on its screen. It closes itself when the
 * solution-load-end callback fires. On close it unsubscribes from that callback, clears the
 * SubWindow's _dialog field and disposes its content.
 */
using Apps.PcUI;
using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// SubWindowDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SubWindowDialog : VM.Controls.BaseWindow
    {
        public SubWindowDialog()
        {
            InitializeComponent();
            // OnClosed removes this handler, so a closed dialog no longer receives the callback.
            VM.Core.VmSolution.OnSolutionLoadEndCallBack += OnSolutionLoadeded;
        }

        void OnSolutionLoadeded(object sender, EventArgs e)
        {
            // Queues Close on the dialog's dispatcher rather than closing inside the callback.
            Dispatcher.BeginInvoke(new Action(() => this.Close()));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var subWindow = this.DataContext as SubWindow;
            if (subWindow == null)
            {
                return;
            }
            // If parsing fails or the result is not a RootControl, content is null, and the window
            // is left unsized and uncentred.
            RootControl content = !string.IsNullOrEmpty(subWindow.Document)
                ? ParseXaml(VM.Utility.Base64Helper.Base64StringToString(subWindow.Document)) as RootControl
                : ParseXaml(new MemoryStream(Helper.DocumentManager.Instance().DefaultSubBuffer)) as RootControl;
            this.Content = content;
            if (content != null)
            {
                double height = content.Height;
                double width = content.Width;
                // The window adds 34 to the height and 4 to the width around the content; for
                // example, 400×300 content gives a 404×334 window.
                this.Height = height + 34;
                this.Width = width + 4;
            }

            if (content != null && content.HeaderBrush != null)
            {
                this.TopBorderBrush = this.HeaderBrush = content.HeaderBrush;
            }
            if (content != null)
            {
                // Once the window has taken the designed size, the content's fixed size is cleared
                // and it is stretched, so it follows later window resizes.
                content.Height = double.NaN;
                content.Width = double.NaN;
                content.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                content.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

                var screen = WpfScreen.GetScreenFrom(this);
                // Centres within the working area; for example, with a working area 1920 wide
                // starting at 0 and a window 404 wide, Left = (1920 − 404) / 2 = 758.
                var left = (screen.WorkingArea.Width - this.Width) / 2 + screen.WorkingArea.Left;
                var top = (screen.WorkingArea.Height - this.Height) / 2 + screen.WorkingArea.Top;
                this.Left = left;
                this.Top = top;
            }

        }

        /// <summary>
        /// Any parse error gives null instead of an exception.
        /// </summary>
        public static object ParseXaml(string xml)
        {
            try
            {
                return XamlReader.Parse(xml);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object ParseXaml(Stream ms)
        {
            try
            {
                // The using block disposes the caller's stream whether parsing succeeds or fails.
                using (ms)
                {
                    return XamlReader.Load(ms);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            VM.Core.VmSolution.OnSolutionLoadEndCallBack -= OnSolutionLoadeded;
            var subWindow = this.DataContext as SubWindow;
            if (subWindow != null)
            {
                // Clearing the field makes the next click on the SubWindow create a new dialog
                // instead of activating this closed one.
                subWindow._dialog = null;
            }
            var d = this.Content as IDisposable;
            if (d != null)
            {
                d.Dispose();
            }
            this.Content = null;
            this.DataContext = null;
        }
    }
}
