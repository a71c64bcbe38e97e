/*
 * Holds the shared settings of a receive event: the field delimiter, an optional compare length,
 * an optional reply to the device, and the reply delimiter. Each setting is an editor created on
 * first read. Changes to any of them call SetEventInfo, which packs all settings into one
 * RECV_EVENT_PARAM and sends it to the gateway SDK along with the reply flag and reply delimiter.
 * Derived classes such as ReceiveByte and ReceiveScript reuse these settings.
 */
using GateWay.XmlParser.ParamTab;
using System;

using System.Collections.ObjectModel;
using System.ComponentModel;
using Apps.Localization;
using static GateWayServer.GatewaySdkDefine;
using GateWayServer;
using Boolean = GateWay.XmlParser.ParamTab.Boolean;


namespace GateWayFramework
{
    public class ReceiveEventDataItem : EventDataItem
    {
        private ComboxEdit delimiter;
        /// <summary>
        /// Public backing fields; derived getters reach them through the base properties, which
        /// create them when they are first read.
        /// </summary>
        public Boolean isCompareLen;

        public Integer compareLen;
        /// <summary>
        /// 是否回复下发设备
        /// </summary>
        private Boolean isReply;
        private ComboxEdit returndlimiter;

        /// <summary>
        /// Defaults to ";". The input limit and the options list are applied to the editor only
        /// here, when it is first created.
        /// </summary>
        public ComboxEdit Delimiter
        {
            get
            {
                if (delimiter == null)
                {
                    delimiter = new ComboxEdit
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_Delimiter"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_Delimiter"),
                        AccessModeA = "O",
                        CurValueA = ";",
                        RejectType = ComboxEdit.InputLimitType.Ch
                    };
                    delimiter.EnumEntrysA = new ObservableCollection<object>(){ 
                        new EnumEntryStr(){Description =",", DisplayName =",", Value=","} , 
                        new EnumEntryStr(){Description =";", DisplayName =";", Value=";"},
                        new EnumEntryStr(){Description ="_", DisplayName ="_", Value="_"},
                        new EnumEntryStr(){Description =@"\r", DisplayName=@"\r", Value=@"\r"},
                        new EnumEntryStr(){Description =@"\n", DisplayName=@"\n", Value=@"\n"},
                        new EnumEntryStr(){Description =@"\r\n", DisplayName =@"\r\n", Value=@"\r\n"},
                    };
                    delimiter.OnCurValueChanged += Params_OnCurValueChanged;
                }

