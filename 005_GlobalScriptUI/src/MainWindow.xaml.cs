/*
 * Hosts the editor window for a global script and exchanges the script and its settings with a
 * native global module through numbered JSON commands sent over the platform SDK. Each request is
 * a JsonInfo whose head carries a command code and a sequence number taken from the shared static
 * count. Requests go out through SetParameter or GlobalGetParams, and AnalysisInfo parses the
 * replies to load script text, password and references, or to show a compile result. Compiling
 * saves the editor text to a fixed working file, sends its path, then polls for the result on a
 * worker thread and reaches controls through the Dispatcher. File dialogs remember their last
 * directory in the application's .cfg XML file. Closing only hides the window, so Show reuses the
 * same instance and its state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using Microsoft.Win32;
using VM.Controls;
using VM.PlatformSDKCS;
using GateWay.Localization;
using PasswordWindowUI;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Text;
using System.Windows.Threading;
using System.Xml;
using Apps.Localization;
using Apps.Log;
using System.Xml.Linq;
using VM.Utility;
using ICSharpCode.AvalonEdit.Document;

namespace GlobalScriptUI
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Largest file length in bytes that sample loading and import accept. A longer file is
        /// rejected from its metadata before any of it is read.
        /// </summary>
        private const int DATA_MAX_VALUE = 5242880;
        /// <summary>
        /// Command codes written into JsonInfo.head.command. AnalysisInfo acts on replies carrying
        /// 4020 and 4022. The other three codes are only sent: 4021 by SetPasswordParameter and
        /// Compile, 4023 by SetParameterRefrences, and 4024 by BtnSave_Click.
        /// </summary>
        private const int GET_GLOBALSCRIPT_INFOMATION_COMMAND = 4020;
        private const int SET_GLOBALSCRIPT_INFORMATION_COMMAND = 4021;
        private const int GET_COMPLIE_RESULT_COMMAND = 4022;
        private const int SET_GLOBALSCRIPT_REFRENCES_COMMAND = 4023;
        private const int SET_GLOBALSCRIPT_SAVE_COMMAND = 4024;
        /// <summary>
        /// The same instance becomes the window's DataContext in the constructor, so bindings read
        /// from this object.
        /// </summary>
        private ShellRun _objShellRun = new ShellRun();//Save value for binding UI
        /// <summary>
        /// Marker texts that AnalysisInfo searches for in a compile result; each marker found is
        /// replaced by the localized text for that key.
        /// </summary>
        public string[] strCompileError = {"LanguageCompileCreateObjectError","LanguageCompileMissFunctionError","LanguageCompileExecuteError", "LanguageCompileExeception" };
        /// <summary>
        /// Backing field. Assign through GlobalScriptShellType so that ShellRun.IsCsharp is kept in
        /// step with it.
        /// </summary>
        public ShellType _globalScriptShellType;
        public ShellRun ObjShellRun
        {
            get
            {
                return _objShellRun;
            }
            set
            {
                // Replacing the object only swaps the field; DataContext still refers to the
                // instance that was set in the constructor.
                if (_objShellRun != value)
                {
                    _objShellRun = value;
                }
            }
        }

        /// <summary>
        /// Shell类型
        /// </summary>
        public ShellType GlobalScriptShellType
        {
            get
            {
                return _globalScriptShellType;
            }
            set
            {
                if (_globalScriptShellType != value)
                {
                    _globalScriptShellType = value;
                }
                // Runs on every assignment, even when the value is unchanged, so IsCsharp ends up
                // true only for ShellType.Charp.
                _objShellRun.IsCsharp = (value == ShellType.Charp) ? true : false;
            }
        }
        /// <summary>
        /// Save-dialog filter. Any shell type other than Charp falls through to the Python case,
        /// and FileNameFilter and FileExternName follow the same rule.
        /// </summary>
        public string FileFullFilter
        {
            get
            {
                switch (GlobalScriptShellType)
                {
                    case ShellType.Charp:
                        return "Visual C# source files(*.cs)|*.cs";
                    default:
                    case ShellType.Python:
                        return "Python source files(*.py)|*.py";
                }
            }
        }
        public string FileNameFilter
        {
            get
            {
                switch (GlobalScriptShellType)
                {
                    case ShellType.Charp:
                        return "(*.cs) | *.cs";
                    default:
                    case ShellType.Python:
                        return "(*.py) | *.py";
                }
            }
        }
        /// <summary>
        /// Extension without the dot. It is compared case-sensitively with the text after a chosen
        /// file's last '.', so 'a.CS' does not match 'cs' and that file is rejected.
        /// </summary>
        public string FileExternName
        {
            get
            {
                switch (GlobalScriptShellType)
                {
                    case ShellType.Charp:
                        return "cs";
                    default:
                    case ShellType.Python:
                        return "py";
                }
            }
        }
        /// <summary>
        /// Shared request sequence number. Each request increments it before building its head, and
        /// Loaded resets it, so the first request after a load carries seqId 1.
        /// </summary>
        public static int count = 0;  // json 命令序号
        /// <summary>
        /// Working script file. Compile and BtnSave_Click write the editor text here and send this
        /// path, IfResultOK deletes it, and Loaded and Show point the editor document at it.
        /// </summary>
        private readonly string fileName = CurrentPathHelper.Instance.GetCurrentPath() + @"GlobalScript\GlobalScript.cs";  // 交互的脚本文件名
        /// <summary>
        /// Set just before the confirm path closes the window; Loaded and Show clear it again.
        /// </summary>
        private bool hasConfirmed;
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = _objShellRun;
            // Removing a handler before adding it keeps exactly one subscription, even if this
            // code runs more than once for the same window.
            this.Loaded -= MainWindow_Loaded;
            this.Loaded += MainWindow_Loaded;
            this.tbContent.TextChanged -= Text_Changed;
            this.tbContent.TextChanged += Text_Changed;
        }
        /// <summary>
        /// Passes the editor's change notification on to the public TextChanged event, keeping the
        /// editor as sender; nothing happens when there are no subscribers.
        /// </summary>
        private void Text_Changed(object sender, EventArgs e)
        {
            // 触发TextChanged事件
            if (TextChanged != null)
            {
                TextChanged(sender, e);
            }
        }
        protected void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Closing -= MainWindow_Closing;
            this.Closing += MainWindow_Closing;
            this.tbContent.Document.FileName = fileName;

            hasConfirmed = false;

            // Sequence numbering starts over each time the window loads.
            count = 0;
            // Python highlighting and the GB2312 encoding are set up only when the type is already
            // Python at this point. The type is then set to Charp, which also sets IsCsharp to
            // true.
            if (GlobalScriptShellType == ShellType.Python)
                initTextEdit();
            GlobalScriptShellType = ShellType.Charp;
        }

        private void initTextEdit()
        {
            // The highlighting definition is an embedded resource named after the executing
            // assembly; an assembly named GlobalScriptUI would give
            // 'GlobalScriptUI.Python-Mode.xshd'.
            string filename = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Python-Mode.xshd";
            using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(filename))
            {
                using (XmlTextReader reader = new XmlTextReader(s))
                {
                    // LoadXshd parses the XML into a definition, and Load resolves that definition
                    // against the shared HighlightingManager so it can be assigned to the editor.
                    var xshd = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.LoadXshd(reader);
                    this.tbPyContent.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(xshd, ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
                }
            }
            // py文件存在编码格式问题，暂时使用GB2312编码打开
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // GB2312 is available only because the code-page provider was registered just above;
            // on .NET Core and later runtimes GetEncoding throws for it without that registration.
            this.tbPyContent.Encoding = Encoding.GetEncoding("GB2312");
        }
        /// <summary>
        /// 获取脚本示例
        /// </summary>
        /// <param name="path"></param>
        public void UpdateShellContent(string path)
        {
            // A missing file leaves the editor untouched and reports nothing, while a read failure
            // is only logged.
            if (!File.Exists(path))
                return;
            try
            {
                tbContent.Text = File.ReadAllText(path, Encoding.UTF8);
            }
            catch
            {
                LogHelper.objLog.Error("update shell content is error,path:" + path);
            }
        }

        /// <summary>
        /// 解析GlobalScript算子获取的参数信息
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool AnalysisInfo(string str)
        {
            try
            {
                // A null reply counts as a failure; this covers GlobalGetParams leaving its ref
                // argument null.
                if (null == str)
                    return false;
                // Malformed JSON or a missing head throws into the outer catch, which logs the
                // error and returns false.
                JsonInfo temp = JsonConvert.DeserializeObject<JsonInfo>(str);
                LogHelper.objLog.Info("Analysis input command:" + temp.head.command);

                // Codes other than the two handled here fall through without doing anything and
                // still return true.
                switch (temp.head.command)
                {
                    case GET_GLOBALSCRIPT_INFOMATION_COMMAND:

                        // In an info reply the script arrives as a file path. Its text is loaded
                        // into the editor and the file is then deleted, so a later reply cannot
                        // load that same file again.
                        _objShellRun.Clear();
                        _objShellRun.CodeFileName = temp.body.filePath;
                        if (_objShellRun.CodeFileName != null && File.Exists(_objShellRun.CodeFileName))
                        {
                            tbContent.Text = File.ReadAllText(_objShellRun.CodeFileName);
                            File.Delete(_objShellRun.CodeFileName);
                        }
                        // A missing or empty password turns protection off. Only a non-empty
                        // password is copied into ShellRun.
                        if (temp.body.password == null || temp.body.password == "")
                            _objShellRun.IsPasswordEnabled = false;
                        else
                        {
                            _objShellRun.IsPasswordEnabled = true;
                            _objShellRun.Password = temp.body.password;
                        }
                        LogHelper.objLog.Info("Has password:" + _objShellRun.IsPasswordEnabled);
                        // References arrive as a JSON string nested inside the body. A malformed
                        // list is only logged here and does not fail the rest of the reply.
                        if (!string.IsNullOrEmpty(temp.body.refrences))
                        {
                            try
                            {
                                _objShellRun.RefrencesList = JsonConvert.DeserializeObject<List<ShellRefrences>>(temp.body.refrences);
                                tbContent.SetListAssembly(_objShellRun.RefrencesList, true);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.objLog.Error("Deserialize json is error:" + ex);
                            }
                        }
                        break;
                    case GET_COMPLIE_RESULT_COMMAND:
                        string filePath = temp.body.filePath;  //编译结果文件路径
                        // Returning false while the result file is absent keeps PreCompile polling
                        // until the module has written the file or the tries run out.
                        if (!File.Exists(filePath))
                            return false;
                        string resultInfo = File.ReadAllText(filePath);
                        // For example, a result containing LanguageCompileExecuteError is shown
                        // with the localized text for that key in its place; markers that are not
                        // present leave the text unchanged.
                        Array.ForEach(strCompileError, x =>
                        {
                            if (resultInfo.Contains(x))
                            {
                                resultInfo = resultInfo.Replace(x, AppLocalizationService.GetLang(x));
                            }
                        });
                        // Invoke marshals the update onto the result box's dispatcher, so it works
                        // on whichever thread calls AnalysisInfo.
                        tbResultInfo.Dispatcher.Invoke(new Action(() =>
                         {
                             tbResultInfo.Text = resultInfo.ToString();
                         }));
                        LogHelper.objLog.Info("Compile Result:" + resultInfo);
                        // The result file is deleted once it has been shown, so each compile
                        // result is read only once.
                        File.Delete(filePath);
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                LogHelper.objLog.Error("AnalysisInfo is error:" + e.ToString());
                // str cannot be null here, because a null str returned false before the try body
                // could throw.
                LogHelper.objLog.Error("AnalysisInfo length:" + str.Length);
                return false;
            }
        }
        /// <summary>
        /// 隐藏到任务按钮，而不是直接关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive for later Show calls. The Close call
            // in btnConfirm_Click also ends up here and only hides the window.
            this.Hide();
            e.Cancel = true;
            LogHelper.objLog.Info("Window hide");
            (this.Owner)?.Focus();
        }
        public override void OnApplyTemplate()
        {
            ShowInTaskbar = false;
            base.OnApplyTemplate();
        }
        public override void Show()
        {
            // Reapplied on every show because the hidden instance is reused, together with the
            // reset of hasConfirmed.
            this.tbContent.Document.FileName = fileName;
            hasConfirmed = false;
            LogHelper.objLog.Info("Window show");
            this.OnPropertyChanged("MaximizeTip");//This two state will not be update auto.
            this.OnPropertyChanged("CloseTip");
            base.Show();
        }

        /// <summary>
        /// Disables the editor and the same seven buttons that Enable turns back on; keep the two
        /// lists matching when buttons are added.
        /// </summary>
        public void Unable()
        {
            tbContent.UnEnable();
            this.btnCompile.IsEnabled = false;
            this.btnExample.IsEnabled = false;
            this.btnExcute.IsEnabled = false;
            this.btnEnablePermissions.IsEnabled = false;
            this.btnInport.IsEnabled = false;
            this.btnExport.IsEnabled = false;
            this.btnConfirm.IsEnabled = false;
            LogHelper.objLog.Info("Set GlobalScript Window Unable");
        }

        public void Enable()
        {
            tbContent.Enable();
            this.btnCompile.IsEnabled = true;
            this.btnExample.IsEnabled = true;
            this.btnExcute.IsEnabled = true;
            this.btnEnablePermissions.IsEnabled = true;
            this.btnInport.IsEnabled = true;
            this.btnExport.IsEnabled = true;
            this.btnConfirm.IsEnabled = true;
            LogHelper.objLog.Info("Set GlobalScript Window Enable");
        }

        /// <summary>
        /// 导入示例代码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExample_Click(object sender, RoutedEventArgs e)
        {
            // Invoke runs the body synchronously on the window's dispatcher; when called from a
            // click it is already on that thread.
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    string mFileFullName = "";
                    OpenFileDialog OpenFileDialog = new OpenFileDialog();
                    // A non-empty localized value picks a language subfolder under Samples, so a
                    // value 'en' would open GlobalScript\Samples\en; an empty value opens Samples
                    // itself.
                    string sample = AppLocalizationService.GetLang("GloblScript_SampleLang");
                    if (string.IsNullOrEmpty(sample))
                    {
                        OpenFileDialog.InitialDirectory = CurrentPathHelper.Instance.GetCurrentPath() + "GlobalScript\\Samples";
                    }
                    else
                    {
                        OpenFileDialog.InitialDirectory = CurrentPathHelper.Instance.GetCurrentPath() + "GlobalScript\\Samples\\" + sample;
                    }

                    OpenFileDialog.Filter = FileNameFilter;
                    if (OpenFileDialog.ShowDialog() == true)
                    {
                        mFileFullName = OpenFileDialog.FileName;
                        //获取文件的扩展名                   
                        string temp = mFileFullName.Substring(mFileFullName.LastIndexOf('.') + 1);
                        // The text after the last '.' must equal FileExternName. A name with no
                        // dot is compared whole, because LastIndexOf returns -1 and the substring
                        // starts at index 0.
                        if (FileExternName != temp)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("示例代码导入失败") + "!", MessageIcons.Error);
                            return;
                        }
                        try
                        {
                            FileInfo finfo = new FileInfo(mFileFullName);
                            // The length comes from file metadata, so an oversized file is refused
                            // without being read.
                            if (finfo.Length > DATA_MAX_VALUE)
                            {
                                DorderixMessageBox.Show("Lang_FileTooLarge", MessageIcons.Error);
                                return;
                            }
                            tbContent.Text = File.ReadAllText(mFileFullName, Encoding.UTF8);
                        }
                        catch (Exception ex)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("示例代码导入失败") + ":" + ex.Message, MessageIcons.Error);
                            LogHelper.objLog.Error(ex.Message);
                            return;
                        }
                        DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ExampleCodeLoadSuc"), MessageIcons.Ok);

                        // A loaded sample is compiled straight away, so the result box shows
                        // whether it builds.
                        Compile();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Error(ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 导入脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInport_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    string mFileFullName = "";
                    OpenFileDialog OpenFileDialog = new OpenFileDialog();
                    OpenFileDialog.Filter = FileNameFilter;
                    // The dialog starts in the directory remembered for GlobalScript in the config
                    // file, but only if that directory still exists; otherwise it keeps its
                    // default.
                    string path = GetInitPath();
                    if (path != null)
                    {
                        OpenFileDialog.InitialDirectory = path;
                    }
                    if (OpenFileDialog.ShowDialog() == true)
                    {
                        mFileFullName = OpenFileDialog.FileName;
                        // The directory is remembered before the extension check, so choosing a
                        // rejected file still updates it.
                        SaveInitPath(mFileFullName);
                        //获取文件的扩展名                   
                        string temp = mFileFullName.Substring(mFileFullName.LastIndexOf('.') + 1);
                        if (FileExternName != temp)
                        {
                            DorderixMessageBox.Show("Lang_ShellFmtErr", MessageIcons.Error);
                            return;
                        }
                        try
                        {
                            FileInfo finfo = new FileInfo(mFileFullName);
                            if (finfo.Length > DATA_MAX_VALUE)
                            {
                                DorderixMessageBox.Show("Lang_FileTooLarge", MessageIcons.Error);
                                return;
                            }
                            tbContent.Text = File.ReadAllText(mFileFullName, Encoding.UTF8);
                        }
                        catch (Exception ex)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("脚本代码导入失败") + ":" + ex.Message, MessageIcons.Error);
                            return;
                        }
                        DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ShellCodeLoadSuc"), MessageIcons.Ok);

                        // As with samples, an imported script is compiled at once.
                        Compile();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Info(ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 导出脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    string text = tbContent.Text;
                    // Text that is empty or only whitespace counts as nothing to export, and the
                    // save dialog is not opened.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        DorderixMessageBox.Show("Lang_ShellEditfst", MessageIcons.Error);
                        return;
                    }
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = FileFullFilter;
                    saveFileDialog.RestoreDirectory = true;
                    string path = GetInitPath();
                    if (path != null)
                    {
                        saveFileDialog.InitialDirectory = path;
                    }
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        try
                        {
                            // The text is written first to temp.cs, a relative path resolved
                            // against the process's current directory, and is copied over the
                            // target only after that.
                            string temp = "temp.cs";
                            using (var f = File.CreateText(temp))
                            {
                                f.Write(text);
                                f.Flush();
                            }
                            string fileName = saveFileDialog.FileName;
                            SaveInitPath(fileName);
                            if (File.Exists(fileName))
                            {
                                System.IO.FileInfo targetFileInfo = new System.IO.FileInfo(fileName);
                                // ToString on the flags enum lists every set name, for example
                                // 'ReadOnly, Archive'. Setting Normal clears them all so that
                                // File.Delete does not fail on a read-only target.
                                if (targetFileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                                    targetFileInfo.Attributes = FileAttributes.Normal;
                                File.Delete(fileName);
                            }
                            String path1 = Path.GetDirectoryName(fileName);
                            // 导出路径路径不存在 则创建
                            if (!String.IsNullOrEmpty(path1) && !Directory.Exists(path1))
                            {
                                Directory.CreateDirectory(path1);
                            }

                            // Overwrite is passed as true, although an existing target was already
                            // deleted above.
                            File.Copy(temp, fileName, true);
                            File.Delete(temp);
                        }
                        catch (Exception ex)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("脚本代码导出失败") + ":" + ex.Message, MessageIcons.Error);
                            return;
                        }
                        DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ShellCodeOutPSuc"), MessageIcons.Ok);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Error(ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 设置权限
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEnablePermissions_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    // The password and the protection flag change only when the dialog reports
                    // success; the new password is then sent to the module.
                    PasswordSetWindow passwordSetWindow = new PasswordSetWindow();
                    passwordSetWindow.ShowDialog();
                    if (passwordSetWindow.IsPasswordOK)
                    {
                        _objShellRun.Password = passwordSetWindow.Password;
                        _objShellRun.IsPasswordEnabled = true;
                        SetPasswordParameter();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Error(ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 取消权限
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                try
                {
                    PasswordCheckWindow passwordCheckWindow = new PasswordCheckWindow();
                    // The check window receives the current password to compare against. Only a
                    // successful check turns protection off and sends a null password to the
                    // module.
                    passwordCheckWindow.OriginalPassword = _objShellRun.Password;
                    passwordCheckWindow.ShowDialog();
                    if (passwordCheckWindow.IsPasswordOK)
                    {
                        _objShellRun.IsPasswordEnabled = false;
                        _objShellRun.Password = null;
                        SetPasswordParameter();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Error(ex.Message);
                }
            }));
        }

        /// <summary>
        /// 更新当前循环节点脚本内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbContent_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps TargetValue equal to the C# editor text, and InitUIData copies it back
                // into the editor that matches the shell type.
                _objShellRun.TargetValue = tbContent.Text;
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error(ex.Message);
            }
        }

        private void tbPyContent_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // The Python editor writes the same TargetValue, so whichever editor changed last
                // determines its value.
                _objShellRun.TargetValue = tbPyContent.Text;
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error(ex.Message);
            }
        }

        //清空编译结果
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears only the displayed result; Compile clears it again before each new build.
                tbResultInfo.Clear();
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// 编译Shell脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCompile_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new System.Action(() =>
             {
                 try
                 {
                     // Exceptions thrown synchronously inside Compile are logged here; exceptions
                     // raised inside the worker task it starts are not seen by this catch.
                     Compile();
                 }
                 catch (Exception ex)
                 {
                     LogHelper.objLog.Error(ex.Message);
                 }
             }));
        }
        /// <summary>
        /// 将权限参数设置到GlobalScript算子中
        /// </summary>
        public void SetPasswordParameter()
        {
            // Only the password goes into the body. The request is sent on a worker thread, and
            // its return code is not checked.
            count++;
            JsonInfo temp = new JsonInfo()
            {
                head = new Head()
                {
                    command = SET_GLOBALSCRIPT_INFORMATION_COMMAND,  //权限命令号
                    description = "reserved",  //保留字段
                    type = "request",  //命令类型
                    seqId = count      //命令序号             
                },
                body = new Body()
                {
                    password = _objShellRun.Password
                }
            };
            Task.Run(() =>
            {
                SetParameter(JsonConvert.SerializeObject(temp));
            });
        }

        /// <summary>
        /// 调用Native接口向GlobalScript算子发送命令
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private int SetParameter(string str)
        {
            // Returns the SDK's code, or -1 when it throws VmException. Callers treat 0 as
            // success. Exceptions of other types are not caught here.
            int ret = -1;
            try
            {
                ret = ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalSetParams(str);
            }
            catch (VmException e)
            {
                LogHelper.objLog.Error(e.errorMessage);
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// 从GlobalScript算子获取参数
        /// </summary>
        public int GetShellParamer()
        {
            // rst stays null if the SDK does not fill it, and AnalysisInfo then returns false.
            string rst = null;
            count++;
            string strMetaData = JsonConvert.SerializeObject(new JsonInfo()
            {
                head = new Head()
                {
                    command = GET_GLOBALSCRIPT_INFOMATION_COMMAND,  //权限命令号
                    description = "reserved",  //保留字段
                    type = "request",  //命令类型
                    seqId = count      //命令序号   
                }
            }
            );
            try
            {
                // A synchronous call on the caller's thread. The reply is parsed and pushed into
                // the editor before the method returns 0.
                ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalGetParams(strMetaData, ref rst);
            }
            catch (VmException e)
            {
                // An SDK failure is shown to the user and reported as -1 without touching the
                // editor.
                e.ShowVmExceptionMessage();
                return -1;
            }
            // The result of AnalysisInfo is not checked, so InitUIData runs even when the reply
            // failed to parse.
            AnalysisInfo(rst);
            InitUIData();
            return 0;
        }
        /// <summary>
        /// 开始编译
        /// </summary>
        private void Compile()
        {
            // Clearing the result box first means btnConfirm_Click's polling only sees output
            // produced by this compile.
            this.Dispatcher.Invoke(new System.Action(() =>
             {
                 tbResultInfo.Clear();
             }));
            string ret = null;
            // The working file is rebuilt from the current editor text before its path is sent to
            // the module.
            if (File.Exists(fileName))
                File.Delete(fileName);
            this.tbContent.Save(fileName);
            count++;
            JsonInfo jsonInfo = new JsonInfo()
            {
                head = new Head()
                {
                    command = SET_GLOBALSCRIPT_INFORMATION_COMMAND,
                    description = "reserved",  //保留字段
                    type = "request",  //命令类型
                    seqId = count      //命令序号                   
                },
                body = new Body()
                {
                    filePath = fileName,     //文件路径
                    password = _objShellRun.Password,    //密码
                }
            };
            // Serialized on the calling thread, so the worker only receives a fixed string.
            string info = JsonConvert.SerializeObject(jsonInfo);
            // PreCompile blocks with sleeps, so it runs on a worker thread and Compile returns at
            // once.
            Task.Run(() =>
            {
                PreCompile(info, out ret);
            });
        }

        //脚本预编译
        private void PreCompile(string str, out string result)
        {
            // The compile result is only requested after the module has accepted the script
            // request with 0.
            if (SetParameter(str) != 0)
            {
                result = null;
                return;
            }

            string rst = null;
            // 获取预编译结果信息
            count++;   //命令序号
            string strMetaData = JsonConvert.SerializeObject(new JsonInfo()
            {
                head = new Head()
                {
                    command = GET_COMPLIE_RESULT_COMMAND, //获取编译结果命令
                    description = "reserved",  //保留字段
                    type = "request",  //命令类型
                    seqId = count  //命令序号
                }
            }
            );
            // Up to eight tries 500 ms apart, about 4 s in all; the first wait comes before the
            // first request.
            for (int i = 0; i < 8; i++)
            {
                Thread.Sleep(500);
                try
                {
                    ServerSDKManager.serverSDKManager.mGlobalModuleManager.GlobalGetParams(strMetaData, ref rst);
                }
                catch (VmException e)
                {
                    // An SDK error stops the polling, and its message is shown from this worker
                    // thread.
                    DorderixMessageBox.Show(e.errorMessage, MessageIcons.Error);
                    break;
                }
                bool isReusltOk = false;
                // IfResultOK reaches controls, so it is evaluated on the UI thread and the
                // captured flag carries the answer back.
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (IfResultOK(rst))
                    {
                        isReusltOk = true;
                    }
                }));
                if (isReusltOk)
                {
                    break;
                }
            }
            // After eight unsuccessful tries, rst holds the last reply, which may be null.
            result = rst;
        }

        public bool IfResultOK(string result)
        {
            if (result == null)
            {
                return false;
            }
            // The working file is deleted each time a non-null reply is checked, before the reply
            // is parsed.
            if (File.Exists(fileName))
                File.Delete(fileName);
            if (AnalysisInfo(result))
            {
                // CodeFileName is set to the working path only when the reply parsed; for a
                // compile reply, that means its result file existed and was shown.
                _objShellRun.CodeFileName = fileName;
                // 解释执行完成
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断编译结果是否正确
        /// </summary>
        /// <param name="ret"></param>
        /// <returns></returns>
        private bool IsCompileResultOK(string ret)
        {
            if (!string.IsNullOrWhiteSpace(ret))
            {
                try
                {
                    // Only the text before the first carriage return is examined; the remaining
                    // lines of the result are ignored.
                    ret = ret.Split('\r')[0].TrimEnd(); //前面部分字符串正确  
                    // Example: 'Compile complete -- 0 Errors, 2 Warnings' passes all three tests.
                    // The last '-' is at index 18 and 'Errors' at index 22, so Substring(19, 3) is
                    // ' 0 '. Convert.ToInt32 accepts the surrounding spaces and gives 0, so the
                    // method returns true.
                    if (ret.Contains("Compile complete --")
                        && ret.EndsWith("Warnings")
                        && ret.Contains("Errors"))
                    {
                        //取出剩余的字符串
                        int dashNum = ret.LastIndexOf("-");
                        // If 'Errors' appeared before the last '-', the length would be negative
                        // and Substring would throw, ending in the catch with false. Non-numeric
                        // text between them fails the same way.
                        int errorsIndex = ret.IndexOf("Errors");
                        // 错误个数为0
                        if (Convert.ToInt32(ret.Substring(dashNum + 1, errorsIndex - dashNum - 1)) == 0)
                            return true;
                        else
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.objLog.Error(ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 调用父界面执行shell
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExcute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Execution is left to the subscriber; if no handler is attached, nothing happens.
                ExcuteEvent?.Invoke();
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error(ex.Message);
            }
        }

        public event PreCompileHandler PreCompileEvent;
        public event ExcuteHandle ExcuteEvent;
        public event SetParameterHandle SetParameterEvent;
        /// <summary>
        /// Raised by Text_Changed for each change in the C# editor.
        /// </summary>
        public event EventHandler TextChanged;
        /// <summary>
        /// 提交脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Compile only starts the work, so the decision to close waits on the result box
                // below.
                Compile();

                Task.Run(() =>
                {
                    try
                    {
                        // Polls up to 30 times every 150 ms, about 4.5 s. It gives up without a
                        // message if no zero-error summary appears in that time.
                        for (int i = 0; i < 30; i++)
                        {
                            Thread.Sleep(150);
                            bool isClosed = false;
                            this.Dispatcher.Invoke(new System.Action(() =>
                            {
                                if (tbResultInfo.Text != null
                                && tbResultInfo.Text != ""
                                && IsCompileResultOK(tbResultInfo.Text))
                                {
                                    this.hasConfirmed = true;
                                    // MainWindow_Closing cancels this close, so the window is
                                    // hidden and its owner focused rather than destroyed.
                                    this.Close();
                                    isClosed = true;
                                }
                            }));
                            if (isClosed) break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.objLog.Error(ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error(ex.Message);
            }
        }

        #region 标准代码编辑器
        /// <summary>
        /// Pushes TargetValue into the editor that matches the shell type; any other type changes
        /// nothing.
        /// </summary>
        public void InitUIData()
        {
            switch (GlobalScriptShellType)
            {
                case ShellType.Charp:
                    tbContent.Text = _objShellRun.TargetValue;
                    break;
                case ShellType.Python:
                    tbPyContent.Text = _objShellRun.TargetValue;
                    break;
            }
        }
        /// <summary>
        /// 获取初始化路径
        /// </summary>
        /// <returns></returns>
        public string GetInitPath()
        {
            string path = null;
            string dialogTitle = "GlobalScript";
            // Yields the remembered directory only if it still exists; otherwise it yields null,
            // and callers then keep the dialog's default.
            path = GetOpenDialogPath(dialogTitle); //获取需要的路径
            if (path == null)
            {
                return null;
            }
            DirectoryInfo direction = new DirectoryInfo(path);
            if (direction.Exists)
            {
                return path;
            }
            return null;
        }

        /// <summary>
        /// 读取配置中上一个OpenDioalog的路径
        /// </summary>
        /// <param name="opendialogtype"></param>
        /// <returns></returns>
        public string GetOpenDialogPath(string opendialogtype)
        {
            try
            {
                // The config file name is the ApplicationName setting plus '.cfg'; a relative name
                // resolves against the current directory. A load error ends in the catch and
                // returns null.
                XDocument xdoc = XDocument.Load(ConfigurationHelper.GetConfig("ApplicationName") + ".cfg");
                if (xdoc == null)
                {
                    return null;
                }
                // Looks up the element at Root, then OpenDialogPath, then the given dialog type.
                XElement xele = GetElement(xdoc, "OpenDialogPath", opendialogtype);
                if (xele == null)
                {
                    return null;
                }
                string path = xele.Value;
                if (Directory.Exists(path))
                {
                    return path;
                }
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        private XElement GetElement(XDocument xDoc, string nodeName, string propertyName)
        {
            if (xDoc.Root == null)
                return null;
            // SingleOrDefault throws if two siblings share the name; both callers catch that
            // exception.
            XElement xeleNode = xDoc.Root.Elements().SingleOrDefault(p => p.Name == nodeName);
            if (xeleNode != null)
                return xeleNode.Elements().SingleOrDefault<XElement>(p => p.Name == propertyName);
            return null;
        }

        /// <summary>
        /// 保存当前目录
        /// </summary>
        /// <param name="path"></param>
        public void SaveInitPath(string path)
        {
            // Only the directory of a file that exists at this moment is stored.
            if (string.IsNullOrEmpty(path)) { return; }
            if (!File.Exists(path)) { return; }
            string direction = Path.GetDirectoryName(path);

            if (direction == null)
            {
                return;
            }
            DirectoryInfo directory = new DirectoryInfo(direction);
            if (directory.Exists)
            {
                string dialogTitle = "GlobalScript";
                SaveOpenDialogPath(dialogTitle, direction);
            }
        }

        /// <summary>
        /// 保存本次目录
        /// </summary>
        /// <param name="opendialogtype"></param>
        /// <param name="path"></param>
        public void SaveOpenDialogPath(string opendialogtype, string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Only an element that already exists is updated. A config without that node
                    // stays unchanged, and every error is swallowed.
                    XDocument xdoc = XDocument.Load(ConfigurationHelper.GetConfig("ApplicationName") + ".cfg");
                    if (xdoc != null)
                    {
                        XElement xele = GetElement(xdoc, "OpenDialogPath", opendialogtype);
                        if (xele != null)
                        {
                            xele.Value = path;
                            ConfigurationHelper.SaveConfig(xdoc);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 放大缩小结果显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Raises a new MouseWheel event on scrollViewer with the same device, timestamp and
            // delta, so that viewer handles wheel input first seen by the sender. The original
            // event is not marked handled.
            MouseWheelEventArgs mouseWheelEventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            mouseWheelEventArgs.RoutedEvent = UIElement.MouseWheelEvent;
            mouseWheelEventArgs.Source = sender;
            this.scrollViewer.RaiseEvent(mouseWheelEventArgs);
        }

        private void pscrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The same forwarding as above, for pscrollViewer.
            MouseWheelEventArgs mouseWheelEventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            mouseWheelEventArgs.RoutedEvent = UIElement.MouseWheelEvent;
            mouseWheelEventArgs.Source = sender;
            this.pscrollViewer.RaiseEvent(mouseWheelEventArgs);
        }

        /// <summary>
        /// 设置添加删除引用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnEditAssembly_Click(object sender, RoutedEventArgs e)
        {
            // A missing or empty list is replaced by fifteen default entries spread over four
            // reference groups before the editing dialog opens.
            if (_objShellRun.RefrencesList == null || _objShellRun.RefrencesList.Count == 0)
            {
                _objShellRun.RefrencesList = new List<ShellRefrences>();
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "mscorlib.dll", refrencesType = RefrencesType.System });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "System.dll", refrencesType = RefrencesType.System });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "System.Core.dll", refrencesType = RefrencesType.System });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "System.Drawing.dll", refrencesType = RefrencesType.System });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "System.Windows.Forms.dll", refrencesType = RefrencesType.System });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "VM.GlobalScript.Methods.dll", refrencesType = RefrencesType.GlobalScript });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "qualaVex-6000PlatformSDKCS.dll", refrencesType = RefrencesType.GlobalScript });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "Newtonsoft.Json.dll", refrencesType = RefrencesType.GlobalScript });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "VM.Core.dll", refrencesType = RefrencesType.VM });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "VM.PlatformSDKCS.dll", refrencesType = RefrencesType.VmPlatfrom });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "VMControls.BaseInterface.dll", refrencesType = RefrencesType.VM });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "VMControls.Interface.dll", refrencesType = RefrencesType.VM });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "VMControls.RenderInterface.dll", refrencesType = RefrencesType.VM });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "ImageSourceModuleCs.dll", refrencesType = RefrencesType.VM });
                _objShellRun.RefrencesList.Add(new ShellRefrences() { Name = "QUALAVEXFastFeatureMatchModuCs.dll", refrencesType = RefrencesType.VM });
            }
            RefrenceEditUI assemblyEditUI = new RefrenceEditUI(_objShellRun.RefrencesList, ScriptType.GlobalScript);
            bool? showOK = assemblyEditUI.ShowDialog();
            if (showOK == true)
            {
                // Only an OK result copies the edited list, sends it to the module on a worker
                // thread, and applies it to the editor. The editor returns the names it could not
                // find, and those are shown.
                _objShellRun.RefrencesList = assemblyEditUI.RefrencesList.ToList<ShellRefrences>();
                SetParameterRefrences(JsonConvert.SerializeObject(_objShellRun.RefrencesList));
                string notFoundList = tbContent.SetListAssembly(_objShellRun.RefrencesList);
                if (!string.IsNullOrEmpty(notFoundList))
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_AssemblyEmpty") + "\r\n" + notFoundList);
                }
            }
        }

        /// <summary>
        /// 保存脚本文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same working file as Compile, but with the save command and a synchronous
            // send. Success is shown briefly; a non-zero return shows nothing.
            if (File.Exists(fileName))
                File.Delete(fileName);
            this.tbContent.Save(fileName);
            count++;
            JsonInfo jsonInfo = new JsonInfo()
            {
                head = new Head()
                {
                    command = SET_GLOBALSCRIPT_SAVE_COMMAND,
                    description = "reserved",  //保留字段
                    type = "request",  //命令类型
                    seqId = count      //命令序号                   
                },
                body = new Body()
                {
                    filePath = fileName,     //文件路径
                    password = _objShellRun.Password,    //密码
                }
            };
            string info = JsonConvert.SerializeObject(jsonInfo);
            if (SetParameter(info) == 0)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SaveSuccess"), MessageIcons.Ok, MessageButtons.None, 1500u);
            }
        }

        /// <summary>
        /// 将引用设置到GlobalScript算子中
        /// </summary>
        public void SetParameterRefrences(string serialString)
        {
            // The list is sent already serialized, as a string inside the body, which matches how
            // AnalysisInfo reads refrences.
            count++;
            JsonInfo temp = new JsonInfo()
            {
                head = new Head()
                {
                    command = SET_GLOBALSCRIPT_REFRENCES_COMMAND,
                    description = "reserved",  //保留字段
                    type = "request",  //命令类型
                    seqId = count      //命令序号             
                },
                body = new Body()
                {
                    refrences = serialString
                }
            };
            Task.Run(() =>
            {
                SetParameter(JsonConvert.SerializeObject(temp));
            });
        }

        /// <summary>
        /// 打开自定义脚本文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Built from the application base directory, while fileName uses CurrentPathHelper's
            // path; nothing happens if the folder is missing.
            string path = AppDomain.CurrentDomain.BaseDirectory + @"GlobalScript\GlobalUserScript" + @"\";
            if (Directory.Exists(path))
            {
                System.Diagnostics.Process.Start("explorer.exe", path);
            }
        }
        #endregion

    }
}
