/*
 * Drop-down property-grid editor that lets the user choose an IBinding's value type from "string",
 * "int" and "float". It falls back to the base editor, which returns the value unchanged, when
 * there is no provider or context, when the instance is not an IBinding, when its ValueType is
 * null or "readonly", or when no editor service is available. Otherwise it shows a list box in the
 * drop-down and closes it on the first selection, returning the selected entry or the original
 * value if nothing was chosen.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Frontend.Base.Interface;


namespace FrontendUI.WPF.Editors
{
    public class ValueTypeEditor : UITypeEditor
    {
        /// <summary>
        /// Set on each EditValue call so the selection handler can close the drop-down opened by
        /// that same call.
        /// </summary>
        IWindowsFormsEditorService _edSvc;
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        /// <summary>
        /// Closing on selection makes one click both choose and commit a value.
        /// </summary>
        void SelectedValueChanged(object sender, EventArgs e)
        {
            //关闭下拉页面
            if (_edSvc != null)
                _edSvc.CloseDropDown();
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return base.EditValue(context, null, value);
            _edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (context == null)
                return base.EditValue(null, provider, value);
            var instance = context.Instance as IBinding;
            if (instance != null && instance.ValueType != null)
            {
                // A ValueType of "readonly" blocks editing, returning the current value unchanged.
                if (instance.ValueType == "readonly")
                {
                    return base.EditValue(context, null, value);
                }
            }
            if (instance == null || instance.ValueType == null)
            {
                return base.EditValue(context, null, value);
            }
            //下拉框
            if (_edSvc == null)
                return base.EditValue(context, provider, value);
            //初始化ListBox控件
            var lb = new ListBox();
            // Single selection means SelectedItem holds at most one entry.
            lb.SelectionMode = SelectionMode.One;
            lb.Items.Add("string");
            lb.Items.Add("int");
            lb.Items.Add("float");
            //选择项改变的时候调用SelectedValueChanged
            lb.SelectedValueChanged += SelectedValueChanged;
            //设置ListBox为下拉控件
            _edSvc.DropDownControl(lb);
            // DropDownControl blocks until the drop-down closes, so the handler is removed only
            // after the user is done.
            lb.SelectedValueChanged -= SelectedValueChanged;
            var retVal = lb.SelectedItem as object;
            
            // Closing without choosing keeps the original; for example, a value of "int" with no
            // pick returns "int", while picking "float" returns "float".
            if (retVal == null)
            {
                retVal = value;
            }
            // The list box is created anew on each call, so it is disposed once its selection has
            // been read.
            lb.Dispose();
            return retVal;
        }
    }
}
