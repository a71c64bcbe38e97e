/*
 * Shows which source a module IO is subscribed to by writing that IO's subscription text to the
 * parent name-value node. The first extra parameter names the IO. The IO is looked up by leaf name
 * among the inputs of the module that owns the algorithm tab, then under a sub-algorithm name with
 * a hash suffix, then among the outputs. A hosting button selector is made editable before the
 * text is read.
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
    public class GetSelectedCombinationOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }
        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public GetSelectedCombinationOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            int IOType = 0; 
            // A non-button node keeps type 0.
            if(node is ButtonSelecter)
            {
                IOType = (node as ButtonSelecter).Type;
            }
            //设定向导需额外参数提供点击拓展对象
            string FilterName = "";
            // With no extra parameters the operation does nothing.
            if (ExtraParams.Length != 0)
            {
                FilterName = ExtraParams[0];
                if(node != null)
                {
                    VmModule vmModule = null;
                    object obj = node.GetTopBaseNode();
                    if (obj is AlgorithmTabRoot)
                    {
                        AlgorithmTabRoot rootTree = obj as AlgorithmTabRoot;
                        
                        // Only AlgorithmTabRoot tops yield a module; any other top leaves vmModule
                        // null, and nothing is written.
                        vmModule = rootTree.Owner as VmModule;
                    }

                    if (vmModule != null)
                    {
                        try
                        {
                            VmIO vmIO = null;
                            // vmIO is resolved from the inputs, then the outputs, whatever the
                            // selector's Type (0 with a button, 1 without), as GetSelectedFilterOperation does.
                            //找到当前模块输入端的matching
                            vmIO = vmModule.GetInputIOWithLeafByName(FilterName);
                            SubAlgorithmTabRoot subTabRoot;
                            // Sub-algorithm tabs may register inputs under a name with a hash
                            // suffix: FilterName "Image" in a tab with HashCode 3 is retried as
                            // UnDoTranslate("Image_3").
                            if (vmIO == null && (subTabRoot = obj as SubAlgorithmTabRoot) != null)
                            {
                                vmIO = vmModule.GetInputIOWithLeafByName(AppLocalizationService.UnDoTranslate(FilterName + "_" + subTabRoot.HashCode));//多个子算法的兼容              
                            }
                            if (vmIO == null)
                                vmIO = vmModule.GetOutputIOWithLeafByName(FilterName);

                            ButtonSelecter button = node as ButtonSelecter;
                            if (button != null)
                            {
                                button.ReadOnlyA = false;
                            }

                            // A stored SubscriptionInfo is used as is and leaves the button
                            // editable. Only when it is empty does the code fall back to
                            // GetSubscriptionInfo, and a non-empty result from that call makes the
                            // button read-only.
                            string subInfo = vmIO.SubscriptionInfo;
                            if (string.IsNullOrEmpty(subInfo))
                            {
                                subInfo = vmIO.GetSubscriptionInfo();
                                if(!string.IsNullOrEmpty(subInfo) && button != null)
                                {
                                    button.ReadOnlyA = true;
                                }
                            }
                            node.SetPropertyValueByNameNotrigger(TargetName + "A", subInfo);
                        }
                        catch (Exception ex)
                        {
                            // Any failure during the lookup or the write is rethrown as a plain
                            // Exception with the original message.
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
