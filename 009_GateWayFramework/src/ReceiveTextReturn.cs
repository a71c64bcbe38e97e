/*
 * Configures a receive event that returns text, with the same rules as the assembly receive event.
 * Input parameters become rules with a name, field type, comparison and optional limit bytes.
 * Output parameters become rules whose data source comes from their relation selection. Range
 * bytes are written only when the range getter returns exactly two values; otherwise the limit
 * buffer stays zero. A private handler re-sends the output rules whenever a value it is subscribed
 * to changes.
 */
using Apps.Localization;
using GateWayServer;
using System;
using System.Linq;
using GateWayFramework;

namespace GateWayFramework
{
    public class ReceiveTextReturn : ReceiveEventDataItem
    {
        /// <summary>
        /// Rebuilds and re-sends only the output rules; the input rules are not touched.
        /// </summary>
        private void Params_OnCurValueChanged(object sender, EventArgs e)
        {
            SetModifyConfigRule(false);
        }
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
                    // The name is written as UTF-8 into a GW_MAX_NAME_LEN buffer.
                    inputParams.byParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    inputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    //必须创建结构体，不然传输会检查结构体信息。
                    inputParams.stCompareParam = new GatewaySdkDefine.COMPARE_PARAM();
                    // The comparison type is looked up from the parameter's current selection.
                    inputParams.stCompareParam.eCompareType = CompareTypeDict[each.CurrentCompareType];
                    // Limit bytes are filled only when a comparison type other than COMPARE_TYPE_NO_COMPARE is
                    // chosen.
                    if (inputParams.stCompareParam.eCompareType != GatewaySdkDefine.GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_NO_COMPARE)
                    {
                        // Sized to GW_PARAM_VALUE_LEN. Float and int ranges fill its first eight
                        // bytes, and other types leave it all zeros.
                        inputParams.stCompareParam.uLimitValue = new byte[GatewaySdkDefine.GW_PARAM_VALUE_LEN];
                        if (each.ValueTypeA == "float")
                        {
                            var ByteList = new System.Collections.Generic.List<byte>();
                            float[] singgleFloatValue = each.GetMinMaxFloat();
                            // A null or wrong-length range leaves the buffer all zeros, but the
                            // rule is still sent. Example: {0.5, 2.0} writes the four bytes of 0.5
                            // and then those of 2.0.
                            if (singgleFloatValue != null && singgleFloatValue.Length == 2)
                            {
                                ByteList.AddRange(BitConverter.GetBytes(singgleFloatValue[0]));
                                ByteList.AddRange(BitConverter.GetBytes(singgleFloatValue[1]));
                                Array.Copy(ByteList.ToArray(), inputParams.stCompareParam.uLimitValue, ByteList.Count);
                            }
                        }
                        else if (each.ValueTypeA == "string")
                        {
                            // The compare text replaces the buffer, encoded as UTF-8 and sized to
                            // GW_PARAM_VALUE_LEN.
                            inputParams.stCompareParam.uLimitValue = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, each.CompareStrValue.CurValueA);
                        }
                        else if (each.ValueTypeA == "int")
                        {
                            var ByteList = new System.Collections.Generic.List<byte>();
                            int[] int_InputParm = each.GetMinMaxInt();
                            // Same guard as for float: exactly two values, the minimum and then
                            // the maximum, four bytes each in the machine's byte order.
                            if (int_InputParm != null && int_InputParm.Length == 2)
                            {
                                ByteList.AddRange(BitConverter.GetBytes(int_InputParm[0]));
                                ByteList.AddRange(BitConverter.GetBytes(int_InputParm[1]));
                                Array.Copy(ByteList.ToArray(), inputParams.stCompareParam.uLimitValue, ByteList.Count);
                            }

                        }

                    }
                    inputParamsArray.Add(inputParams);

                }
                // The whole input list is sent in one call.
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
                    // A match with an input parameter name gives DATA_SOURCE_INPUT, an empty
                    // selection gives DATA_SOURCE_INVALID, and any other text gives
                    // DATA_SOURCE_SUB.
                    string subString = each.RelationSelectorA.CurValueA;
                    var findItem = InputParams.FirstOrDefault(x => x.NameA == subString);
                    if (findItem != null)
                    {
                        outputParams.eDataSource = GatewaySdkDefine.GW_PF_eDATA_SOURCE.DATA_SOURCE_INPUT;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(subString))
                        {
                            outputParams.eDataSource = GatewaySdkDefine.GW_PF_eDATA_SOURCE.DATA_SOURCE_INVALID;
                        }
                        else
                        {
                            outputParams.eDataSource = GatewaySdkDefine.GW_PF_eDATA_SOURCE.DATA_SOURCE_SUB;
                        }
                    }
                    // The selection text is also sent as the output value.
                    outputParams.pOutputValue = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, subString);
                    outputParamsArray.Add(outputParams);
                }
                GatewaySdkManager.Instance.GW_SetRecvOutputRule(NodeID, outputParamsArray.ToArray());
            }

        }
    }
}
