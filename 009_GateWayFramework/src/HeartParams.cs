/*
 * Holds the settings of one heartbeat entry for binding in a WPF view and pushes each change to
 * the gateway SDK. The string and interval parameter objects are created on first read, and they
 * all report edits to Params_OnCurValueChanged. That handler maps each edit to an SDK parameter
 * name and sends it alone through SetSingleHeartParam, keyed by HeartID. SetHeartInfo instead
 * sends a fixed batch of seven values in one call. The type, enable and delete commands call the
 * SDK first and change local state only when it returns zero; deleting also removes the entry from
 * the shared HeartBeatMgr list and device binding set.
 */
using System;
using System.Collections.Generic;
using Mvvm.Commands;
using System.Windows.Input;
using GateWay.XmlParser.ParamTab;
using GateWayServer;
using GateWayCommonLib;
using Apps.ErrorCode;
using Apps.Log;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Linq;
using Apps.Localization;
using VeldeDor.Controls;
using Dorderix.Xml;
using GateWay.Data;
using String = GateWay.XmlParser.ParamTab.String;

namespace GateWayFramework
{
    public class HeartParams : NotifyPropertyChangedBaseNode
    {
        public HeartParams()
            : base()
        {
            // oldEnableStatus stays null until IsEnable is first assigned; that first value
            // becomes the baseline EnableCmdExecute compares against.
            oldEnableStatus = null;
            // Editing starts unlocked; from then on the IsEnable setter keeps this as the inverse
            // of the enable flag.
            isCanChange = true;
        }

        private bool isCanChange;

        private const int MaxLength = 31;
        /// <summary>
        /// Exposes the fixed limit of 31 for binding; nothing in this class checks values against
        /// it.
        /// </summary>
        public int LengthA
        {
            get
            {
                return HeartParams.MaxLength;
            }
        }



        /// <summary>
        /// Identifies this heart to the SDK: every parameter set and the delete call use it as the
        /// event key.
        /// </summary>
        private int _heartID;
        public int HeartID
        {
            get
            {
                return _heartID;
            }
            set
            {
                if (_heartID != value)
                {
                    _heartID = value;
                    OnPropertyChanged("HeartID");
                }
            }
        }

