/*
 * Property-grid cell that opens MultiImageSourcesEditorDialog when the design item is a
 * MultiImageControl. The property's value becomes the dialog's data context, so the dialog works
 * on that object directly.
 */
using ICSharpCode.WpfDesign.PropertyGrid;
using System.Windows;
using System.Windows.Controls;
using FrontendUI.WPF.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// MultiImageSourcesEditor.xaml 的交互逻辑
    /// </summary>
    [TypeEditor(typeof(MultiImageSourcesEditorType))]
    public partial class MultiImageSourcesEditor : UserControl
    {
        public MultiImageSourcesEditor()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var property = this.DataContext as PropertyNode;
            // Does nothing unless the cell is bound to a PropertyNode that has a first property
            // and a design item behind it.
            if (property == null || property.FirstProperty == null || property.FirstProperty.DesignItem == null)
            {
                return;
            }
            if (  property.FirstProperty.DesignItem.Component is FrontendUI.WPF.Controls.MultiImageControl)
            {
                object instance=
                property.Value;
                // The dialog result is not read, so nothing here writes a value back or rolls back
                // changes.
                var win = new MultiImageSourcesEditorDialog();
                win.DataContext = instance;
                win.ShowDialog();
            }

        }
    }
}
