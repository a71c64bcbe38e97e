/*
 * Lets a receive event that matches byte data be edited and pushes every edit to the gateway SDK
 * under the event's NodeID. Input and output parameter lists are rebuilt as complete rule arrays
 * on each change. Input rules carry a field type, a byte range, a byte order and optional
 * comparison limits. Output rules take their value from a matching input parameter, from a typed
 * literal, or from nothing. Switches for ASCII-to-hex conversion and AND/OR rule logic are sent as
 * single named event parameters, and the logic index only changes when the SDK accepts it.
 */
using GateWay.Data.Common;
using GateWay.XmlParser.ParamTab;
using GateWayServer;
using static GateWayServer.GatewaySdkDefine;
using VeldeDor.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Apps.Localization;
using GateWayCommonLib;
using Boolean = GateWay.XmlParser.ParamTab.Boolean;

namespace GateWayFramework
{
    /// <summary>
    /// Shares the delimiter, compare-length and reply settings of ReceiveEventDataItem, but
    /// relabels the length settings for bytes and sends byte-specific input rules.
    /// </summary>
    public class ReceiveByte : ReceiveEventDataItem
    {
        private Boolean isAsciiToHex;

        public int LogicIndex = 0;
        /// <summary>
        /// Takes the base's lazily created editor and overwrites its labels with byte wording on
        /// every read, so the base object and this override both show the byte text once this
        /// getter has run.
        /// </summary>
        public override Integer CompareLen
        {
            get
            {
                Integer lenCompare = base.CompareLen;
                lenCompare.DisplayNameA = AppLocalizationService.GetLang("Lang_ByteLength");
                lenCompare.DescriptionA = lenCompare.DisplayNameA;
                return lenCompare;
            }
        }
        public override Boolean IsCompareLen
        {
            get
            {
                Boolean boolean = base.IsCompareLen;
                boolean.DisplayNameA = AppLocalizationService.GetLang("Lang_ByteCompare");
                boolean.DescriptionA = boolean.DisplayNameA;
                return boolean;
            }
        }

        /// <summary>
        /// Created on first read with a default of false; only later value changes reach the SDK
        /// through the handler attached here.
        /// </summary>
        public virtual Boolean IsAsciiToHex
        {
            get
            {
                if (isAsciiToHex == null)
                {
                    isAsciiToHex = new Boolean
                    {
                        DisplayNameA = AppLocalizationService.GetLang("Lang_AciiToHex"),
                        DescriptionA = AppLocalizationService.GetLang("Lang_AciiToHexDesption"),
                        CurValueA = false,
                    };
                    isAsciiToHex.OnCurValueChanged += IsACiiToHex_OnCurValueChanged;
                }

                return isAsciiToHex;
            }
        }

        private void IsACiiToHex_OnCurValueChanged(object sender, EventArgs e)
        {
            if (sender != null)
            {
                // Sends "1" or "0" under the key "AsciiToHex"; the SDK's return code is not
                // checked, so the editor can show a value the SDK refused.
                GatewaySdkManager.Instance.GW_SetEventSingleParam(this.NodeID, "AsciiToHex", this.IsAsciiToHex.CurValueA ? "1" : "0");
            }
        }
        public virtual string AnalyzeLogicType
        {
            get
            {
                return AppLocalizationService.GetLang("Lang_RuleLogic");
            }
        }
        public virtual string AnalyzeLogicTypeToolTip
        {
            get
            {
                return AppLocalizationService.GetLang("Lang_RuleLogicTips");
            }
        }
        /// <summary>
        /// The list position is the logic index: 0 is AND and 1 is OR, which matches how
        /// ChangeLogicType maps 1 to "1". A new list is built on each read.
        /// </summary>
        public virtual List<string> SelectLogicTypes
        {
            get
            {
                return new List<string> { AppLocalizationService.GetLang("RunParam_AND"), AppLocalizationService.GetLang("RunParam_OR") };

            }
        }

        public virtual int LogicIndexA
        {
            get
            {
                return LogicIndex;
            }
            set 
            {
                // Setting the current value again is ignored, so no SDK call is made.
                if (value != LogicIndex)
                {
                   // LogicIndex is updated and the change is announced only after the SDK returns
                   // 0; on failure the old index stays.
                   if (ChangeLogicType(value))
                   {
                       LogicIndex = value;
                       OnPropertyChanged("LogicIndexA");
                   }
                }
                
            }
        }

