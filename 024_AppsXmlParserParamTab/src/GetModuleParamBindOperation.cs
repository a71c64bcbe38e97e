/*
 * Reads a module's current parameter binding and stores it on an item. Operate takes the item from
 * Params[0] and climbs to its top node. If that node's owner is a VmModule, it asks the module's
 * ParamSubManager for the binding of the parameter named in ExtraParams[0]. It then writes the
 * result into TargetName + "A" without triggering change handling.
 */
using Apps.Interface;
using Apps.XmlParser;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class GetModuleParamBindOperation : IOperation
    {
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

        public GetModuleParamBindOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params , string[] ExtraParams)
        {
            NameValueItem targetItem = Params[0] as NameValueItem;
          
            if (targetItem == null)
                return;
            // With an empty ExtraParams array, the binding is looked up under an empty name.
            string paramName = "";
            if (ExtraParams.Length > 0)
            {
                paramName = ExtraParams[0];
            }
         
            if (targetItem != null)
            {
                IOwner tab = targetItem.GetTopBaseNode() as IOwner;
                VmModule node;
                if (tab?.Owner is VmModule)
                {
                    node = tab?.Owner as VmModule;
                    string value =  node.ParamSubManager.GetModuleParamBinding(paramName);
                    targetItem.SetPropertyValueByNameNotrigger(TargetName + "A", value);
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
