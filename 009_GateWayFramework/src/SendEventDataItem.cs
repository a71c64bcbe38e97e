/*
 * Defines two send events. SendEventDataItem adds a field delimiter, sent to the SDK as the
 * "Separator" event parameter whenever it changes and again after the send info is set. SendScript
 * lets the user pick a Python script; loading it through the SDK returns the script's parameters,
 * which replace the event's output parameters. Both build the same send-event record from the
 * event name, type, handling, bound device and channel, and node ID, and they report SDK errors in
 * a message box.
 */
using System.Collections.ObjectModel;
using System.Linq;
using VeldeDor.Controls;
using Apps.Localization;
using GateWay.XmlParser.ParamTab;
using GateWayServer;



namespace GateWayFramework
{
    public class SendEventDataItem : EventDataItem
    {
        /// <summary>
        /// Public backing field: assigning it directly bypasses the lazy setup and the change
        /// handler.
        /// </summary>
        public ComboxEdit delimiter;
        /// <summary>
        /// 分隔符字段
        /// </summary>
        public ComboxEdit Delimiter
        {
            get
            {
                if (delimiter == null)
                {
                    // Built on first access, with ";" as the default and input limited by
                    // RejectType Ch.
                    delimiter = new ComboxEdit()
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_Delimiter"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_Delimiter"),
                        AccessModeA = "O",
                        CurValueA = ";",
                        RejectType = ComboxEdit.InputLimitType.Ch,
                    };
                    // The escape entries are literal two-character texts, such as a backslash
                    // followed by r, not control characters; that text is what is sent as the
                    // separator.
                    delimiter.EnumEntrysA = new ObservableCollection<object>() {
                        new EnumEntryStr(){ Description = ",", DisplayName = "," ,Value = "," },
                        new EnumEntryStr(){ Description = ";", DisplayName = ";",Value =";" },
                        new EnumEntryStr(){ Description = "_", DisplayName = "_",Value = "_" },
                        new EnumEntryStr(){ Description = "\\r", DisplayName = "\\r",Value = "\\r" },
                        new EnumEntryStr(){ Description = "\\n", DisplayName = "\\n",Value = "\\n" },
                        new EnumEntryStr(){ Description = "\\r\\n", DisplayName = "\\r\\n",Value = "\\r\\n" },
                    };
                    // Subscribed only once, because this block runs only while the field is null.
                    delimiter.OnCurValueChanged += DelimiterChanged;
                }
                return delimiter;
            }
        }

        public void DelimiterChanged(object sender, System.EventArgs e)
        {
            // Sends on every change, and the result is not checked.
            GatewaySdkManager.Instance.GW_SetEventSingleParam(NodeID, "Separator", Delimiter.Value);
        }
        /// <summary>
        /// 配置发送事件
        /// </summary>
        /// <returns></returns>
        public override bool SetEventInfo()
        {
            GatewaySdkDefine.SEND_EVENT_PARAM param = new GatewaySdkDefine.SEND_EVENT_PARAM();
            param.bySendEventName = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, NameA);
            // The event type and handling are mapped from the current selections through the
            // shared dictionaries.
            param.eSendEventType = SendEventWayDict[EventType];
            param.eHandleType = HandleWayDict[EventHandleWay];
            param.nModuleId = CurBindDeviceId;
            param.nAddressId = CurBindAddressId;
            param.nEventId = NodeID;
            // The separator call runs only when the send info is accepted, so either failure
            // decides success and the message.
            int resultSetInfo = GatewaySdkManager.Instance.GW_SetSendInfo(NodeID, param);
            if (resultSetInfo == GatewaySdkManager.GW_PF_SUCCESS)
            {
                resultSetInfo = GatewaySdkManager.Instance.GW_SetEventSingleParam(NodeID, "Separator", Delimiter.Value);
            }
            if (resultSetInfo != GatewaySdkManager.GW_PF_SUCCESS)
            {
                // The error text ends with the numeric SDK code.
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_WrongParam") + resultSetInfo.ToString());
            }
            return resultSetInfo == GatewaySdkManager.GW_PF_SUCCESS;
        }
    }
    public class SendScript : EventDataItem
    {
        private OpenFileDialog _shellFileDialog;
        /// <summary>
        /// 脚本文件选择对话框
        /// </summary>
        public OpenFileDialog ShellFileDialog
        {
            get
            {

                if (_shellFileDialog == null)
                {
                    // Created on first access; CommunicationDeviceMgr.IsRemoteMode is read only at
                    // that moment.
                    _shellFileDialog = new OpenFileDialog()
                    {
                        DisplayName = AppLocalizationService.GetLang("Lang_FilePath"),
                        Description = AppLocalizationService.GetLang("Lang_FilePath"),
                        AccessMode = "O",
                    };
                    // Only .py files are offered.
                    _shellFileDialog.FileOption = new DorderixFileOption()
                    {
                        FilterName = "Script|*.py",
                    };
                    _shellFileDialog.IsRemoteMode = CommunicationDeviceMgr.IsRemoteMode;
                    _shellFileDialog.OnCurValueChanged += FileName_OnCurValueChanged;
                }

                return _shellFileDialog;
            }
        }

        /// <summary>
        /// 配置发送事件
        /// </summary>
        /// <returns></returns>
        public override bool SetEventInfo()
        {
            GatewaySdkDefine.SEND_EVENT_PARAM param = new GatewaySdkDefine.SEND_EVENT_PARAM();
            param.bySendEventName = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, NameA);
            param.eSendEventType = SendEventWayDict[EventType];
            param.eHandleType = HandleWayDict[EventHandleWay];
            param.nModuleId = CurBindDeviceId;
            param.nAddressId = CurBindAddressId;
            param.nEventId = NodeID;
            int resultSetInfo = GatewaySdkManager.Instance.GW_SetSendInfo(NodeID, param);
            if (resultSetInfo != GatewaySdkManager.GW_PF_SUCCESS)
            {
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_WrongParam") + resultSetInfo.ToString());
            }
            return resultSetInfo == GatewaySdkManager.GW_PF_SUCCESS;
        }

        /// <summary>
        /// Loads the chosen script into the SDK and rebuilds the output parameters from the rules
        /// it returns. An empty path does nothing. A load error shows the error text for the code
        /// and clears the outputs. Success with no rules keeps the current outputs.
        /// </summary>
        private void FileName_OnCurValueChanged(object sender, System.EventArgs e)
        {
            if (sender != null)
            {

                GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] paramRule = null;
                string curScript = (sender as OpenFileDialog).CurValueA;
                if (string.IsNullOrEmpty(curScript))
                {
                    return;
                }
                int result1 = GatewaySdkManager.Instance.GW_SetSendScript(NodeID, (sender as OpenFileDialog).CurValueA, ref paramRule);
                if (result1 != GatewaySdkManager.GW_PF_SUCCESS)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetScriptError") + " ErrorCode:" + Apps.ErrorCode.ErrorCodeInfo.GetErrorInfo(result1));
                    //脚本加载出错，清空输出参数
                    if (OutputParams.Count > 0)
                    {
                        OutputParams.Clear();
                    }
                }
                else
                {
                    if (paramRule == null || paramRule.Length == 0)
                    {
                        return;
                    }
                    if (OutputParams.Count > 0)
                    {
                        OutputParams.Clear();
                    }
                    for (int i = 0; i < paramRule.Length; i++)
                    {
                        ParamObject paramItem = new ParamObject();
                        if (paramRule[i].strParamName != null)
                        {
                            // The name is converted only when the SDK filled it.
                            paramItem.NameA = CommonTool.GeStringByByte(paramRule[i].strParamName);
                        }
                        // Reverse lookup: takes the first type name whose field type matches. With
                        // no match the key is null, and ValueTypeA keeps its default.
                        var singleElement = ValueTypeDict.FirstOrDefault(x => x.Value == paramRule[i].eFieldType);
                        if (!string.IsNullOrEmpty(singleElement.Key))
                        {
                            paramItem.ValueTypeA = singleElement.Key;
                        }
                        // Indexes start at 1, so three rules give 1, 2 and 3.
                        paramItem.index = i + 1;
                        OutputParams.Add(paramItem);
                    }
                }

            }
        }

    }
}
