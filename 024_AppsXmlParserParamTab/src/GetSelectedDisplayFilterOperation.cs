/*
 * Finds what a parameter item is bound to and writes that text into the item's TargetName + "A"
 * property. Operate gets the owning VmModule from the executing setter's parent item and then
 * searches for an IO named ExtraParams[0]. If it finds one, GetOutputSelectedFilter reports that
 * IO's binding. Otherwise GetDisplaySelectedFilter reads the mapping from the module's display
 * settings. Both helpers are public static methods that take the module or IO, the item and the
 * target name.
 */
using System;
using System.Linq;
using Apps.Interface;
using Apps.XmlParser;
using Dorderix.Xml;
using VM.Core;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class GetSelectedDisplayFilterOperation : IOperation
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

        public GetSelectedDisplayFilterOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (ExtraParams == null)
                return;
            NameValueItem parentItem = Executor.GetParentNode<NameValueItem>();
            int type = 0;
            if (parentItem is ButtonSelecter)
            {
                type = (parentItem as ButtonSelecter).Type;
            }
            string paramName = "";
            if (ExtraParams.Length > 0)
            {
                paramName = ExtraParams[0];
            }
            if (parentItem != null)
            {

				BaseNode tab = parentItem.GetTopBaseNode() as BaseNode;
              
                if (tab != null && (tab as IOwner)?.Owner is VmModule)
                {
                    VmModule node = (tab as IOwner)?.Owner as VmModule;

                    VmIO thisFilter = null;
                    // Lookup order is: inputs by plain name; then inputs by the untranslated name
                    // with the sub-tab hash added, tried only on a SubAlgorithmTabRoot; then
                    // outputs by plain name; then outputs with the name wrapped in percent signs.
                    // The first hit wins. For example, "Gain" with hash 7 tries
                    // UnDoTranslate("Gain_7") second and "%Gain%" last.
                    thisFilter = node.Inputs.GetLeafIO(paramName);
                    SubAlgorithmTabRoot subRoot;
                    if (thisFilter == null && (subRoot = tab as SubAlgorithmTabRoot) != null)
                    {
                        thisFilter = node.Inputs.GetLeafIO(Localization.AppLocalizationService.UnDoTranslate(paramName + "_" + subRoot.HashCode));
                    }
                    if (thisFilter == null)
                        thisFilter = node.Outputs.GetLeafIO(paramName);
                    if (thisFilter == null)
                        thisFilter = node.Outputs.GetLeafIO(string.Format("%{0}%",paramName));
                    if (thisFilter == null)
                    {
                        GetDisplaySelectedFilter(node, parentItem, TargetName);
                    }
                    else
                    {
                        GetOutputSelectedFilter(thisFilter, parentItem, TargetName);
                    } 
                }
            }

        }

        public static void GetDisplaySelectedFilter(VmModule node, NameValueItem parentItem, string TargetName)
        {
            try
            {
                // The module's ".[Display]" node is searched for the "Show Text" object, and that
                // object for the feature named like the item. A mapping of "NULL" shows the
                // feature's own value; any other mapping shows the module path of the mapped IO.
                var paramRoot = VmSolution.Instance[node.FullPath + ".[Display]"] as ParamRoot;
                var o = paramRoot?.GetDisplayList().OfType<Object>().Where(a => a.Name == "Show Text").FirstOrDefault();
                Feature displayParam = o?.Features.Where(a => a.Name == parentItem.Name).FirstOrDefault() as Feature;
                parentItem.SetPropertyValueByNameNotrigger(TargetName + "A",
                displayParam.Mapping == "NULL" ? displayParam.Value : node.GetIO(displayParam.Mapping)?.ModulePathName);
            }
            catch (Exception e)
            {
                // Any failure, including a missing feature, is rethrown as a new Exception with
                // the same message.
                throw new Exception(e.Message);
            }
        }

        public static void  GetOutputSelectedFilter(VmIO thisFilter, NameValueItem parentItem, string TargetName)
        {
            if (parentItem == null)
                return;
            if (thisFilter == null)
                return;

            // initText stays null when the IO has no related IO, so the target is cleared. A
            // constant relation shows the constant's name; any other relation shows the IO's
            // subscription text.
            string initText = null;
            VmIO relateIO = thisFilter.RelateIO;
            if (relateIO != null)
            {
                if (relateIO is VmConstantIO)
                {
                    initText = (relateIO as INameObject).Name;
                }
                else
                {                   
                    initText = thisFilter.SubscriptionInfo;
                }
            }
            try
            {
                parentItem.SetPropertyValueByNameNotrigger(TargetName + "A", initText);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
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
