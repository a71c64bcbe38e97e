/*
 * Builds the filtered front IO tree of the module that owns the current parameter tree and stores
 * it on the parent name-value node under TargetName plus "A". The flags differ from
 * GetFrontAndSelfFilterTreeOperation only in the fourth boolean. At least one extra parameter is
 * required, and all of them are passed as the filter list.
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
    public class GetFrontInsideSelfFilterTreeOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetFrontInsideSelfFilterTreeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // Without filter entries the target property keeps its previous value.
            if (ExtraParams == null || ExtraParams.Length < 1)
            {
                return;
            }
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            if (node != null)
            {
                BaseNode baseNode = node.GetTopBaseNode() as BaseNode;
                // The top node must be a BaseNode whose owner is set; otherwise nothing is
                // written.
                if (baseNode != null && (baseNode as IOwner).Owner != null)
                {
                    VmModule module = (baseNode as IOwner).Owner as VmModule;
                    // Every IO passes the predicate; the category is "Output".
                    System.Collections.IList iolist = VmModuleExtern.GetFrontFilterTree(module, p => true, "Output", 
                        ExtraParams, true, true, false, true, "", true);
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
