/*
 * Fetches a combination tree of outputs, filtered by the name in the first extra parameter, for
 * the module that owns the current tree, and stores it on the parent name-value node. The module
 * is taken from an AlgorithmTabRoot's Owner or, for any other BaseNode top, from its IOwner.Owner.
 * VmModuleExtern.GetFrontCombinationTree builds the list, which is written to TargetName plus "A"
 * without triggers.
 */
using System;
using System.Collections.Generic;
using Apps.Interface;
using System.Collections;
using Apps.Data;

using VM.Core;

using Dorderix.Xml;
using Apps.BaseData;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    public class GetFrontCombinationTreeOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }
        public Setter Executor { get; set; }
        public string TargetName = "";
        bool _Working = false;

        public GetFrontCombinationTreeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // An empty FilterName, which is also the result when no extra parameters are given,
            // skips the whole operation.
            string FilterName = "";
            if (ExtraParams.Length != 0)
            {
                FilterName = ExtraParams[0];
            }
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            if (node != null && !String.IsNullOrEmpty(FilterName))
            {
                VmModule module = null;

                object obj = node.GetTopBaseNode();
                // AlgorithmTabRoot is tested before the general BaseNode branch, so a tab root
                // always takes the first path.
                if (obj is AlgorithmTabRoot)
                {
                    AlgorithmTabRoot tabRoot = obj as AlgorithmTabRoot;
                    if (tabRoot.Owner != null)
                        module = tabRoot.Owner as VmModule;
                }
                else if (obj is BaseNode)
                {
                    BaseNode baseNode = obj as BaseNode;
                    module = (baseNode as IOwner).Owner as VmModule;
                }
                // An owner that is not a VmModule leaves module null, and nothing is written.
                if (module != null)
                {
                    if (module != null)
                    {
                        // Arguments: every IO is accepted, the category is "Output", FilterName is
                        // the filter, and the remaining flags are false then true.
                        System.Collections.IList iolist = VmModuleExtern.GetFrontCombinationTree(module, p => true, "Output", FilterName, false, true);
                        try
                        {
                            node.SetPropertyValueByNameNotrigger(TargetName + "A", iolist);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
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