        /// <summary>
        /// One-based position of this entry in HeartBeatMgr.Instance.ItemsA; DelHeartCmdExecute
        /// rewrites it for every remaining entry after a removal.
        /// </summary>
        public int _index = 0;
        public int IndexA
        {
            get
            {
                return _index;
            }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged("IndexA");
                }
            }
        }


        public string DisplayNameA { get; set; }

        /// <summary>
        /// Starts at -1 and, like CurAddressId, raises a change notification only when the value
        /// actually differs.
        /// </summary>
        private int curDeviceId = -1;
        public int CurDeviceID
        {
            get
            {
                return curDeviceId;
            }
            set
            {
                if (curDeviceId != value)
                {
                    curDeviceId = value;
                    OnPropertyChanged("CurDeviceID");
                }
            }
        }
        private int curAddressId = -1;
        public int CurAddressId
        {
            get
            {
                return curAddressId;
            }
            set
            {
                if (curAddressId != value)
                {
                    curAddressId = value;
                    OnPropertyChanged("CurAddressId");
                }
            }
        }
        public DeviceSelector deviceSelectorA;
        /// <summary>
        /// Created on first read and given this entry as its parent node; a selector assigned
        /// through the setter is stored as is, without SetParentNode.
        /// </summary>
        public DeviceSelector DeviceSelectorA
        {
            get
            {
                if (deviceSelectorA == null)
                {
                    deviceSelectorA = new DeviceSelector();
                    deviceSelectorA.SetParentNode(this);
                }
                return deviceSelectorA;
            }
            set
            {
                if (value != deviceSelectorA)
                {
                    deviceSelectorA = value;
                    OnPropertyChanged("DeviceSelectorA");
                }
            }
        }

        /// <summary>
        /// The list order matters: SelectedChangedCmdExecute treats combo index 0 as the
        /// single-data label and any other index as multi-data.
        /// </summary>
        private List<string> selectHeartTypes = new List<string>() { AppLocalizationService.GetLang("SingleData"), AppLocalizationService.GetLang("MultiData") };
        public List<string> SelectHeartTypes
        {
            get { return selectHeartTypes; }
            // Ignores the assigned list and rebuilds both labels from the localization service, so
            // any assignment re-reads the localized texts and notifies.
            set
            {
                selectHeartTypes = new List<string>() { AppLocalizationService.GetLang("SingleData"), AppLocalizationService.GetLang("MultiData") };
                OnPropertyChanged("SelectHeartTypes");
            }
        }

        private string heartType = "";
        /// <summary>
        /// Falls back to the localized single-data label when empty and stores it without a
        /// notification; SetHeartInfo compares this text with the same label to choose the SDK
        /// value "1" or "2".
        /// </summary>
        public string HeartTypeA
        {
            get
            {
                if (string.IsNullOrEmpty(heartType))
                {
                    heartType = AppLocalizationService.GetLang("SingleData");
                }

                return heartType;
            }
            set
            {
                if (value != heartType)
                {
                    heartType = value;
                    OnPropertyChanged("HeartTypeA");
                }
            }
        }

        private String _heartStrValue;

        /// <summary>
        /// HeartStrValue and HeartStrValueA share the Description "String0", so an edit to either
        /// one is sent to the SDK under the same parameter name.
        /// </summary>
        public String HeartStrValue
        {
            get
            {
                if (_heartStrValue == null)
                {
                    _heartStrValue = new GateWay.XmlParser.ParamTab.String
                    {
                        DisplayName = "",
                        Description = "String0",
                        AccessMode = "O",
                        CurValue = "HeartBeat0",
                        DefaultValue = "",
                        MaxLen = 511
                    };
                    // Each lazily built parameter reports edits to the same handler, which uses
                    // Description as the SDK parameter name; DelHeartCmdExecute detaches these
                    // subscriptions.
                    _heartStrValue.OnCurValueChanged += Params_OnCurValueChanged;

                }

                return _heartStrValue;
            }
        }

        private String _heartStrValueA;

        public String HeartStrValueA
        {
            get
            {
                if (_heartStrValueA == null)
                {
                    _heartStrValueA = new GateWay.XmlParser.ParamTab.String
                    {
                        DisplayName = "",
                        Description = "String0",
                        AccessMode = "O",
                        CurValue = "HeartBeat0",
                        DefaultValue = "",
                        MaxLen = 511
                    };
                    _heartStrValueA.OnCurValueChanged += Params_OnCurValueChanged;

                }

                return _heartStrValueA;
            }
        }
        private String _heartStrValueB;

        /// <summary>
        /// Second value, sent to the SDK as "String1", or as "Int1" for integer-only modules.
        /// </summary>
        public String HeartStrValueB
        {
            get
            {
                if (_heartStrValueB == null)
                {
                    _heartStrValueB = new GateWay.XmlParser.ParamTab.String
                    {
                        DisplayName = "",
                        Description = "String1",
                        AccessMode = "O",
                        CurValue = "HeartBeat1",
                        DefaultValue = "",
                        MaxLen = 511
                    };
                    _heartStrValueB.OnCurValueChanged += Params_OnCurValueChanged;

                }

                return _heartStrValueB;
            }
        }



        private Integer _timeInterval;
        /// <summary>
        /// Bounded to 100..10000 in steps of 1, with 1000 as the start value; its Description
        /// "Interval" is the SDK parameter name used on edits.
        /// </summary>
        public Integer TimeInterval
        {
            get
            {
                if (_timeInterval == null)
                {
                    _timeInterval = new GateWay.XmlParser.ParamTab.Integer
                    {
                        DisplayName = "",
                        Description = "Interval",
                        AccessMode = "O",
                        MinValueA = 100,
                        MaxValueA = 10000,
                        CurValueA = 1000,
                        IncValueA = 1
                    };
                    _timeInterval.OnCurValueChanged += Params_OnCurValueChanged;

                }

                return _timeInterval;
            }
        }

        /// <summary>
        /// IsSingleData and IsDoubleData both start false; after a successful type change
        /// SelectedChangedCmdExecute sets them as a pair, exactly one of them true.
        /// </summary>
        private bool isSingleData = false;
        public bool IsSingleData
        {
            get { return isSingleData; }
            set
            {
                isSingleData = value;
                OnPropertyChanged("IsSingleData");
            }
        }

        private bool isDoubleData = false;
        public bool IsDoubleData
        {
            get { return isDoubleData; }
            set
            {
                isDoubleData = value;
                OnPropertyChanged("IsDoubleData");
            }
        }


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
        /// Expects the ComboBox itself as the command parameter. The SDK value is the index plus
        /// one, so index 0 sends HeartType "1" and index 1 sends "2"; a negative index (nothing
        /// selected) sends nothing. Local flags and values change only when the SDK returns 0.
        /// </summary>
        private void SelectedChangedCmdExecute(object obj)
        {
            if (obj == null)
            {
                return;
            }
            int index = (obj as ComboBox).SelectedIndex;
            if (index < 0)
            {
                return;
            }
            int iRet = SetSingleHeartParam("HeartType", (index + 1).ToString());
            if (iRet == 0)
            {
                if (index == 0)
                {
                    HeartTypeA = AppLocalizationService.GetLang("SingleData");
                    IsDoubleData = false;
                    IsSingleData = true;
                }
                else
                {
                    HeartTypeA = AppLocalizationService.GetLang("MultiData");
                    IsDoubleData = true;
                    IsSingleData = false;
                }
                // Integer-only modules get digit values, and OldValue is set too so that
                // Params_OnCurValueChanged has a numeric value to restore when a later edit is
                // rejected; other modules get the text defaults and keep their OldValue.
                if (null != DeviceSelectorA.CurDevice && HeartBeatMgr.Instance.OnlyInt(DeviceSelectorA.CurDevice.ModuleName) == true)
                {
                    HeartStrValue.CurValueA = "0";
                    HeartStrValue.OldValue = "0";
                    HeartStrValueA.CurValueA = "0";
                    HeartStrValueA.OldValue = "0";
                    HeartStrValueB.CurValueA = "1";
                    HeartStrValueB.OldValue = "1";
                }
                else//字符
                {
                    HeartStrValue.CurValueA = "HeartBeat0";
                    HeartStrValueA.CurValueA = "HeartBeat0";
                    HeartStrValueB.CurValueA = "HeartBeat1";
                }
                OnPropertyChanged("IsSingleData");
                OnPropertyChanged("IsDoubleData");
                OnPropertyChanged("HeartTypeA");
            }
        }


        private bool enable = false;
        /// <summary>
        /// Each assignment sets IsCanChange to the opposite value, so parameter editing is locked
        /// while the entry is enabled, even when the value did not change. The very first
        /// assignment also records the baseline in oldEnableStatus.
        /// </summary>
        public bool IsEnable
        {
            get { return enable; }
            set
            {
                if (oldEnableStatus == null)
                {
                    oldEnableStatus = value;
                }

                if (value != enable)
                {
                    enable = value;
                    OnPropertyChanged("IsEnable");
                }
                IsCanChange = !value;
            }
        }

        /// <summary>
        /// True while the entry is disabled; in this class only the IsEnable setter drives it.
        /// </summary>
        public bool IsCanChange
        {
            get { return isCanChange; }
            set
            {
                if (value != isCanChange)
                {
                    isCanChange = value;
                    OnPropertyChanged("IsCanChange");
                }
            }
        }

        private DelegateCommand enableCommand = null;
        public ICommand EnableCommand
        {
            get
            {
                if (enableCommand == null)
                    enableCommand = new DelegateCommand(EnableCmdExecute);
                return enableCommand;
            }
            // A value that is not a DelegateCommand is stored as null, and the getter then builds
            // a fresh command on the next read.
            set
            {
                enableCommand = (value as DelegateCommand);
            }
        }

        /// <summary>
        /// Sends Enable only if the value differs from the last one applied. If the SDK rejects it,
        /// the checkbox goes back to the old value. The baseline moves only when the SDK accepts
        /// the value, so trying the same value again is sent again.
        /// </summary>
        private void EnableCmdExecute()
        {
            bool currentEnable = IsEnable;
            // With no baseline yet, because IsEnable was never assigned, nothing is sent. Example:
            // baseline false and checkbox now true, so "1" is sent; on failure IsEnable goes back
            // to false, which also unlocks editing through IsCanChange.
            if (oldEnableStatus != null && oldEnableStatus.Value != currentEnable)
            {
                string enableValue = (IsEnable ? "1" : "0");
                int iRet = SetSingleHeartParam("Enable", enableValue);
                if (iRet != 0)
                {
                    IsEnable = (bool)oldEnableStatus;
                }
                else
                {
                    oldEnableStatus = currentEnable;
                }
            }
        }

        private DelegateCommand _DelHeartCommand = null;
        public ICommand DeleteCommand
        {
            get
            {
                if (_DelHeartCommand == null)
                    _DelHeartCommand = new DelegateCommand(DelHeartCmdExecute);

                return _DelHeartCommand;
            }
        }

        /// <summary>
        /// The SDK deletion comes first. Only when it returns 0 is local state torn down, so a
        /// failed delete leaves the entry listed, subscribed and bound, and shows a warning with
        /// the error code text instead.
        /// </summary>
        private void DelHeartCmdExecute()
        {
            try
            {
                int iRet = 0;
                if (this == null)
                {
                    return;
                }
                HeartParams item = this;
                if (item == null)
                {
                    return;
                }
                iRet = NativeMethods.GW_PF_DeleteHeart(item.HeartID);
                if (iRet == 0)
                {

                    // Detaching stops later edits on these objects from being sent for a heart the
                    // SDK no longer has.
                    this.HeartStrValue.OnCurValueChanged -= Params_OnCurValueChanged;
                    this.HeartStrValueA.OnCurValueChanged -= Params_OnCurValueChanged;
                    this.HeartStrValueB.OnCurValueChanged -= Params_OnCurValueChanged;
                    this.TimeInterval.OnCurValueChanged -= Params_OnCurValueChanged;

                    HeartBeatMgr.Instance.ItemsA.Remove(item);

                    // An empty device name means there is no binding to release; AddRelation never
                    // records empty names.
                    if ("" != item.DeviceSelectorA.CurValueA)
                    {
                        DeleteRelation(item.DeviceSelectorA.CurValueA);
                    }

                    // Renumbers from 1: deleting the second of three entries leaves indexes 1 and
                    // 2.
                    for (int i = 0; i < HeartBeatMgr.Instance.ItemsA.Count; i++)
                    {
                        HeartBeatMgr.Instance.ItemsA[i].IndexA = i + 1;
                    }
                }
                else
                {
                    DorderixMessageBox.Show("删除心跳失败,ErrorCode:" + ErrorCodeInfo.GetErrorInfo(iRet), MessageButtons.Normal, MessageIcons.Warning);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged here and not passed on to the command caller.
                LogHelper.objLog.Error("删除心跳失败,异常信息:" + ex.ToString());
            }


        }

        /// <summary>
        /// TimeInterval is the only Integer subscribed in this class, so this branch sends the
        /// interval's current value under "Interval"; negative values are not sent.
        /// </summary>
        void Params_OnCurValueChanged(object sender, EventArgs e)
        {


            if (sender as Integer != null)
            {
                if ((sender as Integer).CurValueA >= 0)
                {
                    this.SetSingleHeartParam((sender as Integer).Description, TimeInterval.CurValueA.ToString());
                }
        }
            else if (sender as String != null)
            {
                // For integer-only modules, "String0" and "String1" become "Int0" and "Int1", and
                // the text must pass IsNumber. A rejected value such as "abc" brings up a warning
                // and is replaced by OldValue, or by "0" when OldValue is null. With no device
                // selected, the string name is kept and the value is not checked.
                string param = (sender as String).Description;
                if (null != DeviceSelectorA.CurDevice)
                {
                    if (HeartBeatMgr.Instance.OnlyInt(DeviceSelectorA.CurDevice.ModuleName) == true)
                    {
                        if (param == "String0")
                        {
                            param = "Int0";
                        }
                        if (param == "String1")
                        {
                            param = "Int1";
                        }
                        if (IsNumber((sender as String).CurValueA) == false)
                        {
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_IntDataTypeError"), MessageButtons.Normal, MessageIcons.Warning);
                            (sender as String).CurValueA = (sender as String).OldValue == null ? "0" : (sender as String).OldValue;
                        }
                    }
                }
                // Runs even after a rejection, so the restored value is what gets sent.
                this.SetSingleHeartParam(param, (sender as String).CurValueA);
            }
        }

        /// <summary>
        /// BindDeviceItems is static on HeartBeatMgr and shared by all entries; empty names and
        /// names already present are skipped, so this method never adds a duplicate.
        /// </summary>
        public void AddRelation(string deviceName)
        {
            if (!HeartBeatMgr.BindDeviceItems.Contains(deviceName))
            {
                if (deviceName != "")
                {
                    HeartBeatMgr.BindDeviceItems.Add(deviceName);
                }
            }
        }

        /// <summary>
        /// Removes one occurrence of the name if present; unknown names are ignored.
        /// </summary>
        public void DeleteRelation(string deviceName)
        {
            if (HeartBeatMgr.BindDeviceItems.Contains(deviceName))
            {
                HeartBeatMgr.BindDeviceItems.Remove(deviceName);
            }
        }
        /// <summary>
        /// Sends one named value for this heart. It first asks the SDK for the heart event IDs; if
        /// there are none, or HeartID is not among them, it returns GetEventId's result without
        /// sending, so a 0 there also reads as success to callers. On success it sets ParamSeted.
        /// Exceptions are logged and rethrown, so -1 is never returned from that path.
        /// </summary>
        public int SetSingleHeartParam(string paramName, string paramValue)
        {

            int iRet = 0;
            try
            {
                GatewaySdkDefine.EVENT_ID eventId = new GatewaySdkDefine.EVENT_ID();
                iRet = GatewaySdkManager.Instance.GetEventId((int)GatewaySdkDefine.MODULE_NODE_TYPE.NODE_TYPE_HEART, ref eventId);

                if (eventId.nParamNum == 0)
                {
                    return iRet;
                }

                if (eventId.nParamNum != 0)
                {
                    if (!eventId.EventID.Contains(HeartID))
                    {
                        return iRet;
                    }
                }

                GatewaySdkDefine.PARAM_VALUE_INFO_LIST info = new GatewaySdkDefine.PARAM_VALUE_INFO_LIST();
                info.nParamNum = 1;
                // The array is allocated at the SDK's full fixed size, while nParamNum tells it
                // that only the first slot is filled.
                info.stModuleParam = new GatewaySdkDefine.GW_PF_PARAM_VALUE_INFO[GatewaySdkDefine.GW_MAX_PARAM_NUM];
                // Names and values are UTF-8 encoded into fixed-length byte buffers of
                // GW_MAX_NAME_LEN and GW_PARAM_VALUE_LEN.
                info.stModuleParam[0].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, paramName);
                info.stModuleParam[0].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, paramValue);
                iRet = GatewaySdkManager.Instance.GW_SetEventParams(HeartID, info);

            }

            catch (System.Exception ex)
            {
                LogHelper.objLog.Error("SetSingleHeartParam is exception," + ex.ToString());
                iRet = -1;
                throw ex;
            }

            if (iRet == 0)
            {
                GatewaySdkManager.Instance.ParamSeted = true;
            }
            return iRet;

        }

        /// <summary>
        /// Sends all seven heart parameters in one call, without the event ID check that
        /// SetSingleHeartParam makes. Only HeartType and Enable come from this object; the strings,
        /// ints and interval go out as fixed defaults ("HeartBeat0", "HeartBeat1", "0", "1",
        /// "1000"), not the current values of the parameter objects.
        /// </summary>
        public int SetHeartInfo()
        {

            int iRet = 0;
            try
            {
                GatewaySdkDefine.PARAM_VALUE_INFO_LIST info = new GatewaySdkDefine.PARAM_VALUE_INFO_LIST();
                info.nParamNum = 7;
                info.stModuleParam = new GatewaySdkDefine.GW_PF_PARAM_VALUE_INFO[GatewaySdkDefine.GW_MAX_PARAM_NUM];
                //一次设置，没有判断

                string heartTP = this.HeartTypeA == AppLocalizationService.GetLang("SingleData") ? "1" : "2";
                // HeartType is "1" only when HeartTypeA equals the single-data label in the
                // current language, otherwise "2".
                info.stModuleParam[0].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "HeartType");
                info.stModuleParam[0].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, heartTP);

                info.stModuleParam[1].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "String0");
                info.stModuleParam[1].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, "HeartBeat0");

                info.stModuleParam[2].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "String1");
                info.stModuleParam[2].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, "HeartBeat1");


                info.stModuleParam[3].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "Int0");
                info.stModuleParam[3].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, "0");

                info.stModuleParam[4].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "Int1");
                info.stModuleParam[4].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, "1");

                string enableValue = (IsEnable ? "1" : "0");
                info.stModuleParam[5].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "Enable");
                info.stModuleParam[5].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, enableValue);

                info.stModuleParam[6].strParamName = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, "Interval");
                info.stModuleParam[6].strParamValue = GatewaySdkManager.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, "1000");

                iRet = GatewaySdkManager.Instance.GW_SetEventParams(HeartID, info);

            }

            catch (System.Exception ex)
            {
                LogHelper.objLog.Error("SetHeartInfo is exception," + ex.ToString());
                iRet = -1;
                throw ex;
            }

            if (iRet == 0)
            {
                GatewaySdkManager.Instance.ParamSeted = true;
            }
            return iRet;

        }


        /// <summary>
        /// The last Enable value the SDK accepted, or the first value assigned to IsEnable; null
        /// until then.
        /// </summary>
        private Nullable<bool> oldEnableStatus = null;
        /// <summary>
        /// Accepts whole numbers with an optional leading minus, e.g. "42" and "-7". Any dot
        /// returns false at once, e.g. "1.5". Text with other characters, e.g. "12a", or with two
        /// dashes, e.g. "4-2-1", fails the regex checks.
        /// </summary>
        public bool IsNumber(string strNumber)
        {
            if (strNumber.Contains(".")) return false;

            Regex notNumberReg = new Regex("[^0-9.-]");//过滤掉不是数字的字符
            Regex intNumberReg = new Regex("[0-9]*[.][0-9]*[.][0-9]*");//过滤“4.2.1.1”
            Regex intNumberReg2 = new Regex("[0-9]*[-][0-9]*[-][0-9]*");//过滤“4-2-1-1”
            string strNumberStyle = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";//判断是不是小数
            string strNumberStyle2 = @"^([-]|[0-9])[0-9]*$";//判断是不是整数
            Regex numberReg = new Regex("(" + strNumberStyle + ")|(" + strNumberStyle2 + ")");//即判断是不是小数有判断是不是整数
            return !notNumberReg.IsMatch(strNumber) && !intNumberReg.IsMatch(strNumber) && !intNumberReg2.IsMatch(strNumber) && numberReg.IsMatch(strNumber);
        }


    }



}
