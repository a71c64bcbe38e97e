/*
 * Modal property-grid editor that opens the edited object in its own design tab of the main
 * frontend window. It adds a tab with a new design surface only when none is bound to the object,
 * then navigates to it. The property value is returned unchanged, so the edit only changes which
 * tab is shown.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.Designer.Services;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace FrontendUI.WPF.Editors
{
    public class SubWindowEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, a service provider, a Windows Forms editor service or an
            // instance, the value comes back unchanged and no tab is opened; the service is
            // checked here but not used afterwards.
            if (context == null || provider == null || ((IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService))) == null || context.Instance == null)
            {
                return value;
            }
            var win = FrontendWindowInstanceHelper.GetInstance();
            if (win != null)
            {
                var tabControl = win.GetTabControl();
                if(tabControl.GetItemIndex(context.Instance) < 0)
                {
                    // Unlike the button editor for SubWindow, this leaves the tab's ClosAble flag
                    // at its default.
                    tabControl.Items.Add(new FrontTabItem()
                    {
                        DataContext = context.Instance,
                        Content = new DesignSurface()
                    });
                }
                tabControl.Navigate(context.Instance);
            }
            // Returned as given, so the grid records no change to the property.
            return value;
        }
    }
}
