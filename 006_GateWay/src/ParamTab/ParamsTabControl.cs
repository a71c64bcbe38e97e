/*
 * A window that hosts parameter tabs and is owned by the main window when one exists. A static
 * flag shared by all instances records whether one is open. When ShowImage is set before loading,
 * it widens the layout. On the tab control's Loaded event it selects the first visible tab.
 */
using VeldeDor.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace GateWay.ParamTab
{
    /// <summary>
    /// ParamsTabControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParamsTabControl : BaseWindow
    {
        /// <summary>
        /// Shared by every instance. The first load of any window sets it, and closing a window
        /// sets it back to false.
        /// </summary>
        public static bool IsAlive = false;

        public bool ShowImage { get; set; }
        public ParamsTabControl()
        {
            InitializeComponent();
            // Application.Current is null when no WPF application is running, which leaves the
            // window without an owner.
            Owner = Application.Current?.MainWindow;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            if(!IsAlive)
                IsAlive = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            IsAlive = false;
            base.OnClosed(e);
        }
        

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if(ShowImage)
            {
                // This only takes effect if ShowImage is set before Loaded fires, and myGrid needs
                // at least two columns: the first is fixed at 400 pixels and the second takes the
                // rest.
                myGrid.ColumnDefinitions[0].Width = new GridLength(400.0,GridUnitType.Pixel); 
                myGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            }
        }

        private void BaseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Tab_Loaded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < tab.Items.Count; i++)
            {
                // Items with no generated container yet give null and are skipped, as are Hidden
                // or Collapsed tabs; if none match, the selection is left unchanged.
                if (tab.ItemContainerGenerator.ContainerFromIndex(i) is TabItem ti && ti.Visibility == Visibility.Visible)
                {
                    tab.SelectedIndex = i;
                    break;
                }
            }
        }
    }
}
