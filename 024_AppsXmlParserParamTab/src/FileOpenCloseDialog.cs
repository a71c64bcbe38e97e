/*
 * Defines parameter-tab items that let a user pick a value in the UI and push it to the owning
 * module's parameters. OpenFolderDialog validates a local or remote folder path before storing it,
 * and SaveFileDialog shows a save dialog and writes the chosen file path into the module's string
 * data. EnumeraionComDevice lists communication ports, with address devices nested under some of
 * them, and turns the selection into a "port#address#state" string. Enumeration carries an integer
 * choice and raises an event when it changes, and Enumeration_ModuleSelector adds camera refresh
 * callbacks. In every item the remote-mode flag picks the dialog type, and a successful
 * SetParamUnit is normally followed by PreExecuteRun.
 */
using Apps.Data;
using Apps.ErrorCode;
using Apps.Localization;
using Apps.Log;
using Apps.UIHelper.Extern;
using DirectoryBrowser;
using Microsoft.Win32;
using Mvvm.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Input;
using VM.Controls;
using VM.Core;
using VMControls.Interface;
using GateWayCommonLib;

namespace Apps.XmlParser.ParamTab
{   
    /// <summary>
    /// The validated path goes in through CurValueA, while Value writes the same field with no
    /// checks. This lets a path loaded from a module be shown without being validated or sent back.
    /// </summary>
    public class OpenFolderDialog : NameValueItem
    {
        /// <summary>
        /// Limit on the path's character count, checked in both remote and local mode. A
        /// 200-character path passes and a 201-character path is rejected.
        /// </summary>
        public int MaxFileDirLength = 200;
        public string CurValue;//文件路径
        /// <summary>
        /// CurValueA is left out of XML serialization, so the plain CurValue field carries the
        /// persisted path.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string CurValueA {
            get { return CurValue; }
            set {
                // A blank or null value shows an error and keeps the old path. This runs before
                // the equality test, so a blank value is rejected even when nothing changed.
                if (String.IsNullOrWhiteSpace(value))
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FilePathEptErr"), MessageButtons.OK, MessageIcons.Error);
                    return;
                }

                // Assigning the current path again does nothing: no validation, no message and no
                // push to the module.
                if (this.CurValue != value)
                {
                    // Remote mode checks only the length. The format, existence, creation and
                    // write checks below run only against the local file system.
                    if (VM.Utility.SingleInstance.RemoteOperate.IsRemoteMode)
                    {
                        if (value.Length > MaxFileDirLength)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FilePathLenErr"), MessageButtons.OK, MessageIcons.Error);
                            return;
                        }
                    }
                    else
                    {
                        //文件路径格式错误
                        if (!IsCorrectDir(value))
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FilePathFmtErr"), MessageButtons.OK, MessageIcons.Error);
                            return;
                        }
                        // The format check runs first, so an overlong path with a bad format
                        // reports the format error rather than the length error.
                        if (value.Length > MaxFileDirLength)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FilePathLenErr"), MessageButtons.OK, MessageIcons.Error);
                            return;
                        }

