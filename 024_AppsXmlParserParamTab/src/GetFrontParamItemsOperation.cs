/*
 * Lists the front IOs with leaf items matching a filter name, for the module that owns either an
 * AlgorithmTabRoot or a display ParamRoot, and stores the list on the parent name-value node. The
 * first extra parameter names the filter. The list comes from the module's
 * GetFrontIOWithLeafItemsByName and is written to TargetName plus "A" without triggers.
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
    public class GetFrontParamItemsOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }
        public Setter Executor { get; set; }
        public string TargetName = "";
        bool _Working = false;

        public GetFrontParamItemsOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // FilterName stays empty when no extra parameter is given, and that skips the lookup
            // below.
            string FilterName = "";
            if (ExtraParams.Length != 0)
            {
                FilterName = ExtraParams[0];
            }
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            if (node != null && !String.IsNullOrEmpty(FilterName))
            {
                object obj = node.GetTopBaseNode();
                IOwner baseNode = null;
                if (obj is AlgorithmTabRoot)//算法
                {
                    baseNode = node.GetTopBaseNode() as AlgorithmTabRoot;
                }
                else if (obj is ParamRoot)//显示参数树
                {
                    baseNode = obj as ParamRoot;
                }
                // Any other top node type leaves baseNode null, so nothing is written.
                if (baseNode != null && baseNode.Owner != null)
                {
                    VmModule module = baseNode.Owner as VmModule;

                    // Unlike the tree operations, this call goes straight to the module rather
                    // than through VmModuleExtern, and it receives only the first extra parameter.
                    System.Collections.IList iolist = module.GetFrontIOWithLeafItemsByName(FilterName);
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
        public void ReOperate()
        {
        }
        public void GetOriginalValue()
        {
        }
    }
}
