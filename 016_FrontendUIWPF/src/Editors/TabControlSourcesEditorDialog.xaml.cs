/*
 * Modal dialog whose Apply button sets DialogResult to true, which the calling editor reads as
 * acceptance before copying names back.
 */
using System.Windows;
using System.Windows.Controls;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// TabControlSourcesEditorDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TabControlSourcesEditorDialog : BaseWindow
    {
        public TabControlSourcesEditorDialog()
        {
            InitializeComponent();
        }
        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing any other way leaves DialogResult unset, which ShowDialog returns as false.
            DialogResult = true;
            this.Close();
        }
    }
}
