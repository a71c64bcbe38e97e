/*
 * Send-data dialog whose only logic clears a shared window reference when it closes.
 */
using VeldeDor.Controls;
using System.Windows;
using System.Windows.Controls;

namespace GateWayFramework
{
    /// <summary>
    /// AddressSendDataDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AddressSendDataDlg : BaseWindow
    {
        public AddressSendDataDlg()
        {
            InitializeComponent();
        }

        private void dlgSend_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reset while closing, so SendDataAddress.CurrentWindows no longer points at this
            // window once it is gone.
            SendDataAddress.CurrentWindows = null;
        }
    }
}
