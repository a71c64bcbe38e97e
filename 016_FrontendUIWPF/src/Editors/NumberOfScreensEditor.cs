/*
 * Drop-down property editor that offers fixed screen layouts, from "1" to "3x2", in a Windows
 * Forms list and returns the chosen text. Picking an item closes the drop-down through the stored
 * editor service. The base editor is used instead when the provider or context is missing, when
 * there is no editor service, or when the binding has no value type or has the value type
 * "readonly".
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Frontend.Base.Interface;


namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// 屏列面板编辑
    /// </summary>
    public class NumberOfScreensEditor:UITypeEditor
    {
        /// <summary>
        /// Kept in a field so that the selection handler can close the drop-down that EditValue
        /// opened.
        /// </summary>
        private IWindowsFormsEditorService _edSvc;
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        void SelectedValueChanged(object sender, System.EventArgs e)
        { 
            if (_edSvc != null) 
            { 
                _edSvc.CloseDropDown(); 
            }
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return base.EditValue(context, provider, value);
            _edSvc = provider.GetService(typeof(IWindowsFormsEditorService))
            as IWindowsFormsEditorService;

            if (context == null)
                return base.EditValue(context, provider, value);
            var binding = context.Instance as IBinding;
            if (binding == null || binding.ValueType == null || binding.ValueType == "readonly")
                return base.EditValue(context, null, value);

            if (_edSvc != null)
            {
                var listBox = new ListBox { SelectionMode = SelectionMode.One };
                listBox.Items.Add("1");
                listBox.Items.Add("1x2");
                listBox.Items.Add("2x1");
                listBox.Items.Add("2x2");
                listBox.Items.Add("2x3");
                listBox.Items.Add("3x2");
                listBox.Height = 200;
                // The handler is attached only while DropDownControl blocks. It is detached before
                // the list is read and disposed.
                listBox.SelectedValueChanged += SelectedValueChanged;
                _edSvc.DropDownControl(listBox);
                listBox.SelectedValueChanged -= SelectedValueChanged;
                var returnValue = listBox.SelectedItem;
                // Closing the drop-down without picking an item keeps the original value.
                if (returnValue == null)
                {
                    returnValue = value;
                }
                listBox.Dispose();
                return returnValue;
            }
            return base.EditValue(context, provider, value);
        }
    }
}
