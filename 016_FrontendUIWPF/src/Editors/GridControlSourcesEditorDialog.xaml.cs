using System.Windows;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// The sources of a GridControl: its row and column names and what each cell is bound to.
    /// </summary>
    public partial class GridControlSourcesEditorDialog : BaseWindow
    {
        public GridControlSourcesEditorDialog()
        {
            InitializeComponent();
        }

        /// <summary>Apply reports true, so the grid saves its data.</summary>
        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
