/*
 * Builds the editor's list of receive events from the gateway SDK and fills in each event's
 * parameter lists. AddRecvEvent turns a table of per-node settings, keyed by node ID, into
 * ReceiveText, ReceiveTextAssembly, ReceiveScript or ReceiveByte items. It adds them through the
 * UI dispatcher to the shared singleton's ItemsA and then selects the first item. AddRecvStr,
 * AddRecvScript and AddRecvBytes ask the SDK for one item's rules by its NodeID and turn each rule
 * into a parameter object; the assembly and byte paths also call GetRecvOutputRule for the output
 * mappings. BytesToInt decodes the little-endian integer limits packed into each rule's compare
 * buffer.
 */
using VeldeDor.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using GateWay.XmlParser;
using GateWay.XmlParser.ParamTab;
using GateWayServer;
using static GateWayServer.GatewaySdkDefine;
using System.IO;
using Apps.Localization;
using Dorderix.Xml;
using GateWayCommonLib;

namespace GateWayFramework
{
    /// <summary>
    /// Holds the receive-side event items; the code reaches the list through the static Instance
    /// rather than through whichever object the method is called on.
    /// </summary>
    public class ReceiveDataItemMgr : EventDataItemMgr
    {
        /// <summary>
        /// Set exactly once by the static constructor and never reassigned, so every caller of
        /// Instance shares this one object and its ItemsA list.
        /// </summary>
        static readonly ReceiveDataItemMgr instance = null;
        public static ReceiveDataItemMgr Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// The runtime runs this before the first use of the class, so Instance is never null when
        /// read.
        /// </summary>
        static ReceiveDataItemMgr()
        {
            instance = new ReceiveDataItemMgr();
        }
        /// <summary>
        /// Each key is a node ID, and its inner dictionary maps setting names such as "EventType",
        /// "HandleType" and "EventName" to string values. A missing required name makes the
        /// dictionary indexer throw KeyNotFoundException, and a non-numeric "CompareSize",
        /// "SelectDeviceID" or "SelectAddressID" makes int.Parse throw, which stops the loop
        /// partway.
        /// </summary>
        public void AddRecvEvent(Dictionary<int, Dictionary<string, string>> RecvEventInfoList)
        {

            // With an empty table, the method returns before the selection step, so the current
            // selection is left as it is.
            if (!(RecvEventInfoList.Count > 0))
                return;

            foreach (var key in RecvEventInfoList.Keys)
            {
                int nTypeValue = 0;
                // If parsing fails, nTypeValue stays 0, so for HandleType "1" neither text class
                // is chosen and the entry is skipped.
                int.TryParse(RecvEventInfoList[key]["EventType"], out nTypeValue);
                EventDataItem childEventDataItem = null;
                ProcessType processType = ProcessType.String;
                ProcessMethod processMethod = ProcessMethod.ProtocolPrase;

                // HandleType picks the item class: "1" means text (EventType 1 parses, EventType 2
                // assembles), "2" means script and "3" means bytes. Any other value leaves
                // childEventDataItem null, so the entry is dropped without an error.
                switch (RecvEventInfoList[key]["HandleType"])
                {
                    case "1":
                        processType = ProcessType.String;
                        if (nTypeValue == 1)
                        {
                            childEventDataItem = new ReceiveText();
                            processMethod = ProcessMethod.ProtocolPrase;
                        }
                        else if (nTypeValue == 2)
                        {
                            childEventDataItem = new ReceiveTextAssembly();
                            processMethod = ProcessMethod.ProtocolAssembly;
                        }
                        break;
                    case "2":
                        processType = ProcessType.Script;
                        processMethod = ProcessMethod.ProtocolPrase;
                        childEventDataItem = new ReceiveScript();
                        break;
                    case "3":
                        processType = ProcessType.Byte;
                        processMethod = ProcessMethod.ProtocolAssembly;
                        childEventDataItem = new ReceiveByte();
                        break;
                    default:
                        break;
                }
                if (childEventDataItem != null)
                {
                    childEventDataItem.NameA = RecvEventInfoList[key]["EventName"];
                    childEventDataItem.NodeID = key;
                    childEventDataItem.IsReceiveType = true;
                    childEventDataItem.EventHandleWay = processType;
                    childEventDataItem.EventType = processMethod;
                    childEventDataItem.IsGetEventList = true;

                    // Text and byte items are treated as ReceiveEventDataItem here; the script
                    // branch sets only the reply fields and the script path. For example,
                    // CompareSize "12" gives IsCompareLen true and CompareLen 12, while "0" turns
                    // length comparison off.
                    if ("2" != RecvEventInfoList[key]["HandleType"])
                    {
                        (childEventDataItem as ReceiveEventDataItem).IsCompareLen.CurValueA = (RecvEventInfoList[key]["CompareSize"] == "0" ? false : true);
                        (childEventDataItem as ReceiveEventDataItem).CompareLen.CurValueA = int.Parse(RecvEventInfoList[key]["CompareSize"]);
                        (childEventDataItem as ReceiveEventDataItem).Delimiter.CurValueA = RecvEventInfoList[key]["AnalysisSeparator"];
                        // The built-in TCP client connect event takes no reply settings, so
                        // IsReply and ReturnDelimiter keep their defaults for that node.
                        if (key != (int)GW_PF_BUILTIN_EVENT.TCP_CLIENT_CONNECT_EVENT)
                        {
                            (childEventDataItem as ReceiveEventDataItem).IsReply.CurValueA = (RecvEventInfoList[key]["ReplyDevice"] == "0" ? false : true);
                            (childEventDataItem as ReceiveEventDataItem).ReturnDelimiter.CurValueA = RecvEventInfoList[key]["ReplySeparator"];

                        }

                        if (RecvEventInfoList[key]["HandleType"] == "3")
                        {
                            (childEventDataItem as ReceiveByte).IsAsciiToHex.CurValueA = RecvEventInfoList[key]["AsciiToHex"] == "0" ? false : true;

                            // "Logic" is optional: when it is absent LogicIndexA is left
                            // unchanged, "0" maps to 0, and any other value maps to 1.
                            if (RecvEventInfoList[key].Keys.Contains("Logic"))
                            {
                                (childEventDataItem as ReceiveByte).LogicIndexA = RecvEventInfoList[key]["Logic"] == "0" ? 0 : 1;
                            }

                        }

                    }
                    else
                    {
                        (childEventDataItem as ReceiveEventDataItem).IsReply.CurValueA = (RecvEventInfoList[key]["ReplyDevice"] == "0" ? false : true);
                        (childEventDataItem as ReceiveEventDataItem).ReturnDelimiter.CurValueA = RecvEventInfoList[key]["ReplySeparator"];
                        (childEventDataItem as ReceiveScript).ShellFileDialog.CurValueA = RecvEventInfoList[key]["SrciptPath"];
                    }
                    childEventDataItem.BindDevice.CurValueA = int.Parse(RecvEventInfoList[key]["SelectDeviceID"]);
                    childEventDataItem.BindAddress.CurValueA = int.Parse(RecvEventInfoList[key]["SelectAddressID"]);

                    // Invoke runs the lambda on the dispatcher's thread and waits for it to
                    // finish, so ItemsA is changed only on that thread and in table order.
                    GateWayCommonLib.CurrentUIHelper.Instance.GetDispatcher.Invoke(() =>
                    {
                        ReceiveDataItemMgr.Instance.IsReceiveVisiable = true;
                        Instance.ItemsA.Add(childEventDataItem);
                    });


                }

            }
            // Runs after every non-empty table, so ItemsA[0] is selected even when no entry in
            // this call produced an item, as long as the list already had one.
            if (Instance.ItemsA.Count > 0)
            {
                SelectChangedExecute(Instance.ItemsA[0]);
            }
        }
        /// <summary>
        /// Chooses a path from the receive way mapped from the item's EventType; ways other than
        /// ANALYSIS and ASSEMBLE leave the item untouched.
        /// </summary>
        public void AddRecvStr(EventDataItem eventDataItem)
        {
            if (eventDataItem.RecvEventWayDict[eventDataItem.EventType] == GW_PF_RECV_EVENT_TYPE.RECV_TYPE_ANALYSIS)  // 字符串转字符串
            {
                RECV_EVENT_INPUT_TEXT_RULE[] InputRuleList = null;
                // The SDK fills InputRuleList by ref, and the list is only used when the call
                // returns PF_E_NOERROR.
                int ret = GatewaySdkManager.Instance.GW_GetRecvInputRule(eventDataItem.NodeID, ref InputRuleList);

                // The list is cleared before the return code is checked, so a failed SDK call
                // leaves OutputParams empty instead of stale.
                if (eventDataItem.OutputParams.Count > 0)
                {
                    eventDataItem.OutputParams.Clear();
                }

                if (ret == (int)GW_PF_ERR_CODE.PF_E_NOERROR && InputRuleList != null)
                {
                    for (var i = 0; i < InputRuleList.Length; i++)
                    {
                        var childParamObject = new ParamObject();
                        // The index comes from the rule's position before any skip, so if rule 2
                        // has an unknown field type the kept parameters are numbered 1 and 3.
                        childParamObject.index = i + 1;
                        childParamObject.IsInput = false;
                        childParamObject.NameA = Dorderix.Util.StringUtil.UTF8GetString(InputRuleList[i].byParamName);

                        // This is a reverse lookup by value. When no entry matches, FirstOrDefault
                        // returns a default pair whose Key is null, and the rule is skipped.
                        var tmpValueType = eventDataItem.ValueTypeDict.FirstOrDefault(q => q.Value == InputRuleList[i].eFieldType);
                        if (tmpValueType.Key == null)
                            continue;
                        childParamObject.ValueTypeA = tmpValueType.Key.ToString();
                        if (eventDataItem.RecvEventWayDict[eventDataItem.EventType] != GW_PF_RECV_EVENT_TYPE.RECV_TYPE_ANALYSIS)
                        {
                            var compareType = eventDataItem.CompareTypeDict.FirstOrDefault(q => q.Value == InputRuleList[i].stCompareParam.eCompareType).Key;
                            childParamObject.CompareTypeA = (int)compareType;
                            if (InputRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_INT)
                            {
                                int min = BytesToInt(InputRuleList[i].stCompareParam.uLimitValue, 4, 0);
                                int max = BytesToInt(InputRuleList[i].stCompareParam.uLimitValue, 4, 4);
                                (childParamObject.CompareIntValue.IntegersA[0] as Integer).CurValueA = min;
                                (childParamObject.CompareIntValue.IntegersA[1] as Integer).CurValueA = max;
                            }
                            else if (InputRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_FLOAT)
                            {
                                float min = BitConverter.ToSingle(InputRuleList[i].stCompareParam.uLimitValue, 0);
                                float max = BitConverter.ToSingle(InputRuleList[i].stCompareParam.uLimitValue, 4);
                                (childParamObject.CompareFloatValue.Floats[0] as Float).CurValueA = min;
                                (childParamObject.CompareFloatValue.Floats[1] as Float).CurValueA = max;
                            }
                            else if (InputRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_STRING)
                            {

                                childParamObject.CompareStrValue.CurValueA = Dorderix.Util.StringUtil.UTF8GetString(InputRuleList[i].stCompareParam.uLimitValue);

                            }
                        }

                        // The parent link is set before the object goes into the list, so it
                        // already points at its event once it is visible in OutputParams.
                        childParamObject.SetParentNode(eventDataItem);
                        eventDataItem.OutputParams.Add(childParamObject);
                    }
                }


            }

            else if (eventDataItem.RecvEventWayDict[eventDataItem.EventType] == GW_PF_RECV_EVENT_TYPE.RECV_TYPE_ASSEMBLE) //字符串转可编辑变量
            {
                RECV_EVENT_INPUT_TEXT_RULE[] InputRuleList = null;
                // Same SDK query as the ANALYSIS path, but here the rules become editable input
                // parameters (IsInput true) instead of output parameters.
                int ret = GatewaySdkManager.Instance.GW_GetRecvInputRule(eventDataItem.NodeID, ref InputRuleList);

                // Cleared before the SDK result is checked, so an error leaves InputParams empty.
                if (eventDataItem.InputParams.Count > 0)
                {
                    eventDataItem.InputParams.Clear();
                }

                if (ret == (int)GW_PF_ERR_CODE.PF_E_NOERROR && InputRuleList != null)
                {
                    for (var i = 0; i < InputRuleList.Length; i++)
                    {
                        var childParamObject = new ParamObject();
                        childParamObject.index = i + 1;
                        childParamObject.IsInput = true;
                        childParamObject.NameA = Dorderix.Util.StringUtil.UTF8GetString(InputRuleList[i].byParamName);

                        var tmpValueType = eventDataItem.ValueTypeDict.FirstOrDefault(q => q.Value == InputRuleList[i].eFieldType);
                        if (tmpValueType.Key == null)
                            continue;
                        childParamObject.ValueTypeA = tmpValueType.Key.ToString();
                        if (eventDataItem.RecvEventWayDict[eventDataItem.EventType] != GW_PF_RECV_EVENT_TYPE.RECV_TYPE_ANALYSIS)
                        {
                            // If no compare type maps to the SDK value, Key is the enum default,
                            // and its numeric value is stored in CompareTypeA.
                            var compareType = eventDataItem.CompareTypeDict.FirstOrDefault(q => q.Value == InputRuleList[i].stCompareParam.eCompareType).Key;
                            childParamObject.CompareTypeA = (int)compareType;
                            // uLimitValue packs two 4-byte values, min in bytes 0 to 3 and max in
                            // bytes 4 to 7. For example, bytes E8 03 00 00 D0 07 00 00 give min
                            // 1000 and max 2000.
                            if (InputRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_INT)
                            {
                                int min = BytesToInt(InputRuleList[i].stCompareParam.uLimitValue, 4, 0);
                                int max = BytesToInt(InputRuleList[i].stCompareParam.uLimitValue, 4, 4);
                                (childParamObject.CompareIntValue.IntegersA[0] as Integer).CurValueA = min;
                                (childParamObject.CompareIntValue.IntegersA[1] as Integer).CurValueA = max;
                            }
                            else if (InputRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_FLOAT)
                            {
                                // BitConverter reads the floats in the machine's byte order, while
                                // the integer limits are always read as little-endian through
                                // BytesToInt.
                                float min = BitConverter.ToSingle(InputRuleList[i].stCompareParam.uLimitValue, 0);
                                float max = BitConverter.ToSingle(InputRuleList[i].stCompareParam.uLimitValue, 4);
                                (childParamObject.CompareFloatValue.Floats[0] as Float).CurValueA = min;
                                (childParamObject.CompareFloatValue.Floats[1] as Float).CurValueA = max;
                            }
                            else if (InputRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_STRING)
                            {

                                // The whole limit buffer is decoded as UTF-8, so the text is
                                // whatever bytes the SDK left in that fixed buffer.
                                childParamObject.CompareStrValue.CurValueA = Dorderix.Util.StringUtil.UTF8GetString(InputRuleList[i].stCompareParam.uLimitValue);

                            }
                        }

                        childParamObject.SetParentNode(eventDataItem);
                        eventDataItem.InputParams.Add(childParamObject);
                    }
                }

                // RECV_TYPE_ASSEMBLE also loads output mappings into OutputParams. RECV_TYPE_ANALYSIS fills
                // OutputParams from its input rules instead.
                GetRecvOutputRule(eventDataItem);

            }



        }