                return delimiter;
            }

        }

        /// <summary>
        /// Resends the entire event configuration, not just the value that changed.
        /// </summary>
        private void Params_OnCurValueChanged(object sender, EventArgs e)
        {
            SetEventInfo();
        }

        /// <summary>
        /// Virtual so ReceiveByte can relabel it. Its handler also refreshes the visibility flags.
        /// </summary>
        public virtual Boolean IsCompareLen
        {
            get
            {
                if (isCompareLen == null)
                {
                    isCompareLen = new Boolean
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_StringCompare"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_StringCompare"),
                        CurValueA = false,
                    };
                    isCompareLen.OnCurValueChanged += IsCompareLen_OnCurValueChanged;
                }

                return isCompareLen;
            }
        }

        /// <summary>
        /// Limited to 0 through 512 and starts at 0. It is only sent when IsCompareLen is on.
        /// </summary>
        public virtual Integer CompareLen
        {
            get
            {
                if (compareLen == null)
                {
                    compareLen = new Integer
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_StringLength"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_StringLength"),
                        CurValueA = 0,
                        MinValueA = 0,
                        MaxValueA = 512,
                        IncValueA = 1
                    };
                    compareLen.OnCurValueChanged += Params_OnCurValueChanged;
                }

                return compareLen;
            }
        }

        /// <summary>
        /// Views use this to show the length editor while comparison by length is on.
        /// </summary>
        public bool IsVisibleCompareLen
        {
            get
            {
                return IsCompareLen.CurValueA;
            }
        }

        /// <summary>
        /// IsCompareLen and IsReply both use this handler, so a change to either refreshes both
        /// visibility flags before the configuration is resent.
        /// </summary>
        void IsCompareLen_OnCurValueChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Boolean boolvalue = sender as Boolean;
                if (boolvalue != null)
                {
                    OnPropertyChanged("IsVisibleCompareLen");
                    OnPropertyChanged("IsVisibleReply");
                    SetEventInfo();
                }
            }
        }

        public bool IsVisibleReply
        {
            get
            {
                return IsReply.CurValueA;
            }
        }

        /// <summary>
        /// The reply flag is sent to the SDK as a separate argument, 1 or 0, rather than inside
        /// RECV_EVENT_PARAM.
        /// </summary>
        public Boolean IsReply
        {
            get
            {
                if (isReply == null)
                {
                    isReply = new Boolean
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_ReplyDevice"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_ReplyDeviceDescript"),
                        CurValueA = false,
                    };
                    isReply.OnCurValueChanged += IsCompareLen_OnCurValueChanged;
                }

                return isReply;
            }
        }

        /// <summary>
        /// Has the same options and default as Delimiter, but is sent as the delimiter used when
        /// replying to the device.
        /// </summary>
        public ComboxEdit ReturnDelimiter
        {
            get
            {
                if (returndlimiter == null)
                {
                    returndlimiter = new ComboxEdit
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_Delimiter"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_Delimiter"),
                        AccessModeA = "O",
                        CurValueA = ";",
                        RejectType = ComboxEdit.InputLimitType.Ch
                    };
                    returndlimiter.EnumEntrysA = new ObservableCollection<object>(){ 
                        new EnumEntryStr(){Description =",", DisplayName =",", Value=","} , 
                        new EnumEntryStr(){Description =";", DisplayName =";", Value=";"},
                        new EnumEntryStr(){Description ="_", DisplayName ="_", Value="_"},
                        new EnumEntryStr(){Description =@"\r", DisplayName=@"\r", Value=@"\r"},
                        new EnumEntryStr(){Description =@"\n", DisplayName=@"\n", Value=@"\n"},
                        new EnumEntryStr(){Description =@"\r\n", DisplayName =@"\r\n", Value=@"\r\n"},
                    };
                    returndlimiter.OnCurValueChanged += Params_OnCurValueChanged;
                }

                return returndlimiter;
            }

        }

        #region



        /// <summary>
        /// 保存事件配置信息
        /// </summary>
        public override bool SetEventInfo()
        {
            // Starts from default values so any fields not set below go out as zero or null.
            RECV_EVENT_PARAM paramInfo;
            paramInfo = default(RECV_EVENT_PARAM);
            paramInfo.byEventName = CommonTool.GetBytes_UTF8(GW_MAX_NAME_LEN, this.NameA);
            paramInfo.byEventType = CommonTool.GetBytes_UTF8(GW_MAX_NAME_LEN, this.EventMark.CurValueA);
            paramInfo.eRecvEventType = RecvEventWayDict[this.EventType];
            paramInfo.eHandleType = HandleWayDict[this.EventHandleWay];
            // The separator is encoded as UTF-8 into a fixed 128-byte buffer.
            paramInfo.bySeparator = CommonTool.GetBytes_UTF8(128, this.Delimiter.Value);
            paramInfo.nModuleId = CurBindDeviceId;
            // A compare size of 0 means comparison by length is off, whatever value CompareLen
            // holds.
            if (this.IsCompareLen.CurValueA)
            {
                paramInfo.nCompareSize = this.CompareLen.CurValueA;
            }
            else
            {
                paramInfo.nCompareSize = 0;
            }
            paramInfo.nAddressId = CurBindAddressId;
            paramInfo.nRecvEventId = this.NodeID;

            int result = GatewaySdkManager.Instance.GW_SetRecvInfo(this.NodeID, paramInfo, this.IsReply.CurValueA ? 1 : 0, this.ReturnDelimiter.Value);
            // A non-zero code is shown to the user next to the localized error text, and the
            // method returns false.
            if (result != 0)
            {
                VeldeDor.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_WrongParam") + result.ToString());
            }

            return result == 0;
        }
        #endregion
    }
}
