/*
 * Property-grid button editor that opens the data-source dialog matching the selected component. A
 * TableControl gets its dialog with no follow-up step. A GridControl gets its own dialog and has
 * SaveData called unless the dialog was explicitly cancelled.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.PropertyGrid;
using System.Windows;
using System.Windows.Controls;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// TableControlSourcesEditor.xaml 的交互逻辑
    /// </summary>
    public partial class TableControlSourcesEditor : System.Windows.Controls.UserControl
    {
        public TableControlSourcesEditor()
        {
            this.InitializeComponent();
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var propertyNode = this.DataContext as PropertyNode;
            if (propertyNode != null && propertyNode.FirstProperty != null && propertyNode.FirstProperty.DesignItem != null)
            {
                // TableControl is tested first, so a component matching both types gets the table
                // dialog.
                if (propertyNode.FirstProperty.DesignItem.Component is TableControl ti)
                {
                    var win = new TableControlSourcesEditorDialog() { DataContext = ti };
                    win.ShowDialog();
                }
                else if (propertyNode.FirstProperty.DesignItem.Component is GridControl gc)
                {
                    var win = new GridControlSourcesEditorDialog() { DataContext = gc };
                    var rst = win.ShowDialog();
                    // A true or null result counts as acceptance; only an explicit false skips
                    // saving.
                    if (rst != false)
                    {
                        gc.SaveData();
                    }
                }
            }
        }
    }
}
