/*
 * Parameter item holding one file path that the user picks and that is then applied to the module.
 * ClickCommand leads to DoOpenFile, which shows the local Win32 dialog or, in remote mode, the
 * DirectoryBrowser dialog. It also remembers the chosen folder per module directory through
 * ConfigurationHelper. Assigning a new value to CurValueA runs ValueChangedCmdExecute before the
 * change notification; that method writes the parameter with SetParamUnit and then calls
 * PreExecuteRun. Assigning through Value only stores the path and notifies, without applying it.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Apps.Interface;
using Apps.Localization;
using DirectoryBrowser;
using Microsoft.Win32;
using Mvvm.Commands;
using VM.Core;
using VM.Controls;
using VM.PlatformSDKCS;
using VM.Utility;
using VM.Utility.SingleInstance;
using VMControls.Interface;
using System.IO;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    ///     表示一个可打开的文件的参数项
    /// </summary>
    public class OpenFileDialog : NameValueItem,IGroupRunParam
    {
        /// <summary>
        ///     网络传输时的临时目录
        /// </summary>
        private const string STR_REMOTE_TEMP_FILE = "/ftp/ModelFiles/";
        /// <summary>
        ///     选中的文件路径
        /// </summary>
        public String CurValue;
        /// <summary>
        ///     文件系统的初始化目录
        /// </summary>
        public String FileInitDirectory = null;
        /// <summary>
        /// Supplies the dialog filter text; FilterName localizes FileOption.FilterName, so
        /// FileOption has to be set before the dialog opens.
        /// </summary>
        public DorderixFileOption FileOption;
        public String SaveType = null;
        public String SaveTypeA
        {
            get
            {
                return SaveType;
            }
            set
            {
                SaveType = value;
            }
        }


        /// <summary>
        ///     对话框的过滤条件
        /// </summary>
        public virtual string FilterName
        {
            get
            {
                return AppLocalizationService.GetLang(FileOption.FilterName);
            }
        }

        /// <summary>
        ///     是否将模型文件上传到服务器
        /// </summary>
        protected bool IsUploadServer
        {
            get
            {
				// Read on every access, so a change of remote mode takes effect on the next click.
				return RemoteOperate.IsRemoteMode;
			}
        }
        /// <summary>
        /// 文件选中的绑定变量
        /// </summary>
        public string CurValueA
        {
            get
            {
                return this.CurValue;
            }
            set
            {
                // Assigning an equal value does nothing at all, so picking the same file again
                // would not re-apply it; DoOpenFile assigns null first to get around this. A null
                // assignment passes this check, but ValueChangedCmdExecute returns immediately for
                // null.
                if (this.CurValue != value)
                {
                    this.CurValue = value;
                    // Runs before OnPropertyChanged, so CurValueA listeners already see any state
                    // the apply step has set.
                    this.ValueChangedCmdExecute();
                    this.OnPropertyChanged("CurValueA");
                }
            }
        }

        public override bool NeedInit
        {
            get
            {
                return false;
            }
        }

        public override string Value
        {
            get { return CurValueA; }
            // Writes the field directly and skips the CurValueA setter, so this path runs neither
            // ValueChangedCmdExecute nor SetParamUnit.
            set { CurValue = value; OnPropertyChanged("CurValueA"); }
        }

        /// <summary>
        ///     打开命令的命令实例
        /// </summary>
        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (this._ClickCommand == null)
                    this._ClickCommand = new DelegateCommand(ClickCommandCmdExecute);
                return this._ClickCommand;
            }
        }
        protected virtual void ClickCommandCmdExecute()
        {
            DoOpenFile();
        }

        private void DoOpenFile()
        {
            // Requires the top node to be an AlgorithmTabRoot; when its Owner is not an IVmModule,
            // curModule is null and the configuration calls receive a null module directory.
            IVmModule curModule = (this.GetTopBaseNode() as AlgorithmTabRoot).Owner as IVmModule;
            if (!IsUploadServer)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Filter = FilterName;
                // Re-read on every open, so the dialog starts in the last folder saved for this
                // module.
                FileInitDirectory = ConfigurationHelper.INIGetDefaultOpenPath(curModule?.ModuleDir);
                try
                {/*过滤器之间使用|分开，且成对出现，如：“配置文件|*.gold;*.dgold|图像文件|*.bmp”*/
                    // A remembered folder that no longer exists is skipped, and the dialog keeps
                    // its own default.
                    if (FileInitDirectory != null && Directory.Exists(FileInitDirectory))
                    {
                        openFileDialog.InitialDirectory = FileInitDirectory;
                    }

                    bool? result = openFileDialog.ShowDialog();
                    // Only true counts; Cancel or closing the dialog leaves CurValueA as it was.
                    if (result == true)
                    {
                        string str = openFileDialog.FileName;
                        // Assigning null and then the path makes the setter see a change even when
                        // the same file is chosen again, so the apply step runs once more.
                        CurValueA = null;
                        CurValueA = str;
                        // Saves the folder of the chosen file; for example, C:\m\a.dat saves C:\m.
                        ConfigurationHelper.INISetDefaultOpenPath(Path.GetDirectoryName(str), curModule?.ModuleDir);
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised in this block are shown in a message box instead of
                    // propagating to the command.
                    DorderixMessageBox.Show(ex.Message, VM.Controls.MessageButtons.OK, VM.Controls.MessageIcons.Error);
                }
            }
            else
            {
                try
                {
                    FileInitDirectory = ConfigurationHelper.INIGetDefaultOpenRemotePath(curModule?.ModuleDir);
                    var open1 = new DirectoryBrowser.OpenFileDialog()
                    {
                        CheckFileExists = true,
                        Filter = FilterName,
                        InitialDirectory = FileInitDirectory,
                    };
                    bool? result = open1.ShowDialog();
                    if (result == true)
                    {
                        // Only the first selected file is used.
                        String filepath = open1.FileNames[0];
                        CurValueA = null;
                        CurValueA = filepath;
                        string path = open1.GetDirectoryName();
                        ConfigurationHelper.INISetDefaultOpenRemotePath(path, curModule?.ModuleDir);
                    }
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(ex.Message, VM.Controls.MessageButtons.OK, VM.Controls.MessageIcons.Error);
                }
            }

        }

        /// <summary>
        /// Apply step. It does nothing when IsUnConnect is true or the path is null; a nonzero
        /// SetParamUnit result ends without a message, while 0 shows the success message and then
        /// calls PreExecuteRun.
        /// </summary>
        protected virtual void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            if (this.CurValueA == null)
                return;
            try
            {
                if (SetParamUnit() != 0)
                {
                    return;
                }
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetSuc"),VM.Controls.MessageIcons.Success);//打开模型文件成功
                this.PreExecuteRun();
            }
            catch (Exception exception)
            {
                // Exceptions are shown as the localized open-failure message, with the
                // system-error label and the exception text appended.
                String[] args = { AppLocalizationService.GetLang("Lang_SysErr"), ":", exception.Message };
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileOpenFail"), args, VM.Controls.MessageIcons.Error);
            }
        }

        public void PathInit()
        {
            if (SaveTypeA == "CalibPath")
            {
            }
        }
        public void PathSave()
        {
            if (SaveTypeA == "CalibPath")
            {
            }
        }

        // currunmode显示的内容，不显示
        string IGroupRunParam.DisplayForGroupType => null;

        // 分组显示
        IDecorate IGroupRunParam.SupportDisplayForGroupData() => null;
    }
}
