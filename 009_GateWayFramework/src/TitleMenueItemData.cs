/*
 * Backs the title-bar menu: a click calls a public method of this class by name through
 * reflection, and those methods create, load, save, save as and close solution files through
 * GatewaySdkManager. Unsaved work means a non-empty device list plus the SDK manager's ParamSeted
 * flag, which successful saves clear and each save prompt checks. Closing a solution clears the
 * device, receive, send and heartbeat managers, while GetAllParams refills them from the SDK in a
 * fixed order. It also switches UI language and toggles debug messages. The bound path and
 * workflow flags are static and shared by every instance.
 */
namespace GateWayFramework
{
    using Dorderix.Xml;
    using GateWay.Data;
    using Apps.Localization;
    using GateWayCommonLib;
    using Apps.ErrorCode;
    using Apps.Log;
    using GateWayServer;
    using VeldeDor.Controls;
    using Microsoft.Win32;
    using Mvvm.Commands;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Input;
    using System.Xml;

    /// <summary>
    /// 标题菜单栏数据
    /// </summary>
    public partial class TitleMenueItemData : MenueItemData
    {
        /// <summary>
        /// Created on the first read of ItemClickCommand and reused afterwards, so bindings always
        /// get the same command object.
        /// </summary>
        private DelegateCommand itemClickCommand = null;

        /// <summary>
        /// Shared by all instances; the first constructor run flips it, so this constructor makes
        /// at most one subscription to the SDK status event however many menu items are built.
        /// </summary>
        static bool isFirst = true;
        /// <summary>
        /// Used by LoadConfigure as a skip flag: when set, the file dialog is not opened; it is
        /// reset at the end of every call.
        /// </summary>
        private static bool isNeedSave = false;
        private DelegateCommand _saveCommand = null;
        /// <summary>
        /// Path of the bound solution file; null or empty means nothing is bound, so saving goes
        /// through SaveAs. It is set only after a successful save as or load, and cleared to an
        /// empty string by new and close.
        /// </summary>
        private static string savePath = null;

        /// <summary>
        /// Set when the user chooses to save before loading another solution.
        /// </summary>
        private static bool isLoad = false;

        /// <summary>
        /// Set by NewConfigure once the user chose Yes and the save completed.
        /// </summary>
        private static bool isNew = false;

        /// <summary>
        /// Raised while GWClose saves on the way to closing; lowered again only if that save does
        /// not complete.
        /// </summary>
        private static bool isClose = false;

        /// <summary>
        /// Becomes true at the end of GetAllParams, even when a stage failed, and false again in
        /// ClearAll.
        /// </summary>
        public static bool IsGetParamComplete = false;

        /// <summary>
        /// Current UI language code; starting empty means the first ChSet or EnSet call always
        /// applies its language.
        /// </summary>
        private static string langcur = "";

        /// <summary>
        /// Built by the static initializer right after isFirst is set to true, so this instance's
        /// constructor is the one that subscribes, which is the handler GWClose later removes
        /// through Instance.
        /// </summary>
        private static readonly TitleMenueItemData _Instance = new TitleMenueItemData();

        /// <summary>
        /// Runs the base initialization with the default namespace switched to GateWayFramework,
        /// then restores the previous value so the change does not carry over to later nodes.
        /// </summary>
        public override BaseNode Init(XmlNode node)
        {
            string defaultNameSpace = BaseNode.defaultNameSpace;
            BaseNode.defaultNameSpace = "GateWayFramework";
            base.Init(node);
            BaseNode.defaultNameSpace = defaultNameSpace;
            return this;
        }

        /// <summary>
        /// Subscribes to the SDK status event only on the first construction, guarded by the shared
        /// isFirst flag.
        /// </summary>
        public TitleMenueItemData()
        {

            if (isFirst)
            {
                GatewaySdkManager.Instance.EventStatusEvent += EventStatusExecute;
                isFirst = false;
            }
        }


