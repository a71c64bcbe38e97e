/*
 * Configures a send event that assembles text. Input parameters become name and field-type rules
 * sent with GW_SetSendInputRule. Output parameters become text rules whose data source follows
 * their relation selection, sent with GW_SetSendOutputRule. Unlike the receive classes, no base
 * configuration runs first.
 */
using Apps.Localization;
using GateWay.XmlParser;
using System.Collections.Generic;
using System.Linq;
using GateWayFramework;
using GateWayServer;

namespace GateWayFramework
{
    public class SendTextAssembly : SendEventDataItem
    {
        public override void SetModifyConfigRule(bool isInput)
        {

            //配置输入规则
            if (isInput)
            {
                List<GatewaySdkDefine.SEND_EVENT_INPUT_RULE> inputParamsArray = new List<GatewaySdkDefine.SEND_EVENT_INPUT_RULE>();
                foreach (ParamObject each in InputParams)
                {
                    GatewaySdkDefine.SEND_EVENT_INPUT_RULE inputParams = new GatewaySdkDefine.SEND_EVENT_INPUT_RULE();
                    // The name is written as UTF-8 into a GW_MAX_NAME_LEN buffer.
                    inputParams.strParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    inputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    inputParamsArray.Add(inputParams);

                }
                GatewaySdkManager.Instance.GW_SetSendInputRule(NodeID, inputParamsArray.ToArray());
            }
            //配置输出规则
            else
            {
                //配置输出规则
                List<GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE> outputParamsArray = new List<GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE>();
                foreach (ParamObject each in OutputParams)
                {
                    GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE outputParams = new GatewaySdkDefine.SEND_EVENT_OUTPUT_TEXT_RULE();
                    outputParams.byParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    outputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    // Example with inputs "A" and "B": selecting "A" gives DATA_SOURCE_INPUT, an
                    // empty selection gives DATA_SOURCE_INVALID, and "X" gives DATA_SOURCE_SUB.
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
                    
                    // In every case the selection text is sent as the output value, encoded into
                    // GW_PARAM_VALUE_LEN bytes.
                    outputParams.pOutputValue = CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_PARAM_VALUE_LEN, relationString);
                    outputParamsArray.Add(outputParams);
                }
                // The whole list of output rules goes out in one call.
                GatewaySdkManager.Instance.GW_SetSendOutputRule(NodeID, outputParamsArray.ToArray());
            }
        }
    }
}
