/*
 * Builds a filtered front IO tree around a single IO of the module that owns the current algorithm
 * tab. The first extra parameter names that IO, which is searched as a leaf among the module's
 * inputs and then its outputs. The found IO, not the module, is passed to GetFrontFilterTree with
 * siblings included. The resulting list is written to TargetName plus "A" on the parent name-value
 * node.
 */
using System;
using System.Collections.Generic;
using Apps.BaseData;
using Apps.Data;
using Apps.Interface;
using Apps.Localization;
using Dorderix.Xml;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class GetFrontVmIOTreeOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetFrontVmIOTreeOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem node = Executor.GetParentNode<NameValueItem>();

            if (node != null && !string.IsNullOrEmpty(TargetName))
            {
                object baseNode = node.GetTopBaseNode();
                IOwner ownerRoot = null;
                // Only AlgorithmTabRoot tops are handled; other roots leave ownerRoot null, and
                // nothing is written.
                if (baseNode is AlgorithmTabRoot)//算法
                {
                    ownerRoot = node.GetTopBaseNode() as AlgorithmTabRoot;
                }
                if (ownerRoot != null && ownerRoot.Owner != null)
                {
                    VmModule module = ownerRoot.Owner as VmModule;
                    // Inputs are searched first, so a name present in both inputs and outputs
                    // resolves to the input.
                    VmIO vmIO = module.Inputs.GetLeafIO(ExtraParams[0]);
                    if (vmIO == null)
                        vmIO = module.Outputs.GetLeafIO(ExtraParams[0]);
                    bool includeSiblings = true;
                    // This overload takes the IO instead of a filter array; its remaining flags
                    // match the calls in GetFrontFilterTreeOperation.
                    System.Collections.IList iolist = VmModuleExtern.GetFrontFilterTree(vmIO, p => true, "Output", false, false, includeSiblings, true, "", true);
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
