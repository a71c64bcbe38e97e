/*
 * Writes the name of the source bound to a module IO onto the parent name-value node. Operate
 * takes the module from the owner of the top BaseNode. It finds the IO named by the first extra
 * parameter among the inputs, then under the sub-algorithm hash-suffixed name, then among the
 * outputs, and hands it to the static GetOutputSelectedFilter. That method writes the related IO's
 * name when the source is a constant, the subscription info otherwise, and null when there is no
 * related IO.
 */
using System;
using Apps.Interface;
using Apps.Data;

using VM.Core;

using Dorderix.Xml;
using Apps.BaseData;
using Apps.Localization;

namespace Apps.XmlParser.ParamTab
{
    public class GetSelectedFilterOperation: IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetSelectedFilterOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // A null array ends the call; an empty array continues with an empty filter name.
            if (ExtraParams == null)
            {
                return;
            }
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            int type = 0;
            if (node is ButtonSelecter)
            {
                type = (node as ButtonSelecter).Type;
            }

            string FilterName = "";
            if (ExtraParams.Length != 0)
            {
                FilterName = ExtraParams[0];
            }
            if (node != null)
            {
                
                BaseNode baseNode = node.GetTopBaseNode() as BaseNode;
                VmModule module = null;
                // The null-conditional covers a top node that is not an IOwner; beyond that, the
                // owner must be a VmModule for anything to happen.
                if (baseNode!= null && (baseNode as IOwner)?.Owner != null)
                {
                    module = (baseNode as IOwner).Owner as VmModule;

                }
                if(module != null)
                {
                    VmIO vmIO = null;
                    //找到当前模块输入端的matching
                    vmIO = module.Inputs.GetLeafIO(FilterName);
                    SubAlgorithmTabRoot subTabRoot;
                    // The hash-suffixed retry applies only inside a SubAlgorithmTabRoot, and only
                    // after the plain input lookup has failed.
                    if (vmIO == null && (subTabRoot = baseNode as SubAlgorithmTabRoot) != null)
                    {
                        vmIO = module.Inputs.GetLeafIO(AppLocalizationService.UnDoTranslate(FilterName + "_" + subTabRoot.HashCode));//多个子算法的兼容              
                    }
                    if (vmIO == null)
                        vmIO = module.Outputs.GetLeafIO(FilterName);

                    GetOutputSelectedFilter(vmIO, node, TargetName); 
                }
            }

        }
        /// <summary>
        /// Static; returns without writing when either the IO or the item is null, leaving the
        /// property untouched.
        /// </summary>
        public static void GetOutputSelectedFilter(VmIO thisFilter, NameValueItem parentItem,string TargetName)
        {
            if (thisFilter == null || parentItem == null)
                return;         
              string str = null;
              // str stays null when RelateIO is null, so the target property is cleared.
              VmIO tempIO = thisFilter.RelateIO;
              if (tempIO != null)
              {
                  // For a constant source, the constant IO's Name is shown instead of subscription
                  // text.
                  if (tempIO is VmConstantIO)//常量标识
                  {
                      str = tempIO.Name; 
                  }
                  else
                  {
                      str = thisFilter.SubscriptionInfo;
                  }
              }
              try
              {
                  parentItem.SetPropertyValueByNameNotrigger(TargetName + "A", str);
              }
              catch (Exception ex)
              {
                  throw new Exception(ex.Message);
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