        public static TitleMenueItemData Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// 方法名
        /// </summary>
        public string methodName;
        /// <summary>
        /// 方面名
        /// </summary>
        public string MethodName
        {
            get { return this.methodName; }
        }

        /// <summary>
        /// 项点击命令
        /// </summary>
        public ICommand ItemClickCommand
        {
            get
            {
                if (this.itemClickCommand == null)
                {
                    this.itemClickCommand = new DelegateCommand(ItemClickCommandExecute);
                }
                return this.itemClickCommand;
            }
        }

        /// <summary>
        /// 项点击命令
        /// </summary>
        private void ItemClickCommandExecute()
        {
            // Disabled items ignore clicks.
            if (this.IsEnabled)
            {
                //通过反射调用指定方法
                Type t = this.GetType();
                try
                {
                    // GetMethod(string) finds only public methods by name; if none matches it
                    // returns null and the Invoke call throws into the catch below. The method is
                    // invoked with no arguments, so the named method must take none.
                    MethodInfo mInfo = t.GetMethod(this.MethodName);
                    mInfo.Invoke(this, null);
                }
                catch (Exception e)
                {
                    // The caught exception is rethrown as a new plain Exception carrying only its
                    // message, so its type, inner exception and stack trace do not reach the
                    // caller; for a failure inside the invoked method the caught exception is the
                    // TargetInvocationException wrapper, so the message is the wrapper's generic
                    // text.
                    throw new Exception(e.Message);
                }

            }
        }

