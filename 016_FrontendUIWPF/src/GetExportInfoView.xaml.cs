/*
 * Collects export settings in a dialog: project name, output folder, icon file, export kind and
 * project kind. On load it shows a default icon from the application's Resources folder and fills
 * both combo boxes with items whose TypeID values come from the private enums. The OK handler
 * copies the inputs into the internal string fields and validates them through CheckProjectName,
 * which relies on IsValidDirectoryEntryName and IsValidPath. It sets DialogResult to true only
 * when every check passes, so callers read the fields after a true result. Keyboard input to the
 * name box is limited to ASCII letters and digits with no spaces.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Apps.UIHelper.Extern;
using VM.Controls;
using VM.PlatformSDKCS;
using VMControls.Interface;
using VM.Core;
using Apps.Localization;

using System.Windows.Forms;
using FrontendUI.WPF.Helper;
using System.IO;

using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;


namespace FrontendUI.WPF
{
    /// <summary>
    /// 导出窗口
    /// </summary>
    public partial class GetExportInfoView : BaseWindow
    {

        /// <summary>
        /// Numbered from 1; the number is stored as TypeID in the export-kind combo box and
        /// compared as a string in CheckProjectName.
        /// </summary>
        private enum ExportExeType
        {
            Exe = 1,
            VmCodeProject,
            ExeAndVmCodeProject,
        }
        /// <summary>
        /// Wpf is 1 and Winform is 2; these are stored as TypeID in the project-kind combo box.
        /// </summary>
        private enum ExportProjectType
        {
            Wpf = 1,
            Winform,
        }

        /// <summary>
        /// Combo box item: DisplayMemberPath shows TypeName and SelectedValuePath yields TypeID, so
        /// SelectedValue is the boxed int.
        /// </summary>
        private class ExeType
        {
            public int TypeID { get; set; }
            public string TypeName { get; set; }
        }
        /// <summary>
        /// Filled by BtnOk_Click; solutionType and projectType hold the selected TypeID as a
        /// string, for example "3" for exe+vmCodeProject.
        /// </summary>
        internal string solutionName = string.Empty;
        /// <summary>
        /// Set to the default icon on load and replaced when the user picks a file.
        /// </summary>
        internal string iconPath = string.Empty;
        internal string solutionType = string.Empty;
        internal string solutionPath = string.Empty;
        internal string projectType = string.Empty;

        /// <summary>
        /// IsValidPath rejects lengths of 260 or more, so the longest accepted path has 259
        /// characters.
        /// </summary>
        public static readonly int MaxPathLength = 260;//参考DOS下文件名最大长度
        /// <summary>
        /// Matches strings made only of ASCII letters and digits (the empty string also matches);
        /// used to filter text typed into the project name box.
        /// </summary>
        private Regex re = new Regex("^[0-9a-zA-Z]*$");

        /// <summary>
        /// An optional drive letter and colon followed by one or more characters with no further
        /// colon: "C:\out" passes, while "C:" and "C:a:b" fail.
        /// </summary>
        private const string fileNameRegEx = @"^([a-zA-Z]:)?[^:]+$";


        #region ctor

        public GetExportInfoView()
        {
            InitializeComponent();
        }
        public GetExportInfoView(string input)
        {
            InitializeComponent();
        }
        #endregion
        #region Event
        private void BtnChooseSoluPath_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms folder dialog is disposed after use; a cancelled dialog leaves the
            // path box unchanged.
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbSolutionPath.Text = folderDialog.SelectedPath;
            }
            folderDialog.Dispose();
        }

        private void BtnChooseIconPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //配置过滤器
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            //custom filter for images
            openFileDialog.Filter = AppLocalizationService.GetLang("Icon").ToString() + "|*.ico*";
            //若载入了图片则展示出来
            if (true == openFileDialog.ShowDialog() )
            {
                iconPath = openFileDialog.FileName;
                System.Drawing.Image image=null;
                try
                {
                    // Image.FromFile checks that the file decodes and that its raw format is Icon;
                    // any exception, such as one from a non-image file, reaches the catch and
                    // shows the same format error.
                    image = System.Drawing.Image.FromFile(iconPath);
                    if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Icon))
                    {
                        // The image is disposed before the file is reopened, which releases the
                        // lock that Image.FromFile keeps on the file.
                        if (null != image)
                        {
                            image.Dispose();
                            image = null;
                        }

                        using (BinaryReader binary = new BinaryReader(File.Open(iconPath, FileMode.Open)))
                        {
                            FileInfo fileInfo = new FileInfo(iconPath);
                            // The whole icon file is read into memory so that the preview below
                            // does not depend on the file staying open.
                            byte[] bytes = new byte[fileInfo.Length];
                            bytes = binary.ReadBytes((int)fileInfo.Length);

                            binary.Dispose();
                            binary.Close();

                            BitmapImage bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            // The bitmap reads from an in-memory copy of the bytes, so the preview
                            // holds no handle on the icon file.
                            bitmapImage.StreamSource = new MemoryStream(bytes);
                            bitmapImage.EndInit();

                            imgIconPath.Source = bitmapImage;
                            GC.Collect();
                        }
                    }
                    else
                    {
                        DorderixMessageBox.Show("文件格式错误", MessageIcons.Error);
                    }
                }
                catch
                {
                    DorderixMessageBox.Show("文件格式错误", MessageIcons.Error);
                }
                finally
                {
                    // Disposes the image on the paths that did not dispose it earlier: a wrong
                    // format or an exception.
                    if (null != image)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
            }
        }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // All fields are gathered before validation, so they keep the latest inputs even when
            // a check fails and the dialog stays open.
            solutionName = tbProjectName.Text.Trim();

            if (cmbType != null)
            {
                // With no export type selected, solutionType keeps its earlier value, initially
                // empty, and an empty value falls into the final else branch of CheckProjectName.
                if (cmbType.SelectedValue != null)
                {
                    solutionType = cmbType.SelectedValue.ToString();
                }
            }
            solutionPath = tbSolutionPath.Text.Trim();
            // projectType is stored for the caller but is not passed to CheckProjectName.
            projectType = progectType.SelectedValue.ToString();

            if (!CheckProjectName(solutionName, iconPath, solutionPath, solutionType))
            {
                return;
            }

            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        private void GetExportInfoView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //Icon 默认显示
            iconPath = System.Windows.Forms.Application.StartupPath + "\\Resources\\Server.ico";
            // The default icon is loaded by URI from the Resources folder beside the executable,
            // and iconPath names the same file, so the icon check passes without a choice.
            BitmapImage _bitmapImage = new BitmapImage();
            _bitmapImage.BeginInit();
            _bitmapImage.UriSource = new Uri(System.Windows.Forms.Application.StartupPath + "\\Resources\\Server.ico", UriKind.RelativeOrAbsolute);
            _bitmapImage.EndInit();
            imgIconPath.Source = _bitmapImage;
            cmbType.Items.Add(new ExeType { TypeID = (int)ExportExeType.Exe, TypeName = "exe" });
            cmbType.Items.Add(new ExeType { TypeID = (int)ExportExeType.VmCodeProject, TypeName = "vmCodeProject" });
            cmbType.Items.Add(new ExeType { TypeID = (int)ExportExeType.ExeAndVmCodeProject, TypeName = "exe+vmCodeProject" });
            cmbType.DisplayMemberPath = "TypeName";
            cmbType.SelectedValuePath = "TypeID";
            // Index 0 preselects exe (TypeID 1) here and wpf (TypeID 1) below.
            cmbType.SelectedIndex = 0;

            //项目类型改为下拉框
            progectType.Items.Add(new ExeType { TypeID = (int)ExportProjectType.Wpf, TypeName = "wpf" });
            progectType.Items.Add(new ExeType { TypeID = (int)ExportProjectType.Winform, TypeName = "winform" });
            progectType.DisplayMemberPath = "TypeName";
            progectType.SelectedValuePath = "TypeID";
            progectType.SelectedIndex = 0;
        }
        #endregion
        /// <summary>
        /// 校验工程名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool CheckProjectName(string name, string iconPath ,string location, string type)
        {
            // Checks run in order and stop at the first failure, which writes a localized message
            // into tbErrorTips and makes it visible.
            if (name.Length == 0)
            {
                tbErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ":" + AppLocalizationService.GetLang("Lang_Name") + " " + AppLocalizationService.GetLang("Lang_PmNameEmpty");
                tbErrorTips.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            #region 含有非法字符
            // Names ending in a dot fail here, and names that IsValidDirectoryEntryName rejects
            // fail in the next check.
            if (name.EndsWith(".", StringComparison.Ordinal))
            {
                tbErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ":" + AppLocalizationService.GetLang("Lang_Name") + " " + AppLocalizationService.GetLang("格式错误");
                tbErrorTips.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
            

            if (!IsValidDirectoryEntryName(name))
            {
                tbErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ":" + AppLocalizationService.GetLang("Lang_Name") + " " + AppLocalizationService.GetLang("格式错误");
                tbErrorTips.Visibility = System.Windows.Visibility.Visible;
                return false;
            }

            // Only emptiness of the icon path is checked; whether the file exists is not.
            if (string.IsNullOrWhiteSpace(iconPath))
            {
                tbErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ":" + AppLocalizationService.GetLang("Icon") + " " + AppLocalizationService.GetLang("不能为空");
                tbErrorTips.Visibility = System.Windows.Visibility.Visible;
                return false;
            }
            #endregion

            // The folder must pass IsValidPath and be rooted: "D:\exports" passes, while a
            // relative "exports" fails IsPathRooted.
            if (!IsValidPath(location) || !Path.IsPathRooted(location))
            {
                tbErrorTips.Text = AppLocalizationService.GetLang("Lang_Err") + ":" + AppLocalizationService.GetLang("StoragePath") + " " + AppLocalizationService.GetLang("格式错误");
                tbErrorTips.Visibility = System.Windows.Visibility.Visible;
                return false;
            }


            #region 路径是否已存在
            // For the name Demo under D:\out these are D:\out\Demo\Public_Release\Demo.exe and
            // D:\out\Demo\Demo.sln.
            string exePath = Path.Combine(location, name, "Public_Release", name + ".exe");
            string vmPath = Path.Combine(location, name, name + ".sln");
            // type is the TypeID as a string: "1" checks only the exe, "2" only the solution, and
            // any other value, including "3", checks both. An existing target asks for
            // confirmation; Cancel aborts and OK proceeds.
            if (type.Equals(((int)ExportExeType.Exe).ToString()))
            {
                if (File.Exists(exePath))
                {
                    if (DorderixMessageBox.Show("Lang_Notice", "Lang_PathExists", MessageButtons.OKCancel, MessageIcons.Question) == VM.Controls.DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            else if (type.Equals(((int)ExportExeType.VmCodeProject).ToString()))
            {
                if (File.Exists(vmPath))
                {
                    if (DorderixMessageBox.Show("Lang_Notice", "Lang_PathExists", MessageButtons.OKCancel, MessageIcons.Question) == VM.Controls.DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (File.Exists(exePath) || File.Exists(vmPath))
                {
                    if (DorderixMessageBox.Show("Lang_Notice", "Lang_PathExists", MessageButtons.OKCancel, MessageIcons.Question) == VM.Controls.DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Rejects null, empty or overlong strings, invalid path characters, wildcards, a colon
        /// anywhere but after a leading drive letter, a trailing space or dot, and a file name part
        /// that is a reserved device name.
        /// </summary>
        public static bool IsValidPath(string fileName)
        {
            if (fileName == null || fileName.Length == 0 || fileName.Length >= MaxPathLength)
            {
                return false;
            }

            if (fileName.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0) //GetInvalidPathChars中存储的，即不同系统中该方法返回的列表是有差异的
            {
                return false;
            }

            if (fileName.IndexOf('?') >= 0 || fileName.IndexOf('*') >= 0)
            {
                return false;
            }

            // With fileNameRegEx, a colon is allowed only as the second character, directly after
            // a drive letter.
            if (!Regex.IsMatch(fileName, fileNameRegEx)) //windows和*nux下正规匹配是有差异的
            {
                return false;
            }

            //windows下面不允许路径最后一个字符是空格或点。
            if (fileName[fileName.Length - 1] == ' ')
            {
                return false;
            }
            if (fileName[fileName.Length - 1] == '.')
            {
                return false;
            }

            //获取不包含目录的文件名称
            string strFileName = Path.GetFileNameWithoutExtension(fileName);

            // GetFileNameWithoutExtension drops the directory and the extension, so
            // "C:\out\con.txt" becomes "CON" after upper-casing and is rejected below.
            if (strFileName != null)
            {
                strFileName = strFileName.ToUpperInvariant();
            }

            //根据MSDN定义，以下关键字CON、PRN、AUX、NUL、LPT n、COM n不能作为无后缀的文件名
            if ((strFileName == "CON") ||
                (strFileName == "PRN") ||
                (strFileName == "AUX") ||
                (strFileName == "NUL"))
            {
                return false;
            }

            char ch = (strFileName.Length == 4) ? (strFileName[3]) : '\0';//如果长度是4，则获取第4个char（缺少的索引写成数组下标从0开始，strFileName[3]表示第4个char，而不是String.Substring()方法中从1开始下标
            // Only four-character names ending in a digit reach this test: "COM1" and "LPT9" fail,
            // while "COM" and "COM10" pass because ch stays '\0'.
            if ((strFileName.StartsWith("COM", StringComparison.Ordinal) || strFileName.StartsWith("LPT", StringComparison.Ordinal)) && char.IsDigit(ch))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Narrows IsValidPath to a single name segment, with no slash, backslash or volume colon
        /// and not made only of spaces; "a\b" passes IsValidPath but fails here.
        /// </summary>
        public static bool IsValidDirectoryEntryName(string name)
        {
            if (!IsValidPath(name))
            {
                return false;
            }

            if (name.IndexOfAny(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar, Path.VolumeSeparatorChar }) >= 0)
            {
                return false;
            }

            if (name.Trim(new char[] { ' ' }).Length == 0) //为空判断时，需要将空格也视为空，所以利用Trim()方法将前后的空格都删除。如果Trim()删除所有前后空格得到的结果长度为0，则验证失败。
            {
                return false;
            }

            return true;
        }

        #region 工程路径处理
        /// <summary>
        /// Accepts a drive letter, a colon and a backslash followed by characters other than form
        /// feed, newline, carriage return, tab or vertical tab, for example "C:\data"; "C:data"
        /// fails. An exception is shown in a message box and yields false.
        /// </summary>
        private bool IsCorrectDir(string dir)
        {
            try
            {
                Regex reg = new Regex(@"^[A-Za-z][:][\\][^\f\n\r\t\v]*$");
                return reg.IsMatch(dir);
            }
            catch (Exception ex)
            {
                DorderixMessageBox.Show(ex.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 工程名称不允许输入字符限制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbProjectName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the typed text, so only ASCII letters and digits get in by
            // typing; pasted text does not pass through this event.
            e.Handled = !re.IsMatch(e.Text);

        }

        /// <summary>
        /// 工程名称不允许输入空格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbProjectName_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // A TextBox raises no PreviewTextInput for the space key, so spaces have to be blocked
            // here at the key level.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
