/*
 * Device-modification dialog whose code-behind only builds its XAML content; its wheel handler has
 * an empty body.
 */
using GateWay.Control;
using VeldeDor.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GateWayFramework
{
    /// <summary>
    /// ModifyCommunicationDeviceDlg.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyCommunicationDeviceDlg : BaseWindow
    {
        public ModifyCommunicationDeviceDlg()
        {
            InitializeComponent();
        }

       

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
         
        }
    }
}
