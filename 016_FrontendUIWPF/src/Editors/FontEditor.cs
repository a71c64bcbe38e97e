/*
 * Property-grid editor that opens a modal Windows Forms font dialog and returns the font the user
 * picks. If the dialog is cancelled or no editor service is available, it returns the incoming
 * value. The dialog is built once per editor instance and reused. _value carries the result
 * through EditValue and is cleared before the method returns.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms.Design;


namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// Font編輯器
    /// </summary>
    [SecurityCritical]
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class FontEditor : System.Drawing.Design.UITypeEditor
    {
        System.Windows.Forms.FontDialog _fontDialog;

        object _value;
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            _value = value;
            if (provider != null)
            {
                IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)
                    provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    // Built on the first edit. Apply, color, vertical fonts and effects are
                    // hidden, so only family, size and style can be picked.
                    if (_fontDialog == null)
                    {
                        _fontDialog = new System.Windows.Forms.FontDialog();
                        _fontDialog.ShowApply = false;
                        _fontDialog.ShowColor = false;
                        _fontDialog.AllowVerticalFonts = false;
                        _fontDialog.ShowEffects = false;
                    }

                    // A value that is not a Font leaves the dialog showing the font it held from
                    // the previous edit.
                    if (value is System.Drawing.Font)
                        _fontDialog.Font = (System.Drawing.Font)value;

                    if (_fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _value =_fontDialog.Font;
                    }
                }
            }
            // Clearing _value after copying it stops the editor from holding the edited font
            // between calls.
            value = _value;
            _value = null;
            return value;
        }


        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
