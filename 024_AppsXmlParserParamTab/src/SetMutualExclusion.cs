/*
 * Ties the allowed minimum of one integer parameter to the value of another. Operate takes the
 * Integer above the executing setter. When that Integer's top node is owned by a VmModule, it
 * finds the Integer named TargetName on the setter's algorithm tab and sets its minimum from the
 * source value.
 */
using Apps.Interface;
using VM.Core;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 互斥
    /// </summary>
    public class SetMutualExclusion : IOperation
    {
        public string TargetName = "";
        public SetMutualExclusion(string TName)
        {
            TargetName = TName;
        }
        public Setter Executor { get; set; }
        public bool Working => false;

        public void GetOriginalValue()
        {
           
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            Integer parentItem = Executor.GetParentNode<Integer>();
            if (parentItem != null)
            {
                BaseNode tab = parentItem.GetTopBaseNode() as BaseNode;
                if (tab != null && (tab as IOwner).Owner != null)
                {
                    VmModule node = (tab as IOwner).Owner as VmModule;
                    if (node != null)
                    {
                        Integer thisRoi = (Executor.GetTopBaseNode() as AlgorithmTabRoot).FindBaseNodeByName(TargetName) as Integer;
                        if (thisRoi != null)
                        {
                            // For example, a source value of 5 gives a minimum of 0, and a source
                            // value of 0 gives a minimum of 1.
                            thisRoi.MinValueA = parentItem.CurValue != 0 ? 0 : 1;
                        }
                    }
                }
            }
        }

        public void ReOperate()
        {
           
        }
    }
}
