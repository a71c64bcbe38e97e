/*
 * Configures a receive event that assembles text, and both cases run after the base configuration.
 * For input, each input parameter becomes a rule with its name, field type and comparison type.
 * When a comparison is chosen, the rule also carries limit bytes built from the parameter's range
 * or compare text; the list goes to GW_SetRecvInputRule. For output, each output parameter's
 * relation selection decides where its value comes from, and the rules are sent with it through
 * GW_SetRecvOutputRule.
 */
using Apps.Localization;
using GateWay.XmlParser;
using GateWay.XmlParser.ParamTab;
using GateWayServer;
using GateWayFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static GateWayServer.GatewaySdkDefine;

namespace GateWayFramework
{
    public class ReceiveTextAssembly : ReceiveEventDataItem
    {

        /// <summary>
        /// 配置数据接收事件的文本信息接收规则
        /// </summary>
        /// <param name="isInput"></param>
        public override void SetModifyConfigRule(bool isInput)
        {
            base.SetModifyConfigRule(isInput);
            if (isInput)
            {
                System.Collections.Generic.List<GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE> inputParamsArray = new System.Collections.Generic.List<GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE>();
                foreach (ParamObject each in InputParams)
                {
                    GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE inputParams = new GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE();
                    // The name is written as UTF-8 into a buffer of GW_MAX_NAME_LEN bytes.
                    inputParams.byParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    inputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    //必须创建结构体，不然传输会检查结构体信息。
                    inputParams.stCompareParam = new GatewaySdkDefine.COMPARE_PARAM();
                    // The comparison type is looked up from the parameter's current selection.
                    inputParams.stCompareParam.eCompareType = CompareTypeDict[each.CurrentCompareType];
                    // A limit buffer is built only when a comparison is selected. With COMPARE_TYPE_NO_COMPARE,
                    // uLimitValue is left unset.
                    if (inputParams.stCompareParam.eCompareType != GatewaySdkDefine.GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_NO_COMPARE)
                    {
                        // Fixed buffer of GW_PARAM_VALUE_LEN bytes; value types other than float,
                        // string and int leave it all zeros.
                        inputParams.stCompareParam.uLimitValue = new byte[GatewaySdkDefine.GW_PARAM_VALUE_LEN];
                        if (each.ValueTypeA == "float")
                        {
                            var ByteList = new List<byte>();
                            // The minimum and then the maximum, four bytes each in the machine's
                            // byte order, fill the first eight bytes. For a range of 1.5 to 3.0,
                            // the buffer starts with the bytes of 1.5 followed by those of 3.0.
                            ByteList.AddRange(BitConverter.GetBytes(each.GetMinMaxFloat()[0]));
                            ByteList.AddRange(BitConverter.GetBytes(each.GetMinMaxFloat()[1]));
                            Array.Copy(ByteList.ToArray(), inputParams.stCompareParam.uLimitValue, ByteList.Count);
                        }
                        else if (each.ValueTypeA == "string")
                        {
                            // The buffer is replaced by the compare text, encoded as UTF-8 and
                            // sized to GW_PARAM_VALUE_LEN.
                            inputParams.stCompareParam.uLimitValue = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, each.CompareStrValue.CurValueA);
                        }
                        else if (each.ValueTypeA == "int")
                        {
                            var ByteList = new List<byte>();
                            // Same layout as float: the minimum and then the maximum, four bytes
                            // each.
                            ByteList.AddRange(BitConverter.GetBytes(each.GetMinMaxInt()[0]));
                            ByteList.AddRange(BitConverter.GetBytes(each.GetMinMaxInt()[1]));
                            Array.Copy(ByteList.ToArray(), inputParams.stCompareParam.uLimitValue, ByteList.Count);
                        }

                    }
                    inputParamsArray.Add(inputParams);
                }
                // The full list of input rules is sent in one call.
                GatewaySdkManager.Instance.GW_SetRecvInputRule(NodeID, inputParamsArray.ToArray());
            }
            else
            {

                System.Collections.Generic.List<GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE> outputParamsArray = new System.Collections.Generic.List<GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE>();
                foreach (ParamObject each in OutputParams)
                {
                    GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE outputParams = new GatewaySdkDefine.RECV_EVENT_OUTPUT_TEXT_RULE();
                    outputParams.byParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    outputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    // The selected relation text decides the data source. Example: with inputs "A"
                    // and "B", "A" gives DATA_SOURCE_INPUT, an empty selection gives
                    // DATA_SOURCE_INVALID, and "X" gives DATA_SOURCE_SUB.
                    string relationString = each.RelationSelectorA.CurValueA;
                    var findItem = InputParams.FirstOrDefault(x => x.NameA == relationString);
                    if (findItem != null)
                    {
                        outputParams.eDataSource = GatewaySdkDefine.GW_PF_eDATA_SOURCE.DATA_SOURCE_INPUT;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(relationString))
                        {
                            outputParams.eDataSource = GatewaySdkDefine.GW_PF_eDATA_SOURCE.DATA_SOURCE_INVALID;
                        }
                        else
                        {
                            outputParams.eDataSource = GatewaySdkDefine.GW_PF_eDATA_SOURCE.DATA_SOURCE_SUB; //数据类型的数据来源类型
                        }

                    }
                    // The relation text itself is sent as the output value, whether it is empty or
                    // not.
                    outputParams.pOutputValue = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, relationString);
                    outputParamsArray.Add(outputParams);
                }
                GatewaySdkManager.Instance.GW_SetRecvOutputRule(NodeID, outputParamsArray.ToArray());
            }
        }
    }
}
