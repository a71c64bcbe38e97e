/*
 * Builds a filtered tree of output IOs for the module that owns the current parameter tree and
 * stores it as a list on the parent name-value node. Operate requires at least one extra parameter
 * and forwards all of them as the filter list to VmModuleExtern.GetFrontFilterTree, together with
 * the "Output" category and a fixed set of flags. The result is written to TargetName plus "A"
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
    public class GetFrontAndSelfFilterTreeOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetFrontAndSelfFilterTreeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // Null or empty extra parameters mean no filter is configured, so the target property
            // keeps its previous value.
            if (ExtraParams == null || ExtraParams.Length < 1)
            {
                return;
            }
            NameValueItem node = Executor.GetParentNode<NameValueItem>();

	        
            //增加获取数据列表的操作	
            if(node != null)
            {
                BaseNode baseNode = node.GetTopBaseNode() as BaseNode;
                if(baseNode != null && (baseNode as IOwner).Owner != null)
                {
                    VmModule module = (baseNode as IOwner).Owner as VmModule;
                    // The predicate accepts every IO. The flags differ from
                    // GetFrontInsideSelfFilterTreeOperation only in the fourth boolean, which is
                    // false here and true there.
                    System.Collections.IList iolist = VmModuleExtern.GetFrontFilterTree(module, p => true, "Output", ExtraParams, true, true, false, false, "", true);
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
