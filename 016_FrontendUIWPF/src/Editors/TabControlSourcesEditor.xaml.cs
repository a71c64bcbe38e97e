/*
 * Property-grid button editor for renaming the tabs of a Tab control through a dialog. It copies
 * each TabColumns name into a freshly cleared EditTabItems list, lets the dialog edit that list
 * with the Tab as its DataContext, and, when the dialog is not cancelled, copies changed names
 * back by position. The real TabColumns are never edited directly, so cancelling discards all
 * renames.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.PropertyGrid;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// TabControlSourcesEditor.xaml 的交互逻辑
    /// </summary>
    public partial class TabControlSourcesEditor : System.Windows.Controls.UserControl
    {
        public TabControlSourcesEditor()
        {
            this.InitializeComponent();
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var propertyNode = this.DataContext as PropertyNode;
            if (propertyNode != null && propertyNode.FirstProperty != null && propertyNode.FirstProperty.DesignItem != null)
            {
                if (propertyNode.FirstProperty.DesignItem.Component is Tab ti)
                {
                    var win = new TabControlSourcesEditorDialog() { DataContext = ti };
                    // Clearing first keeps edits left over from an earlier session out of this
                    // one.
                    ti.EditTabItems.Clear();
                    foreach (var item in ti.TabColumns)
                    {
                        // Only the name is copied into the edit item.
                        var edi = new EditTabItem() {
                          TabItemName= item.TabItemName
                        };
                        ti.EditTabItems.Add(edi);
                    }
                    var rst = win.ShowDialog();
                    // Anything other than an explicit false, including a null result, is taken as
                    // acceptance.
                    if (rst != false)
                    {
                        if (ti.EditTabItems != null && ti.EditTabItems.Count() > 0)
                        {
                            var count = ti.EditTabItems.Count();
                            // Index i in EditTabItems corresponds to index i in TabColumns because
                            // both lists were filled in the same order above; for example, tabs
                            // named A and B edited to A and C update only TabColumns[1].
                            for (int i = 0; i < count; i++)
                            {
                                // Assigning only on a difference leaves unchanged tabs' setters
                                // untouched.
                                if (ti.TabColumns[i].TabItemName != ti.EditTabItems[i].TabItemName)
                                {
                                    ti.TabColumns[i].TabItemName = ti.EditTabItems[i].TabItemName;
                                }
                            }                           
                        }
                    }                  
                }                
            }                
        }
    }
}
