// Stand-in for the property grid of the WPF designer (ICSharpCode.WpfDesign.Designer.PropertyGrid,
// not served): one row per browsable property of the selected item, as the item describes itself.
// A property whose [Editor] is a WPF control gets that control (its DataContext the row's
// PropertyNode); one whose editor is a UITypeEditor gets a text box and a "..." button that runs
// it; any other a text box through the property's converter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Design;
using ICSharpCode.WpfDesign.PropertyGrid;
using ICSharpCode.WpfDesign.XamlDom;
using Forms = System.Windows.Forms;

namespace ICSharpCode.WpfDesign.Designer.PropertyGrid
{
    /// <summary>The rows of the grid.</summary>
    public class PropertyGrid
    {
        public List<PropertyNode> Nodes { get; } = new List<PropertyNode>();

        /// <summary>Reads every row's value again.</summary>
        public void Reload()
        {
            foreach (PropertyNode node in Nodes)
                node.Reload();
        }
    }

    public class PropertyGridView : ContentControl
    {
        private readonly StackPanel rows = new StackPanel();
        private IEnumerable<DesignItem> selectedItems;

        public PropertyGridView()
        {
            Content = new ScrollViewer { Content = rows, Width = 320 };
            Loaded += (s, e) => XamlPropertyValidationFunc.PropertyTransValidate += OnPropertyTransValidate;
            Unloaded += (s, e) => XamlPropertyValidationFunc.PropertyTransValidate -= OnPropertyTransValidate;
        }

        public PropertyGrid PropertyGrid { get; } = new PropertyGrid();

        /// <summary>Raised when a control refuses a value set to one of its properties.</summary>
        public event EventHandler PropertyValidateTipTrans;

        /// <summary>The items whose properties are shown; the grid shows the first one's.</summary>
        public IEnumerable<DesignItem> SelectedItems
        {
            get { return selectedItems; }
            set
            {
                selectedItems = value;
                rows.Children.Clear();
                PropertyGrid.Nodes.Clear();
                // Only the first selected item's properties become rows, and each row edits that
                // item alone. The designer's own grid instead shows the properties that all
                // selected items share, and sets a value on every one of them.
                DesignItem item = value?.FirstOrDefault();
                if (item == null)
                    return;
                foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(item.Component))
                {
                    DesignItemProperty property = item.Properties.GetProperty(descriptor.Name);
                    if (!descriptor.IsBrowsable || property == null)
                        continue;
                    PropertyNode node = new PropertyNode(descriptor, property);
                    PropertyGrid.Nodes.Add(node);
                    rows.Children.Add(Row(node));
                }
            }
        }

        private static UIElement Row(PropertyNode node)
        {
            DockPanel row = new DockPanel { DataContext = node, Margin = new Thickness(2) };
            TextBlock name = new TextBlock { Text = node.Descriptor.DisplayName, Width = 120 };
            DockPanel.SetDock(name, Dock.Left);
            row.Children.Add(name);
            Type editorType = node.Descriptor.Attributes.OfType<EditorAttribute>()
                .Select(a => Type.GetType(a.EditorTypeName)).FirstOrDefault(t => typeof(FrameworkElement).IsAssignableFrom(t));
            if (editorType != null)
            {
                row.Children.Add((UIElement)Activator.CreateInstance(editorType));
                return row;
            }
            EditorService service = new EditorService(node);
            UITypeEditor editor = node.Descriptor.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
            if (editor != null && editor.GetEditStyle(service) != UITypeEditorEditStyle.None)
            {
                Button edit = new Button { Content = "..." };
                edit.Click += (s, e) => node.Value = editor.EditValue(service, service, node.Value);
                DockPanel.SetDock(edit, Dock.Right);
                row.Children.Add(edit);
            }
            TextBox text = new TextBox { IsReadOnly = node.Descriptor.IsReadOnly || !node.Descriptor.Converter.CanConvertFrom(typeof(string)) };
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(PropertyNode.ValueText)));
            row.Children.Add(text);
            return row;
        }

        private void OnPropertyTransValidate(object sender, PropertyTransValidateEventArgs e)
        {
            PropertyValidateTipTrans?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>What a UITypeEditor gets: the row's object and property, and drop-downs and dialogs.</summary>
        private sealed class EditorService : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            private readonly PropertyNode node;
            private Forms.Form dropDown;

            public EditorService(PropertyNode node)
            {
                this.node = node;
            }

            public IContainer Container
            {
                get { return null; }
            }

            public object Instance
            {
                get { return node.FirstProperty.DesignItem.Component; }
            }

            public PropertyDescriptor PropertyDescriptor
            {
                get { return node.Descriptor; }
            }

            public bool OnComponentChanging()
            {
                return true;
            }

            public void OnComponentChanged()
            {
            }

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            }

            /// <summary>Shows control under the mouse until CloseDropDown or a click elsewhere.</summary>
            public void DropDownControl(Forms.Control control)
            {
                using (dropDown = new Forms.Form
                {
                    FormBorderStyle = Forms.FormBorderStyle.None,
                    StartPosition = Forms.FormStartPosition.Manual,
                    Location = Forms.Cursor.Position,
                    ShowInTaskbar = false,
                    AutoSize = true,
                    AutoSizeMode = Forms.AutoSizeMode.GrowAndShrink
                })
                {
                    dropDown.Controls.Add(control);
                    dropDown.Deactivate += (s, e) => dropDown.Close();
                    dropDown.ShowDialog();
                    dropDown.Controls.Remove(control);
                }
                dropDown = null;
            }

            public void CloseDropDown()
            {
                dropDown?.Close();
            }

            public Forms.DialogResult ShowDialog(Forms.Form dialog)
            {
                return dialog.ShowDialog();
            }
        }
    }
}
