/*
 * Presents a selectable list of acquisition entries for one module and keeps it in step with the
 * server. GetParamUnit reads the module's binary parameter named by Name, splits it on '$', and
 * rebuilds EnumEntrysA on the UI dispatcher from the text after the fifth '$'. Choosing an entry
 * through SelectedChangedCommand writes that entry's StringValueA to "AcquisitionName" on a worker
 * task. ClickCommand writes "1" to "EnumAcquisition" in the same way. Both then ask the tab root
 * to reread every item. isTriggerCameraSelectChange is cleared while the list is rebuilt, so
 * selection changes raised by the rebuild are not written back to the server.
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
    public class EnumerationDorderixLx : NameValueItem
    {
        /// <summary>
        /// Holds EnumEntryLx objects typed as object. SelectedChangedCmdExecute casts each entry
        /// back to EnumEntryLx before reading StringValueA.
        /// </summary>
        private ObservableCollection<object> EnumEntrys;
        public ObservableCollection<object> EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                // A change is raised only when a different collection instance is assigned.
                // Clearing and refilling the same instance relies on the collection's own
                // notifications.
                if (EnumEntrys != value)
                {
                    EnumEntrys = value;
                    OnPropertyChanged("EnumEntrysA");
                }
            }
        }
        public override string DisplayType
        {
            get { return "EnumerationLx"; }
            // The setter ignores assignments, so DisplayType stays fixed for this item.
            set { }
        }

        public override Dorderix.Xml.BaseNode Init(XmlNode node)
        {
            // IsGetShowError is cleared before the base parses the node. This overrides the
            // field's initial true for every item built through Init.
            IsGetShowError = false;
            base.Init(node);
            return this;
        }
        /// <summary>
        /// Holds the StringValueA of the chosen entry, which is "0" for the first entry. It is a
        /// public field, so writing it directly skips the change notification that CurValueA
        /// raises.
        /// </summary>
        public string CurValue = "0";
        private int DefaultValue;
        /// <summary>
        /// Index of the selected entry in EnumEntrysA. It is -1 while GetParamUnit rebuilds the
        /// list, and it stays -1 if the server's index is out of range.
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
                // Unlike the other properties, this setter raises no change notification.
                DefaultValue = value;
            }
        }

        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }
            set
            {
                AlgorithmIndex = value;
            }
        }
        public override string Value
        {
            // Value maps straight onto CurValueA, so the base item reads and writes the selected
            // entry's string.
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
                // The width depends on the UI language: 170 when the language is "English",
                // otherwise 89.
                if (Apps.Localization.AppLocalizationService.GetLang("Language") == "English")
                    return 170;
                return 89;
            }
        }

        /// <summary>
        /// False only inside GetParamUnit's dispatcher block, while the list is being rebuilt.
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
        /// <summary>
        /// value is the selected index and is cast to int. Anything other than a boxed int throws
        /// here.
        /// </summary>
        private void SelectedChangedCmdExecute(object value)
        {
            if (value == null)
            {
                return;
            }
            // Selections are ignored while disconnected, and also while GetParamUnit is
            // repopulating the list.
            if (IsUnConnect() || !isTriggerCameraSelectChange)
            {
                return;
            }
            // The index must fall inside the list. For example, with Count 3 only 0 to 2 pass.
            if ((int)value >= 0 && (int)value < EnumEntrysA.Count)
            {
                // Nothing is written when the chosen entry's string already equals CurValueA, so
                // reselecting the current entry does nothing.
                if ((EnumEntrysA[(int)value] as EnumEntryLx).StringValueA != CurValueA)
                {
                    CurValueA = (EnumEntrysA[(int)value] as EnumEntryLx).StringValueA;
                    // The server call runs off the UI thread. The error box is marshalled back
                    // through Dispatcher.Invoke.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        VM.Core.VmModule vmObj = GetVmModule();
                        int nRet = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.SetBinaryData(vmObj.ID, "AcquisitionName", Dorderix.Util.StringUtil.UTF8GetBytesPadZero(CurValueA));
                        // A nonzero result shows an error, but the tab is still reread afterwards,
                        // so the view reflects whatever the server kept.
                        if (nRet != 0)
                        {
                            GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                            {
                                VM.Controls.DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_CamLinkFail"), Apps.Localization.AppLocalizationService.GetLang("Lang_CamUsedorNetErr"), VM.Controls.MessageIcons.Error);
                            });
                        }
                        //更新参数
                        (GetTopBaseNode() as AlgorithmTabRoot).GetItemsValueUnit();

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
        /// False while a refresh task is running. A click during that time shows a warning instead
        /// of starting another refresh.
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
                        // With no module, the write is skipped but the tab is still reread and
                        // CanClick is restored.
                        if (vmObj != null)
                        {
                            int nResult = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.SetBinaryData(vmObj.ID, "EnumAcquisition", Dorderix.Util.StringUtil.UTF8GetBytesPadZero("1"));
                            if (nResult != 0)
                            {
                                GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                                {
                                    VM.Controls.DorderixMessageBox.Show("采集卡刷新失败", VM.Controls.MessageIcons.Error);
                                });
                                LogHelper.Error("刷新采集卡失败 ," + nResult);
                            }
                        }
                        (GetTopBaseNode() as AlgorithmTabRoot).GetItemsValueUnit();
                        CanClick = true;
                    });
                }
            }
            else
            {
                VM.Controls.DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_AcquisitionRefreshing"), VM.Controls.MessageIcons.Warning);
            }
        }

        /// <summary>
        /// Returns -1 when there is no module or the read fails; in the failure case MyItemState
        /// becomes Error. It returns 0 otherwise, including when the text is too short or
        /// malformed, which leaves the list unchanged.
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
                // A nonzero result is wrapped in a VmException and thrown, so the catch below
                // takes the Error path.
                int nRet = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetBinaryData(vmObj.ID, Name, ref vmAlgParamList);
                if (nRet != 0)
                {
                    VM.PlatformSDKCS.VmException ex = new VM.PlatformSDKCS.VmException(nRet);
                    LogHelper.Error("获取AcquisitionName失败：" + ex.errorCode + " " + ex.errorMessage);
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

            // Field 0 is the current index and field 1 the current string value. Fields 2 to 4 are
            // skipped, and the rest holds the entry lines. Fewer than six fields returns 0 with no
            // change.
            string[] strInfoList = strEnum.ToString().Split('$');
            if (strInfoList.Length < (6))
            {
                return 0;
            }
            try
            {
                // A non-numeric field 0 throws into the outer catch and returns 0. A negative
                // index also leaves the list untouched.
                int nCurrentIndex = Convert.ToInt32(strInfoList[0]);
                if (nCurrentIndex < 0)
                {
                    return 0;
                }
                // Invoke is synchronous, so the rebuild finishes before GetParamUnit returns.
                GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                {

                    try
                    {
                        isTriggerCameraSelectChange = false;

                        if (EnumEntrysA == null)
                            EnumEntrysA = new System.Collections.ObjectModel.ObservableCollection<object>();
                        // The values are reset before clearing, so for the rest of the rebuild
                        // they show no selection.
                        CurValueA = "0";
                        EnumCurValueA = -1;
                        EnumEntrysA.Clear();

                        // The offset is the length of the first five fields plus five separators.
                        // For example, "2$ab$x$y$z$None\rCam(1)" gives 2+3+2+2+2 = 11 and the
                        // remainder "None\rCam(1)". Any '$' inside entry names is kept.
                        string strCameraNameRe = strEnum.ToString().Substring(strInfoList[0].Length + 1 + strInfoList[1].Length + 1 + strInfoList[2].Length + 1 + strInfoList[3].Length + 1 + strInfoList[4].Length + 1);
                        string[] strCameraNameList = strCameraNameRe.Split('\r');
                        for (int i = 0; i < strCameraNameList.Length; i++)
                        {
                            // LastIndexOf is used for both parentheses, so text like "A(b)(7)"
                            // yields "7".
                            int nIndex0 = strCameraNameList[i].LastIndexOf("(");
                            int nIndex1 = strCameraNameList[i].LastIndexOf(")");
                            if (i == 0)
                            {
                                // The first line always becomes an entry whose StringValueA is
                                // "0", whatever its content.
                                EnumEntryLx item = new EnumEntryLx() { DisplayNameA = strCameraNameList[i], ValueA = i, StringValueA = "0" };
                                EnumEntrysA.Add(item);
                            }
                            else
                            {
                                // Later lines lacking either parenthesis are dropped. ValueA keeps
                                // the line number i, so ValueA can skip numbers and differ from
                                // the entry's position. For example, "Cam(12)" gives StringValueA
                                // "12".
                                if ((nIndex0 != -1) && (nIndex1 != -1))
                                {
                                    EnumEntryLx item = new EnumEntryLx() { DisplayNameA = strCameraNameList[i], ValueA = i, StringValueA = strCameraNameList[i].Substring(nIndex0 + 1, nIndex1 - nIndex0 - 1) };
                                    EnumEntrysA.Add(item);
                                }
                            }
                        }
                        // CurValueA is taken from field 1, not from the entry at nCurrentIndex.
                        if (CurValueA != strInfoList[1])
                        {
                            CurValueA = strInfoList[1];
                        }

                        // An index at or past the list's end leaves EnumCurValueA at -1.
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
                        // Runs even when parsing throws (the exception is swallowed), so later
                        // user selections are handled again.
                        isTriggerCameraSelectChange = true;
                    }


                });
            }
            catch (Exception)
            {
            }

            return 0;
        }
    }
}
