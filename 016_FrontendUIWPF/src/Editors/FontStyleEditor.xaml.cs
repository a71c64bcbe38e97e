/*
 * Property-grid cell that opens FontStyleEditorWindow on the bound System.Drawing.Font. If the
 * window is accepted, it writes a new Font built from the window's result back to the property.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.WpfDesign.PropertyGrid;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// FontStyleEditor.xaml 的交互逻辑
    /// </summary>
    public partial class FontStyleEditor : UserControl
    {
        public FontStyleEditor()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var property = this.DataContext as PropertyNode;
            var win = new FontStyleEditorWindow((Font)property.FirstProperty.ValueOnInstance);
            // A null dialog result counts as accepted. The result's family, size and style are
            // copied into a fresh Font.
            if (win.ShowDialog() ?? true)
            {
                property.FirstProperty.SetValue(new Font(win.fontInstance.FontFamily,win.fontInstance.Size,win.fontInstance.Style));
            }
        }
    }
}
