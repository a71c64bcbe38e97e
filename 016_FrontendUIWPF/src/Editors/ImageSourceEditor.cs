/*
 * Modal property-grid editor that opens a file dialog and reads the chosen image into a Base64
 * string, which it returns as the new value. The filter comes from the virtual
 * GetFileDialogDescription and GetExtensions, so a subclass can change the description or the file
 * types. The dialog and its filter are built once per editor instance. Cancelling, an empty or
 * overlong path, or a missing editor service all return the incoming value.
 */
using Apps.Localization;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;
using VM.Utility;
using ICSharpCode.WpfDesign.PropertyGrid;
using Helper = FrontendUI.WPF.Helper;

namespace FrontendUI.WPF.Editors
{
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class ImageSourceEditor : UITypeEditor
    {
        /// <summary>
        /// Created on the first edit, so the filter reflects the overrides in effect then and is
        /// never rebuilt.
        /// </summary>
        System.Windows.Forms.FileDialog _fileDialog;
        /// <summary>
        /// 创建拓展字符串
        /// </summary>
        protected static string CreateExtensionsString(string[] extensions, string sep)
        {
            // Null or empty input gives null. For example, {"png","gif"} with "," gives
            // "*.png,*.gif".
            if (extensions == null || extensions.Length == 0)
            {
                return null;
            }
            string extString = null;
            for (int i = 0; i < extensions.Length - 1; i++)
            {
                extString += "*." + extensions[i] + sep;
            }
            return extString + "*." + extensions[extensions.Length - 1];
        }
       protected  static string CreateFilterEntry(ImageSourceEditor e)
        {
            // Takes the instance so that a subclass's virtual description and extensions are used.
            // The display part separates extensions with commas and the pattern part with
            // semicolons.
            return e.GetFileDialogDescription() + "(" + CreateExtensionsString(e.GetExtensions(), ",") + ")|" + CreateExtensionsString(e.GetExtensions(), ";");
        }
        /// <summary>
        /// 创建可视化框
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The editor service is only checked for, never used, because the dialog is shown
            // directly. Without a provider or service, the value comes back untouched.
            if (provider != null && provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService)) != null)
            {
                if (_fileDialog == null)
                {
                    _fileDialog = new System.Windows.Forms.OpenFileDialog();
                    _fileDialog.Filter = CreateFilterEntry(this);
                }
                try
                {
                    if (_fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (string.IsNullOrEmpty(_fileDialog.FileName) || _fileDialog.FileName.Length > 260)
                        {
                            // An empty path, or one longer than 260 characters, keeps the old
                            // value.
                            return value;
                        }
                        using (System.IO.FileStream stream = new System.IO.FileStream(_fileDialog.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            byte[] bytes = new byte[stream.Length];
                            stream.Read(bytes, 0, bytes.Length);
                            // The value changes from whatever type it arrived as to a Base64
                            // string.
                            value = Base64Helper.Bytes2Base64(bytes);
                        }
                    }
                  
                }
                finally
                {
                    // Runs whether the dialog was cancelled, succeeded or threw. Exceptions still
                    // reach the caller, because this editor has no catch block.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            return value;
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        protected virtual string GetFileDialogDescription()
        {
            return AppLocalizationService.GetLang("图像文件");
        }
        protected virtual string[] GetExtensions()
        {
            // Accepts gif as well as the four types used by ImageDataBindingPathEditor.
            return new string[] { "bmp", "jpg", "jpeg", "png", "gif" };
        }
    }
}
