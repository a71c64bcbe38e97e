/*
 * Binds a module's result IO to a chosen source and keeps the module's text display in step.
 * Operate expects Params[0] to be the edited item and Params[1] the chosen filter text;
 * ExtraParams holds the IO name and its type name. It re-adds or creates the named output and
 * resolves the choice through GetOutputInfo into a related IO and an optional index. It then
 * checks constants with CheckValue, resolves the index through GetBindIndex, and stores the
 * relation, index and value on the tab's IO. Finally it maps the matching "Show Text" feature to
 * the IO name, or to "NULL" when the choice is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apps.Interface;
using Apps.XmlParser;
using VM.Core;
using VM.Controls;
using VM.PlatformSDKCS;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class SetResultIOToModuleOperation : IOperation
    {
        /// <summary>
        /// This is the longest filter text GetOutputInfo accepts. Longer text shows an error that
        /// states this limit.
        /// </summary>
        private const int filterStrLen = 256;
        public Setter Executor
        {
            get;
            set;
        }

        /// <summary>
        /// Working has no setter and is never assigned here, so it reads false.
        /// </summary>
        public bool Working
        {
            get;
        }

        public void ReOperate()
        {
           
        }

        public void GetOriginalValue()
        {
           
        }

        public string TargetName = "";
        public SetResultIOToModuleOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// Checks that val parses as one of the ';'-separated type names in paramType, trying them
        /// in order. An empty type list accepts anything, "string" accepts anything, and unknown
        /// names are skipped. For example, "1.5" against "int;float" fails int and then passes
        /// float. A NaN result is rejected for both float and double.
        /// </summary>
        private bool CheckValue(string val, string paramType)
        {
            try
            {
                if (string.IsNullOrEmpty(paramType))
                {
                    return true;
                }
                string[] arr = paramType.Split(';');
                foreach (string item in arr)
                {
                    switch (item)
                    {
                        case "string":
                            return true;
                        case "int":
                            int result;
                            bool t1 = Int32.TryParse(val, out result);
                            if (t1)
                            {
                                return true;
                            }
                            break;
                        case "float":
                            float result2;
                            bool t2 = float.TryParse(val, out result2) && !float.IsNaN(result2);
                            if (t2)
                            {
                                return true;
                            }
                            break;
                        case "double":
                            double result3;
                            bool t3 = double.TryParse(val, out result3)&& !double.IsNaN(result3);
                            if (t3)
                            {
                                return true;
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Resolves an index text. Dotted text is looked up as an IO path around the module, and a
        /// number becomes a constant IO with that name; anything else yields null. Non-empty text
        /// that resolves to nothing shows a warning. Empty text returns null with no message, which
        /// Operate treats as having no index.
        /// </summary>
        public static VmIO GetBindIndex(VmModule node, string bindingIndex)
        {
            VmIO bindIO = null;
            if (!string.IsNullOrEmpty(bindingIndex))
            {//序号非空
                if (bindingIndex.Contains('.'))
                {//绑定序号
                    bindIO = VmModuleExtern.GetIoByPathFromAround(node, bindingIndex);
                }
                else if (MathHelper.IsNumber(bindingIndex))
                {//绑定常量
                    bindIO = new VmConstantIO() { Name = bindingIndex };
                }
                if (bindIO == null)
                {
                    DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("订阅失败"), VM.Controls.MessageIcons.Warning, false);
                }
            }
            return bindIO;
        }

        /// <summary>
        /// 得到系统结果
        /// </summary>
        public static bool GetOutputInfo(VmModule node, string filterString, ref VmIO outputFilter,ref string BindingIndex,ref bool isBindGlobalVar, bool isShellModule = false)
        {
            // An empty filter string succeeds and leaves outputFilter as it was passed in. Operate
            // passes null here, so the relation is cleared.
            if (!string.IsNullOrEmpty(filterString))
            {
                if (filterString.Length > filterStrLen)
                {
                    string[] tips = new[] 
                    {
                        Localization.AppLocalizationService.GetLang("Lang_ContentTooLarge"),
                        Localization.AppLocalizationService.GetLang("长度上限"),filterStrLen.ToString()
                    };
                    DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("Lang_Err"),tips, VM.Controls.MessageIcons.Error);
                    return false;
                }
                // This uses the same classification as the module-parameter binding. Numbers and
                // constants become a VmConstantIO named by the text, except for the two
                // TRIGGER_STRING names.
                bool IsConstNumber = (MathHelper.IsNumber(filterString) || MathHelper.IsConst(filterString)) && filterString != "TRIGGER_STRING" && filterString != "TRIGGER_STRING[]";
                if (IsConstNumber)
                {
                    outputFilter = new VmConstantIO() { Name = filterString};
                }
                else if (filterString.Equals(VmSolution.ExternIO.Name + "[]") || filterString == VmSolution.ExternIO.Name)
                {
                    // The external IO is matched with or without a trailing "[]", and the shared
                    // instance is returned.
                    outputFilter = VmSolution.ExternIO;
                }
                else
                {
                    // A bracketed suffix moves into BindingIndex. For example, "Mod.Out[Cnt.Idx]"
                    // leaves filterString as "Mod.Out" and BindingIndex as "Cnt.Idx".
                    int start = filterString.IndexOf('[', 0);
                    if (start > 0)
                    {
                        BindingIndex = filterString.Substring(start);
                        BindingIndex = BindingIndex.Replace("[", "").Replace("]", "");
                        filterString = filterString.Remove(filterString.IndexOf('[', 0));
                    }
                    // The IO is resolved relative to the module first and then as a solution-wide
                    // path. If neither lookup finds it, an error is shown and false is returned.
                    outputFilter = VmModuleExtern.GetIoByPathFromAround(node, filterString);
                    if (outputFilter == null)
                    {
                        outputFilter = VmSolution.Instance[filterString] as VmIO; //给码流用的
                    }
                    if (outputFilter == null)
                    {
                        DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("Lang_Err") ,Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"), VM.Controls.MessageIcons.Error, true);
                        return false;
                    }
                }
            }
            return true;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            // Params must hold the item and the filter text. A Params[1] that is not a string acts
            // as an empty choice.
            if (ExtraParams == null || Params == null || Params.Length < 2)
                return;
            NameValueItem parentItem = Params[0] as NameValueItem;
            if (parentItem == null)
                return;
            int type = 0;
            ButtonSelecter thisParent = parentItem as ButtonSelecter;
            if (thisParent != null)
            {
                type = thisParent.Type;
            }
            string curFilterName = Params[1] as string;
            if (parentItem != null)
            {
                BaseNode tab = parentItem.GetTopBaseNode() as BaseNode;
                VmModule node;
                if ((tab as IOwner)?.Owner is VmModule)
                {
                    node = (tab as IOwner)?.Owner as VmModule;
                    // ExtraParams[0] is the result IO's name, and ExtraParams[1] is the type given
                    // to a newly created IO.
                    if (ExtraParams.Length > 1)
                    {
                        string oldIOname = ExtraParams[0];
                        string newIOType = ExtraParams[1];
                        if (!string.IsNullOrEmpty(oldIOname))
                        {
                            // An existing output is removed so that it is added back only when a
                            // source is chosen; with an empty choice it stays out of Outputs. If
                            // no IO exists yet, a hidden DynamicVmIO with the given type is
                            // created in its place.
                            VmIO oldIO = node.GetIO(oldIOname);
                            if (oldIO != null)
                            {
                                node.Outputs.Remove(oldIO);
                                oldIO.IsResultShow = true;
                            }
                            else
                            {
                                oldIO = new DynamicVmIO()
                                {
                                    Name = oldIOname,
                                    Root = node,
                                    Parent = node,
                                    TypeName = newIOType,
                                    IsResultShow = true,
                                    Visible = false,
                                    VisibleInResultTree = false,
                                    CustomVisibleA = false
                                };
                            }
                            if (!string.IsNullOrWhiteSpace(curFilterName))
                            {
                                node.Outputs.Add(oldIO);
                            }
                        }
                        if (!string.IsNullOrEmpty(oldIOname))
                        {
                            // The IO is looked up again after the Outputs update. On a
                            // sub-algorithm tab, the untranslated name with the tab's hash added
                            // is also tried, the same way as in the display-filter lookup.
                            VmIO tabIO = node.GetIO(oldIOname);
                            SubAlgorithmTabRoot subRoot;
                            if (tabIO == null && (subRoot = tab as SubAlgorithmTabRoot) != null)
                            {
                                tabIO = node.GetIO(Localization.AppLocalizationService.UnDoTranslate(oldIOname + "_" + subRoot.HashCode));
                            }
                            VmIO tabRelateIO = null;
                            string newIOIndex = null;
                            bool isBindGlobalVar = false;//是否绑定全局变量
                            bool isShellModule = false;
                            // If the choice is rejected, the selecter's value is restored from
                            // OldCurValue and nothing further is changed.
                            if (!GetOutputInfo(node, curFilterName, ref tabRelateIO, ref newIOIndex,ref isBindGlobalVar, isShellModule))
                            {
                                if (thisParent != null)
                                    thisParent.CurValueA = thisParent.OldCurValue;
                                return;
                            }
                            if (tabRelateIO != null)
                            {
                                if(tabRelateIO == VmSolution.ExternIO)
                                {
                                }
                                else if(tabRelateIO.Root == null)
                                {
                                    // A related IO that has no root gets this module as its root.
                                    // The external IO is left as it is.
                                    tabRelateIO.Root = node; //恢复
                                }

                                // A source with no type takes the type of the tab's IO, so
                                // constants are checked against that type.
                                if (string.IsNullOrEmpty(tabRelateIO.TypeName))
                                {
                                    tabRelateIO.TypeName = tabIO.TypeName;
                                }
                                if (tabRelateIO is VmConstantIO)
                                {
                                    // For example, the constant "abc" against an int IO fails to
                                    // parse, shows a warning, and leaves the tab IO's relation
                                    // unchanged.
                                    if (!CheckValue((tabRelateIO as VmConstantIO).Name, tabIO.TypeName))
                                    {
                                        DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("订阅失败"),VM.Controls.MessageIcons.Warning, false);
                                        return;
                                    }
                                }
                            }
                            //在IO上绑定需要设定值
                            if (tabIO != null)
                            {
                                // A constant source supplies its own value. Otherwise the IO's
                                // current value is kept and written back after the relation
                                // changes.
                                System.Collections.IEnumerable tempValue = null;
                                if (tabRelateIO is VmConstantIO)
                                {
                                    tempValue = (tabRelateIO as VmConstantIO).Value;
                                }
                                else
                                {
                                    tempValue = tabIO.Value;

                                }
                                var relateIndex = GetBindIndex(node, newIOIndex);
                                // If an index was given but cannot be resolved, the old selecter
                                // value is restored and the method stops before the relation is
                                // set.
                                if (!string.IsNullOrEmpty(newIOIndex) && relateIndex == null)
                                {
                                    if (thisParent != null) thisParent.CurValueA = thisParent.OldCurValue;
                                    return;
                                }
                                tabIO.RelateIO = tabRelateIO;
                                tabIO.RelateIndex = relateIndex;
                                tabIO.Value = tempValue;
                            }
                        }
                        // The display step runs whenever the module is found, even when no IO name
                        // was given. The "Show Text" feature named like the item is mapped to the
                        // IO name, or to "NULL" on an empty choice, and InitVmIOs is then called
                        // on that object.
                        var paramRoot = VmSolution.Instance[node.FullPath + ".[Display]"] as ParamRoot;
                        var o = paramRoot?.GetDisplayList().OfType<Object>().Where(a => a.Name == "Show Text").FirstOrDefault();
                        Feature displayParam = o?.Features.Where(a => a.Name == parentItem.Name).FirstOrDefault() as Feature;
                        if (displayParam != null)
                        {
                            if (!string.IsNullOrWhiteSpace(curFilterName))
                            {                               
                                displayParam.SetMapping(oldIOname);
                            }
                            else
                            {
                                displayParam.SetMapping("NULL");
                            }
                        }
                        o?.InitVmIOs();
                    }
                }
                
            }
        }
    }
}
