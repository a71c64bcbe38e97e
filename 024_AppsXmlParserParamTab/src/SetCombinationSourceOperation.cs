/*
 * Binds a module IO to a source chosen by the user, or clears that binding. Params carries the
 * selector node first and the chosen source path second, and the first extra parameter names the
 * IO to bind. The IO is found by name on the module that owns the top AlgorithmTabRoot or
 * ParamRoot, with a sub-algorithm hash-suffix fallback. The source is resolved from the path
 * around the module, and an optional "[index]" suffix is split off and turned into a RelateIndex
 * by SetFilterSourceOperation.GetBindIndex. Both values are stored on the IO, and failures to find
 * the source or the IO are reported in an error message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apps.Interface;
using Dorderix.Xml;

using Apps.Localization;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
    public class SetCombinationSourceOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;

        public SetCombinationSourceOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {

            // The node comes from Params[0] rather than from the executor; Params[1] is read later
            // as the selection.
            NameValueItem node = Params[0] as NameValueItem;

            string FilterName = ExtraParams[0];
            int IOType = 0;

            // A button selector is made editable before any lookup, so it stays editable whether
            // or not the binding succeeds.
            ButtonSelecter buttonSelecter = node as ButtonSelecter;
            if (buttonSelecter != null)
            {
                buttonSelecter.ReadOnlyA = false;
                IOType = buttonSelecter.Type;
            }
            if (node != null)
            {
                object obj = node.GetTopBaseNode();

                IOwner ownerRoot = null;
                if (obj is AlgorithmTabRoot)
                {
                    ownerRoot = node.GetTopBaseNode() as AlgorithmTabRoot;
                }
                else if (obj is ParamRoot)
                {
                    ownerRoot = obj as ParamRoot;
                }

                if (ownerRoot != null && ownerRoot.Owner != null)
                {
                    VmModule module = ownerRoot.Owner as VmModule;

                    string currSelectFilter = Params[1] as string;
                    string indexInfo = null;
                    int currSelectIndx = -1;

                    //vmIO为拥有订阅信息的io，当前来说就是这个模块的输出IO
                    VmIO vmIO = module.GetIO(FilterName);
                    SubAlgorithmTabRoot subTabRoot;
                    if (vmIO == null && (subTabRoot = obj as SubAlgorithmTabRoot) != null)
                    {
                        vmIO = module.GetIO(AppLocalizationService.UnDoTranslate(FilterName + "_" + subTabRoot.HashCode));//多个子算法的兼容
                    }
                    if (!String.IsNullOrEmpty(currSelectFilter))
                    {
                        // A path with an index suffix is split at the first '[': "Mod.Out[2]"
                        // gives indexInfo "2" and path "Mod.Out". A '[' at position 0 is not
                        // treated as a suffix.
                        int i = currSelectFilter.IndexOf('[', 0);
                        if (i > 0)
                        {
                            indexInfo = currSelectFilter.Substring(i);
                            indexInfo = indexInfo.Replace("[", "").Replace("]", "");
                            currSelectFilter = currSelectFilter.Remove(currSelectFilter.IndexOf('[', 0));
                        }

                        // When the source path cannot be resolved, an error box is shown and the
                        // IO keeps its previous binding.
                        VmIO vmIOSub = VmModuleExtern.GetIoByPathFromAround(module, currSelectFilter);
                        if (vmIOSub == null)
                        {
                            VM.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("订阅失败"), VM.Controls.MessageIcons.Error, false);
                            return;
                        }

                        if (vmIO != null)
                        {
                            var relateIndex = SetFilterSourceOperation.GetBindIndex(module, indexInfo);
                            // If an index was given but GetBindIndex cannot resolve it, the method
                            // returns silently before touching RelateIO.
                            if (!string.IsNullOrEmpty(indexInfo) && relateIndex == null)
                                return;
                            // RelateIO and RelateIndex are set together; without an index suffix,
                            // indexInfo is null and RelateIndex gets whatever GetBindIndex returns
                            // for null.
                            vmIO.RelateIO = vmIOSub;
                            vmIO.RelateIndex = relateIndex;
                        }
                    }
                    //清空
                    if (string.IsNullOrEmpty(currSelectFilter) && vmIO != null)
                    {
                        vmIO.RelateIO = null;
                    }

                    // This check runs after any binding step, so the missing-IO message also
                    // appears when the source path was resolved.
                    if (vmIO == null)
                    {
                        VM.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("模块输入无法找到"), VM.Controls.MessageIcons.Error, false);
                    }
                }
            }

        }
        #region IOperation 成员

        /// <summary>
        /// Walks a combination recursively and sets the dictionary value to null for each Filter
        /// that is already a key; entries that are not Filters are treated as nested Combinations.
        /// </summary>
        private void ClearDicByCombination(Dictionary<Filter, IndexFilter> dic, Combination inputCombination)
        {
            if (inputCombination.Filters != null)
            {
                for (int i = 0; i < inputCombination.Filters.Count; i++)
                {
                    if (inputCombination.Filters[i] is Filter)
                    {
                        // Only keys already present are changed; the dictionary never gains
                        // entries here.
                        if (dic.Keys.Contains(inputCombination.Filters[i]))
                        {
                            dic[inputCombination.Filters[i] as Filter] = null;
                        }
                    }
                    else
                    {
                        ClearDicByCombination(dic, inputCombination.Filters[i] as Combination);
                    }
                }
            }
        }

        private void SetDicByCombination(
           Dictionary<Filter, IndexFilter> dic,
           Combination inputCombination, Combination outputCombination, string bindingIndex = null)
        {
        }
        public void ReOperate()
        {
        }
        public void GetOriginalValue()
        {
        }
        #endregion
    }
}
