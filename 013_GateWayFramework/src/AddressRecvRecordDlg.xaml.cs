/*
 * Dialog showing received data that keeps its text box scrolled to the newest text.
 */
using GateWay.Control;
using VeldeDor.Controls;
using System.Windows;
using System.Windows.Controls;

namespace GateWayFramework
{
    /// <summary>
    /// AddressRecvRecordDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AddressRecvRecordDlg : BaseWindow
    {
        public AddressRecvRecordDlg()
        {
            InitializeComponent();
        }

        private void tbxReceiveData_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls to the end on every change, so appended data stays visible even after the
            // user scrolls up.
            tbxRecvData.ScrollToEnd();
        }
    }
}
