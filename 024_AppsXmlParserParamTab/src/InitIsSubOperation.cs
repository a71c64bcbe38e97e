/*
 * Looks up named parameters on the algorithm tab of the item that the executing setter targets.
 * Operate takes Executor.TargetObj and stops if it is missing or if its top node is not an
 * AlgorithmTabRoot. It resolves each name in ExtraParams with FindBaseNodeByName and reads IsSubA
 * from every result that is a ValueBase. Names that resolve to nothing, or to another node type,
 * are skipped.
 */
using Apps.Interface;
using Apps.XmlParser;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class InitIsSubOperation : IOperation
    {
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public InitIsSubOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem parentItem = Executor?.TargetObj;
            if (parentItem == null)
                return;
            AlgorithmTabRoot tab = parentItem.GetTopBaseNode() as AlgorithmTabRoot;
            if (tab == null)
                return;
            if (ExtraParams.Length > 0)
            {
                foreach (var item in ExtraParams)
                {
                    ValueBase compParam = (tab.FindBaseNodeByName(item)) as ValueBase;
                    if (compParam != null)
                    {
                        bool isSub = compParam.IsSubA;
                    }
                }
            }
        }

        public void ReOperate()
        {

        }

        public void GetOriginalValue()
        {

        }
    }
}
