/*
 * Sets the upper limit of an integer brightness field from a mode code. When the executor's target
 * is an Integer, the first extra parameter "1" sets the maximum to 100 and "2" sets it to 255; any
 * other code leaves the range as it is.
 */
using System;
using Apps.Interface;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class SetBrightnessRangeOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        object TargetObj = null;

        public SetBrightnessRangeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                // With no extra parameters the range is left untouched.
                if (ExtraParams.Length != 0)
                {
                    string FilterName = ExtraParams[0];
                    // Only an Integer target has its MaxValueA changed here; other target types
                    // are ignored.
                    if (Executor.TargetObj is Integer)
                    {
                        Integer node = Executor.TargetObj as Integer;
                        switch (FilterName)
                        {
                            case "1":
                                node.MaxValueA = 100;
                                break;
                            case "2":
                                node.MaxValueA = 255;
                                break;
                        }
                    }
                }
            }
        }

        void GetTargetObj()
        {
            if (!String.IsNullOrEmpty(TargetName))
            {
                NameValueItem nameItem = Executor.GetParentNode<NameValueItem>();
                AlgorithmTabRoot root = Executor.GetTopBaseNode() as AlgorithmTabRoot;
                if (root != null)
                {
                    TargetObj = root.FindBaseNodeByName(TargetName);
                }
            }
        }

        #region IOperation 成员


        /// <summary>
        /// Nothing is undone; a maximum set by Operate persists.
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
