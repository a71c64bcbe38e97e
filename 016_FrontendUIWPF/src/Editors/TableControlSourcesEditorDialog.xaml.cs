/*
 * Modal dialog whose Apply button sets DialogResult to true, the result the table source editor
 * shows it with.
 */
using System.Windows;
using System.Windows.Controls;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// TableControlSourcesEditorDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TableControlSourcesEditorDialog : BaseWindow
    {
        public TableControlSourcesEditorDialog()
        {
            InitializeComponent();
        }
        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing by other means leaves DialogResult unset, so ShowDialog returns false.
            DialogResult = true;
            this.Close();
        }
    }
}
