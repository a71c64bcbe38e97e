/*
 * Shows the camera list for one module and keeps it in step with the server. GetParamUnit reads
 * the module's binary parameter named by Name and rebuilds EnumEntrysA on the UI dispatcher.
 * Choosing an entry writes its StringValueA to "CameraName" on a worker task, rereads the tab,
 * then runs "GetCameraParam". ClickCommand writes "1" to "EnumCamera" and rereads the tab.
 * ServerManager_OnReportDataToVM reacts to pushed reports for this module: it rereads the tab when
 * the server's selection differs from the "CameraName" item, and refreshes two frame-rate items
 * when a camera is set.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using Mvvm.Commands;
using System.Windows.Input;
using Apps.Log;

namespace Apps.XmlParser.ParamTab
{
    public class EnumerationLx : NameValueItem
    {
        /// <summary>
        /// Holds EnumEntryLx objects typed as object. The selection handler casts them back.
        /// </summary>
        private ObservableCollection<object> EnumEntrys;
        public ObservableCollection<object> EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                // Only a new instance raises a change. Clear and Add on the same instance notify
                // through the collection itself.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }

        public override Dorderix.Xml.BaseNode Init(XmlNode node)
        {
            // IsGetShowError is cleared before base.Init, replacing its initial true.
            IsGetShowError = false;
            base.Init(node);
            return this;
        }
        /// <summary>
        /// StringValueA of the selected camera, with "0" for the first entry. Assigning the field
        /// directly skips the notification that CurValueA raises.
        /// </summary>
        public string CurValue = "0";
        private int DefaultValue;
        /// <summary>
        /// Selected index into EnumEntrysA. It is set to -1 during a rebuild and stays there if the
        /// server's index is beyond the list.
        /// </summary>
        private int EnumCurValue;

        public string CurValueA
        {
            get { return CurValue; }
            set
            {
                CurValue = value;
                OnPropertyChanged("CurValueA");
            }
        }

        public int EnumCurValueA
        {
            get { return EnumCurValue; }
            set
            {
                EnumCurValue = value;
                OnPropertyChanged("EnumCurValueA");
            }
        }

        public int DefaultValueA
        {
            get { return DefaultValue; }
            set
            {
                // Raises no change notification, unlike the other properties.
                DefaultValue = value;
            }
        }

        public override string Value
        {
            // Value is the selected camera's string, so base logic works on CurValueA.
            get { return CurValueA.ToString(); }
            set
            {
                CurValueA = value;
            }
        }
        public override bool NeedInit
        {
            get { return true; }
        }

        public int LangEnumerWidth
        {
            get
            {
                // The width is 170 when the UI language is "English", otherwise 89.
                if (Apps.Localization.AppLocalizationService.GetLang("Language") == "English")
                    return 170;
                return 89;
            }
        }

        /// <summary>
        /// Cleared only while GetParamUnit rebuilds the list, so rebuild-driven selection events
        /// are ignored.
        /// </summary>
        private bool isTriggerCameraSelectChange = true;
        public bool IsGetShowError = true;
        private DelegateCommand<object> _SelectedChangedCommand = null;
        public ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new DelegateCommand<object>(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
        }
        private void SelectedChangedCmdExecute(object value)
        {
            if (value == null)
                return;
            // Negative indexes are rejected before the connection check, for example when the list
            // is cleared.
            int valueEx = (int)value;
            if (valueEx < 0)
            {
                return;
            }
            if (IsUnConnect() || !isTriggerCameraSelectChange)
            {
                return;
            }
            if ((int)value >= 0 && (int)value < EnumEntrysA.Count)
            {
                // Reselecting the camera already in CurValueA sends nothing.
                if ((EnumEntrysA[(int)value] as EnumEntryLx).StringValueA != CurValueA)
                {
                    CurValueA = (EnumEntrysA[(int)value] as EnumEntryLx).StringValueA;
                    // The server write and rereads run on a worker task. Only the error box is
                    // marshalled back to the UI thread.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        VM.Core.VmModule vmObj = GetVmModule();
                        int nRet = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.SetBinaryData(vmObj.ID, "CameraName", Dorderix.Util.StringUtil.UTF8GetBytesPadZero(CurValueA));
                        // On a nonzero result an error is shown, but the rereads below still run,
                        // so the view shows what the server kept.
                        if (nRet != 0)
                        {
                            GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                            {
                                VM.Controls.DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_CamLinkFail"), Apps.Localization.AppLocalizationService.GetLang("Lang_CamUsedorNetErr"), VM.Controls.MessageIcons.Error);
                            });
                        }
                        //更新参数
                        (GetTopBaseNode() as AlgorithmTabRoot).GetItemsValueUnit();
                        // Runs after the tab reread, so it sees the parameters read for the new
                        // camera.
                        Apps.Data.FunctionCameraManager.Execute("GetCameraParam");
                    });
                }
            }
        }
        private DelegateCommand _ClickCommand = null;
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                    _ClickCommand = new Mvvm.Commands.DelegateCommand(ClickCommandCmdExecute);
                return _ClickCommand;
            }
        }
        /// <summary>
        /// False while a refresh task runs. Clicks in that time show an error message instead.
        /// </summary>
        protected bool CanClick = true;

        private void ClickCommandCmdExecute()
        {
            if (CanClick)
            {
                if (MyItemState == Apps.Data.ItemState.Normal)
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        CanClick = false;
                        VM.Core.VmModule vmObj = GetVmModule();
                        // With no module the write is skipped, but the tab is still reread and
                        // CanClick is restored.
                        if (vmObj != null)
                        {
                            int nResult = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.SetBinaryData(vmObj.ID, "EnumCamera", Dorderix.Util.StringUtil.UTF8GetBytesPadZero("1"));
                            if (nResult != 0)
                            {
                                GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                                {
                                    VM.Controls.DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_RefreshCamFail"), VM.Controls.MessageIcons.Error);
                                });
                                LogHelper.Error("刷新相机失败 ," + nResult);
                            }
                        }
                        (GetTopBaseNode() as AlgorithmTabRoot).GetItemsValueUnit();
                        CanClick = true;
                    });
                }
            }
            else
            {
                VM.Controls.DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_CameraRefreshing"), VM.Controls.MessageIcons.Error);
            }
        }

        /// <summary>
        /// Returns -1 when there is no module or the read fails; in the failure case MyItemState
        /// becomes Error. It returns 0 otherwise, including for short or malformed text, which
        /// leaves the list unchanged.
        /// </summary>
        public override int GetParamUnit()
        {
            MyItemState = Apps.Data.ItemState.Normal;
            VM.Core.VmModule vmObj = GetVmModule();
            if (vmObj == null)
            {
                return -1;
            }
            StringBuilder strEnum = new StringBuilder();
            string vmAlgParam = string.Empty;
            byte[] vmAlgParamList = null;
            try
            {
                // A nonzero result is turned into a thrown VmException, so the catch below sets
                // Error.
                int nRet = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetBinaryData(vmObj.ID, Name, ref vmAlgParamList);
                if (nRet != 0)
                {
                    VM.PlatformSDKCS.VmException ex = new VM.PlatformSDKCS.VmException(nRet);
                    LogHelper.Error("获取CameraName失败：" + ex.errorCode + " " + ex.errorMessage);
                    throw ex;
                }
                vmAlgParam = Dorderix.Util.StringUtil.UTF8GetString(vmAlgParamList);
                strEnum.Append(vmAlgParam);
            }
            catch
            {
                MyItemState = Apps.Data.ItemState.Error;
                return -1;
            }

            // Field 0 is the current index and field 1 the current camera string. Fields 2 to 4
            // are skipped, and the rest lists cameras. Fewer than six fields returns 0 without
            // change.
            string[] strInfoList = strEnum.ToString().Split('$');
            if (strInfoList.Length < (6))
            {
                return 0;
            }
            try
            {
                // A non-numeric index throws into the outer catch and returns 0. A negative index
                // also leaves the list as it is.
                int nCurrentIndex = Convert.ToInt32(strInfoList[0]);
                if (nCurrentIndex < 0)
                {
                    return 0;
                }

                // Synchronous Invoke: the list is rebuilt on the UI thread before GetParamUnit
                // returns.
                GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        isTriggerCameraSelectChange = false;

                        if (EnumEntrysA == null)
                            EnumEntrysA = new System.Collections.ObjectModel.ObservableCollection<object>();
                        CurValueA = "0";
                        EnumCurValueA = -1;
                        EnumEntrysA.Clear();

                        // The camera text starts after the fifth '$'. For
                        // "1$Cam(5)$a$b$c$None\rCam(5)" the offset is 2+7+2+2+2 = 15, giving
                        // "None\rCam(5)". A '$' inside camera names is preserved.
                        string strCameraNameRe = strEnum.ToString().Substring(strInfoList[0].Length + 1 + strInfoList[1].Length + 1 + strInfoList[2].Length + 1 + strInfoList[3].Length + 1 + strInfoList[4].Length + 1);
                        string[] strCameraNameList = strCameraNameRe.Split('\r');
                        for (int i = 0; i < strCameraNameList.Length; i++)
                        {
                            int nIndex0 = strCameraNameList[i].LastIndexOf("(");
                            int nIndex1 = strCameraNameList[i].LastIndexOf(")");
                            // The first line is always added, with StringValueA "0", whatever it
                            // says.
                            if (i == 0)
                            {
                                EnumEntryLx item = new EnumEntryLx() { DisplayNameA = strCameraNameList[i], ValueA = i, StringValueA = "0" };
                                EnumEntrysA.Add(item);
                            }
                            else
                            {
                                // Later lines need both parentheses, or they are dropped. For
                                // "Cam(5)" the text between the last "(" and last ")" gives
                                // StringValueA "5". ValueA keeps the line number, so it may differ
                                // from the entry's position.
                                if ((nIndex0 != -1) && (nIndex1 != -1))
                                {
                                    EnumEntryLx item = new EnumEntryLx() { DisplayNameA = strCameraNameList[i], ValueA = i, StringValueA = strCameraNameList[i].Substring(nIndex0 + 1, nIndex1 - nIndex0 - 1) };
                                    EnumEntrysA.Add(item);
                                }
                            }
                        }
                        // CurValueA comes from field 1, independent of which entry nCurrentIndex
                        // points at.
                        if (CurValueA != strInfoList[1])
                        {
                            CurValueA = strInfoList[1];
                        }

                        // An index past the last entry leaves EnumCurValueA at -1.
                        if ((EnumCurValueA != nCurrentIndex) && (nCurrentIndex < EnumEntrysA.Count))
                        {
                            EnumCurValueA = nCurrentIndex;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Restored in finally, because parsing errors are swallowed and selection
                        // must keep working afterwards.
                        isTriggerCameraSelectChange = true;
                    }
                });
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Posts the work with BeginInvoke and returns at once. Only reports whose nModuleID
        /// matches the owning module and whose nType equals the listed constant are handled.
        /// </summary>
        public void ServerManager_OnReportDataToVM(VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_ALGORITHM_INIT_RESULT_INFO algResultInfor)
        {
            GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.BeginInvoke((Action)(() =>
            {
                AlgorithmTabRoot tabRoot = this.GetTopBaseNode() as AlgorithmTabRoot;
                // tabRoot and Owner are checked for null before they are used.
                if ((tabRoot != null) && (tabRoot.Owner != null) && ((algResultInfor.nModuleID == (tabRoot.Owner as VM.Core.VmModule).ID) && (algResultInfor.nType == 3221225472)))
                {
                    if ((tabRoot != null) && (tabRoot.Owner != null))
                    {
                        // The "CameraName" item is found by name in the tab, while the data below
                        // is read from this item's own Name parameter.
                        EnumerationLx item = tabRoot.FindBaseNodeByName("CameraName") as EnumerationLx;
                        if (item != null)
                        {
                            try
                            {
                                byte[] bResult = null;
                                int nRet = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetBinaryData((tabRoot.Owner as VM.Core.VmModule).ID, this.Name, ref bResult);
                                // A failed read or null data leaves everything unchanged.
                                if (nRet == 0 && bResult != null)
                                {
                                    string tempStr = Dorderix.Util.StringUtil.UTF8GetString(bResult);
                                    string[] info = tempStr.Split('$');
                                    if (info.Length > 1)
                                    {
                                        // A full tab reread happens only when field 1 differs from
                                        // the item's CurValueA or field 0 differs from its index.
                                        // If Int32.Parse throws, the empty catch skips the rest.
                                        if (!item.CurValueA.Equals(info[1]) || !(item.EnumCurValueA == Int32.Parse(info[0])))
                                        {
                                            tabRoot.GetItemsValueUnit();
                                        }
                                        // "0" is the string given to the first list entry. Any
                                        // other value rereads the two frame-rate items, and ?.
                                        // skips items that are missing or not StringBx.
                                        if (info[1] != "0")
                                        {
                                            (tabRoot.FindBaseNodeByName("ResultingFrameRate") as StringBx)?.GetParamUnit();
                                            (tabRoot.FindBaseNodeByName("ResultingFrameRateAbs") as StringBx)?.GetParamUnit();
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }));
        }
    }
}
