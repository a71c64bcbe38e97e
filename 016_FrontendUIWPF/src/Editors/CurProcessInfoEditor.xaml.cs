/*
 * A property-grid editor whose button opens the process picker and writes the chosen name into the
 * first property of the edited node.
 */
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.WpfDesign.PropertyGrid;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// CurProcessInfoEditor.xaml 的交互逻辑
    /// </summary>
    public partial class CurProcessInfoEditor : UserControl
    {
        public CurProcessInfoEditor()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // DataContext is used as the grid's PropertyNode; the picked value goes to its
            // FirstProperty.
            var property = DataContext as PropertyNode;
            var dialog = new CurProcessInfoEditorWindow();
            // A null dialog result counts as accepted; closing the window without double-clicking
            // a row gives false and leaves the property alone.
            if (dialog.ShowDialog() ?? true)
            {
                var temp = dialog.SelectedItem;
                property.FirstProperty.SetValue(temp);
            }
        }
    }
}
