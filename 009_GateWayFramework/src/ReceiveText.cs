/*
 * Configures a text receive event. After the base configuration, the output case turns each output
 * parameter into a text rule with its name and field type and no comparison. It then sends the
 * whole set for this node through GW_SetRecvInputRule. The input case adds nothing beyond the base
 * call.
 */
using GateWayFramework;
using GateWayServer;
using System.Linq;
using GateWay.XmlParser;
using Apps.Localization;
using VeldeDor.Controls;
namespace GateWayFramework
{
    public class ReceiveText : ReceiveEventDataItem
    {
        public override void SetModifyConfigRule(bool isInput)
        {
            base.SetModifyConfigRule(isInput);
            if (!isInput)
            {

                System.Collections.Generic.List<GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE> inputParamsArray = new System.Collections.Generic.List<GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE>();
                foreach (ParamObject each in OutputParams)
                {
                    GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE inputParams = new GatewaySdkDefine.RECV_EVENT_INPUT_TEXT_RULE();
                    // The name is written as UTF-8 into a buffer of GW_MAX_NAME_LEN bytes.
                    inputParams.byParamName = GateWayFramework.CommonTool.GetBytes_UTF8(GatewaySdkDefine.GW_MAX_NAME_LEN, each.NameA);
                    inputParams.eFieldType = ValueTypeDict[each.ValueTypeA];
                    //必须创建结构体，不然传输会检查结构体信息。
                    inputParams.stCompareParam = new GatewaySdkDefine.COMPARE_PARAM();
                    // The enum default is used, and no limit value is set.
                    inputParams.stCompareParam.eCompareType = default(GatewaySdkDefine.GW_PF_eCOMPARE_TYPE);
                    inputParamsArray.Add(inputParams);

                }
                GatewaySdkManager.Instance.GW_SetRecvInputRule(NodeID, inputParamsArray.ToArray());

            }
        }
    }
}
