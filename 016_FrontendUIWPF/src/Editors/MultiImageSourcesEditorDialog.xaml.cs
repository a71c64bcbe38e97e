/*
 * Dialog whose Apply button closes it with a true result. The object it edits comes from the data
 * context that the caller sets.
 */
using System.Windows;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// MultiImageSourcesEditorDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MultiImageSourcesEditorDialog : BaseWindow
    {
        public MultiImageSourcesEditorDialog()
        {
            InitializeComponent();
        }

        

        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
