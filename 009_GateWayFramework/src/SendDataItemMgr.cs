/*
 * Singleton manager for send events. It turns the per-node property dictionaries read from the
 * gateway into SendText, SendTextAssembly or SendScript items, and loads their parameters from the
 * gateway SDK. AddSendEvent builds the items, adds them on the UI dispatcher, then selects the
 * first item. AddSendStr and GetSendOutputRule create an item's input and output ParamObjects from
 * the SDK rules for its node ID, and AddSendScript fills in the script path. The rule loaders set
 * each parameter's name and type before calling SetParentNode on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GateWayServer;
using VeldeDor.Controls;
using GateWayCommonLib;
using Dorderix.Util;
using System.IO;

namespace GateWayFramework
{
    public class SendDataItemMgr : EventDataItemMgr
    {
        /// <summary>
        /// Created once by the static constructor, so Instance is set before any use of the type.
        /// </summary>
        private static readonly SendDataItemMgr instance = null;
        public static SendDataItemMgr Instance
        {
            get { return instance; }
        }
        static SendDataItemMgr()
        {
            instance = new SendDataItemMgr();
        }
        /// <summary>
        /// The outer key is the node ID. Each inner dictionary needs EventType, HandleType,
        /// EventName, SelectDeviceID and SelectAddressID, plus Separator for handle type "1" or
        /// SrciptPath for "2". A missing key throws.
        /// </summary>
        public void AddSendEvent(Dictionary<int, Dictionary<string, string>> SendEventInfoList)
        {
            if (0 >= SendEventInfoList.Count)
                return;
            foreach (int nodeID in SendEventInfoList.Keys)
            {
                int eventType = 0;
                // A non-numeric EventType leaves eventType at 0, which gives no item for handle
                // type "1".
                int.TryParse(SendEventInfoList[nodeID]["EventType"],out eventType);
                EventDataItem eventItem = null;
                ProcessType proceType = ProcessType.String;
                ProcessMethod processMethod = ProcessMethod.ProtocolPrase;
                //1 发送字符串 2 发送脚本
                switch (SendEventInfoList[nodeID]["HandleType"])
                {
                    // Handle type "1" with event type 1 becomes a direct-output SendText, and with
                    // event type 2 an assembly-output SendTextAssembly. Handle type "2" always
                    // becomes a SendScript. Any other combination creates no item, and the node is
                    // skipped.
                    case "1"://字符串
                        proceType = ProcessType.String;
                        if (eventType == 1)//直接输出
                        {
                            eventItem = new SendText();
                            processMethod = ProcessMethod.DirectOutput;
                        }
                        else if (eventType == 2)//通过dll
                        {
                            eventItem = new SendTextAssembly();
                            processMethod = ProcessMethod.AssemblyOutput;
                        }
                        break;
                    case "2"://脚本
                        proceType = ProcessType.Script;
                        processMethod = ProcessMethod.AssemblyOutput;
                        eventItem = new SendScript();
                        break;
                    default:
                        break;
                }
                if (null != eventItem)
                {
                    eventItem.NameA = SendEventInfoList[nodeID]["EventName"];
                    eventItem.NodeID = nodeID;
                    eventItem.IsSendType = true;
                    eventItem.EventHandleWay = proceType;
                    eventItem.EventType = processMethod;
                    // int.Parse throws on a non-numeric device or address ID, unlike the TryParse
                    // used for EventType.
                    eventItem.BindDevice.CurValueA = int.Parse(SendEventInfoList[nodeID]["SelectDeviceID"]);
                    eventItem.BindAddress.CurValueA = int.Parse(SendEventInfoList[nodeID]["SelectAddressID"]);
                    eventItem.IsGetEventList = true;
                    // The casts follow the same branches as the switch above, so each cast matches
                    // the type created there.
                    if (SendEventInfoList[nodeID]["HandleType"] == "1")
                    {
                        if (eventType == 1)
                        {
                            (eventItem as SendText).Delimiter.CurValueA = SendEventInfoList[nodeID]["Separator"];
                        }
                        else if (eventType == 2)
                        {
                            (eventItem as SendTextAssembly).Delimiter.CurValueA = SendEventInfoList[nodeID]["Separator"];
                        }
                    }
                    else
                    {
                        (eventItem as SendScript).ShellFileDialog.CurValueA = SendEventInfoList[nodeID]["SrciptPath"];
                    }
                    // The add runs synchronously on the UI dispatcher, so the count check below
                    // sees every item added in this loop.
                    CurrentUIHelper.Instance.GetDispatcher.Invoke(new Action(()=>
                        {
                            Instance.IsSendVisiable = true;
                            Instance.ItemsA.Add(eventItem);
                        }));
                }
            }

            // Selects the first item in the whole collection, which may be an item that was there
            // before this call.
            if (Instance.ItemsA.Count > 0)
            {
                SelectChangedExecute(Instance.ItemsA[0]);
            }
        }
        /// <summary>
        /// 添加发送字符串规则
        /// </summary>
        /// <param name="eventDataItem"></param>
        public void AddSendStr(EventDataItem eventDataItem)
        {
            // The item's inputs are rebuilt from the SDK's input rules for its node. Existing
            // inputs are cleared first even if the call fails, so a failure leaves the list empty.
            GatewaySdkDefine.SEND_EVENT_INPUT_RULE[] InputRuleList = null;
            string delimiter = "";
            int resultCode = GatewaySdkManager.Instance.GW_GetSendEventInputRule(eventDataItem.NodeID, ref delimiter, ref InputRuleList);
            //clear inputparams
            if (eventDataItem.InputParams.Count > 0)
                eventDataItem.InputParams.Clear();
            if (0 == resultCode && InputRuleList != null && 0 != InputRuleList.Length)
            {
                // The delimiter returned with the input rules is applied only for the type-one
                // send way.
                if (eventDataItem.SendEventWayDict[eventDataItem.EventType] == GatewaySdkDefine.SEND_EVENT_TYPE.EVENT_TYPETYPE_ONE)
                {
                    (eventDataItem as SendText).Delimiter.CurValueA = delimiter;
                }
                for (int i = 0; i < InputRuleList.Length; i++)
                {
                    ParamObject param = new ParamObject();
                    param.index = i + 1;
                    param.IsInput = true;
                    param.NameA = StringUtil.UTF8GetString(InputRuleList[i].strParamName);
                    // ValueTypeDict maps the SDK field type back to a type name. An unknown field
                    // type gives a default pair with a null key, and that rule is skipped. The
                    // index is already assigned, so this leaves a gap in the numbering, for
                    // example 1 then 3.
                    var result = eventDataItem.ValueTypeDict.FirstOrDefault(q => q.Value == InputRuleList[i].eFieldType);
                    if (null == result.Key)
                        continue;
                    param.ValueTypeA = result.Key.ToString();
                    param.SetParentNode(eventDataItem);
                    eventDataItem.InputParams.Add(param);
                }
            }
            // Output rules are fetched for every event type except direct output.
            if (eventDataItem.EventType != ProcessMethod.DirectOutput)
            {
                GetSendOutputRule(eventDataItem);
            }
        }
        /// <summary>
        /// 添加发送脚本
        /// </summary>
        /// <param name="eventDataItem"></param>
        public void AddSendScript(EventDataItem eventDataItem)
        {
            string srciptPath = "";
            int ret = GatewaySdkManager.Instance.GW_GetSendEventSrciptPath(eventDataItem.NodeID, ref srciptPath);
            // An empty path changes nothing. In remote mode the path is accepted without checking
            // the local disk; otherwise a missing file only shows an error that includes the path.
            if(!string.IsNullOrEmpty(srciptPath))
            {
                if(CommunicationDeviceMgr.IsRemoteMode || File.Exists(srciptPath))
                {
                    (eventDataItem as SendScript).ShellFileDialog.CurValueA = srciptPath;
                }
                else
                {
                    DorderixMessageBox.Show("脚本路径不存在！" + srciptPath);
                }
                
            }
        }
        /// <summary>
        /// 获取输出规则
        /// </summary>
        public void GetSendOutputRule(EventDataItem eventDataItem)
        {
            GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE[] OutputRuleList = null;
            string delimiter = "";
            int resultCode = GatewaySdkManager.Instance.GW_GetSendEventOutputRule(eventDataItem.NodeID, ref delimiter, ref OutputRuleList);
            // Unlike the input loader, this accepts an empty rule array and does not clear
            // OutputParams first, so calling it again appends more parameters.
            if (0 == resultCode && OutputRuleList != null)
            {
                for (int i = 0; i < OutputRuleList.Length; i++)
                {
                    ParamObject param = new ParamObject();
                    param.index = i + 1;
                    param.IsInput = false;
                    param.NameA = StringUtil.UTF8GetString(OutputRuleList[i].byParamName);
                    var result = eventDataItem.ValueTypeDict.FirstOrDefault(q => q.Value == OutputRuleList[i].eFieldType);
                    if (null == result.Key)
                        continue;
                    param.ValueTypeA = result.Key.ToString();
                    // The rule's output value goes into the selector as the input name this output
                    // is bound to. The relation is then registered on the item under the output's
                    // name.
                    param.RelationSelectorA.CurValueA = StringUtil.UTF8GetString(OutputRuleList[i].pOutputValue);
                    eventDataItem.AddRelation(param.NameA, param.RelationSelectorA.CurValueA);
                    // The delimiter is applied again for each rule: to SendTextAssembly for the
                    // type-two send way, and to SendText otherwise.
                    if (eventDataItem.SendEventWayDict[eventDataItem.EventType] == GatewaySdkDefine.SEND_EVENT_TYPE.EVENT_TYPETYPE_TWO)
                    {
                        (eventDataItem as SendTextAssembly).Delimiter.CurValueA = delimiter;
                    }
                    else
                    {
                        (eventDataItem as SendText).Delimiter.CurValueA = delimiter;
                    }
                    param.SetParentNode(eventDataItem);
                    eventDataItem.OutputParams.Add(param);
                }
            }
        }
    }
}
