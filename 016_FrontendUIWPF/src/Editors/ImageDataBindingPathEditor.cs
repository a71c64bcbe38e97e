/*
 * Property-grid cell that lets the user pick an image file, reads its bytes and encodes them as
 * Base64 through Base64Helper. It stores that string in the bound property. The file filter
 * combines a localized description with a fixed list of extensions. The open dialog is created on
 * the first click and reused after that.
 */
using Apps.Localization;
using ICSharpCode.WpfDesign.PropertyGrid;
using System;
using System.Windows.Controls;
using System.Windows.Forms.Design;
using Apps.Log;
using VM.Utility;
using FrontendUI.WPF.Helper;


namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// ImageDataBindingPathEditor.xaml 的交互逻辑
    /// </summary>
    [TypeEditor(typeof(ImageDataEditorType))]
    public partial class ImageDataBindingPathEditor : UserControl
    {
        System.Windows.Forms.FileDialog _fileDialog;
        public ImageDataBindingPathEditor()
        {
            InitializeComponent();
        }
        protected static string CreateExtensionsString(string[] extensions, string sep)
        {
            // Null or empty input returns null. For example, {"bmp","jpg"} with ";" gives
            // "*.bmp;*.jpg", with no separator after the last item.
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
        protected static string CreateFilterEntry()
        {
            // Builds a filter such as
            // description(*.bmp,*.jpg,*.jpeg,*.png)|*.bmp;*.jpg;*.jpeg;*.png. The part before the
            // bar is the display text and the part after it is the pattern list.
            return GetFileDialogDescription() + "(" + CreateExtensionsString(GetExtensions(), ",") + ")|" + CreateExtensionsString(GetExtensions(), ";");
        }
        protected static string GetFileDialogDescription()
        {
            // The text passed here is a key for the localization lookup, not the displayed text
            // itself.
            return AppLocalizationService.GetLang("图像文件");
        }
        protected static string[] GetExtensions()
        {
            return new string[] { "bmp", "jpg", "jpeg","png"};
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_fileDialog == null)
            {
                _fileDialog = new System.Windows.Forms.OpenFileDialog();
                _fileDialog.Filter = CreateFilterEntry();
            }
            try
            {
                if (_fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // An empty path, or one longer than 260 characters, is ignored and the
                    // property is left unchanged.
                    if (string.IsNullOrEmpty(_fileDialog.FileName) || _fileDialog.FileName.Length > 260)
                    {
                        return;
                    }
                    var value = new ImageDataEditorType();
                    using (System.IO.FileStream stream = new System.IO.FileStream(_fileDialog.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        // The whole file is held in memory, with the array sized from the stream's
                        // length.
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);
                        value.Name = Base64Helper.Bytes2Base64(bytes);
                    }
                    var dr = this.DataContext as PropertyNode;
                    // The Base64 string itself, not the ImageDataEditorType object, is written to
                    // the property.
                    dr.FirstProperty.SetValue(value.Name);
                    
                }
            }
            catch (Exception ex)
            {
                // An error while reading the file or setting the property is logged and not passed
                // on to the caller.
                LogHelper.frontedLog.Error(ex);
            }
            finally
            {
                // Runs after every click that reaches the try block, whether the file was read,
                // skipped or failed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