        /// <summary>
        /// Callers must pass a ReceiveScript, because the path is stored through a cast to that
        /// type. An empty path from the SDK leaves the item unchanged and shows no message.
        /// </summary>
        public void AddRecvScript(EventDataItem eventDataItem)
        {
            string scriptPath = "";
            int ret = GatewaySdkManager.Instance.GW_GetRecvEventSrciptPath(eventDataItem.NodeID, ref scriptPath);
            if (!string.IsNullOrEmpty(scriptPath))
            {
                // In remote mode the path refers to the remote side and is not checked on the
                // local disk; otherwise it must exist locally before it is accepted.
                if (CommunicationDeviceMgr.IsRemoteMode || File.Exists(scriptPath))
                {
                    (eventDataItem as ReceiveScript).ShellFileDialog.CurValueA = scriptPath;
                }
                else
                {
                    // The localized text is followed directly by the rejected path, and the field
                    // keeps its previous value.
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_ScriptPathError") + scriptPath);
                }
            }
        }

        /// <summary>
        /// Turns each byte rule into a ReceiveByteParamObject appended to InputParams and then
        /// loads the output mappings. This method does not clear InputParams first.
        /// </summary>
        public void AddRecvBytes(EventDataItem eventDataItem)
        {

            RECV_EVENT_INPUT_BYTES_RULE[] InputBytesRuleList = null;

            int ret = GatewaySdkManager.Instance.GW_GetRecvEventInputBytesParam(eventDataItem.NodeID, ref InputBytesRuleList);

            if (ret == (int)GW_PF_ERR_CODE.PF_E_NOERROR && InputBytesRuleList != null)
            {
                for (int i = 0; i < InputBytesRuleList.Length; i++)
                {
                    ReceiveByteParamObject byteChildParamObject = new ReceiveByteParamObject();
                    byteChildParamObject.IsInput = true;
                    byteChildParamObject.NameA = Dorderix.Util.StringUtil.UTF8GetString(InputBytesRuleList[i].byParamName);

                    // The compare type is resolved before the value-type check, so it is computed
                    // even for rules that are skipped later.
                    var cmpletType = eventDataItem.CompareTypeDict.FirstOrDefault(q => q.Value == InputBytesRuleList[i].stCompareParam.eCompareType).Key;

                    byteChildParamObject.CompareTypeA = (int)cmpletType;
                    byteChildParamObject.OrderTypeA = (int)InputBytesRuleList[i].eOrderType;

                    var valueType = eventDataItem.ValueTypeDict.FirstOrDefault(q => q.Value == InputBytesRuleList[i].eFieldType);
                    if (valueType.Key == null)
                        continue;
                    byteChildParamObject.ValueTypeA = valueType.Key.ToString();

                    // nStartIndex and nEndIndex are copied as given into the two-integer
                    // ByteStartEndValue, start first and end second.
                    var start = InputBytesRuleList[i].nStartIndex;
                    var end = InputBytesRuleList[i].nEndIndex;

                    (byteChildParamObject.ByteStartEndValue.IntegersA[0] as Integer).CurValueA = start;
                    (byteChildParamObject.ByteStartEndValue.IntegersA[1] as Integer).CurValueA = end;

                    if (InputBytesRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_INT)
                    {
                        int min = BytesToInt(InputBytesRuleList[i].stCompareParam.uLimitValue, 4, 0);
                        int max = BytesToInt(InputBytesRuleList[i].stCompareParam.uLimitValue, 4, 4);
                        // ChangeTo compares against a single target, so only the first 4-byte
                        // value is used and the second one is read but not stored.
                        if (cmpletType == CompareType.ChangeTo)
                        {
                            byteChildParamObject.CompareIntChangeTo.CurValueA = min;
                        }
                        else
                        {
                            (byteChildParamObject.CompareIntValue.IntegersA[0] as Integer).CurValueA = min;
                            (byteChildParamObject.CompareIntValue.IntegersA[1] as Integer).CurValueA = max;
                        }
                    }
                    else if (InputBytesRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_FLOAT)
                    {
                        float min = BitConverter.ToSingle(InputBytesRuleList[i].stCompareParam.uLimitValue, 0);
                        float max = BitConverter.ToSingle(InputBytesRuleList[i].stCompareParam.uLimitValue, 4);
                        (byteChildParamObject.CompareFloatValue.Floats[0] as Float).CurValueA = min;
                        (byteChildParamObject.CompareFloatValue.Floats[1] as Float).CurValueA = max;
                    }
                    else if (InputBytesRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_STRING || InputBytesRuleList[i].eFieldType == GW_PF_eFIELD_TYPE.FIELD_TYPE_BYTE)
                    {

                        // Both string and byte fields keep their compare value as UTF-8 text
                        // decoded from the full limit buffer.
                        byteChildParamObject.CompareStrValue.CurValueA = Dorderix.Util.StringUtil.UTF8GetString(InputBytesRuleList[i].stCompareParam.uLimitValue);
                    }
                    // IndexA is set after the skip check, so, like the text path, a skipped rule
                    // leaves a gap in the numbering.
                    byteChildParamObject.IndexA = i + 1;

                    byteChildParamObject.SetParentNode(eventDataItem);
                    eventDataItem.InputParams.Add(byteChildParamObject);
                }
            }

            // Called even when the input query fails, so output mappings can load without any
            // input parameters.
            GetRecvOutputRule(eventDataItem);
        }