        /// <summary>
        /// Lazily created like ItemClickCommand; executing it runs SaveConfigure.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (this._saveCommand == null)
                {
                    this._saveCommand = new DelegateCommand(SaveCmdExecute);
                }
                return this._saveCommand;
            }
        }

        private void SaveCmdExecute()
        {
            this.SaveConfigure();
        }

        /// <summary>
        /// Unsaved work means at least one device exists and ParamSeted is set; the same test
        /// guards the save prompts in GWClose, NewConfigure and LoadConfigure.
        /// </summary>
        public bool NeedSave()
        {
            if (CommunicationDeviceMgr.Instance.ItemsA.Count > 0 && GatewaySdkManager.Instance.ParamSeted)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the solution was closed; isCancel is set when the user cancels or the
        /// save does not complete, and left untouched otherwise.
        /// </summary>
        public bool GWClose(ref bool isCancel)
        {
            //带处理的参数信息
            if (CommunicationDeviceMgr.Instance.ItemsA.Count > 0 && GatewaySdkManager.Instance.ParamSeted)
            {
                // Yes saves first, No discards changes, and any other result cancels the close.
                DialogResult dialogResult = DorderixMessageBox.Show("Lang_SolSave", "Lang_SolCurSave", MessageButtons.YesOrNo, MessageIcons.Question);
                if (dialogResult == DialogResult.Yes)
                {
                    // Marks the save below as part of closing; it is lowered again only if the
                    // save does not complete.
                    isClose = true;

                    // With no bound path the user must choose a file through SaveAs; otherwise the
                    // bound file is overwritten without a dialog.
                    if (string.IsNullOrEmpty(savePath))
                    {
                        this.SaveAs();
                    }
                    else
                    {
                        this.SaveConfigure();
                    }

                    // Both save routes clear ParamSeted only on success, so a flag still set here
                    // means the dialog was cancelled or the save failed; the solution stays open
                    // and the caller sees a cancel.
                    if (GatewaySdkManager.Instance.ParamSeted)
                    {
                        isClose = false;
                        isCancel = true;
                        return false;
                    }

                    // The status handler is detached before the solution is closed, on every path
                    // that closes.
                    GatewaySdkManager.Instance.EventStatusEvent -= Instance.EventStatusExecute;
                    this.CloseSolution();
                    return true;
                }
                else if (dialogResult == DialogResult.No)
                {
                    // No closes without saving, discarding unsaved changes.
                    GatewaySdkManager.Instance.EventStatusEvent -= Instance.EventStatusExecute;
                    this.CloseSolution();
                    return true;
                }
                else
                {
                    isCancel = true;
                    return false;
                }

            }
            else
            {
                // Nothing unsaved, so the solution closes directly.
                GatewaySdkManager.Instance.EventStatusEvent -= Instance.EventStatusExecute;
                this.CloseSolution();
                return true;
            }
        }

        /// <summary>
        /// 新建
        /// </summary>
        public void NewConfigure()
        {

            //带处理的参数信息
            if (CommunicationDeviceMgr.Instance.ItemsA.Count > 0 && GatewaySdkManager.Instance.ParamSeted)
            {
                DialogResult dialogResult = DorderixMessageBox.Show("Lang_SolSave", "Lang_SolCurSave", MessageButtons.YesOrNo, MessageIcons.Question);
                if (dialogResult == DialogResult.Yes)
                {
                    if (string.IsNullOrEmpty(savePath))
                    {
                        // With no path bound the user picks one; cancelling that dialog keeps
                        // the current solution open.
                        this.SaveAs();
                    }
                    else
                    {
                        this.SaveConfigure();
                    }
                    // A flag still set means the save did not complete, so the current solution is
                    // kept.
                    if (GatewaySdkManager.Instance.ParamSeted)
                    {
                        return;
                    }
                    // After a completed save the solution is closed here, and control then falls
                    // past the branches to set isNew and run CloseSolution a second time below
                    // with savePath cleared.
                    this.CloseSolution();
                }
                else if (dialogResult == DialogResult.No)
                {
                    // No discards changes, closes the solution and unbinds the path.
                    this.CloseSolution();
                    savePath = "";
                    return;
                }
                else
                {
                    // Any other answer keeps the current solution.
                    return;
                }
                // Reached only on the Yes path after a completed save.
                isNew = true;
            }
            // Also the path taken when nothing is unsaved: the solution closes and the file is
            // unbound, so the next save asks for a name.
            this.CloseSolution();
            savePath = "";
        }

        public void SaveAs()
        {
            int ret = 0;
            try
            {
                //如果没有
                if (CommunicationDeviceMgr.Instance.ItemsA.Count == 0)
                {
                    // An empty device list is not saved; the user gets a warning and nothing
                    // changes.
                    DorderixMessageBox.Show("Lang_SolSave", "Lang_Solnotspt", MessageIcons.Warning);
                    return;
                }

                // The dialog offers only .gw files and appends .gw when the user types a name
                // without an extension.
                var saveFileDialog = new SaveFileDialog()
                {
                    Filter = "网关方案 (*.gw)|*.gw",
                    RestoreDirectory = true,
                    DefaultExt = ".gw"
                };

                {
                    // ShowDialog returns a nullable bool, so only an explicit true counts as
                    // confirmation; cancel leaves savePath and ParamSeted untouched.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // A nonzero result is an SDK error code; it is shown through ErrorCodeInfo
                        // and the method returns with savePath and ParamSeted unchanged.
                        ret = GatewaySdkManager.Instance.GW_AnotherSaveSolution(saveFileDialog.FileName);
                        if (ret != 0)
                        {
                            DorderixMessageBox.Show("保存配置失败! ErrorCode:" + ErrorCodeInfo.GetErrorInfo(ret), MessageButtons.Normal, MessageIcons.Error);
                            return;
                        }
                        // The path is bound only after the SDK reports success, so later saves
                        // through SaveConfigure go to this file without a dialog.
                        savePath = saveFileDialog.FileName;

                        //标记为未设置过
                        GatewaySdkManager.Instance.ParamSeted = false;
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and shown, not rethrown, so callers see the outcome only
                // through ParamSeted.
                LogHelper.objLog.Error("SaveAs is exception," + exp.ToString());
                DorderixMessageBox.Show(exp.ToString());
            }
        }

      

        /// <summary>
        /// 载入配置
        /// </summary>
        public void LoadConfigure()
        {
            int ret = -1;
            //存在未保存的数据
            if (CommunicationDeviceMgr.Instance.ItemsA.Count > 0 && GatewaySdkManager.Instance.ParamSeted)
            {
                DialogResult ds = DorderixMessageBox.Show("Lang_SolSave", "Lang_SolCurSave", MessageButtons.YesOrNo,MessageIcons.Question);

                // Only No leads on to the file dialog: Yes and any other answer set isNeedSave,
                // which skips OpenLoadFile below.
                switch (ds)
                {
                    case DialogResult.Yes:
                        // Records that a save was requested as part of loading.
                        isLoad = true;

                        if (string.IsNullOrEmpty(savePath))
                        {
                            this.SaveAs();
                        }
                        else
                        {
                            this.SaveConfigure();
                        }
                        // After saving, this call does not go on to open a file, whether or not
                        // the save completed.
                        isNeedSave = true;
                       
                        break;
                    // No discards unsaved changes and goes straight to the dialog.
                    case DialogResult.No:
                        break;
                    default:
                        isNeedSave = true;
                        break ;
                }
            }
            // Also reached directly when there is nothing unsaved.
            if (!isNeedSave)
            {
             ret =   OpenLoadFile();
            }
            // Cleared so the static flag does not block the next call.
            isNeedSave = false;
        }


        private int OpenLoadFile() 
        {
            // Closing is attempted before the dialog appears, so cancelling the dialog still
            // leaves the previous solution closed, while savePath keeps its old value.
            this.CloseSolution();
            int nRet = -1;
            try
            {
                Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
                openFile.Filter = "Solution Files (*.gw)|*.gw";
                // The method returns -1 if the dialog is cancelled, the SDK code if loading fails,
                // and 0 once loaded.
                if (openFile.ShowDialog() == true)
                {
                    string solutionPath = openFile.FileName;
                    nRet = GatewaySdkManager.Instance.GW_LoadSolution(solutionPath);

                    // On failure the error is logged and shown, and savePath keeps its previous
                    // value.
                    if (nRet != 0)
                    {
                        LogHelper.objLog.Error(string.Format("LoadConfigure:SolutionPath:{0},ErrorCode:{1}",solutionPath, ErrorCodeInfo.GetErrorInfo(nRet)));
                        DorderixMessageBox.Show("载入配置失败! ErrorCode:" + ErrorCodeInfo.GetErrorInfo(nRet), MessageButtons.Normal, MessageIcons.Error);
                        return nRet;
                    }
                    // Binding the path makes later saves overwrite the loaded file.
                    savePath = solutionPath;
                }
            }
            catch (Exception exp)
            {
                LogHelper.objLog.Error("LoadConfigure is exception," + exp.ToString());
                DorderixMessageBox.Show(exp.ToString());
                return nRet ;
            }
            return nRet ;        
        }

        /// <summary>
        /// 关闭方案
        /// </summary>
        public int CloseSolution()
        {
            int nRet = 0;
            try
            {
                // The SDK is closed first; on a nonzero code the method returns it and leaves
                // every local list untouched.
                nRet = GatewaySdkManager.Instance.GW_CloseSolution();
                if (nRet != 0)
                {
                    return nRet;
                }

                //清除
                CommunicationDeviceMgr.Instance.ItemsA.Clear();
                // Each manager loses both its items and its current selection, so none keeps a
                // selected item from the closed solution.
                CommunicationDeviceMgr.Instance.CurCommDeviceA = null;

                ReceiveDataItemMgr.Instance.ItemsA.Clear();
                ReceiveDataItemMgr.Instance.CurEventItemA = null;

                SendDataItemMgr.Instance.ItemsA.Clear();
                SendDataItemMgr.Instance.CurEventItemA = null;

                HeartBeatMgr.Instance.ItemsA.Clear();
                // Heartbeat bindings live in a static collection and are cleared along with the
                // heartbeat items.
                HeartBeatMgr.BindDeviceItems.Clear();
            }

            catch (Exception exp)
            {
                // -1 marks a failure raised here, as opposed to an SDK code.
                nRet = -1;
                LogHelper.objLog.Error("LoadConfigure is exception," + exp.ToString());
                DorderixMessageBox.Show(exp.ToString());
            }
            return nRet;
        }
        /// <summary>
        /// 关闭SDK
        /// </summary>
        /// <returns>0成功，否则值为错误号</returns>
        public int DeInitSDK()
        {
            return GatewaySdkManager.Instance.DeInitSDK();
        }

        /// <summary>
        /// 关闭网关
        /// </summary>
        /// <returns></returns>
        public int CloseComm()
        {
            int ret = 0;
            try
            {
                // The close result is overwritten by DeInitSDK's, so only the de-init code is
                // returned, and ClearAll runs whatever either call reported.
                ret = GatewaySdkManager.Instance.GW_CloseSolution();

                ret = GatewaySdkManager.Instance.DeInitSDK();
                ClearAll();
                return ret;
            }
            catch (Exception exp)
            {
                // If a call throws, ret holds the last value assigned and ClearAll is skipped; the
                // error is logged but not shown.
                LogHelper.objLog.Error("LoadConfigure is exception," + exp.ToString());
                return ret;
            }
        }

        /// <summary>
        /// 清楚所有数据
        /// </summary>
        public void ClearAll()
        {
            // Both completion flags are lowered on the calling thread before the lists are
            // cleared.
            IsGetParamComplete = false;
            CommunicationDeviceMgr.Instance.IsGetParamComplete = false;
            // Invoke runs the clearing on the UI dispatcher and blocks until it finishes, so the
            // lists are empty when ClearAll returns.
            CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(() => 
            {
                //释放通信列表的缓存内存
                CommunicationDeviceMgr.Instance.Dispose();
                // Unlike CloseSolution, this path disposes the device manager first, and each
                // Clear is null-conditional, so a null list is skipped.
                CommunicationDeviceMgr.Instance.ItemsA?.Clear();
                CommunicationDeviceMgr.Instance.CurCommDeviceA = null;

                ReceiveDataItemMgr.Instance.ItemsA?.Clear();
                ReceiveDataItemMgr.Instance.CurEventItemA = null;
                SendDataItemMgr.Instance.ItemsA?.Clear();
                SendDataItemMgr.Instance.CurEventItemA = null;
                HeartBeatMgr.Instance.ItemsA?.Clear();
                HeartBeatMgr.BindDeviceItems?.Clear();
            }));

        }
        /// <summary>
        /// 自动保存
        /// </summary>
        public void SaveConfigure()
        {
            int ret = -1;
            try
            {

                //如果没有
                if (CommunicationDeviceMgr.Instance.ItemsA.Count == 0)
                {
                    // With no devices nothing is saved and only a warning is shown.
                    DorderixMessageBox.Show("Lang_SolSave", "Lang_Solnotspt", MessageIcons.Warning);
                    return;
                }
                // With a bound path this saves silently with no dialog; a failed save leaves
                // ParamSeted set and shows an error message.
                if (!string.IsNullOrEmpty(savePath))
                {
                    ret = GatewaySdkManager.Instance.GW_SaveSolution(savePath);
                    if (ret == 0)
                    {
                        //标记为未设置过
                        GatewaySdkManager.Instance.ParamSeted = false;
                    }
                    else
                    {
                        DorderixMessageBox.Show("保存配置失败! ErrorCode:" + ErrorCodeInfo.GetErrorInfo(ret), MessageButtons.Normal, MessageIcons.Error);
                    }
                }
                else
                {
                    // No bound path: defer to SaveAs, which repeats the empty-list check and asks
                    // for a file name.
                    this.SaveAs();
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and shown rather than propagated.
                LogHelper.objLog.Error("SaveConfigure is exception," + exp.ToString());
                DorderixMessageBox.Show(exp.ToString());
            }
        }


        /// <summary>
        /// 获取模块及设备的信息
        /// </summary>
        public int GetAllParams() 
        {
            // Each later SDK stage runs only while nRet is 0, so the first failure skips the
            // remaining stages and is the value returned.
            int nRet = -1;

            GateWayServer.GatewaySdkDefine.GW_PF_MODULE_INFO[] moduleInfos = null;

            //接收事件
            GateWayServer.GatewaySdkDefine.EVENT_ID onReceiveEvent = new GateWayServer.GatewaySdkDefine.EVENT_ID();
            Dictionary<int, Dictionary<string, string>> dicRecData = new Dictionary<int, Dictionary<string, string>>();
            //发送事件
            GateWayServer.GatewaySdkDefine.EVENT_ID sendEvent = new GateWayServer.GatewaySdkDefine.EVENT_ID();
            Dictionary<int, Dictionary<string, string>> dicSendData = new Dictionary<int, Dictionary<string, string>>();
            //心跳事件
            GateWayServer.GatewaySdkDefine.EVENT_ID heartBeatEvent = new GateWayServer.GatewaySdkDefine.EVENT_ID();
            Dictionary<int, Dictionary<string, string>> dicHeartBeatData = new Dictionary<int, Dictionary<string, string>>();


            //获得所有模块信息
            nRet = GatewaySdkManager.Instance.GetAllModules(ref moduleInfos);
            // LoadModule is skipped when the SDK reports success but returns no modules; the chain
            // still continues.
            if (nRet == 0)
            {
                if (moduleInfos != null)
                {
                    CommunicationDeviceMgr.Instance.LoadModule(moduleInfos);
                }

                //获取接收DO的事件及参数   
                nRet = GatewaySdkManager.Instance.GetEventId((int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_RECVEVENT, ref onReceiveEvent);
            }


            if (nRet == 0)
            {
                // An event with zero parameters adds no items, but the chain still goes on to the
                // next event.
                if (onReceiveEvent.nParamNum != 0)
                {
                    // The result of GetEventParamType is not stored in nRet, so it cannot stop the
                    // chain.
                    GatewaySdkManager.Instance.GetEventParamType(onReceiveEvent, (int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_RECVEVENT, ref dicRecData);

                    //绑定项
                    ReceiveDataItemMgr.Instance.AddRecvEvent(dicRecData);
                }

                // Send events are fetched only if the receive stage succeeded.
                nRet = GatewaySdkManager.Instance.GetEventId((int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_SENDEVENT, ref sendEvent);
            }

            if (nRet == 0)
            {
                if (sendEvent.nParamNum != 0)
                {
                    // As with receive events, this call's result does not affect nRet.
                    GatewaySdkManager.Instance.GetEventParamType(sendEvent, (int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_SENDEVENT, ref dicSendData);

                    //绑定项
                    SendDataItemMgr.Instance.AddSendEvent(dicSendData);
                }

                // The heartbeat event is fetched only if every earlier stage succeeded.
                nRet = GatewaySdkManager.Instance.GetEventId((int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_HEART, ref heartBeatEvent);
            }

            if (nRet == 0)
            {
                if (heartBeatEvent.nParamNum != 0)
                {
                    // Unlike the event parameter calls, this result goes into nRet and becomes the
                    // return value, but AddHeartItem runs whatever it is.
                    nRet = GatewaySdkManager.Instance.GetAllHeartParam(heartBeatEvent, ref dicHeartBeatData);

                    HeartBeatMgr.Instance.AddHeartItem(dicHeartBeatData);
                }
            }

            // Runs after every attempt, including failed ones, followed by the completion flags,
            // so failures show only in the returned code.
            CommunicationDeviceMgr.Instance.AfterLoadOperation();

            IsGetParamComplete = true;
            //必须要放于此处，不能放于参数下载花括号后
            CommunicationDeviceMgr.Instance.IsGetParamComplete = true;
            return nRet ;
        }

        /// <summary>
        /// 重置参数已设置标识
        /// </summary>
        public void ResetParamFlag() 
        {
            // Clearing ParamSeted makes NeedSave false and suppresses the save prompts in GWClose,
            // NewConfigure and LoadConfigure until something sets it again.
            GatewaySdkManager.Instance.ParamSeted = false;
        }

        /// <summary>
        /// 设置系统名称
        /// </summary>
        public void SetSystemParam() 
        {
        }

        #region 语言相关
        public event EventHandler LangPropertyChanged;

        public void OnLangPropertyChanged()
        {
            if (LangPropertyChanged != null)
            {
                LangPropertyChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// 切换为中文
        /// </summary>
        public void ChSet()
        {

            // Returns early when Chinese is already active, so settings are saved only on a real
            // change.
            if (langcur == "zh-cn") return;

            string lang = "zh-cn";
            // The culture is set before ChangeLanguage, then the top menu node is notified, the
            // choice persisted, and langcur updated before the heartbeat manager is told.
            AppLocalizationService.CurLanguageDefine = CultureInfo.GetCultureInfo(lang);
            AppLocalizationService.ChangeLanguage(lang);
            //通知最顶端的菜单更新语言
            (this.GetTopBaseNode() as TitleMenueItemData)?.OnLangPropertyChanged();
            // Persisted under the LangSet key.
            ConfigurationHelper.SaveConfig("LangSet", lang);

            langcur = "zh-cn";
            // HeartBeatMgr receives the new code after langcur is updated.
            HeartBeatMgr.Instance.LangChanged(langcur);
        }

        public void EnSet()
        {
            // English counterpart of ChSet, with the same early return and the same order of
            // steps.
            if (langcur == "en-us") return;
            string lang = "en-us";
            AppLocalizationService.CurLanguageDefine = CultureInfo.GetCultureInfo(lang);
            AppLocalizationService.ChangeLanguage(lang);
            //通知最顶端的菜单更新语言
            (this.GetTopBaseNode() as TitleMenueItemData)?.OnLangPropertyChanged();
            ConfigurationHelper.SaveConfig("LangSet", lang);
            
            langcur = "en-us";
            HeartBeatMgr.Instance.LangChanged(langcur);
        }
        #endregion

        #region UpdateContent
        /// <summary>
        /// 更新标题栏
        /// </summary>
        public delegate void UpdateTitleBarDelegate();
        /// <summary>
        /// Static, so raising it from any instance reaches every subscriber.
        /// </summary>
        public static event UpdateTitleBarDelegate UpdateTitleBarEvent = null;

        /// <summary>
        /// 更新标题栏中的新建、关闭等状态
        /// </summary>
        public void UpdateTitleBar()
        {
            // Nothing happens when no handler is attached.
            if (UpdateTitleBarEvent != null)
            {
                UpdateTitleBarEvent();
            }
        }
        #endregion
        /// <summary>
        /// 调试消息显示或隐藏
        /// </summary>
        /// <param name="isShowMsg">true 显示， false 不显示</param>
        public void SetMsgShow(bool isShowMsg)
        {
            // The static flag is always stored, but texts are refreshed only when display is
            // turned on; turning it off leaves current texts as they are.
            CommunicationDeviceMgr.IsShowMsg = isShowMsg;
            if (isShowMsg)
            {
                foreach (var item in CommunicationDeviceMgr.Instance.ItemsA)
                {
                    // Items that are not CommunicationDevice are skipped.
                    var itemDevice = item as CommunicationDevice;
                    if (itemDevice == null) continue;

                    itemDevice.UpdateShowText();

                    //子节点
                    if (itemDevice.EnumEntrysA.Count > 0)
                    {
                        // Each child entry of a device refreshes its own text too.
                        foreach (var childNode in itemDevice.EnumEntrysA)
                        {
                            childNode.UpdateShowText();
                        }
                    }
                }
            }
        }

        public void SelectVersion()
        {
        }

        /// <summary>
        /// 载入配置
        /// </summary>
        private void OpenConfigureFile()
        {

            // Unlike LoadConfigure, this opens the file dialog without checking for unsaved
            // changes.
            OpenLoadFile();
        }

        /// <summary>
        ///关闭方案
        /// </summary>
        private void CloseConfigure()
        {
            // The path is cleared even when CloseSolution returns an error, since its result is
            // not checked.
            this.CloseSolution();
            savePath = "";
        }
    }
}
