/*
 * A dialog built on BaseWindow; its layout comes from XAML, which the constructor loads.
 */
using VeldeDor.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// ModifyEventDlg.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyEventDlg : BaseWindow
    {
        public ModifyEventDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes no action and leaves e.Handled unset, so the wheel event keeps travelling to other
        /// handlers.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
           
            
        }
    }
}