        /// <summary>
        /// Appends one output ParamObject per SDK rule to OutputParams without clearing it first.
        /// It also records each name and value pair with AddRelation.
        /// </summary>
        public void GetRecvOutputRule(EventDataItem eventDataItem)
        {
            RECV_EVENT_OUTPUT_TEXT_RULE[] OutputRuleList = null;
            string OutSeparator = "";

            // The SDK returns both the separator and the rule array by ref; both are ignored
            // unless the call returns PF_E_NOERROR.
            int ret = GatewaySdkManager.Instance.GW_GetRecvEventOutputRule(eventDataItem.NodeID, ref OutSeparator, ref OutputRuleList);
            if (ret == (int)GW_PF_ERR_CODE.PF_E_NOERROR && OutputRuleList != null)
            {
                for (int i = 0; i < OutputRuleList.Length; i++)
                {
                    var childParamObject = new ParamObject();
                    childParamObject.index = i + 1;
                    childParamObject.IsInput = false;
                    childParamObject.NameA = Dorderix.Util.StringUtil.UTF8GetString(OutputRuleList[i].byParamName);
                    var valueType = eventDataItem.ValueTypeDict.FirstOrDefault(q => q.Value == OutputRuleList[i].eFieldType).Key;
                    if (valueType == null)
                        continue;
                    var str = valueType.ToString();
                    childParamObject.ValueTypeA = str;
                    // This compares the string form of the value-type key, so only a key that
                    // prints exactly as "byte" takes the hex path.
                    if (str == "byte")
                    {
                        if (OutputRuleList[i].eDataSource == GW_PF_eDATA_SOURCE.DATA_SOURCE_SUB)
                        {
                            // Sub-source byte values are shown as hex built from the first
                            // nValueLen bytes, with an empty string passed as the separator.
                            childParamObject.RelationSelectorA.CurValueA = CommonTool.ByteToHexStr(OutputRuleList[i].pOutputValue, OutputRuleList[i].nValueLen, "", false);
                        }
                        else
                        {
                            childParamObject.RelationSelectorA.CurValueA = Dorderix.Util.StringUtil.UTF8GetString(OutputRuleList[i].pOutputValue);
                        }
                    }
                    else
                    {
                        childParamObject.RelationSelectorA.CurValueA = Dorderix.Util.StringUtil.UTF8GetString(OutputRuleList[i].pOutputValue);
                    }

                    // The relation is recorded with the same name and value shown in the selector,
                    // so the two stay the same when they are loaded.
                    eventDataItem.AddRelation(childParamObject.NameA, childParamObject.RelationSelectorA.CurValueA);

                    // The output separator is applied only for RECV_TYPE_REPLY, once per rule with the
                    // same value. When there are no rules it is never set.
                    if (eventDataItem.RecvEventWayDict[eventDataItem.EventType] == GW_PF_RECV_EVENT_TYPE.RECV_TYPE_REPLY)
                    {
                        (eventDataItem as ReceiveTextReturn).ReturnDelimiter.CurValueA = OutSeparator;
                    }

                    childParamObject.SetParentNode(eventDataItem);
                    eventDataItem.OutputParams.Add(childParamObject);

                }
            }

        }


        /// <summary>
        /// Assembles len bytes, starting at offset, as a little-endian int: the byte at offset + i
        /// is shifted left by 8 * i bits. For example, 10 27 00 00 gives 0x2710 = 10000, and FF FF
        /// FF FF gives -1 because the top byte sets the sign bit.
        /// </summary>
        public int BytesToInt(byte[] bytes, int len, int offset)
        {
            // Masking with 0xFF keeps each byte in the range 0 to 255 before it is shifted in. The
            // caller must ensure offset + len does not exceed the array length, or the indexer
            // throws.
            int addr = bytes[offset] & 0xFF;
            for (int i = 1; i < len; i++)
            {
                addr |= ((bytes[offset + i] & 0xFF) << (8 * i));
            }
            return addr;
        }

    }
}
