/*
 * Fills the parent name-value node with a filtered tree of outputs relative to a module, for two
 * kinds of tree roots. When the top node is an AlgorithmTabRoot, its Owner module is used. When
 * the top node is a DynamicIOContainer of DynamicIO, its DataSource module is used instead and the
 * method returns right after writing. Both paths call VmModuleExtern.GetFrontFilterTree with the
 * same flags, pass the extra parameters as the filter list, include siblings, and store the list
 * under TargetName plus "A" without triggers.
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
using log4net;

namespace Apps.XmlParser.ParamTab
{
    public class GetFrontFilterTreeOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetFrontFilterTreeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem node = Executor.GetParentNode<NameValueItem>();

            // Both the parent node and a non-empty TargetName are required; if either is missing,
            // the property stays unchanged.
            if(node != null && !string.IsNullOrEmpty(TargetName))
            {
                object baseNode = node.GetTopBaseNode(); 
                IOwner ownerRoot = null;
                if(baseNode is AlgorithmTabRoot)//算法
                {
                    ownerRoot = node.GetTopBaseNode() as AlgorithmTabRoot; 
                }
                else 
                {
                    // A top node that is neither an AlgorithmTabRoot nor a DynamicIOContainer
                    // leaves ownerRoot null, and the method ends without writing.
                    DynamicIOContainer<DynamicIO> propModuleList = baseNode as DynamicIOContainer<DynamicIO>;
                    if (propModuleList != null)
                    {
                        VmModule pm = propModuleList.DataSource;
                        bool includeSiblings = true;
                        // The flags here match the algorithm branch below, so dynamic IO trees and
                        // algorithm trees list the same kind of candidates.
                        System.Collections.IList iolist = VmModuleExtern.GetFrontFilterTree(pm, p => true, "Output", 
                            ExtraParams, false, false, includeSiblings, true, "", true);//兼容动态IO 20170505
                        try
                        {
                            node.SetPropertyValueByNameNotrigger(TargetName + "A", iolist);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message);
                        }
                        return;//扩展IO的不需要算法判断
                    }
                }
                // Reached only for AlgorithmTabRoot tops, because the dynamic IO branch has
                // already returned.
                if (ownerRoot != null && ownerRoot.Owner != null)
                {
                    VmModule module = ownerRoot.Owner as VmModule;
                    bool includeSiblings = true;
                    System.Collections.IList iolist = VmModuleExtern.GetFrontFilterTree(module, p => true, "Output", ExtraParams, false, false, includeSiblings, true, "", true);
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
