/*
 * Shows or hides a light-control field according to the light device type, the tab's input type
 * and the current selection. Operate reads a count and the current selection index from the first
 * two extra parameters. It reads the device type and the current input type from the tab
 * parameters LightDeviceParamGet and InputType. The field is visible only when the input type
 * equals that count and the selection index passes the rule for the device type; any other input
 * type hides the field.
 */
using System;
using Apps.Interface;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class LightControlVisibleOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public LightControlVisibleOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // Fewer than two extra parameters leave visibility unchanged.
            if (Executor != null && Executor.TargetObj != null && ExtraParams.Length > 1)
            {
                // Int32.Parse throws on non-numeric text, and nothing here catches the exception.
                int maxCount = Int32.Parse(ExtraParams[0]);
                int curSelectIndex = Int32.Parse(ExtraParams[1]);
                NameValueItem node = Executor.GetParentNode<NameValueItem>();

                if (node != null)
                {
                    AlgorithmTabRoot tabRoot = node.GetTopBaseNode() as AlgorithmTabRoot;


                    if (tabRoot != null)
                    {
                        // Both tab parameters are parsed as decimal text, so the device type must
                        // be stored as the decimal form of the hex constants below; 0x1006, for
                        // example, is stored as "4102".
                        int deviceType = Int32.Parse(tabRoot.GetParamByName("LightDeviceParamGet"));
                        int inputTypeNow = Int32.Parse(tabRoot.GetParamByName("InputType"));

                        // The device rules apply only when the input type equals the passed count:
                        // with a count of 2, InputType 2 enters the rules and InputType 1 hides
                        // the field.
                        if(inputTypeNow == maxCount)
                        {
                            if (deviceType == 0x440101)    //白光
                            {
                                // Device 0x440101 shows the field only for index 1.
                                if (curSelectIndex == 1)//白光
                                {
                                    Executor.TargetObj.CustomVisibleA = true;
                                }
                                else
                                {
                                    Executor.TargetObj.CustomVisibleA = false;
                                }
                            }
                            else if (deviceType == 0x440102)    //3D结构光
                            {
                                // Device 0x440102 shows the field for indexes 1 and 2.
                                if (curSelectIndex == 1 || curSelectIndex == 2)//白光或3D结构光
                                {
                                    Executor.TargetObj.CustomVisibleA = true;
                                }
                                else
                                {
                                    Executor.TargetObj.CustomVisibleA = false;
                                }
                            }
                            else if (deviceType == 0x1006)
                            {
                                // Device 0x1006 shows the field for indexes below 7: index 6 is
                                // visible and index 7 is hidden.
                                if (curSelectIndex >= 7)
                                {
                                    Executor.TargetObj.CustomVisibleA = false;
                                }
                                else
                                {
                                    Executor.TargetObj.CustomVisibleA = true;
                                }
                            }
                            else if (deviceType == 0x2CF0208)//3D OCR
                            {
                                // Device 0x2CF0208 always shows the field, whatever the index.
                                Executor.TargetObj.CustomVisibleA = true;
                            }
                            else
                            {
                                // Every other device shows the field for indexes below 5, so index
                                // 4 is visible and index 5 is hidden.
                                if (curSelectIndex >= 5)
                                {
                                    Executor.TargetObj.CustomVisibleA = false;
                                }
                                else
                                {
                                    Executor.TargetObj.CustomVisibleA = true;
                                }
                            }
                        }
                        else
                        {
                            Executor.TargetObj.CustomVisibleA = false;
                        }
                    }
                }
            }
        }
        #region IOperation 成员


        /// <summary>
        /// Nothing is undone; the visibility set by Operate stays until the next Operate.
        /// </summary>
        public void ReOperate()
        {
        }
        public void GetOriginalValue()
        {
        }
        #endregion
    }
}
