/*
 * Code-behind for a parameter window owned by the application's main window. A static flag tracks
 * whether one is open, and on close the previously active window is brought back to the front.
 */
using Apps.XmlUI;
using System;
using System.Windows;
using System.Windows.Controls;
using VM.Controls;
using VM.PlatformSDKCS;
using Apps.UIHelper;
using Apps.Interface;
using Apps.Localization;

namespace VisionMaster.ParamTab
{
    /// <summary>
    /// ParamsTabControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParamsTabControl : BaseWindow
    {
        /// <summary>
        /// Shared by every instance and set on load and cleared on close, so with several windows
        /// open it reflects only the latest event.
        /// </summary>
        public static bool IsAlive = false;
        public bool ShowImage { get; set; }
        public ParamsTabControl()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (!IsAlive) IsAlive = true;
        }
        protected override void OnClosed(EventArgs e)
        {
            // LastWindow comes from BaseWindow; it is made topmost if it was not, then activated,
            // before the base close logic runs.
            bool top = false;
            Window lastWnd = LastWindow;
            if (lastWnd != null)
            {
                top = lastWnd.Topmost;
                if (!top) lastWnd.Topmost = true;
                lastWnd.Activate();
            }
            if (IsAlive) IsAlive = false;
            base.OnClosed(e);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
