using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    public partial class SetDisplayObjectPropertyOperation
    {
        /// <summary>
        /// ExtraParams: the display object's name and the property to set; the value is the
        /// executor's item's property named by TargetName (as GetDisplayObjectOperation fills it).
        /// </summary>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            if (node == null || ExtraParams.Length < 2)
            {
                return;
            }
            AlgorithmTabRoot tabRoot = node.GetTopBaseNode() as AlgorithmTabRoot;
            if (tabRoot == null)
            {
                return;
            }
            SetDisplayObjectProperty(tabRoot.Owner as IVmModule, ExtraParams[0], ExtraParams[1], node.GetPropertyValueByName(TargetName + "A"));
        }
    }
}
