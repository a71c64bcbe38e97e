/*
 * Calibration file parameter whose value is either a chosen file path or, in subscribe mode, a
 * binding to another module's output. The mode is held in IsSubA. It is loaded once from the
 * module's UserData entry "@" + ComName and written back there on every switch. SubData lazily
 * builds the ButtonSelecter that edits the binding and checks an existing binding on later reads.
 * The file dialogs accept names that do not exist yet. ValueChangedCmdExecute checks the extension
 * against the filter and checks that the parent folder exists, locally or over FTP, before
 * applying the path. SetInit resets the cached mode and selector so both are rebuilt from the
 * module.
 */
using Dorderix.Xml;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using VM.Core;
using VM.PlatformSDKCS;
using Dorderix.Util;
using VM.Utility.SingleInstance;
using VM.Controls;
using Apps.Localization;
using Apps.Log;
using DirectoryBrowser;
using System.Windows.Forms;
using Microsoft.Win32;
using Mvvm.Commands;
using VM.Utility;
using System.IO;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class OpenFileForCalibDialog : OpenFileDialog, ISubInfo
    {
        /// <summary>
        /// Passed as OperationParams of the selector's GetFrontFilterTreeOperation setter.
        /// </summary>
        public string ComType { get; set; } = "string";

        /// <summary>
        /// Set after the first InitIsSub attempt, whether it succeeded or not, and cleared only by
        /// SetInit.
        /// </summary>
        private bool isInit = false;
        private bool IsSub = false;

        public bool IsSubA
        {
            get
            {
                // Every read first runs InitIsSub, which loads the stored flag only once.
                InitIsSub();
                return IsSub;
            }
            set
            {

                // A switch logs the new mode. When a module exists, it then either runs the
                // selector's first initer setter (subscribe) or clears an existing binding and
                // re-reads the parameter with GetParamUnit (unsubscribe), and then saves the flag.
                // Failures in that part are logged, and the change notification still fires.
                if (IsSub != value)
                {
                    IsSub = value;
                    if (IsSub)
                    {
                        logManager?.LogCreate("信息", String.Format("{0}", AppLocalizationService.GetLang("Lang_SwitchSubscribe")), true);
                    }
                    else
                    {
                        logManager?.LogCreate("信息", String.Format("{0}", AppLocalizationService.GetLang("Lang_SwitchEdit")), true);
                    }
                    try
                    {
                        VmModule module = GetVmModule(); // 获取模板
                        if (module != null)
                        {
                            if (IsSub)
                            {
                                // setter存在的情况，执行setter的操作
                                (this.SubData.InitersA[0] as Setter).Operate(new object[] { this.SubData }, false);
                            }
                            else
                            {
                                // Clears only when a selector already exists and holds a value; a
                                // selector that was never built is not created just to be cleared.
                                if (_SubData != null &&  !string.IsNullOrEmpty(_SubData.CurValueA))
                                {
                                    _SubData.CurValueA = null;
                                    this.GetParamUnit();
                                }
                            }
                            // bool.ToString produces "True" or "False", which bool.TryParse in
                            // InitIsSub reads back.
                            module.UserData["@" + ComName] = StringUtil.UTF8GetBytesPadZero(IsSub.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex.Message);
                    }
                    this.OnPropertyChanged("IsSubA");
                }
            }
        }
        /// <summary>
        /// 从模块数据中读取订阅标记
        /// </summary>
        private void InitIsSub()
        {
            // A stored "True" goes through the IsSubA setter, so the first read repeats the
            // switch-on steps, including the log entry and the UserData write. A stored "False" or
            // unparsable text leaves the default false untouched.
            if (!isInit)
            {
                try
                {
                    VmModule module = GetVmModule(); // 获取模块
                    // With no module, the null access is caught and logged; isInit is still set,
                    // so the read is not retried until SetInit is called.
                    byte[]  data = module.UserData["@" + ComName];
                    if (data != null)
                    {
                        String str = StringUtil.UTF8GetString(data);
                        bool isSub;
                        if (bool.TryParse(str, out isSub))
                        {
                            IsSubA = isSub;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                }
                isInit = true;
            }
        }
        /// <summary>
        /// Makes the next IsSubA read reload from UserData and the next SubData read rebuild the
        /// selector.
        /// </summary>
        public void SetInit()
        {
            isInit = false;
            _SubData = null;
        }

        private ButtonSelecter _SubData;
        public ButtonSelecter SubData
        {
            get
            {
                // The first read builds the selector; later reads validate its current binding
                // instead.
                if (_SubData == null)
                {
                    _SubData = new ButtonSelecter();
                    _SubData.ReadOnlyA = true;
                    // Drop-down contents come from GetFrontFilterTreeOperation on EnumEntrys, with
                    // ComType as its parameter.
                    _SubData.DropOpenSetter = new Setter() { TargetName = "EnumEntrys", OperationName = "GetFrontFilterTreeOperation", OperationParams = ComType };
                    _SubData.DropOpenSetter.SetParentNode(_SubData);

                    _SubData.Triggers = new ObservableCollection<object>();
                    // A change of the selector's CurValue runs SetModuleParamBindOperation with
                    // ComName.
                    Trigger trigger = new Trigger() { Property = "CurValue" };
                    Setter setter = new Setter() { OperationName = "SetModuleParamBindOperation", OperationParams = ComName };
                    setter.CreatOperateInstance();
                    trigger.Setters = new ObservableCollection<object>();
                    trigger.Setters.Add(setter);
                    setter.SetParentNode(trigger);
                    _SubData.Triggers.Add(trigger);
                    trigger.SetParentNode(_SubData);


                    _SubData.Initers = new ObservableCollection<object>();
                    // This first initer is the Setter that the IsSubA setter casts and runs when
                    // switching to subscribe mode.
                    Setter initSetter = new Setter() { TargetName = "CurValue", OperationName = "GetModuleParamBindOperation", OperationParams = ComName };
                    initSetter.CreatOperateInstance();
                    _SubData.Initers.Add(initSetter);
                    _SubData.SetParentNode(this);

                    VmModule module = GetVmModule(); // 获取模板
                    if (module != null)
                    {
                        String paramComName = module.ParamSubManager.GetModuleParamBinding(ComName);
                        // Seeds the selector with the module's current binding for ComName through
                        // SetPropertyValueByNameNotrigger.
                        _SubData.SetPropertyValueByNameNotrigger("CurValueA", paramComName);
                    }
                }
                else
                {
                    try
                    {
                        String curValue = _SubData.CurValueA;
                        if (!string.IsNullOrEmpty(curValue))
                        {
                            // The binding text is split on spaces and its first token parsed as a
                            // module id; a non-numeric token leaves nId at 0. The module is
                            // searched only when the id matches eProsessModule.EProsessModuleArch.
                            // The binding is then cleared if no output's ModulePathName occurs in
                            // the text, and it is left alone if the module is not found.
                            string[] str = curValue.Split(' ');
                            if (str.Length > 0)
                            {
                                string modulePath = str[0];
                                int nId = 0;
                                int.TryParse(modulePath, out nId);
                                if (nId == (int)eProsessModule.EProsessModuleArch)//模块id为13000
                                {
                                    VmModule module = (VmSolution.Instance as VmSolution).Modules.FirstOrDefault(x => x.ID == nId);
                                    if (module != null)
                                    {
                                        VmIO out_Put = module.Outputs.FirstOrDefault(x => curValue.Contains(x.ModulePathName));
                                        if (out_Put == null)
                                        {
                                            _SubData.CurValueA = null;
                                        }
                                    }

                                }
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Validation errors are logged, and the selector is returned unchanged.
                        LogHelper.Error(ex.Message);
                    }
                }
                return _SubData;
            }
        }

        /// <summary>
        /// 获取或设置用户自定义是否显示属性
        /// </summary>
        public override bool CustomVisibleA
        {
            get
            {
                return this.CustomVisible;
            }
            set
            {
                if (this.CustomVisible != value)
                {
                    this.CustomVisible = value;

                    // 撤销用户自定义时要去订阅
                    bool isDeleteSubscribe = true;
                    // Hiding the item removes an existing binding only when deletion is allowed.
                    // Outside a Category it always is; inside one, both the Category's and this
                    // item's IsDeleteSubscribeA must be true.
                    Category cat;
                    if ((cat = this.parentNode as Category) != null)
                    {
                        isDeleteSubscribe = cat.IsDeleteSubscribeA;
                        if (isDeleteSubscribe) isDeleteSubscribe = this.IsDeleteSubscribeA;
                    }

                    if (!this.CustomVisible && isDeleteSubscribe)
                    {
                        // Making the item visible again does not restore a binding cleared here.
                        if (_SubData != null && !string.IsNullOrEmpty(_SubData.CurValueA))
                        {
                            _SubData.CurValueA = null;
                            this.GetParamUnit();
                        }
                    }
                    this.OnPropertyChanged("CustomVisibleA");
                }
            }
        }

        /// <summary>
        /// Calls this class's own private DoOpenFile, not the base one.
        /// </summary>
        protected override void ClickCommandCmdExecute()
        {
            DoOpenFile();
        }

        private bool isRemoteMode()
        {
            return VM.Utility.SingleInstance.RemoteOperate.IsRemoteMode;
        }

        /// <summary>
        /// Same flow as the base dialog, with two differences: both branches set CheckFileExists to
        /// false, so a file name that does not exist yet is accepted, and the local branch uses the
        /// remembered folder without checking that it exists.
        /// </summary>
        private void DoOpenFile()
        {
            if (isRemoteMode())
            {
                IVmModule curModule = (this.GetTopBaseNode() as AlgorithmTabRoot).Owner as IVmModule;

                FileInitDirectory = ConfigurationHelper.INIGetDefaultOpenRemotePath(curModule?.ModuleDir);
                DirectoryBrowser.OpenFileDialog open = new DirectoryBrowser.OpenFileDialog()
                {
                    Filter = FilterName,
                    CheckFileExists = false,
                    InitialDirectory = FileInitDirectory,
                };
                try
                {
                    bool? result = open.ShowDialog();
                    if (result == true)
                    {
                        // Assigning null first forces a change, so picking the same file again
                        // applies it again.
                        CurValueA = null;
                        String filepath = open.FileNames.First();
                        CurValueA = filepath;
                        string path = open.GetDirectoryName();
                        ConfigurationHelper.INISetDefaultOpenRemotePath(path, curModule?.ModuleDir);
                    }
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(ex.Message, VM.Controls.MessageButtons.OK, VM.Controls.MessageIcons.Error);
                }
            }
            else//本地的话调用windows API
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.CheckFileExists = false;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Filter = FilterName;
                IVmModule curModule = (this.GetTopBaseNode() as AlgorithmTabRoot).Owner as IVmModule;
                FileInitDirectory = ConfigurationHelper.INIGetDefaultOpenPath(curModule?.ModuleDir);
                // 打开之前的打开目录
                if (FileInitDirectory != null) openFileDialog.InitialDirectory = FileInitDirectory;
                try
                {
                    bool? result = openFileDialog.ShowDialog();
                    if (result == true)
                    {
                        CurValueA = null;
                        String filename = openFileDialog.FileName;
                        CurValueA = filename;
                        ConfigurationHelper.INISetDefaultOpenPath(Path.GetDirectoryName(filename), curModule?.ModuleDir);
                    }
                }
                catch (Exception ex)
                {
                    DorderixMessageBox.Show(ex.Message, VM.Controls.MessageButtons.OK, VM.Controls.MessageIcons.Error);
                }
            }
        }

        /// <summary>
        /// No IsUnConnect check here; each failed check shows the open-failure message and stops
        /// before SetParamUnit.
        /// </summary>
        protected override void ValueChangedCmdExecute()
        {
            if (this.CurValueA == null)
                return;
            String fileName = this.CurValueA;
            // Only the patterns of the first filter pair are checked. Each pattern's first
            // character is dropped, and the rest is compared case-sensitively as a suffix; for
            // "Calib|*.xml;*.bin", a name ending in .xml or .bin passes. A filter without '|'
            // returns before anything is applied.
            String[] filterNames = FilterName.Split('|');
            if (filterNames.Count() <= 1) //如果过滤器没有类型则返回
                return;

            String[] allFilterName = filterNames[1].Split(';');
            bool bMatch = false;
            foreach (String one in allFilterName)
            {
                if (fileName.EndsWith(one.Substring(1, one.Length - 1)))
                {
                    bMatch = true;
                    break;
                }
            }

            if (!bMatch)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileOpenFail"), VM.Controls.MessageIcons.Error);
                return;
            }

            // Remote paths start with /root; everything after the last '/' is cut and the folder
            // is checked on the server, so /root/calib/a.xml checks /root/calib.
            if (fileName.StartsWith("/root"))//如果是远程文件，就在服务器上获取文件列表，然后来判断是否存在
            {
                int last = fileName.LastIndexOf('/');
                if (last >= 0 && last < fileName.Length)
                {
                    fileName = fileName.Substring(0, last);
                }
                bool isExists = ServerSDKAPI.FtpCheckFileName(CVmObjectBase.mhandle, fileName);
                if (!isExists)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileOpenFail"), VM.Controls.MessageIcons.Error);
                    LogHelper.Error(string.Format("文件{0}不存在", fileName));
                    return;
                }

            }
            else
            {
                // Whichever of the last backslash and the last slash comes later marks the folder,
                // so C:\d/a.xml checks C:\d. A bare name with no separator is checked as a folder
                // itself.
                int last1 = fileName.LastIndexOf('\\');
                int last2 = fileName.LastIndexOf('/');
                int last = Math.Max(last1, last2);
                if (last >= 0 && last < fileName.Length)
                {
                    fileName = fileName.Substring(0, last);
                }
                if (!Directory.Exists(fileName))
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileOpenFail"), VM.Controls.MessageIcons.Error);
                    return;
                }
            }
            try
            {
                // Unlike the base, a nonzero result shows a dedicated failure message.
                if (SetParamUnit() != 0)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileNameSetFail"), AppLocalizationService.GetLang("Lang_ModuErrtoDataSet"), VM.Controls.MessageIcons.Error);
                    return;
                }
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetSuc"), VM.Controls.MessageIcons.Success);
                this.PreExecuteRun();
            }
            catch (Exception exception)
            {
                String[] args = { AppLocalizationService.GetLang("Lang_SysErr"), ":", exception.Message };
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileOpenFail"), args, VM.Controls.MessageIcons.Error);
            }
        }

        /// <summary>
        /// After the base read, shows a warning when the stored path's folder does not exist; this
        /// check is local even for paths starting with /root. The base result is returned
        /// unchanged.
        /// </summary>
        public override int GetParamUnit()
        {
            int resut = base.GetParamUnit();
            if (!string.IsNullOrEmpty(CurValueA))
            {
                string fileName = CurValueA;
                int last1 = fileName.LastIndexOf('\\');
                int last2 = fileName.LastIndexOf('/');
                int last = Math.Max(last1, last2);
                if (last >= 0 && last < fileName.Length)
                {
                    fileName = fileName.Substring(0, last);
                }
                if (!Directory.Exists(fileName))
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Set Calibration File Path")+AppLocalizationService.GetLang("不存在"), VM.Controls.MessageIcons.Warning, VM.Controls.MessageButtons.None, 1000);
                }
            }
            return resut;
        }
    }
}
