/*
 * Resolves a named display object of the module that owns the current algorithm tab and stores it
 * on the parent name-value node. Operate finds the parent NameValueItem through Executor, climbs
 * to its AlgorithmTabRoot and takes that root's Owner as the module. It then passes the first
 * extra parameter to GetDisplayObject, which looks up the module's display ParamRoot in VmSolution
 * by full path and picks the one display entry whose NameA matches. The result is written, without
 * firing triggers, to the node property named TargetName plus "A".
 */
using System;
using System.Linq;
using Apps.Interface;
using Apps.Data;

using VM.Core;

using Dorderix.Xml;
using Apps.BaseData;
using Apps.Localization;
using VMControls.Interface;
using Apps.XmlParser.ParamTab;

namespace Apps.XmlParser.ParamTab
{
    public class GetDisplayObjectOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetDisplayObjectOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            // Without a module name there is nothing to look up, so an exception is thrown whose
            // message joins the localized node name, a missing-parameter text and the operation
            // name.
            if (ExtraParams.Length == 0)
            {
                throw new Exception(AppLocalizationService.GetLang(node.Name) + AppLocalizationService.GetLang("缺少参数") + " :" + AppLocalizationService.GetLang(Executor.OperationName));
            }
            string moduleName = ExtraParams[0];
            if (node == null)
            {
                return;
            }
            AlgorithmTabRoot tabRoot = node.GetTopBaseNode() as AlgorithmTabRoot;
            if (tabRoot == null || tabRoot.Owner == null)
            {
                return;
            }
            // If Owner is not an IVmModule the cast yields null, GetDisplayObject returns null,
            // and null is written to the target property.
            IVmModule module = tabRoot.Owner as IVmModule;
            object displayObject = GetDisplayObject(module, moduleName);
            try
            {
                node.SetPropertyValueByNameNotrigger(TargetName + "A", displayObject);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public object GetDisplayObject(IVmModule node, string objectName)
        {
            if (node == null)
            {
                return null;
            }
            // The display root is addressed by the module's full path with ".[Display]" appended;
            // a module at path P is looked up under "P.[Display]".
            ParamRoot paramRoot = VmSolution.Instance[(node as IVmFullPath).FullPath + ".[Display]"] as ParamRoot;
            if (paramRoot != null)
            {
                var param = from p in paramRoot.GetDisplayList().OfType<Object>() where p.NameA == objectName select p;
                // Single throws when no entry or more than one entry has the requested NameA, so
                // the name must be unique within the display list.
                Object singleParam = param.Single<Object>();
                return singleParam;
            }
            else
            {
                return null;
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
