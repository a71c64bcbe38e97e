/*
 * Property-grid button editor that opens a shape configuration dialog for the selected
 * ImageControl and writes the resulting shape path back into the edited property. The dialog's
 * command and item list come from bindings resolved against the control itself. When the dialog
 * closes, its ConfigCommand runs with the current item list, and only after that does the editor
 * read ShapeObjectPath from the control.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.PropertyGrid;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VM.Controls;
using Path = System.IO.Path;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// ShapeBindingPathEditor.xaml 的交互逻辑
    /// </summary>
    [TypeEditor(typeof(ShapeEditorType))]
    public partial class ShapeBindingPathEditor : UserControl
    {
        public ShapeBindingPathEditor()
        {
            this.InitializeComponent();
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing unless the grid row is backed by a design item whose component is an
            // ImageControl.
            var propertyNode = this.DataContext as PropertyNode;
            if (propertyNode != null && propertyNode.FirstProperty != null && propertyNode.FirstProperty.DesignItem != null)
            {
                if (propertyNode.FirstProperty.DesignItem.Component is ImageControl si)
                {
                    var win = new ShapesConfig();
                    // These string paths resolve against the DataContext set two lines below;
                    // bindings follow DataContext changes, so setting it afterwards still connects
                    // them.
                    win.SetBinding(ShapesConfig.ConfigCommandProperty, "ShapesConfigCommand");
                    win.SetBinding(ShapesConfig.ItemsSourceProperty, "ShapeSourceList");
                    win.DataContext = si;
                    win.ShowDialog();
                    // ShowDialog blocks until the dialog has closed, so the close handler has
                    // already run the command by the time the path is read here.
                    var str = si.ShapeObjectPath;
                    // A null path leaves the property untouched; an empty string is still written.
                    if (str == null) return;
                    propertyNode.FirstProperty.SetValue(str);
                }
            }
        }
    }

    public partial class ShapesConfig : BaseWindow
    {
        /// <summary>
        /// With the default of null, closing the dialog runs no command.
        /// </summary>
        public static readonly DependencyProperty ConfigCommandProperty = DependencyProperty.Register("ConfigCommand", typeof(ICommand), typeof(ShapesConfig), new PropertyMetadata(null));
        public ICommand ConfigCommand { get => (ICommand)GetValue(ConfigCommandProperty); set => SetValue(ConfigCommandProperty, value); }
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList), typeof(ShapesConfig), new PropertyMetadata(null));
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ShapesConfig()
        {
            InitializeComponent();
            // Runs on every close, however the window was closed, and hands the command whatever
            // list ItemsSource holds at that moment.
            Closed += (s, e) =>
            {
                ConfigCommand?.Execute(ItemsSource);
            };
        }
    }
}
