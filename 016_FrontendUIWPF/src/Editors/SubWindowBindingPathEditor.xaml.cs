/*
 * Property-grid button editor that opens the selected SubWindow for design in the main frontend
 * window's tab control. If no tab is bound to that SubWindow yet, a closable tab holding a new
 * design surface is added. Then the tab control navigates to it, so a second click reuses the
 * existing tab instead of adding a duplicate.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.PropertyGrid;
using Microsoft.Win32;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Design;
using VM.Controls;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// SubWindowBindingPathEditor.xaml 的交互逻辑
    /// </summary>
    [TypeEditor(typeof(SubWindowEditorType))]
    public partial class SubWindowBindingPathEditor : UserControl
    {
        public SubWindowBindingPathEditor()
        {
            this.InitializeComponent();
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var propertyNode = this.DataContext as PropertyNode;
            if(propertyNode!=null&&propertyNode.FirstProperty!=null&&propertyNode.FirstProperty.DesignItem!=null)
            {
                if(propertyNode.FirstProperty.DesignItem.Component is SubWindow si)
                {
                    // With no frontend window available, the click has no effect.
                    var frontendWindow=FrontendWindowInstanceHelper.GetFrontendWindow();
                    if(frontendWindow!=null)
                    {
                        var tabControl=frontendWindow.GetTabControl();
                        // A negative index means no tab currently belongs to this SubWindow.
                        var index=tabControl.GetItemIndex(si);
                        if (index < 0)
                        {
                            // The new tab's DataContext is the SubWindow, which is what
                            // GetItemIndex and Navigate look tabs up by.
                            tabControl.Items.Add(new FrontTabItem()
                            {
                                DataContext = si,
                                ClosAble = true,
                                Content = new DesignSurface()
                            });
                        }
                        // Runs whether the tab was just added or already existed.
                        tabControl.Navigate(si);
                    }
                }
            }                
        }
    }
}
