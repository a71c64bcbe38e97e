/*
 * Sets the initial state of a target field when the parent item has a value. A Boolean target gets
 * CurValueA true. A RadioSelecter target whose CurValueA is still 0 gets the integer from the
 * first extra parameter, while a nonzero choice is kept.
 */
using System;
using Apps.Interface;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class SetInitValueByCurValue : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public SetInitValueByCurValue(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem nameItem = Executor.GetParentNode<NameValueItem>();
            // An empty parent value skips the operation entirely.
            if (nameItem == null || string.IsNullOrEmpty(nameItem.Value))
            {
                return;
            }
            if (Executor != null)
            {
                Boolean booleanItem = Executor.TargetObj as Boolean;
                if (booleanItem != null)
                {
                    booleanItem.CurValueA = true;
                }
                RadioSelecter node = Executor.TargetObj as RadioSelecter;
                if(node != null)
                {
                    // Zero counts as unset, so an existing nonzero selection is never overwritten:
                    // CurValueA 0 with ExtraParams[0] "2" becomes 2.
                    if (node.CurValueA != 0)
                    {
                        return;
                    }
                    // ExtraParams must hold at least one entry here, and its text must convert to
                    // an Int32.
                    node.CurValueA = Convert.ToInt32(ExtraParams[0]);

                }
            }
        }

        #region IOperation 成员


        public void ReOperate()
        {
        }
        public void GetOriginalValue()
        {
        }
        #endregion

    }
}
