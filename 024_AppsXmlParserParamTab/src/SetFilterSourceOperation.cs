/*
 * Binds an input IO of a module to a data source given as text: a constant, the external input, or
 * another IO path with an optional index in brackets. Operate resolves the module from the item in
 * Params[0], the input IO from the name in ExtraParams[0] and the source from the text in
 * Params[1]. It then checks constants against the input type and sets RelateIO and RelateIndex.
 * GetOutputInfo parses the source text, GetBindIndex turns the bracket text into an index IO, and
 * CheckValue tests a constant against a type list. Failures show a message box and, for selectors,
 * restore the previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VM.Core;
using VMControls.Interface;
using Dorderix.Xml;
using Apps.Log;
using DirectoryBrowser;
using VM.Controls;
using Apps.Localization;
using Apps.Interface;
using Apps.Data;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 设置过滤器源操作
    /// </summary>
    public class SetFilterSourceOperation : IOperation
    {
        /// <summary>
        /// 执行者
        /// </summary>
        public Setter Executor { set; get; }

        /// <summary>
        /// 局部索引最大长度
        /// </summary>
        private const int filterStrLen = 256;

        public bool Working => _Working;

        private bool IsShellModule = false;

        /// <summary>
        /// 目标对象名称
        /// </summary>
        public string TargetName = "";

        /// <summary>
        /// 改对象共工作状态
        /// </summary>
        private bool _Working = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="TName"></param>
        public SetFilterSourceOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// 参数
        /// [0] 过滤器 或 按钮选择器
        /// [1] 数据字符串
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="ExtraParams"></param>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            try
            {
                if (ExtraParams == null)
                {
                    return;
                }
                // Params must hold at least two entries; a null or shorter array throws, and the
                // exception lands in the catch at the end.
                var item = Params[0] as NameValueItem;
                int ckType = 0;
                var selecter = item as ButtonSelecter;
                if (selecter != null)
                {
                    ckType = selecter.Type;
                }
                // If Params[0] is not a NameValueItem nothing happens.
                if (item == null) return;
                // A null or empty source text clears the binding: GetOutputInfo succeeds with no
                // output, so RelateIO and RelateIndex both become null.
                string filterString = Params[1] as string;
                if (item != null)
                {
                    var rootNode = item.GetTopBaseNode() as BaseNode;
                    // The module is the owner of the item's top base node; without one the call
                    // does nothing.
                    var rootModule = (rootNode as IOwner)?.Owner as VmModule;
                    if (rootModule != null)
                    {
                        if (ExtraParams.Length > 0)
                        {
                            var nodeName = ExtraParams[0];
                            if (!string.IsNullOrEmpty(nodeName))
                            {
                                //算法功能中的最终输出参数
                                var inputFilter = rootModule.GetIO(nodeName);
                                // Inside a sub algorithm the IO may be registered under the name
                                // plus "_" and the sub algorithm's HashCode, passed through
                                // UnDoTranslate, so that name is tried second.
                                if (inputFilter == null && rootNode is SubAlgorithmTabRoot subAlgorithm)
                                {
                                    inputFilter = rootModule.GetIO(
                                        AppLocalizationService.UnDoTranslate(nodeName + "_" + subAlgorithm.HashCode));
                                }
                                // With no input IO under either name, a warning names the missing
                                // node and no binding is changed.
                                if (inputFilter == null)
                                {

                                    string message = AppLocalizationService.GetLang("Lang_IO_Message");
                                    DorderixMessageBox.Show(string.Format("{0}:{1}", message, AppLocalizationService.GetLang(nodeName)), MessageIcons.Warning, false);
                                    return;
                                }

                                VmIO outputFilter = null;//输出的滤波器
                                string BindingIndex = null;
                                bool isBindGlobalVar = false;
                                if (!GetOutputInfo(rootModule, filterString, ref outputFilter, ref BindingIndex, ref isBindGlobalVar))
                                {
                                    // On a parse or lookup failure the selector shows its previous
                                    // value again, so the display matches the unchanged binding.
                                    if (selecter != null) selecter.CurValueA = selecter.OldCurValue;
                                    return;
                                }
                                
                                if (outputFilter != null)
                                {
                                    // The shared external input keeps its Root; any other source
                                    // without a Root is attached to this module.
                                    if (outputFilter == VmSolution.ExternIO)
                                    {

                                    }
                                    else
                                    {
                                        if (outputFilter.Root == null)
                                        {
                                            outputFilter.Root = rootModule;
                                        }
                                    }

                                    // A source with no type name inherits the input's type name.
                                    if (string.IsNullOrEmpty(outputFilter.TypeName))
                                    {
                                        outputFilter.TypeName = inputFilter.TypeName;
                                    }

                                    if (outputFilter is VmConstantIO cio)
                                    {
                                        // A constant must parse as one of the input's types; for
                                        // example "abc" fails for type "int", and then nothing is
                                        // bound.
                                        if (!CheckValue(cio.Name, inputFilter.TypeName))
                                        {
                                            DorderixMessageBox.Show(AppLocalizationService.GetLang("订阅失败"), MessageIcons.Warning, false);
                                            return;
                                        }
                                    }
                                }

                                var relateIndex = GetBindIndex(rootModule, BindingIndex);
                                // Index text that could not be resolved aborts the binding, after
                                // GetBindIndex has already shown its warning.
                                if (!string.IsNullOrEmpty(BindingIndex) && relateIndex == null)
                                {
                                    if (selecter != null) selecter.CurValueA = selecter.OldCurValue;
                                    return;
                                }
                                // Source and index are set together, so an earlier index never
                                // stays with a new source.
                                inputFilter.RelateIO = outputFilter;
                                inputFilter.RelateIndex = relateIndex;

                                // Only names with exactly one underscore refresh a display object.
                                // For "Input_Line1" the object name is "Line", the second part
                                // without its last character, and it is compared with each display
                                // object's translated name. An empty second part makes Substring
                                // throw after the binding is already set.
                                var nodeInfo = nodeName.Split('_');
                                if (nodeInfo.Length == 2)
                                {
                                    var objName = nodeInfo[1].Substring(0, nodeInfo[1].Length - 1);
                                    var paramItem = VmSolution.Instance[rootModule.FullPath + ".[Display]"] as ParamRoot;
                                    var filterObject = paramItem?.GetDisplayList().OfType<Object>().Where(a=> objName == AppLocalizationService.GetLang(a.NameA)).FirstOrDefault();
                                    if (filterObject != null)
                                    {
                                        // The display object is told that the property named by
                                        // the item changed.
                                        filterObject.OnValueChanged(new PropertyEventArgs() { PropertyName = item.NameA });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure inside Operate is logged with its stack trace and shown in an
                // error box; nothing is rethrown to the caller.
                LogHelper.objLog.Error(ex.Message + ex.StackTrace);
                DorderixMessageBox.Show(ex.Message, MessageIcons.Error, false);
            }
        }

        /// <summary>
        /// 校验数据 是否 可以绑定
        /// </summary>
        /// <param name="val"></param>
        /// <param name="paramType">数据类型</param>
        /// <returns>true：可绑定 false：不可绑定</returns>
        public static bool CheckValue(string val,string paramType)
        {
            // 如果为空，则为可订阅状态
            if (string.IsNullOrEmpty(paramType))
            {
                // With no type list, any value may be bound.
                return true;
            }
            //将类型拆分
            var arrType = paramType.Split(';');
            // The list is split on ';' and the types are matched exactly, so "int;float" checks
            // both, but " float" with a leading space falls to default and is skipped. The first
            // type that accepts the value returns true; for example "1.5" fails "int" but passes
            // "float".
            foreach (var itemType in arrType)
            {
                try
                {
                    switch (itemType)
                    {

                        case "string":
                            return true;
                        case "int":
                            int intValue = 0;
                            var boolInt = int.TryParse(val, out intValue);
                            if (boolInt)
                            {
                                return true;
                            }
                            break;
                        case "float":
                            float floatValue = 0;
                            // Float and double parsing use the current culture and reject NaN.
                            if (float.TryParse(val, out floatValue) && !float.IsNaN(floatValue))
                                return true;
                            break;
                        case "double":
                            double doubleValue = 0;
                            if (double.TryParse(val, out doubleValue) && !double.IsNaN(doubleValue))
                                return true;
                            break;
                        default:
                            continue;
                    }
                }
                catch (Exception ec)
                {

                }
            }
            // No listed type accepted the value, or no known type was listed.
            return false;
        }
        /// <summary>
        /// Turns the bracket text into an index IO. Text with a '.' is looked up as a path around
        /// the module, and a plain number such as "3" becomes a constant IO named by that text.
        /// Because "1.5" contains a dot, it is treated as a path, not as a number. Empty text
        /// returns null with no message; any other unresolved text shows a warning and returns
        /// null.
        /// </summary>
        public static VmIO GetBindIndex(VmModule node, string bindingIndex)
        {
            VmIO ioindex = null;
            if (!string.IsNullOrEmpty(bindingIndex))
            {
                if (bindingIndex.Contains('.'))
                {
                    ioindex = VmModuleExtern.GetIoByPathFromAround(node, bindingIndex);
                }
                else if (MathHelper.IsNumber(bindingIndex))
                {
                    ioindex = new VmConstantIO() { Name = bindingIndex };
                }
                if (ioindex == null)
                {
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("订阅失败"), MessageIcons.Warning, false);
                }
            }
            return ioindex;
        }

        /// <summary>
        /// Returns false only when the text is too long or names no IO that can be found; empty
        /// text returns true and leaves all the ref outputs untouched.
        /// </summary>
        public static bool GetOutputInfo(VmModule node, string filterString, ref VmIO outputFilter, ref string BindingIndex, ref bool isBindGlobalVar)
        {
            if (!string.IsNullOrEmpty(filterString))
            {
                // More than 256 characters is refused with an error box.
                if (filterString.Length > filterStrLen)
                {
                    string[] strArr = new string[] { AppLocalizationService.GetLang("Lang_ContentTooLarge"), AppLocalizationService.GetLang("长度上限"), filterStrLen.ToString() };
                    DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_Err"), strArr, MessageIcons.Error);
                    return false;
                }
                var isCon = MathHelper.IsNumber(filterString) || MathHelper.IsConst(filterString);
                // Numbers and constants become a new constant IO named by the text, except
                // "TRIGGER_STRING" and "TRIGGER_STRING[]", which fall through to the later checks.
                if (isCon && filterString != "TRIGGER_STRING" && filterString != ("TRIGGER_STRING[]"))
                {
                    //// 如果是常量设置，就新建一个常量
                    outputFilter = new VmConstantIO() { Name = filterString };

                }
                //外部输入
                else if (filterString.Equals(VmSolution.ExternIO.Name+"[]") || filterString == VmSolution.ExternIO.Name)
                {
                    // The external input matches its name with or without a trailing "[]".
                    outputFilter = VmSolution.ExternIO;
                }
                else
                {

                    int startIndex = filterString.IndexOf('[', 0);
                    // A '[' after the first character splits the text: "Tool1.Out[2]" gives path
                    // "Tool1.Out" and index "2". Every bracket in the tail is removed, and a '['
                    // at position 0 is not treated as an index.
                    if (startIndex > 0)
                    {
                        BindingIndex = filterString.Substring(startIndex);
                        BindingIndex = BindingIndex.Replace("[", "").Replace("]", "");
                        filterString = filterString.Remove(filterString.IndexOf('[', 0));
                    }

                    // The path is first resolved relative to the module and then as a
                    // solution-wide path.
                    outputFilter = VmModuleExtern.GetIoByPathFromAround(node, filterString);
                    if (outputFilter == null)
                    {
                        outputFilter = VmSolution.Instance[filterString] as VmIO;
                    }
                    if (outputFilter == null)
                    {
                        DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_Err"), AppLocalizationService.GetLang("Lang_Subscribe_Nodata"), MessageIcons.Error, true);
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        ///  目标对象 (可以是目标对象的名字或者选择器对象)
        /// </summary>
        public static void SetFilterSource(VmModule node, VmIO inputFilter, string filterString, bool isShellModule = false)
        {
            VmIO outputFilter = null;
            string BindingIndex = null;
            bool isBindGlobalVar = false;
            // Resolves the source text the same way Operate does but sets only RelateIO; index,
            // Root and type name are not touched, and a failed parse leaves the binding as it was.
            if (!GetOutputInfo(node, filterString, ref outputFilter, ref BindingIndex, ref isBindGlobalVar))
            {
                return;
            }
            // 绑定
            inputFilter.RelateIO = outputFilter;
        }

        /// <summary>
        /// 清空字典中该过滤器对应的索引
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="filter"></param>
        private static void ClearDicByFilter(Dictionary<Filter, IndexFilter> dic, Filter filter)
        {
            // The filter's entry is set to null, not removed; a filter that is not a key is
            // ignored.
            if (dic.Keys.Contains(filter))
            {
                dic[filter] = null;
            }
        }

        private static void SetDicByFilter(Dictionary<Filter, IndexFilter> dic, Filter filter, Filter outputFilter, string bindingIndex)
        {
            // Only filters already present as keys are updated; the filter also records the index
            // text in RelativeIndexStringName.
            if (dic.Keys.Contains(filter))
            {
                filter.RelativeIndexStringName = bindingIndex;
                dic[filter] = new IndexFilter(bindingIndex, outputFilter);
            }
        }

        #region IOperation 成员

        /// <summary>
        /// 重新操作
        /// </summary>
        public void ReOperate()
        {
        }

        /// <summary>
        /// 取得原始值
        /// </summary>
        public void GetOriginalValue()
        {
        }
        #endregion
    }
}
