/*
 * Fills a parameter item with a filter tree built by VmModuleExtern.GetFrontFilterTree. Operate
 * goes from the executing setter up to its parent NameValueItem and then to that item's top node.
 * It takes the VmModule that owns the node, builds an "Output" tree with a predicate that accepts
 * everything, and writes the tree, without triggering, into the property TargetName + "A".
 * _Working is never set to true, and ReOperate and GetOriginalValue do nothing.
 */
using System;
using Apps.XmlParser;
using Dorderix.Xml;
using VM.Core;
using Apps.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class GetFrontAndSelfFilterWithoutTSTreeOperation : IOperation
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

        public GetFrontAndSelfFilterWithoutTSTreeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // At least one extra parameter is required. The extra parameters are passed unchanged
            // to the tree builder.
            if (ExtraParams == null || ExtraParams.Length < 1)
                return;
            NameValueItem parentItem = Executor.GetParentNode<NameValueItem>();
            if (parentItem != null)
            {

                BaseNode tab = parentItem.GetTopBaseNode() as BaseNode;
              
                if (tab != null && ((IOwner)tab).Owner != null)
                {
                    VmModule node = ((IOwner)tab).Owner as VmModule;

                    var tree = VmModuleExtern.GetFrontFilterTree(node, p =>true , "Output", ExtraParams, true, true, false, false, "", false);                 
                    try
                    {
                      parentItem.SetPropertyValueByNameNotrigger(TargetName + "A", tree);
                    }
                    catch(Exception e)
                    {
                        // A failure while storing the tree is rethrown as a new Exception that
                        // keeps only the message.
                        throw new Exception(e.Message);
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
