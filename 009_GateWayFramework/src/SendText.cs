/*
 * Configures a plain send-text event. For input, it sends one rule per input parameter, carrying
 * its UTF-8 name and field type, through GW_SetSendInputRule. The output case does nothing, and no
 * base configuration is called.
 */
using System.Collections.Generic;

using System.Linq;
using GateWayServer;


namespace GateWayFramework
{
    public class SendText : SendEventDataItem
    {
        public override void SetModifyConfigRule(bool isInput)
        {
            //只能配置输入规则 
            if (isInput)
            {
                List<GatewaySdkDefine.SEND_EVENT_INPUT_RULE> inputParamsArray = new List<GatewaySdkDefine.SEND_EVENT_INPUT_RULE>();
                foreach (ParamObject each in InputParams)
                {
                    GatewaySdkDefine.SEND_EVENT_INPUT_RULE inputParams = new GatewaySdkDefine.SEND_EVENT_INPUT_RULE();
                    inputParams.strParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    inputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    inputParamsArray.Add(inputParams);

                }
                GatewaySdkManager.Instance.GW_SetSendInputRule(NodeID, inputParamsArray.ToArray());
            }
        }
    }
}