        private bool ChangeLogicType(int type)
        {
            // Only 1 maps to "1"; 0 and any other index map to "0".
            int result =  GatewaySdkManager.Instance.GW_SetEventSingleParam(this.NodeID, "Logic", type == 1 ? "1" : "0");
            return result == 0;
        }

        /// <summary>
        /// Only "input" and "output" are acted on; any other string does nothing. Each list is
        /// capped at MaxItemCount, and reaching the cap shows a warning instead of adding.
        /// </summary>
        public override void AddCmdExecute(string str)
        {
            if (str == "input")
            {
                if (this.InputParams.Count >= MaxItemCount)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MaxItemCount.ToString(), MessageButtons.Normal, MessageIcons.Warning);
                    return;
                }
                ReceiveByteParamObject paramObject = new ReceiveByteParamObject()
                {
                    index = this.InputParams.Count() + 1,
                    NameA = RulerName(true, 1),
                    IsInput = true,
                    ValueTypeA = "int",
                };
                // Set before ByteStartEndValue is first read, because that editor copies
                // StartInterMinMax's bounds only when it is created.
                paramObject.StartInterMinMax.MinValue = 0;
                paramObject.SetParentNode(this);
                this.InputParams.Add(paramObject);
                // Sends the whole input rule list again, including the new entry.
                this.SetModifyConfigRule(true);
            }
            else if (str == "output")
            {
                if (this.OutputParams.Count >= MaxItemCount)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加") + " :" + MaxItemCount.ToString(), MessageButtons.Normal, MessageIcons.Warning);
                    return;
                }
                ReceiveByteParamObject paramObject = new ReceiveByteParamObject()
                {
                    index = this.OutputParams.Count() + 1,
                    NameA = RulerName(false, 1),
                    IsInput = false,
                    ValueTypeA = "int",
                };
                paramObject.StartInterMinMax.MinValue = 0;
                paramObject.SetParentNode(this);
                this.OutputParams.Add(paramObject);
                this.SetModifyConfigRule(false);
            }
        }
        /// <summary>
        /// After the base handling, builds one rule per parameter in list order and replaces the
        /// SDK's rule set in a single call.
        /// </summary>
        public override void SetModifyConfigRule(bool isInput)
        {
            base.SetModifyConfigRule(isInput);
            if (isInput)
            {
                List<RECV_EVENT_INPUT_BYTES_RULE> ruleList = new List<RECV_EVENT_INPUT_BYTES_RULE>();
                // The foreach casts each input parameter to ReceiveByteParamObject, so the input
                // list must hold only that type.
                foreach (ReceiveByteParamObject item in this.InputParams)
                {
                    RECV_EVENT_INPUT_BYTES_RULE rule;
                    rule = default(RECV_EVENT_INPUT_BYTES_RULE);
                    rule.byParamName = CommonTool.GetBytes_UTF8(GW_MAX_NAME_LEN, item.NameA);
                    rule.eFieldType = ValueTypeDict[item.ValueTypeA];
                    rule.stCompareParam.eCompareType = CompareTypeDict[item.CurrentCompareType];
                    // OrderTypeA is an int turned into a string, so Enum.Parse picks the
                    // GW_ORDER_TYPE member with that number; order type 3 (DCBA) becomes the
                    // member whose value is 3.
                    rule.eOrderType = (GW_ORDER_TYPE)Enum.Parse(typeof(GW_ORDER_TYPE), item.OrderTypeA.ToString());

                    // The first entry is the start byte and the second is the end byte. The
                    // defaults of 0 and 1 from ReceiveByteParamObject give start 0 and end 1.
                    int[] iminmax = item.GetByteMinMaxInt();
                    if (iminmax != null && iminmax.Length == 2)
                    {
                        rule.nStartIndex = iminmax[0];
                        rule.nEndIndex = iminmax[1];
                    }

                    // With no comparison, uLimitValue keeps its default and no limits are sent.
                    if (rule.stCompareParam.eCompareType != GW_PF_eCOMPARE_TYPE.COMPARE_TYPE_NO_COMPARE)
                    {
                        switch (item.ValueTypeA)
                        {
                            case "int":
                                // The minimum and maximum are written one after the other at the
                                // front of the buffer, in the machine's byte order. For example, 0
                                // and 10 fill the first 8 bytes.
                                rule.stCompareParam.uLimitValue = new byte[GW_PARAM_VALUE_LEN];
                                List<byte> listbyte = new List<byte>();
                                listbyte.AddRange(BitConverter.GetBytes(item.GetMinMaxInt()[0]));
                                listbyte.AddRange(BitConverter.GetBytes(item.GetMinMaxInt()[1]));
                                Array.Copy(listbyte.ToArray(), rule.stCompareParam.uLimitValue, listbyte.Count);
                                break;
                            case "float":
                                // The same layout as int, using two 4-byte floats.
                                rule.stCompareParam.uLimitValue = new byte[GW_PARAM_VALUE_LEN];
                                List<byte> listbyte1 = new List<byte>();
                                listbyte1.AddRange(BitConverter.GetBytes(item.GetMinMaxFloat()[0]));
                                listbyte1.AddRange(BitConverter.GetBytes(item.GetMinMaxFloat()[1]));
                                Array.Copy(listbyte1.ToArray(), rule.stCompareParam.uLimitValue, listbyte1.Count);
                                break;
                            case "string":
                            case "byte":
                                rule.stCompareParam.uLimitValue = new byte[GW_PARAM_VALUE_LEN];
                                // String and byte fields send the comparison text as UTF-8 in a
                                // buffer of GW_PARAM_VALUE_LEN.
                                rule.stCompareParam.uLimitValue = CommonTool.GetBytes_UTF8(GW_PARAM_VALUE_LEN, item.CompareStrValue.CurValueA);
                    break;
                        }
                    }
                    ruleList.Add(rule);
                }

                GatewaySdkManager.Instance.GW_SetRecvInputByteRule(NodeID, ruleList.ToArray());
            }
            else
            {
                // Output parameters can be any ParamObject; their source comes from the relation
                // selector's current value.
                List<RECV_EVENT_OUTPUT_TEXT_RULE> ruleList = new List<RECV_EVENT_OUTPUT_TEXT_RULE>();
                foreach (ParamObject item in this.OutputParams)
                {
                    RECV_EVENT_OUTPUT_TEXT_RULE rule;
                    rule = default(RECV_EVENT_OUTPUT_TEXT_RULE);
                    rule.byParamName = CommonTool.GetBytes_UTF8(GW_MAX_NAME_LEN, item.NameA);
                    rule.eFieldType = ValueTypeDict[item.ValueTypeA];
                    var relationValue = item.RelationSelectorA.CurValueA;
                    // Matching uses the raw input name stored by RelationSelector, not the
                    // localized text shown in the drop-down.
                    var matchedInputItem = this.InputParams.FirstOrDefault(x => x.NameA == relationValue);
                    if (matchedInputItem != null) // 设置输出参数的值来自输入字段
                    {
                        rule.eDataSource = GW_PF_eDATA_SOURCE.DATA_SOURCE_INPUT;
                        rule.pOutputValue = CommonTool.GetBytes_UTF8(GW_PARAM_VALUE_LEN, relationValue);
                    }
                    else if (string.IsNullOrEmpty(relationValue))
                    {
                        // An empty relation means the output has no source, and no value is sent.
                        rule.eDataSource = GW_PF_eDATA_SOURCE.DATA_SOURCE_INVALID;
                    }
                    else
                    {
                        // Text that does not name an input parameter is treated as a literal value
                        // for this output.
                        rule.eDataSource = GW_PF_eDATA_SOURCE.DATA_SOURCE_SUB;
                        if (item.ValueTypeA == "byte")
                        {
                            rule.pOutputValue = new byte[GW_PARAM_VALUE_LEN];
                            // For byte fields the text is parsed as hex, and nValueLen counts the
                            // parsed bytes rather than the buffer size.
                            byte[] HexBytes = CommonTool.HexStrToByte(relationValue);//16进制字符串转成byte[]
                            System.Array.Copy(HexBytes, rule.pOutputValue, HexBytes.Length);
                            rule.nValueLen = HexBytes.Length;
                        }
                        else
                        {
                            rule.pOutputValue = CommonTool.GetBytes_UTF8(GW_PARAM_VALUE_LEN, relationValue);
                            // For other types the length is the length of the array returned for
                            // the UTF-8 text.
                            rule.nValueLen = rule.pOutputValue.Length;
                        }
                    }

                    ruleList.Add(rule);
                }

                GatewaySdkManager.Instance.GW_SetRecvOutputRule(this.NodeID, ruleList.ToArray());
            }
        }
    }
}