                        ///文件路径不存在
                        if (value.Length >= 3)
                        {
                            // The regex has already guaranteed a letter, colon and backslash, so
                            // the first three characters form the drive root. For example,
                            // "E:\Downloads" yields "E:\", and a missing drive is reported
                            // separately.
                            string parentDir = value.Substring(0, 3);
                            if (!Directory.Exists(parentDir))
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FilePathErr"), MessageButtons.OK, MessageIcons.Error);
                                return;
                            }
                        }
                        // A missing folder is created on the spot. Any exception from
                        // CreateDirectory rejects the value with the character error, and a folder
                        // created here stays on disk even if the write test below fails.
                        if (!Directory.Exists(value))
                        {
                            try
                            {
                                DirectoryInfo di = Directory.CreateDirectory(value);
                            }
                            catch
                            {
                                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FilePathCharErr"), MessageButtons.OK, MessageIcons.Error);
                                return;
                            }
                        }
                        //没有文件路径读写权限
                        if (!IsHaveRWAccess(value, false))
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileRdOnly"), MessageButtons.OK, MessageIcons.Error);
                            return;
                        }
                    }
                    // The field is updated, the binding notified and the module written only after
                    // every check passes. Each earlier return leaves the previous path in place.
                    this.CurValue = value;
                    OnPropertyChanged("CurValueA");
                    ValueChangedCmdExecute();
                }
            }
        }

        /// <summary>
        /// Does nothing when the module is not connected. Otherwise SetParamUnit writes the path: a
        /// nonzero result shows the failure message, and zero shows success and starts
        /// PreExecuteRun. CurValue has already changed by the time a failure is reported.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;
            if (SetParamUnit() != 0)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_DrOpenFail"), MessageButtons.OK, MessageIcons.Error);
                return;
            }
            else
            {
                //参数设置成功提示
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_DrOpenSuc"), MessageButtons.OK, MessageIcons.Right);
                PreExecuteRun();
            }
        }
        /// <summary>
        /// Returns a fixed display-type key and a NeedInit of false; neither depends on the stored
        /// path.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string DisplayType
        {
            get { return "OpenFileDialog"; }
        }

        public override bool NeedInit
        {
            get { return false; }
        }

        /// <summary>
        /// The getter returns the stored path. The setter writes CurValue directly and raises
        /// change for CurValueA, skipping validation and ValueChangedCmdExecute.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string Value
        {
            get { return CurValueA; }
            set { CurValue = value; OnPropertyChanged("CurValueA");}
        }

        /// <summary>
        /// The command is created on first access, and the same instance is returned after that.
        /// </summary>
        private DelegateCommand _ClickCommand = null;
        [System.Xml.Serialization.XmlIgnore]
        public System.Windows.Input.ICommand ClickCommand
        {
            get
            {
                if (this._ClickCommand == null)
                    this._ClickCommand = new DelegateCommand(this.ClickCommandCmdExecute);
                return this._ClickCommand;
            }
        }

        private void ClickCommandCmdExecute()
        {
            DoOpenFile();
        }
        /// <summary>
        /// 获取文件路径窗口
        /// </summary>
        private void DoOpenFile()
        {
            // Remote mode uses the DirectoryBrowser dialog and reads FilePath, while local mode
            // uses the Windows Forms folder browser and reads SelectedPath. Both assign the
            // trimmed path through CurValueA, so validation and the module push still run, and
            // dialog exceptions are shown as messages.
            if (VM.Utility.SingleInstance.RemoteOperate.IsRemoteMode)
            {
                DirectoryBrowser.FolderBrowserDialog openRemotePath = new DirectoryBrowser.FolderBrowserDialog();
                try
                {
                    if (openRemotePath.ShowDialog() == true)
                    {
                        CurValueA = openRemotePath.FilePath.Trim();
                    }
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(ex.Message, MessageButtons.OK, MessageIcons.Error);
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog openFileDialog = new System.Windows.Forms.FolderBrowserDialog();
                try
                {
                    // Any result other than Cancel counts as acceptance of the selected path.
                    if (!(openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel))
                    {
                        CurValueA = openFileDialog.SelectedPath.Trim();
                    }
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(ex.Message, MessageButtons.OK, MessageIcons.Error);

                }
                finally
                {
                    openFileDialog.Dispose();
                }

            }

        }
        /// <summary>
        /// With ReadOrWrite false, write access is tested by creating a uniquely named .tmp file
        /// and deleting it. With true, read access is tested by listing the folder's files.
        /// Unauthorized-access errors, and IO errors in the write branch, return false, while other
        /// exception types propagate to the caller.
        /// </summary>
        private bool IsHaveRWAccess(string dir, bool ReadOrWrite)
        {
            //写权限
            if (!ReadOrWrite)
            {
                try
                {
                    // Creates a new, uniquely named file in the folder and then deletes it.
                    string tempFilePath = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".tmp");
                    // FileMode.CreateNew throws rather than overwrite an existing file, and the
                    // "N" GUID format gives 32 hex digits with no hyphens, so the name is unique.
                    FileStream fs = new FileStream(tempFilePath, FileMode.CreateNew);
                    fs.Close();
                    File.Delete(tempFilePath);
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
            }
            else//读权限
            {
                try
                {
                    //测试是否有读文件权限
                    string[] existFiles = Directory.GetFiles(dir);
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Accepts a drive letter, colon and backslash followed by any characters except form feed,
        /// newline, carriage return, tab and vertical tab. "D:\" and "E:\Downloads" match, while
        /// "D:" and "\\server\share" do not. Other invalid path characters pass this check and
        /// surface later from CreateDirectory.
        /// </summary>
        private bool IsCorrectDir(string dir)
        {
            //C:\\User , D:\ , E:\Downloads
            string pattern = @"^[A-Za-z][:][\\][^\f\n\r\t\v]*$";
            Regex re = new Regex(pattern);
            return re.IsMatch(dir);
        }

    }
    /// <summary>
    /// 保存文件路径窗口
    /// </summary>
    public class SaveFileDialog : NameValueItem
    {
        /// <summary>
        /// SaveType is the serialized field, and SaveTypeA is an XML-ignored wrapper around it that
        /// raises no change notification.
        /// </summary>
        public string SaveType = null;
        [System.Xml.Serialization.XmlIgnore]
        public string SaveTypeA
        {
            get
            { return SaveType; }
            set
            {
                SaveType = value;
            }
        }
        public override bool NeedInit
        {
            get { return false; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override string DisplayType
        {
            get { return "Command"; }
        }

        private Mvvm.Commands.DelegateCommand _ClickCommand = null;
        /// <summary>
        /// FileOption supplies the dialog filter string, and DoSaveFile returns at once while it is
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DorderixFileOption FileOption;
        /// <summary>
        /// Overwritten from configuration on every save, so a value assigned beforehand is replaced
        /// before the dialog opens.
        /// </summary>
        public string FileInitDirectory = null;

        public ICommand ClickCommand
        {
            get
            {
                if (this._ClickCommand == null)
                    this._ClickCommand = new Mvvm.Commands.DelegateCommand(this.ClickCommandCmdExecute);
                return this._ClickCommand;
            }
        }

        private void ClickCommandCmdExecute()
        {
            
            DoSaveFile();
        }
        private bool isRemoteMode()
        {
            return VM.Utility.SingleInstance.RemoteOperate.IsRemoteMode;
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="filePath"></param>
        protected void SaveFile(string filePath)
        {
            //将保存的路径名改为模块的参数名，如calibpath，设置模块参数
          
            ((VMControls.BaseInterface.IUserStringData)GetModuleTagInfo())[Name] = filePath;
            
            // After the path is stored in the module's string data under this item's Name, each
            // tab is searched for an item named "CalibPathName". The first match re-reads its
            // value from the module through GetParamUnit. If the top node is not an
            // AlgorithmTabRoot, this refresh is skipped.
            var root = GetTopBaseNode() as AlgorithmTabRoot;
            if (root != null)
            {
                foreach (Tab tab in root.Tabs)
                {
                    var itemObj = tab.FindBaseNodeByName("CalibPathName");
                    if (itemObj != null && itemObj is NameValueItem)
                    {
                        (itemObj as NameValueItem).GetParamUnit();
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Requires the top node to be an AlgorithmTabRoot. Its Owner, cast to IVmModule, supplies
        /// the module directory that keys the remembered remote path.
        /// </summary>
        protected void SaveRemoteFile()
        {
            IVmModule module = (GetTopBaseNode() as AlgorithmTabRoot).Owner as IVmModule;
            // The module may be null here, in which case a null directory key is passed to the
            // configuration helper.
            FileInitDirectory = VM.Utility.ConfigurationHelper.INIGetDefaultOpenRemotePath(module?.ModuleDir);

            DirectoryBrowser.SaveFileDialog saveRemotePath = new DirectoryBrowser.SaveFileDialog();
            saveRemotePath.Filter = FileOption.FilterName;
            saveRemotePath.InitialDirectory = FileInitDirectory;

            if (saveRemotePath.ShowDialog() == true)
            {
                //后缀名不匹配
                string[] filterExtend = saveRemotePath.Filter.Split('|');
                // The filter must split on '|' into exactly two parts, and the first part is then
                // used as the required file suffix. For example, ".dat|*.dat" gives the suffix
                // ".dat", while a filter with two description/pattern pairs splits into four parts
                // and fails.
                if (filterExtend.Count() != 2)
                {
                    // 保存文件失败
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"),MessageIcons.Error);
                    return;
                }
                var fileExtend = filterExtend[0];

                // EndsWith here is case-sensitive, so "C:\a\b.DAT" does not match ".dat" and the
                // save is refused.
                if (!saveRemotePath.FilePath.EndsWith(fileExtend))
                {
                    //文件后缀名错误
                    //保存文件失败
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"), AppLocalizationService.GetLang("Lang_FilePathTooLong"),MessageIcons.Error);
                    return;
                }

                // SaveFile runs first, then the chosen folder is remembered as the next default,
                // and the success message appears only if both steps finish. A VmException is
                // reported through its error-code text, and any other exception through its
                // message.
                try
                {
                    SaveFile(saveRemotePath.FilePath);
                    string dirName = saveRemotePath.GetDirectoryName();
                    VM.Utility.ConfigurationHelper.INISetDefaultOpenRemotePath(dirName, module?.ModuleDir);

                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SaveSuccess"), MessageIcons.Right);
                }
                catch (VM.PlatformSDKCS.VmException ex)
                {
                    //保存文件失败
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"), new[] { AppLocalizationService.GetLang("Lang_SysErr"), ":", ErrorCodeInfo.GetErrorInfo(ex.errorCode) }, MessageIcons.Error);
                    return;
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"), new[] { AppLocalizationService.GetLang("Lang_SysErr"), ":", ex.Message }, MessageIcons.Error);
                    return;
                }
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Uses the WPF save dialog with the first filter preselected. RestoreDirectory puts the
        /// process's current directory back after the dialog closes, and the remembered folder is
        /// applied only when the configuration returns a non-null value.
        /// </summary>
        protected void SaveLocalFile()
        {
            Microsoft.Win32.SaveFileDialog saveblobfilename = new Microsoft.Win32.SaveFileDialog();
            saveblobfilename.Filter = FileOption.FilterName;
            saveblobfilename.FilterIndex = 1;
            saveblobfilename.RestoreDirectory = true;

            IVmModule module = (GetTopBaseNode() as AlgorithmTabRoot).Owner as IVmModule;
            FileInitDirectory = VM.Utility.ConfigurationHelper.INIGetDefaultOpenPath(module?.ModuleDir);
            if (FileInitDirectory != null)
                saveblobfilename.InitialDirectory = FileInitDirectory;

            if (saveblobfilename.ShowDialog() == true)
            {
                //后缀名不匹配
                string[] filterExtend = saveblobfilename.Filter.Split('|');

                // 保存文件失败
                if (filterExtend.Count() != 2)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"),MessageIcons.Error);
                    return;
                }
                var fileExtend = filterExtend[0];

                //文件后缀名错误
                if (!saveblobfilename.FileName.EndsWith(fileExtend))
                {
                    //保存文件失败
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"), AppLocalizationService.GetLang("Lang_FilePathTooLong"),MessageIcons.Error);
                    return;
                }

                try
                {
                    SaveFile(saveblobfilename.FileName);
                   // Remembers the chosen file's folder, for example "D:\Calib" for
                   // "D:\Calib\a.dat", as the next initial directory for this module.
                   VM.Utility.ConfigurationHelper.INISetDefaultOpenPath(Path.GetDirectoryName(saveblobfilename.FileName), module?.ModuleDir);
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SaveSuccess"), MessageIcons.Right);
                }
                catch (VM.PlatformSDKCS.VmException ex)
                {
                    //保存文件失败
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"), new[] { AppLocalizationService.GetLang("Lang_SysErr"), ":", ErrorCodeInfo.GetErrorInfo(ex.errorCode) }, MessageIcons.Error);
                    return;
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileSaveFail"), new[] { AppLocalizationService.GetLang("Lang_SysErr"), ":", ex.Message }, MessageIcons.Error);
                    return;
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Entry point for the click command: it does nothing without FileOption, and otherwise the
        /// remote-mode flag chooses the remote or local save flow.
        /// </summary>
        public void DoSaveFile()
        {
            if (FileOption == null)
                return;
            //存储路径配置文件 参考用户配置管理中保存文件路径
            if (isRemoteMode())
            {
                SaveRemoteFile();
            }
            else
            {
                SaveLocalFile();
            }
        }
        
        public override int GetParamUnit()
        {
            //CalibPathName 保存文件路径，无需在模块赋值和取值
            return 0;
        }

        /// <summary>
        /// Like GetParamUnit, this reports success without touching the module. The path reaches
        /// the module only through SaveFile.
        /// </summary>
        public override int SetParamUnit()
        {
            return 0;

        }
        /// <summary>
        /// The getter and setter both force the state to Normal, so this item never reports any
        /// other state, and reading it also resets the field.
        /// </summary>
        private Apps.Data.ItemState _MyItemState = Apps.Data.ItemState.Normal;
        public override Apps.Data.ItemState MyItemState
        {
            get
            {
                return _MyItemState = Apps.Data.ItemState.Normal;
            }

            set
            {
                _MyItemState = Apps.Data.ItemState.Normal;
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


    }
    //串口
    public class EnumeraionComDevice : NameValueItem
    {
        /// <summary>
        /// Cache of the port list from the last enumeration. GetPipeAddress reads this cache, so it
        /// reflects the most recent read of EnumEntrysA.
        /// </summary>
        private IList EnumEntrys;

        private EnumEntry _selectedItem = null;

        private EnumEntry DefaultEmptyItem = new EnumEntry() { DisplayNameA = "", DescriptionA = "", ValueA = -2};

        /// <summary>
        /// Every read re-enumerates the devices, rebuilds the address children and replaces the
        /// cache. Anything the setter stores is therefore replaced on the next read.
        /// </summary>
        public IList EnumEntrysA
        {
            get
            {
                EnumEntrys = GetAllCommunicationDevices();
                return EnumEntrys;
            }


            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                }
            }
        }


        /// <summary>
        /// Holds the display text, such as "Port" or "Port.Address", and not the pipe string that
        /// is sent to the module.
        /// </summary>
        public string CurValue;
        public string CurValueA
        {
            get { return CurValue; }
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        /// <summary>
        /// The getter builds the pipe string from SelectedItem. The setter parses a pipe string,
        /// reselects the matching entry and sets the display text, so the two form a round trip.
        /// </summary>
        public override string Value
        {
            get { return GetPipeAddress(); }
            set
            { CurValueA = AnalyzePipeAddress(value); }
        }

        public EnumEntry SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// True when the selected entry has no parent, meaning a port itself is chosen rather than
        /// an address under it. It is also true when nothing is selected.
        /// </summary>
        private bool isBindCom
        {
            get
            {
                object parentObj = SelectedItem?.GetParentNode();
                return (parentObj == null);
            }
        }

        /// <summary>
        /// Sends the current pipe string, for example "-1#-1#-1" when nothing is selected, through
        /// the ZMQ helper.
        /// </summary>
        public override int SetParamUnit()
        {
            string pipeAddress = Value;
            return SetParamUnitByZmq(pipeAddress);
        }
        /// <summary>
        /// Reads this item's module parameter by Name and, when it differs from the current pipe
        /// string, records it as OldValue and assigns it to Value to reselect. A failure while
        /// reading the module parameter sets Error and returns -1, while a parsing failure is shown
        /// and logged but still returns 0.
        /// </summary>
        public override int GetParamUnit()
        {
            MyItemState = Apps.Data.ItemState.Normal;
            string button = string.Empty;
            var module = GetVmModule();
            try
            {
                // With no module, the read value stays empty. Assigning it then clears the display
                // text, but SelectedItem is left as it was because a blank pipe string is not
                // parsed.
                if (module != null)
                    button = module.Params[Name];

                string old = button;
                string curValue = Value;
                //防止OldValue总为空
                try
                {
                    // A non-numeric field in the stored string makes Convert.ToInt32 throw inside
                    // the Value setter, and that exception is handled by the inner catch.
                    if (curValue != old)
                    {
                        OldValue = old;
                        Value = old;
                    }
                }
                catch (Exception ex)
                {
                    string msg = AppLocalizationService.GetLang("Lang_ParamGet");
                    DorderixMessageBox.Show($"{msg}{ex.Message}",MessageIcons.Error);
                    LogHelper.Error($@"获取失败！！！！！名称：{Name} des:{Description}  获取值:{button}");
                }

                return 0;
            }
            catch
            {
                MyItemState = Apps.Data.ItemState.Error;
                return -1;
            }
        }

        private DelegateCommand<ObjectEventArgs> _ClickCommand = null;
        private DelegateCommand<ObjectEventArgs> _SingleClickCommand = null;
        /// <summary>
        /// ClickCommand and SingleClickCommand are separate lazily created commands that both run
        /// ClickCommandExecute.
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (this._ClickCommand == null)
                    this._ClickCommand = new DelegateCommand<ObjectEventArgs>(this.ClickCommandExecute);
                return this._ClickCommand;
            }
        }

        public ICommand SingleClickCommand
        {
            get
            {
                if (this._SingleClickCommand == null)
                    this._SingleClickCommand = new DelegateCommand<ObjectEventArgs>(this.ClickCommandExecute);
                return this._SingleClickCommand;
            }
        }

        /// <summary>
        /// 当通讯模块被拔出
        /// </summary>
        /// <param name="comDevice"></param>
        public void ChangeDevice(int comDevice, int addressDevice, bool removeCom)
        {
            if (SelectedItem == null)
            {
                return;
            }

            // When a port is removed, the selection matches if its own port, or the parent port of
            // a selected address, equals comDevice. When an address device is removed, it matches
            // only if an address is selected and its value equals addressDevice. For example, with
            // address 3 under port 1 selected, ChangeDevice(1, 0, true) matches.
            int device = -1;
            bool deviceEqual = false;
            if (removeCom)
            {
                device = isBindCom ? SelectedItem.ValueA : SelectedItem.GetParentNode<EnumEntry>().ValueA;
                deviceEqual = (comDevice == device);
            }
            else
            {
                device = SelectedItem.ValueA;
                deviceEqual = !isBindCom && (addressDevice == device);
            }

            // On a match the selection and display text are cleared, and the resulting empty pipe
            // string is pushed. PreExecuteRun follows when SetParamUnit returns zero or more.
            if (deviceEqual)
            {
                SelectedItem = null;
                CurValueA = "";
                int ret = SetParamUnit();
                if (ret >= 0)
                    PreExecuteRun();
            }
        }

        /// <summary>
        /// obj.Param is taken as an EnumEntry. The display text becomes "Parent.Child" for an
        /// address or just the name for a port, and the selection is set before the async push
        /// reads Value.
        /// </summary>
        public void ClickCommandExecute(ObjectEventArgs obj)
        {
            if (obj != null)
            {
                var entryItemUpdate = obj.Param as EnumEntry;
                var entryGroup = entryItemUpdate.GetParentNode<EnumEntry>();
                if (entryGroup != null)
                {
                    CurValueA = entryGroup.DisplayNameA + "." + entryItemUpdate.DisplayNameA;
                }
                else
                {
                    CurValueA = entryItemUpdate.DisplayNameA;
                }
                SelectedItem = entryItemUpdate;
                // The pipe string is computed and pushed off the caller's thread, and only when it
                // differs from OldValue. OldValue is updated and PreExecuteRun started only when
                // SetParamUnit returns exactly 0.
                TaskAsyncHelper.RunAsync(() =>
                {
                    string pipeAddress = Value;
                    if (OldValue != pipeAddress)
                    {
                        int ret = SetParamUnit();
                        if(ret == 0)
                        {
                            OldValue = pipeAddress;
                            PreExecuteRun();
                        }
                    }
                },null);
            }
        }

        /// <summary>
        /// Builds "port#address#state". For an address entry, the port is the parent's Value, the
        /// address is the entry's ValueA and the state is the parent's ReservedProperty as int. For
        /// a port, the address is -1, and the state is -1 when the port value is 0 or its own
        /// ReservedProperty otherwise.
        /// </summary>
        private string GetPipeAddress()
        {
            string pipeAddress = string.Empty;
            try
            {
                IList commDevs = EnumEntrys;
                if (commDevs != null)
                {
                    if (SelectedItem != null)
                    {
                        object pNode = SelectedItem.GetParentNode();
                        int addressDevice = -1;
                        int commDevice = -1;
                        int isModuleState = -1;
                        if (pNode != null)//地址设备
                        {
                            /////串口::设备::是否连接
                            commDevice = (pNode as EnumEntry).Value;
                            addressDevice = SelectedItem.ValueA;
                            isModuleState = (int)(pNode as EnumEntry).ReservedProperty;
                        }
                        else
                        {
                            commDevice = SelectedItem.ValueA;
                            isModuleState = ((commDevice == 0)) ? -1 : (int)(SelectedItem.ReservedProperty);
                        }

                        // For example, address 4 under port 2 whose ReservedProperty converts to t
                        // gives "2#4#t". If the cache is null or an exception occurs, the result
                        // stays an empty string.
                        pipeAddress = string.Format("{0}#{1}#{2}", commDevice, addressDevice, isModuleState);
                    }
                    else
                    {
                        pipeAddress = "-1#-1#-1";
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.objLog.Error($"GetPipeAddress is exception:{ex.ToString()}");
            }
            return pipeAddress;
        }

        /// <summary>
        /// Returns the display text for a pipe string and sets SelectedItem as a side effect. A
        /// blank input returns an empty string and leaves the selection untouched.
        /// </summary>
        private string AnalyzePipeAddress(string pipeAddress)
        {
            string displayNameA = string.Empty;

            if (!string.IsNullOrWhiteSpace(pipeAddress))
            {

                string comDeviceInedx = "-1";
                string addressDeviceInex = "-1";
                //串口::地址设备::是否连接
                string[] tips = pipeAddress.Split('#');
                // At least three '#'-separated parts are needed to read the port and address, and
                // the third part is ignored. With fewer parts both stay -1, so "2#4" is treated as
                // "-1#-1".
                if (tips.Length > 2)
                {
                    comDeviceInedx = tips[0];
                    addressDeviceInex = tips[1];

                }
                // A non-numeric field throws FormatException here. Because EnumEntrysA is read
                // next, every call also re-enumerates the devices.
                int comDevice = Convert.ToInt32(comDeviceInedx);
                int addressDevice = Convert.ToInt32(addressDeviceInex);
                IList devs = EnumEntrysA;
                if (devs != null)
                {
                    foreach (var item in devs)
                    {
                        if (comDevice == (item as EnumEntry).ValueA)
                        {
                            // An address of 0 or more selects the child entry under the matching
                            // port; if no child has that value, SelectedItem becomes null and the
                            // display name stays empty.
                            if (addressDevice > -1)
                            {
                                SelectedItem = (item as EnumEntry).EnumEntrysA.FirstOrDefault(x => (x as EnumEntry).Value == addressDevice) as EnumEntry;
                                if (SelectedItem != null)
                                    displayNameA = (item as EnumEntry).DisplayNameA + "." + SelectedItem.DisplayNameA;
                            }
                            else
                            {
                                SelectedItem = item as EnumEntry;
                                displayNameA = (item as EnumEntry).DisplayNameA;
                            }
                            break;
                        }
                    }
                }
            }
            return displayNameA;
        }

        /// <summary>
        /// Gets the port list from the communication manager. For ports whose ReservedProperty
        /// equals either of the two MODULE_DEVICE_TYPE values tested, it fetches their addresses,
        /// links each address back to its port and attaches them as children. The address list must
        /// be an ObservableCollection of objects for the cast to succeed.
        /// </summary>
        public IList GetAllCommunicationDevices()
        {
            IList commDevs = CommunicationMgrHelper.GetAllCommunicationDevices();
            if (commDevs != null)
            {
                foreach (var item in commDevs)
                {
                    object state = (item as EnumEntry).ReservedProperty;
                    // Ports of any other type get no address children in this pass.
                    if (Equals((GateWayServer.GatewaySdkDefine.MODULE_DEVICE_TYPE)5, state) ||
                        Equals((GateWayServer.GatewaySdkDefine.MODULE_DEVICE_TYPE)6, state))
                    {
                        IList addressDevs = CommunicationMgrHelper.GetAllAddresses((item as EnumEntry).Value);
                        if (addressDevs != null && addressDevs.Count > 0)
                        {
                            // The first address element is dropped before linking, so a list of
                            // length one leaves the port with an empty child collection.
                            addressDevs.RemoveAt(0);
                            foreach (var addressItem in addressDevs)
                            {
                                (addressItem as EnumEntry).SetParentNode((item as EnumEntry));
                            }
                            (item as EnumEntry).EnumEntrysA = (ObservableCollection<object>)addressDevs;
                        }
                    }
                }
            }

            return commDevs;
        }
    }

    /// <summary>
    /// An integer-valued selection item. CurValue is serialized, and Value exposes it as a string.
    /// Both IGroupRunParam members return null.
    /// </summary>
    public class Enumeration : NameValueItem, VMControls.Interface.IGroupRunParam
    {
        public ObservableCollection<object> EnumEntrys;
        [System.Xml.Serialization.XmlIgnore]//Datagrid内存泄漏,不能缓存
        public virtual ObservableCollection<object> EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }


            // The collection is replaced and announced only when a different instance is assigned.
            set
            {
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        public int CurValue;
        public int DefaultValue;
        public string strChoice = "Lang_PlzChoose";

        /// <summary>
        /// On a real change, the setter marks IsSetValue. This lets SelectedChangedCmdExecute rerun
        /// the module even when OldValue is still null.
        /// </summary>
        public virtual int CurValueA
        {
            get
            { return this.CurValue; }
            set
            {
                if (this.CurValue != value)
                {
                    this.CurValue = value;
                    IsSetValue = true;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        public int DefaultValueA
        {
            get { return this.DefaultValue; }
            set
            {
                this.DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }

        /// <summary>
        /// The setter ignores blank text and parses the rest as an integer, for example "12" to 12.
        /// Non-integer text throws FormatException from Int32.Parse.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string Value
        {
            get { return CurValueA.ToString(); }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                    return;
                this.CurValueA = Int32.Parse(value);
            }
        }

        public string CurrentName;
        [System.Xml.Serialization.XmlIgnore]
        public string CurrentNameA
        {
            get { return this.CurrentName; }
            set
            {
                if (this.CurrentName != value)
                {
                    this.CurrentName = value;
                    OnPropertyChanged("CurrentNameA");
                }
            }
        }

        /// <summary>
        /// Becomes true on the first change through CurValueA, and nothing in this file resets it.
        /// </summary>
        protected bool IsSetValue { get; set; } = false;

        //改变事件
        ICommand _SelectedChangedCommand = null;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand<object>(this.SelectedChangedCmdExecute);
                return this._SelectedChangedCommand;
            }
            set { _SelectedChangedCommand = (DelegateCommand)value; }
        }

        /// <summary>
        /// 通过此委托,当控件中的数据变化后通知Run参数控件决定是否显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SelectedChangedHandler(object sender, EventArgs e);
        public event SelectedChangedHandler OnSelectedChanged;

        /// <summary>
        /// data must be a boxed int selection index. A negative index, such as -1 when nothing is
        /// selected, or a disconnected module returns without pushing or raising the event. When
        /// Value differs from OldValue, the value is pushed and OldValue updated whether or not the
        /// push succeeded.
        /// </summary>
        public virtual void SelectedChangedCmdExecute(object data)
        {
            if (data == null )
                return;
            int selectIndex = (int)data;
            if(selectIndex<0)
                return;

            if (IsUnConnect())
                return;
            if (OldValue != Value)
            {
                var oldBefore = OldValue;
                int ret = SetParamUnit();
                // PreExecuteRun needs a non-negative result and either a previous OldValue or a
                // user change. For example, OldValue null, IsSetValue false and Value "3" pushes
                // "3" with no rerun, then records "3".
                if (ret >= 0 && ((oldBefore != null) || IsSetValue))
                {
                    PreExecuteRun();
                }
                OldValue = Value;
            }


            #region 主要通知GruopRunnerInput改变
            // Raised whenever the earlier guards pass, even if the value itself did not change.
            if (OnSelectedChanged != null)
            {
                var args = new EventArgs();
                OnSelectedChanged(this, args);
            }
            #endregion
        }

        #region IGroupRunParam
        /// <summary>
        /// Both explicit interface members return null for this type and its subclass.
        /// </summary>
        string VMControls.Interface.IGroupRunParam.DisplayForGroupType { get => null; }
        VMControls.Interface.IDecorate VMControls.Interface.IGroupRunParam.SupportDisplayForGroupData() => null;
        #endregion
    }

    /// <summary>
    /// 相机选择300
    /// </summary>
    public class Enumeration_ModuleSelector : Enumeration
    {
        /// <summary>
        /// Unregisters "GetCamera" before registering it, so the name is bound to this instance's
        /// GetCamera after initialization finishes.
        /// </summary>
        public override void OnInniterBusinessFinish()
        {
            FunctionCameraManager.UnRegister("GetCamera");
            FunctionCameraManager.Register("GetCamera", GetCamera);
        }

        /// <summary>
        /// Always reports the camera display key, and assignments to it are ignored.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string DisplayType
        {
            get => "EnumerationCamera";
            set { }
        }

        ICommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (this._ClickCommand == null)
                    this._ClickCommand = new DelegateCommand(this.ClickCmdExecute);
                return this._ClickCommand;
            }
        }

        public void ClickCmdExecute()
        {
            OpenGlobalCamera();
        }

        /// <summary>
        /// 打开相机设置界面
        /// </summary>
        public virtual bool OpenGlobalCamera()
        {
            // Runs the named camera-settings function and turns any exception into a log entry and
            // a false result, which ClickCmdExecute ignores.
            try
            {
                FunctionManager.Execute("GlobalCameraSet");
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"function GlobalCameraSet execute error:{ex.ToString()}");
                return false;
            }
        }
        /// <summary>
        /// 获取后Run1里所有相机相关控件进行重新赋值
        /// </summary>
        public void GetCamera()
        {

            // Returns quietly when the top node is not an AlgorithmTabRoot. Logging the module ID
            // and Name requires the root's Owner to be a VmModule.
            var reference = GetTopBaseNode() as AlgorithmTabRoot;
            if (reference == null)
                return;

            var cameras = reference?.GetModuleSelector();
            if (cameras != null)
            {
                LogHelper.Info("GetCamera(): " + (reference.Owner as VM.Core.VmModule).ID + " " + (reference.Owner as VM.Core.VmModule).Name);
                // For each module selector, InniterBusiness refreshes the available options first,
                // then GetParamUnit resolves the stored value against them, then the view is
                // notified. Reversing the first two would resolve against stale options.
                foreach (var c in cameras)
                {
                    //先更新可用数据
                    c.InniterBusiness();
                    //再更新选项
                    c.GetParamUnit();
                    c.OnPropertyChanged("CurValueA");
                }
            }
        }

        /// <summary>
        /// Same guards and push as the base method, but it does not raise OnSelectedChanged.
        /// </summary>
        public override void SelectedChangedCmdExecute(object data)
        {
            if (data == null)
                return;
            int selectIndex = (int)data;
            if (selectIndex < 0)
                return;

            if (IsUnConnect())
                return;
            if (OldValue != Value)
            {
                var oldBefore = OldValue;
                int ret = SetParamUnit();
                // After OldValue is updated, "GetCameraParam" runs only when the value actually
                // changed, so repeating the same selection triggers no camera parameter refresh.
                if (ret >= 0 && ((oldBefore != null) || IsSetValue))
                    PreExecuteRun();
                OldValue = Value;
                //给相机名、分辨率、刷新时间、归一化像素点学习线赋值
                FunctionCameraManager.Execute("GetCameraParam");
            }
        }
    }

}
