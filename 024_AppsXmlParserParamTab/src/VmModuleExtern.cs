/*
 * Extension methods over the VM module model that build option trees for parameter pickers,
 * resolve modules and IOs from "ID Name.Param" text, read image values from IO children, create
 * dynamic IOs and bind outputs to global variables through the SDK. Most tree builders share one
 * path: collect candidate modules (upstream via GetFrontParamItems, the children of a set, or the
 * module itself), let each module's Get...Node build one Holder rooted at that module with
 * branches from the Build...TreePath stack walks, then sort by DisplayNameA and optionally put a
 * "null" holder first. Shared state lives in VmSolution.Instance, the SDK managers and the
 * solution module with ID 13000.
 */
using Apps.BaseData;
using Apps.Data;
using Apps.ErrorCode;
using Apps.Localization;
using Apps.Log;
using Apps.UIHelper.Extern;
using Dorderix.Xml;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using VM.Core;
using VM.PlatformSDKCS;
using static VM.PlatformSDKCS.QualavexSdkDefine;
using VMControls.BaseInterface;
using VMControls.Interface;
using QUALAVEX_SUBSCRIBE_MODU_PARAM_INFO = VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_SUBSCRIBE_MODU_PARAM_INFO;
using Dorderix.Util;

namespace Apps.XmlParser.ParamTab
{
    public static class VmModuleExtern
    {
        #region IVmModule分类扩展获取树

        /// <summary>
        /// Name of the parameter node under which a module set keeps its group parameters;
        /// GetParamsNode and GetRunParamTreeNode find it with FindBaseNodeByName and read its
        /// children through IChildren. It is a public mutable static, so assigning it changes every
        /// later lookup.
        /// </summary>
        public static string GroupParamsName = "Tab_Run Params";

        /// <summary>
        /// Tab names that GetParamsDataEditSources visits, in this order, when collecting editable
        /// parameters. Each name is matched exactly against the module's tabs and a name with no
        /// tab is skipped. Both the Chinese-named and the English-named entries are listed, and a
        /// tab matching either is visited.
        /// </summary>
        static readonly string[] StrParamNames = new string[]
        {
            "基本参数","运行参数","结果显示",
            "Tab_Basic Params", "Tab_Run Params", "ResultShow"
        };

        /// <summary>
        /// Key into module.Params whose text GetDynamicIOParamsByTypeEx parses as a semicolon list
        /// of "name,type" pairs.
        /// </summary>
        static readonly string DynamicParamsKey = "DynamicParams";
        /// <summary>
        /// Creates the AlgorithmTabRoot on first use and caches it in param.Data, so repeated calls
        /// share one tree. The ModuleParam itself is cast to IParamsConfig for the constructor. If
        /// Data already holds an object of another type it is not replaced, and the as-cast then
        /// returns null.
        /// </summary>
        public static AlgorithmTabRoot GetParamRoot(this ModuleParam param)
        {
            if (param.Data == null)
            {
                param.Data = new AlgorithmTabRoot((IParamsConfig)param);
            }
            return param.Data as AlgorithmTabRoot;
        }


        /// <summary>
        /// 获得当前目标参数可映射的模块列表
        /// </summary>
        /// <param name="vmIO"></param>
        /// <param name="allInputDiagramItem"></param>
        public static void GetFrontOutputItems(this VmIO vmIO, IList allInputDiagramItem)
        {
            // Inputs and outputs are offered different sources. For an input of its owning module,
            // the choices are every module upstream of that module plus the module's parent; for
            // any other IO (an output), the choices are the owning module's children, with the
            // module treated as an IVmModuleSet.
            if (vmIO.Root.Inputs.Contains(vmIO))
            {
                DeGetFrontOutputItems(vmIO, allInputDiagramItem);
                if (vmIO.Root.Parent != null)
                {
                    allInputDiagramItem.Add(vmIO.Root.Parent);
                }
            }
            else
            {
                foreach (var child in (vmIO.Root as IVmModuleSet).Children)
                {
                    allInputDiagramItem.Add(child);
                }
            }
        }

        /// <summary>
        /// Walks the predecessors of the IO's owning module. Each module not yet in the list is
        /// added and then expanded through the VmModule overload, depth first. The Contains check
        /// means a module reached by two paths is listed and expanded once, which also stops a loop
        /// in the module graph from recursing without end.
        /// </summary>
        public static void DeGetFrontOutputItems(this VmIO vmIO, IList allInputDiagramItem)
        {
            IList items = vmIO.Root.GetPreModules();
            foreach (VmModule item in items)
            {
                if (!allInputDiagramItem.Contains(item))
                {
                    allInputDiagramItem.Add(item);
                }
                else
                    continue;
                item.DeGetFrontOutputItems(allInputDiagramItem);
            }
        }
        //高级调试/脚本中使用从前模块搜索         
        public static List<VmModule> GetFrontParamItems(this VmIO vmIO)
        {
            // Typed wrapper over GetFrontOutputItems; the IList overload appends to a collection
            // the caller already owns.
            var itemResult = new List<VmModule>();
            vmIO.GetFrontOutputItems(itemResult);
            return itemResult;
        }

        /// <summary>
        /// The modules upstream of vmModule, depth first and each once, as for one of its inputs.
        /// </summary>
        public static void DeGetFrontOutputItems(this VmModule vmModule, IList allInputDiagramItem)
        {
            foreach (VmModule item in vmModule.GetPreModules())
            {
                // Example: for A → B → C and a call on C, GetPreModules yields B, which is added
                // and expanded to add A. If C also had A as a direct predecessor, A would already
                // be listed and would be skipped without a second expansion.
                if (!allInputDiagramItem.Contains(item))
                {
                    allInputDiagramItem.Add(item);
                    item.DeGetFrontOutputItems(allInputDiagramItem);
                }
            }
        }

        /// <summary>
        /// What an input of vmModule may map to: the modules upstream of it, then its parent.
        /// </summary>
        public static List<VmModule> GetFrontParamItems(this VmModule vmModule)
        {
            var itemResult = new List<VmModule>();
            vmModule.DeGetFrontOutputItems(itemResult);
            // The parent goes last, after all upstream modules. A module without a parent yields
            // only upstream modules, and one with neither predecessors nor parent yields an empty
            // list.
            if (vmModule.Parent != null)
            {
                itemResult.Add(vmModule.Parent);
            }
            return itemResult;
        }
        /// <summary>
        /// 获取可使用的前置图像源和信息IO
        /// </summary>
        /// <param name="vmIO"></param>        
        /// <returns></returns>
        public static IList GetFrontFilterTree(this VmIO vmIO,
            Func<VmModule, bool> predicate, string CategoryName, bool IsIncludeSelf = false,
            bool IsIncludeInside = false, bool IsNeedNull = true, bool IsGlobalVar = true, string SearchFilter = "", bool IsNeedTs = true)
        {
            // Candidates are the upstream modules and parent of the IO's owner, filtered by the
            // caller's predicate. The IO's own TypeName becomes the single accepted value type for
            // every later test.
            var moduleInfos = vmIO.GetFrontParamItems().Where(predicate).ToList();
            var holderList = new List<Holder>();
            var ValueType = new string[] { vmIO.TypeName };

            // Only an input whose TypeName is exactly "string" gets the holder wrapping
            // VmSolution.ExternIO. It is added before the module holders and is then sorted
            // together with them by display name.
            if (!vmIO.IsOutput)
            {
                if (ValueType.Contains("string"))
                {
                    var ExternHolder = new Holder() { DisplayNameA = "外部通讯" };
                    ExternHolder.EnumEntrysA.Add(VmSolution.ExternIO);
                    holderList.Add(ExternHolder);
                }
            }

            foreach (var module in moduleInfos)
            {
                // Each module adds at most one holder, built by GetOutputTreeNode with vmIO.Root
                // as target. Because of that target, the parent module contributes its inputs
                // while upstream modules contribute their outputs.
                module.AddOutputTreeNode(vmIO.Root, holderList, ValueType, SearchFilter);
            }
            // Sorting happens before the special entries are added, so the final order is the null
            // holder at index 0 when IsNeedNull, then the sorted holders, then the global-variable
            // holder at the end. Example: holders "B" and "A" with both flags set give [null, A,
            // B, Lang_GlobalVariable].
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (IsGlobalVar)
            {
                if (!vmIO.IsOutput)
                {
                    // The global-variable entry is offered only for inputs, and only when the
                    // solution has a module with ID 13000 owning at least one output whose
                    // TypeName is the wanted type. Its HolderTarget carries the type array, not a
                    // module.
                    var globleModule = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);
                    if (globleModule != null && globleModule.Outputs.FirstOrDefault(x => ValueType.Contains(x.TypeName)) != null)
                    {
                        var globolHolder = new Holder() { DisplayNameA = "Lang_GlobalVariable", HolderTarget = ValueType };
                        holderListResult.Add(globolHolder);
                    }
                }
            }

            // HolderTarget is the literal string "null" rather than a null reference, and its
            // label comes from Holder.NullName.
            if (IsNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });

            return holderListResult;
        }

        /// <summary>
        /// 获取可使用的前置图像源
        /// </summary>
        /// <returns></returns>
        public static IList GetFrontFilterTree(this VmModule vmModule,
            Func<VmModule, bool> predicate, string CategoryName, string[] ValueType, bool IsIncludeSelf = false,
            bool IsIncludeInside = false, bool IsNeedNull = true, bool IsGlobalVar = true, string SearchFilter = "", bool isNeedTS = true)
        {
            // Same flow as the VmIO overload, but the accepted value types come from the caller
            // and the module itself is the target handed to GetOutputTreeNode.
            var moduleInfos = vmModule.GetFrontParamItems().Where(predicate).ToList();
            var holderList = new List<Holder>();
            // Here isNeedTS, not the IO direction, decides whether the external holder is added.
            // ValueType.Contains compares whole array entries, so only an entry equal to "string"
            // qualifies, not one merely containing it.
            if (isNeedTS)
            {
                if (ValueType.Contains("string"))
                {
                    var ExternHolder = new Holder() { DisplayNameA = "外部通讯" };
                    ExternHolder.EnumEntrysA.Add(VmSolution.ExternIO);
                    holderList.Add(ExternHolder);
                }
            }

            // The children of a module set and, with IsIncludeSelf, the module itself are appended
            // after the predicate has run, so neither is filtered by it.
            if (IsIncludeInside)
            {
                if (vmModule is IVmModuleSet)
                {
                    (vmModule as IVmModuleSet).Children.OfType<VmModule>().ToList().ForEach(p => moduleInfos.Add(p));
                }
            }

            if (IsIncludeSelf)
            {
                moduleInfos.Add(vmModule);
            }

            foreach (var module in moduleInfos)
            {
                module.AddOutputTreeNode(vmModule, holderList, ValueType, SearchFilter);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            // Unlike the VmIO overload, the global-variable entry does not depend on direction;
            // only the module-13000 output-type test decides.
            if (IsGlobalVar)
            {
                var globleModule = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);
                if (globleModule != null && globleModule.Outputs.FirstOrDefault(x => ValueType.Contains(x.TypeName)) != null)
                {
                    var globolHolder = new Holder() { DisplayNameA = "Lang_GlobalVariable", HolderTarget = ValueType };
                    holderListResult.Add(globolHolder);
                }
            }

            if (IsNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });

            return holderListResult;
        }


        public static IList GetChildren(this IVmIO vmIO)
        {
            // Exposes the concrete VmIO's Childs as a plain IList; GetVmIOByType tests the result
            // for VmIOCollection.
            return (vmIO as VmIO).Childs;
        }



        public static IList<object> GetDisplayList(this IVmModule module)
        {
            // 当前模块的组件文件夹路径,用于查找对应的组件Display节点
            string modulePath = null;
            // 当前模块名称
            string moduleName = module.ModuleTypeName;
            // Finds the module's folder by scanning each subdirectory of ./Module(sp)\x64 under
            // the current directory and taking the first one that contains a directory named after
            // ModuleTypeName. Example: ModuleTypeName "Foo" found under "...\x64\Group1" makes the
            // file read "...\x64\Group1\Foo\FooDisplay.xml".
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetFullPath("./Module(sp)") + "\\x64");
            foreach (DirectoryInfo item in directoryInfo.GetDirectories())
            {
                if (item.GetDirectories().Select(p => p.Name).Contains(moduleName))
                {
                    modulePath = item.FullName;
                    break;
                }
            }
            // If no folder matched, modulePath is still null and string concatenation treats it as
            // empty, so the path becomes "\Foo\FooDisplay.xml" with no folder prefix.
            string displayPath = modulePath + string.Format(@"\{0}\{1}Display.xml", moduleName, moduleName);
            var root = new ParamRoot();
            root.loadXml(displayPath, false);
            root.Owner = module;
            return root.GetDisplayList();
        }

        /// <summary>
        /// 应用内 isIncludeSelf=false  ，并且 模块内 固定值默认->自定义+固定默认组合值
        /// </summary>
        /// <param name="vmModule"></param>
        /// <param name="predicate"></param>
        /// <param name="CategoryName"></param>
        /// <param name="typePredicate"></param>
        /// <param name="isIncludeInside"></param>
        /// <param name="isNeedNull"></param>
        /// <returns></returns>
        public static IList GetInternalModuleSetObjectTree(this IVmModuleSet vmModule, Func<VmModule, bool> predicate, string CategoryName, Func<Object, bool> typePredicate, bool isIncludeInside = false, bool isNeedNull = true)
        {
            // Only children that are QUALAVEXGroup are considered, then filtered by predicate.
            // Each contributes one holder of its display objects passing typePredicate, including
            // extra objects named in its user data, as GetObjectNode adds for groups.
            var moduleInfos = vmModule.Children.OfType<QUALAVEXGroup>().Where(predicate).ToList();
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddObjectNode(holderList, typePredicate);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }
        /// <summary>
        /// 应用内 isIncludeSelf=false  ，并且 模块内 固定值默认->自定义+固定默认组合值
        /// </summary>
        /// <param name="vmModule"></param>
        /// <param name="predicate"></param>
        /// <param name="CategoryName"></param>
        /// <param name="isIncludeInside"></param>
        /// <param name="isNeedNull"></param>
        /// <returns></returns>
        public static IList GetInternalCombinationTree(this IVmModuleSet vmModule, Func<VmModule, bool> predicate, string CategoryName, string CategoryStyle, bool isIncludeInside = false, bool isNeedNull = true)
        {
            // Each child contributes its visible trunk IOs of type CategoryStyle. The set is
            // passed as target, so a child shows its inputs only if it is the set's own parent,
            // otherwise its outputs.
            var moduleInfos = vmModule.Children.OfType<VmModule>().Where(predicate).ToList();
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddCombinationNode(vmModule as VmModule, holderList, CategoryStyle);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }


        /// <summary>
        /// 通过本模块用户参数组件获取子参数列表
        /// </summary>
        /// <param name="vmModuleSet"></param>
        /// <param name="ValueType"></param>
        /// <returns></returns>
        public static IList GetParamsOfEqualTypeTree(this VmModuleSet vmModuleSet, string[] ValueType)
        {
            // Returns either an empty list or a one-element list holding the tree built by
            // GetParamsNode; no null entry is inserted.
            var holderList = new List<Holder>();
            vmModuleSet.AddParamsNode(holderList, ValueType);

            return holderList.OrderBy(P => P.DisplayNameA).ToList();
        }

        public static void AddParamsNode(this VmModuleSet vmModuleSet, List<Holder> holderList, string[] valueType)
        {
            var holder = vmModuleSet.GetParamsNode(valueType);
            if (holder != null)
                holderList.Add(holder);
        }

        /// <summary>
        /// styleType is read by position: [0] is the StrModuleName to match, [1] the parameter
        /// name, [2] a group name, so the array needs at least three entries or indexing throws.
        /// </summary>
        public static Holder GetParamsNode(this VmModuleSet vmModuleSet, string[] styleType)
        {
            string moduleStrName = styleType[0];
            string paramName = styleType[1];
            string GroupName = styleType[2];

            var itemList = new List<NameValueItem>();

            // First pass: direct children that are not module sets and whose StrModuleName equals
            // styleType[0] contribute their parameter node named styleType[1], when it exists and
            // is a NameValueItem.
            var modules = vmModuleSet.Modules.Where(p => !(p is IVmModuleSet) && moduleStrName == p.StrModuleName);
            foreach (var module in modules)
            {
                var item = module.Params.GetParamRoot().FindBaseNodeByName(paramName) as NameValueItem;
                if (item != null)
                    itemList.Add(item);
            }
            // Second pass: in each child module set, every group parameter is matched by the
            // "Module.Param" text stored in the set's UserData under HeadPathPre plus the
            // parameter's name. Example: user data "Foo.Threshold" with styleType
            // ["Foo","Threshold",...] adds that group parameter to the list.
            var groupModules = vmModuleSet.Modules.OfType<VmModuleSet>();
            foreach (var module in groupModules)
            {
                // 获取用户参数组件下所有子参数
                var paramInfos = (module.Params.GetParamRoot().FindBaseNodeByName(GroupParamsName) as IChildren).Children.OfType<NameValueItem>();
                foreach (var paramInfo in paramInfos)
                {
                    string key = string.Format("{0}{1}", VmModuleSet.HeadPathPre, paramInfo.Name);
                    byte[] bytesUserData = module.UserData[key];
                    var paramStrs = Dorderix.Util.StringUtil.UTF8GetString(bytesUserData).Split('.');
                    string subParamModuleName = paramStrs[0];
                    string subParamName = paramStrs[1];
                    if (subParamModuleName == moduleStrName && subParamName == paramName)
                        itemList.Add(paramInfo);
                }
            }

            var forShownList = new List<Holder>();
            if (itemList != null && itemList.Count > 0)
            {
                Holder Root = new Holder()
                {
                    DisplayNameA = string.Format("%{0} {1}%", vmModuleSet.ID, vmModuleSet.Name),
                    HolderTarget = vmModuleSet
                };
                // Nothing is pushed onto this stack, so the loop below does no work and each
                // matched item becomes a direct child of Root.
                Stack stack = new Stack();
                foreach (var item in itemList)
                {
                    Holder parentTree = Root;
                    while (stack.Count > 0)
                    {
                        Holder currentNode = stack.Pop() as Holder;
                        if (!parentTree.EnumEntrysA.Contains(currentNode))
                        {
                            parentTree.EnumEntrysA.Add(currentNode);
                        }
                        parentTree = currentNode;
                    }

                    string subModuleName = null;
                    // Items owned by a module set are labelled with their localized Name, others
                    // with their localized DisplayName, both in the form "%ID Name.Label%".
                    // Example: owner 5 named "Blob" and label "Area" give "%5 Blob.Area%".
                    if (item.ParamsSource is IVmModuleSet)
                        subModuleName = string.Format("%{0} {1}.{2}%", (item.ParamsSource as IVmModule).ID, (item.ParamsSource as IVmModule).Name, AppLocalizationService.GetLang(item.Name));
                    else
                        subModuleName = string.Format("%{0} {1}.{2}%", (item.ParamsSource as IVmModule).ID, (item.ParamsSource as IVmModule).Name, AppLocalizationService.GetLang(item.DisplayName));

                    Holder treeNode = new Holder() { DisplayNameA = subModuleName, HolderTarget = item };
                    treeNode.ParentTree = parentTree;
                    parentTree.EnumEntrysA.Add(treeNode);
                }
                return Root;
            }
            else
                return null;
        }

        public static IList GetInsideDisplayTree(this IVmModuleSet vmModule, string[] ValueType)
        {
            // Casts to VmModuleSet and lists one holder per child module that has display objects
            // of a type in ValueType, without the null entry.
            return (vmModule as VmModuleSet).GetInternalObjectTree(ValueType, false);
        }

        public static IList GetInsideVmIOTree(this VmModule vmModule, Func<VmModule, bool> predicate, string CategoryName, string[] ValueType, bool IsIncludeSelf = false, bool IsIncludeInside = false, bool IsNeedNull = true, bool IsGlobalVar = true, string SearchFilter = "")
        {
            // Treats the module as a set and, for each child passing predicate, builds a tree of
            // its visible, custom-visible output leaves whose type is in ValueType; holders are
            // sorted before the optional null entry is prepended.
            var moduleInfos = (vmModule as IVmModuleSet).Children.OfType<VmModule>().Where(predicate).ToList();
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddOutputVmIOTreeNode(holderList, ValueType, SearchFilter);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (IsNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }

        /// <summary>
        /// Pushes a holder for each ancestor that is an IVmModule, nearest first, stopping at the
        /// first ancestor that is null or not an IVmModule. Holders are looked up in forShownList
        /// by target before a new one is made, so an ancestor shared by several items is one
        /// Holder. Popping then yields the farthest ancestor first, the top-down order callers
        /// attach in.
        /// </summary>
        public static void BuildBaseNodeTreePath(this BaseNode item, List<Holder> forShownList, Stack stack)
        {
            var parentObj = item.GetParentNode() as BaseNode;
            if (parentObj != null && parentObj is IVmModule)
            {
                Holder temp = forShownList.Find(p => p.HolderTarget == parentObj);
                if (temp == null)
                {
                    temp = new Holder() { DisplayNameA = (parentObj as IName).Name, HolderTarget = parentObj };
                    forShownList.Add(temp);
                }
                stack.Push(temp);
                BuildBaseNodeTreePath(parentObj, forShownList, stack);
            }
        }
        public static Holder GetRunParamTreeNode(this VmModule vmModule, List<string> filterTypes)
        {
            // For a module set, candidates are its group parameters whose "CloneSource" property
            // value has a runtime type name listed in filterTypes. Otherwise candidates are items
            // that are both IGroupRunParam and NameValueItem, custom-visible, group-run enabled
            // and of a listed type name, and that either have access mode "rw" in any letter case
            // or a non-empty DisplayForGroupType.
            List<NameValueItem> items = null;
            if (vmModule is VmModuleSet module)
            {
                items = new List<NameValueItem>();
                var allParams = (module.Params.GetParamRoot().FindBaseNodeByName(GroupParamsName) as IChildren).Children.OfType<NameValueItem>();
                foreach (var param in allParams)
                {
                    if (filterTypes.Contains(param.GetPropertyValueByName("CloneSource").GetType().Name))
                        items.Add(param);
                }
            }
            else
                items = vmModule.Params.GetParamRoot().GetAllItems().Where(
                p => { return p is IGroupRunParam q && p is NameValueItem nodeP && nodeP.CustomVisibleA == true && nodeP.GroupRunParamEnable == true && filterTypes.Contains(p.GetType().Name) ? nodeP.AccessMode?.ToLower() == "rw" || !string.IsNullOrEmpty(q.DisplayForGroupType) : false; }).ToList();

            var forShownList = new List<Holder>();
            if (items != null && items.Count > 0)
            {
                Holder Root = new Holder() { DisplayNameA = "%" + vmModule.Name + "%", HolderTarget = vmModule };
                Stack stack = new Stack();
                foreach (var item in items)
                {
                    // Each item is hung below the chain of module holders popped from the stack. A
                    // holder already under its parent is reused instead of added again, so items
                    // with a common ancestor share one branch, and ParentTree is set only when a
                    // holder is first attached.
                    Holder parentTree = Root;
                    item.BuildBaseNodeTreePath(forShownList, stack);
                    while (stack.Count > 0)
                    {
                        Holder currentNode = stack.Pop() as Holder;
                        if (!parentTree.EnumEntrysA.Contains(currentNode))
                        {
                            currentNode.ParentTree = parentTree;
                            parentTree.EnumEntrysA.Add(currentNode);
                        }
                        parentTree = currentNode;
                    }
                    // The leaf shows the item's DisplayNameA and targets the item itself; its
                    // ParentTree is the innermost ancestor holder, or Root when none was pushed.
                    Holder treeNode = new Holder() { DisplayNameA = item.DisplayNameA, HolderTarget = item };
                    treeNode.ParentTree = parentTree;
                    parentTree.EnumEntrysA.Add(treeNode);

                }
                return Root;
            }
            else
                return null;
        }

        public static void AddRunParamTreeNode(this VmModule vmModule, List<Holder> holderList, List<string> filterTypes)
        {
            var holder = vmModule.GetRunParamTreeNode(filterTypes);
            if (holder != null)
                holderList.Add(holder);
        }

        public static IList GetInsideRunParamTree(this VmModule vmModule, List<string> filterTypes)
        {
            // Runs over all children without a predicate and returns the holders in child order,
            // unsorted and without a null entry.
            var moduleInfos = (vmModule as IVmModuleSet).Children.OfType<VmModule>().ToList();
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddRunParamTreeNode(holderList, filterTypes);
            }
            return holderList;
        }
        #endregion


        /// <summary>
        /// Only the first IMAGE input linked to a source IO is read, at execution count
        /// UInt32.MaxValue. If that value is not ImageData the method returns null rather than
        /// trying a later input.
        /// </summary>
        public static ImageData GetFirstData(this IVmModule module)
        {
            object cur = null;
            if (module != null)
            {
                foreach (var ioitem in module.Inputs.OfType<VmIO>().Where(p => p.TypeName == "IMAGE"))
                {
                    if (ioitem.RelateIO != null)
                    {
                        cur = ioitem.RelateIO.GetCombinationValueByType(UInt32.MaxValue);
                        return cur as ImageData;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the module manager which child parameters the set's dynamic parameter paramName
        /// relates to, and follows the relations in order. A relation into a nested set recurses
        /// with that relation's parameter name; if the nested search finds nothing, the next
        /// relation is tried. A relation to any other ID returns that child at once, which is null
        /// when no child has that ID.
        /// </summary>
        public static IVmModule GetFirstParamRelationModule(this IVmModuleSet vmModuleSet, string paramName)
        {
            try
            {
                var result = ServerSDKManager.serverSDKManager.mModuleManager.GetDynamicParamRelationByKey(((IVmModule)vmModuleSet).ID, paramName);
                if (result != null)
                {
                    var current = result.Value;
                    if (current.nNum != 0)
                    {
                        for (int index = 0; index < current.nNum; index++)
                        {
                            var item = current.stRelationList[index];
                            var paramID = item.nObjectID;
                            var paramName2 = StringUtil.UTF8GetString(item.strName);
                            var resultModule = vmModuleSet.Children.OfType<IVmModule>().FirstOrDefault(p => p.ID == paramID);
                            if (resultModule is VmModuleSet vms)
                            {
                                var moduleResult = GetFirstParamRelationModule(vms, paramName2);
                                if (moduleResult != null)
                                {
                                    return moduleResult;
                                }
                            }
                            else
                            {
                                return resultModule;
                            }
                        }
                    }

                    // Reached when there are zero relations or every relation led into a set that
                    // found nothing.
                    return null;
                }
            }
            catch (VmException vmex)
            {
                // SDK errors are shown through ShowMessage and turned into a null result; other
                // exception types are not caught here.
                ShowMessage.ShowVmExceptionMessage(vmex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// For each upstream module and the parent, the parent contributes its inputs and the
        /// others their outputs, limited to visible, custom-visible leaves of a type in ValueType;
        /// holders are sorted and the null entry prepended.
        /// </summary>
        public static IList GetFrontVmIOTree(this VmModule vmModule,
            Func<VmModule, bool> predicate, string CategoryName, string[] ValueType, bool IsIncludeSelf = false,
            bool IsIncludeInside = false, bool IsNeedNull = true, bool IsGlobalVar = true, string SearchFilter = "")
        {
            var moduleInfos = vmModule.GetFrontParamItems().Where(predicate).ToList();
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                if (vmModule.Parent == module)
                {
                    module.AddInputVmIOTreeNode(holderList, ValueType, SearchFilter);
                }
                else
                {
                    module.AddOutputVmIOTreeNode(holderList, ValueType, SearchFilter);
                }
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (IsNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }

        #region IVmModule分类扩展获取列表
        public static void AddObjectNode(this VmModule vmModule, List<Holder> holderList, string[] styleType)
        {
            var holder = vmModule.GetObjectNode(styleType);
            if (holder != null)
                holderList.Add(holder);
        }

        public static Holder GetObjectNode(this VmModule vmModule, string[] styleType)
        {
            // Reads the module's "[Display]" entry; a module without a ParamRoot there contributes
            // nothing. Objects are kept when displayed, of a type in styleType, and either of type
            // "text" or whose first top mapping IO is one of the module's outputs.
            var tempRoot = vmModule["[Display]"] as ParamRoot;
            if (tempRoot != null)
            {
                var tempTreeList = tempRoot.GetDisplayList().OfType<Object>().Where(p => p.IsDisplayA && styleType.Contains(p.TypeA) && (p.TypeA == "text" || vmModule.Outputs.GetAllIO(null).Contains(p.GetAllTopMappingIO().FirstOrDefault()))).ToList();
                var forShownList = new List<Holder>();
                if (tempTreeList != null && tempTreeList.Count > 0)
                {
                    Holder Root = new Holder() { DisplayNameA = "%" + vmModule.ID + " " + vmModule.Name + "%", HolderTarget = vmModule };
                    Stack stack = new Stack();
                    foreach (var obj in tempTreeList)
                    {
                        Holder parentTree = Root;
                        while (stack.Count > 0)
                        {
                            Holder currentNode = stack.Pop() as Holder;
                            if (!parentTree.EnumEntrysA.Contains(currentNode))
                            {
                                parentTree.EnumEntrysA.Add(currentNode);
                            }
                            parentTree = currentNode;
                        }
                        Holder treeNode = new Holder() { DisplayNameA = obj.NameA, HolderTarget = obj };
                        treeNode.ParentTree = Root;
                        parentTree.EnumEntrysA.Add(treeNode);

                    }
                    return Root;
                }
                else
                    return null;
            }
            else
                return null;
        }


        /// <summary>
        /// Single-style form, with the null entry included.
        /// </summary>
        public static IList GetInternalObjectTree(this VmModuleSet vmModuleSet, string styleType)
        {
            return vmModuleSet.GetInternalObjectTree(new string[] { styleType }, true);
        }

        public static IList GetInternalObjectTree(this VmModuleSet vmModuleSet, string[] styleType, bool isNeedNull = true)
        {
            // Every module in the set is considered, with no predicate; modules with no matching
            // display objects add nothing.
            var modules = vmModuleSet.Modules;
            var holderList = new List<Holder>();
            foreach (var module in modules)
            {
                module.AddObjectNode(holderList, styleType);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }

        /// <summary>
        /// 应用内 固定值默认->->自定义5+固定默认组合值
        /// </summary>
        /// <param name="vmModule"></param>
        /// <param name="predicate"></param>
        /// <param name="isIncludeInside"></param>
        /// <param name="isNeedNull"></param>
        /// <returns></returns>
        public static IList GetSelfCombinationTree(this VmModule vmModule, Func<VmModule, bool> predicate, string CategoryStyle, bool isIncludeInside = false, bool isNeedNull = true)
        {
            // Builds the tree for the module alone; includeInput true merges its inputs with its
            // outputs before the CategoryStyle filter, while GetSelfOutputCombinationTree passes
            // false and shows outputs only.
            var moduleInfos = new List<VmModule>();
            moduleInfos.Add(vmModule);
            var holderList = new List<Holder>();
            foreach (var module in moduleInfos)
            {
                module.AddCombinationNode(vmModule, holderList, CategoryStyle, true);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }

        /// <summary>
        /// 应用内 固定值默认->->自定义5+固定默认组合值
        /// </summary>
        /// <param name="vmModule"></param>
        /// <param name="predicate"></param>
        /// <param name="isIncludeInside"></param>
        /// <param name="isNeedNull"></param>
        /// <returns></returns>
        public static IList GetSelfOutputCombinationTree(this VmModule vmModule, Func<VmModule, bool> predicate, string CategoryStyle, bool isIncludeInside = false, bool isNeedNull = true)
        {
            var moduleInfos = new List<VmModule>();
            moduleInfos.Add(vmModule);
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddCombinationNode(vmModule, holderList, CategoryStyle, false);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }

        public static IList GetFrontCombinationTree(this VmModule vmModule, Func<VmModule, bool> predicate, string CategoryName, string CategoryStyle, bool isIncludeInside = false, bool isNeedNull = true)
        {
            // The candidates include the module's parent. For it, GetCombinationNode sees that the
            // target's parent is the candidate and lists the parent's inputs instead of its
            // outputs.
            var moduleInfos = vmModule.GetFrontParamItems().Where(predicate).ToList();
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddCombinationNode(vmModule, holderList, CategoryStyle);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }

        /// <summary>
        /// 应用内 isIncludeSelf=false  ，并且 模块内 固定值默认->自定义5+固定默认组合值
        /// </summary>
        /// <param name="vmModule"></param>
        /// <param name="predicate"></param>
        /// <param name="CategoryName"></param>
        /// <param name="isIncludeInside"></param>
        /// <param name="isNeedNull"></param>
        /// <returns></returns>
        public static IList GetInternalCombinationTree(this VmModule vmModule, Func<VmModule, bool> predicate, string CategoryName, string CategoryStyle, bool isIncludeInside = false, bool isNeedNull = true)
        {
            // The module is treated as a set; each child passing predicate shows its inputs only
            // if it is the set's own parent, otherwise its outputs.
            var moduleInfos = (vmModule as IVmModuleSet).Children.OfType<VmModule>().Where(predicate).ToList();

            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddCombinationNode(vmModule, holderList, CategoryStyle);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }


        /// <summary>
        /// 应用内 isIncludeSelf=false  ，并且 模块内 固定值默认->自定义+固定默认组合值
        /// </summary>
        /// <param name="vmModule"></param>
        /// <param name="predicate"></param>
        /// <param name="CategoryName"></param>
        /// <param name="typePredicate"></param>
        /// <param name="isIncludeInside"></param>
        /// <param name="isNeedNull"></param>
        /// <param name="isIncludeSelf"></param>
        /// <returns></returns>
        public static IList GetInternalObjectTree(this IVmModuleSet vmModule, Func<VmModule, bool> predicate, string CategoryName, Func<Object, bool> typePredicate, bool isIncludeInside = false, bool isNeedNull = true, bool isIncludeSelf = false)
        {
            var moduleInfos = vmModule.Children.OfType<VmModule>().Where(predicate).ToList();

            if (isIncludeSelf)
            {
                // With isIncludeSelf the set's own display objects are listed too; its position at
                // index 0 is lost when the holders are sorted by DisplayNameA.
                moduleInfos.Insert(0, vmModule as VmModule);
            }
            var holderList = new List<Holder>();

            foreach (var module in moduleInfos)
            {
                module.AddObjectNode(holderList, typePredicate);
            }
            var holderListResult = holderList.OrderBy(P => P.DisplayNameA).ToList();
            if (isNeedNull)
                holderListResult.Insert(0, new Holder() { DisplayNameA = Holder.NullName, HolderTarget = "null" });
            return holderListResult;
        }


        public static void AddObjectNode(
            this VmModule vmModule,
            List<Holder> holderList,
            Func<Object, bool> typePredicate)
        {
            var holder = vmModule.GetObjectNode(typePredicate);
            if (holder != null)
                holderList.Add(holder);
        }

        /// <summary>
        /// Looks up a display object by exact NameA; First throws InvalidOperationException when no
        /// object has that name.
        /// </summary>
        public static Object GetObject(this VmModule vmModule, string name)
        {
            var tempRoot = vmModule["[Display]"] as ParamRoot;
            return tempRoot.GetDisplayList().OfType<Object>().First(p => p.NameA == name);
        }



        public static Holder GetObjectNode(this VmModule vmModule, Func<Object, bool> typePredicate)
        {
            // Starts from the "[Display]" objects. A QUALAVEXGroup also gets extra objects named
            // by paths in its user data, added before typePredicate runs, so those extras are
            // filtered in the same way as the rest.
            object temp = vmModule["[Display]"];
            if (temp is ParamRoot tempRoot)
            {
                var tempTreeList = tempRoot.GetDisplayList().OfType<Object>().ToList();
                if (vmModule is QUALAVEXGroup group)
                {
                    // "ImageSourceObjectPath" holds one UTF-8 path resolved through
                    // VmSolution.Instance; a result that is not a display Object is dropped.
                    var bytes = vmModule.UserData["ImageSourceObjectPath"];
                    if (bytes != null)
                    {
                        string path = StringUtil.UTF8GetString(bytes);
                        var obj = VmSolution.Instance[path] as Object;
                        if (obj != null)
                        {
                            tempTreeList.Add(obj);
                        }
                    }
                    bytes = vmModule.UserData["ShapeObjectPath"];
                    if (bytes != null)
                    {
                        string paths = StringUtil.UTF8GetString(bytes);
                        // "ShapeObjectPath" holds several paths separated by ';'. Example: "p1;p2"
                        // gives two solution lookups, and any that do not yield an Object are left
                        // out by OfType.
                        var pathsArry = paths?.Split(';');
                        var resultObjList = pathsArry.Select(p => VmSolution.Instance[p]).OfType<Object>().ToList();
                        foreach (var obj in resultObjList)
                        {
                            tempTreeList.Add(obj);
                        }
                    }
                }
                tempTreeList = tempTreeList.Where(typePredicate).ToList();

                var forShownList = new List<Holder>();
                if (tempTreeList != null && tempTreeList.Count > 0)
                {
                    Holder Root = new Holder() { DisplayNameA = "%" + vmModule.Name + "%", HolderTarget = vmModule };
                    Stack stack = new Stack();
                    // The result is flat: every object is a direct child of Root, and the stack
                    // stays empty.
                    foreach (var obj in tempTreeList)
                    {
                        Holder treeNode = new Holder() { DisplayNameA = obj.NameA, HolderTarget = obj };
                        treeNode.ParentTree = Root;
                        Root.EnumEntrysA.Add(treeNode);
                    }
                    return Root;
                }
                else
                    return null;
            }
            else
                return null;
        }


        public static void AddCombinationNode(this VmModule vmModule, VmModule targetModule, List<Holder> holderList, string CategoryStyle, bool includeInput = false)
        {
            var holder = vmModule.GetCombinationNode(targetModule, CategoryStyle, includeInput);
            if (holder != null)
                holderList.Add(holder);
        }


        public static Holder GetCombinationNode(this VmModule vmModule, VmModule targetModule, string CategoryStyle, bool includeInput = false)
        {
            // Chooses which IOs to search: when the target sits directly inside vmModule,
            // vmModule's inputs are used; otherwise its outputs, plus its inputs when includeInput
            // is set.
            VmIOCollection localIO = null;
            if (targetModule.Parent == vmModule)
            {
                localIO = vmModule.Inputs;
            }
            else
            {
                //自身模块
                if (includeInput)
                    localIO = new VmIOCollection(vmModule.Inputs.Concat(vmModule.Outputs));
                else
                    localIO = vmModule.Outputs;
            }

            // Only trunk IOs whose type is exactly CategoryStyle and that are visible are listed.
            // Their container IOs become intermediate holders through BuildCombinationTreePath,
            // and the IO itself, not a Holder, is added as the leaf.
            var tempTreeList = localIO.GetAllTrunkIO(null).Where(p => p.TypeName == CategoryStyle && p.Visible).ToList();
            var forShownList = new List<Holder>();
            if (tempTreeList != null && tempTreeList.Count > 0)
            {
                Holder Root = new Holder()
                {
                    DisplayNameA = "%" + vmModule.ID + " " + vmModule.Name + "%",
                    HolderTarget = vmModule
                };
                Stack stack = new Stack();
                foreach (var filter in tempTreeList)
                {
                    Holder parentTree = Root;
                    BuildCombinationTreePath(filter, forShownList, stack);
                    while (stack.Count > 0)
                    {
                        Holder currentNode = stack.Pop() as Holder;
                        if (!parentTree.EnumEntrysA.Contains(currentNode))
                        {
                            parentTree.EnumEntrysA.Add(currentNode);
                        }
                        parentTree = currentNode;
                    }
                    parentTree.EnumEntrysA.Add(filter);

                }
                return Root;
            }
            else
                return null;
        }

        /// <summary>
        /// Recursively pushes one holder per VmIO ancestor, nearest first, and stops at the first
        /// parent that is not a VmIO, such as the owning module. Reusing holders from forShownList
        /// keeps a single holder per ancestor across all IOs of the same tree.
        /// </summary>
        public static void BuildCombinationTreePath(VmIO combination, List<Holder> forShownList, Stack stack)
        {
            var parentObj = combination.Parent as VmIO;
            if (parentObj != null)
            {
                Holder temp = forShownList.Find(p => p.HolderTarget == parentObj);
                if (temp == null)
                {
                    temp = new Holder() { DisplayNameA = parentObj.Name, HolderTarget = parentObj };
                    forShownList.Add(temp);
                }
                stack.Push(temp);
                BuildCombinationTreePath(parentObj, forShownList, stack);
            }
        }

        public static void AddOutputVmIOTreeNode(this VmModule vmModule, List<Holder> holderList, string[] ValueType, string SearchFilter = "")
        {
            var holder = vmModule.GetOutputVmIOTreeNode(ValueType, SearchFilter);
            if (holder != null)
                holderList.Add(holder);
        }

        public static void AddInputVmIOTreeNode(this VmModule vmModule, List<Holder> holderList, string[] ValueType, string SearchFilter = "")
        {
            var holder = vmModule.GetInputVmIOTreeNode(ValueType, SearchFilter);
            if (holder != null)
                holderList.Add(holder);
        }


        public static void AddOutputTreeNode(this VmModule vmModule, VmModule targetModule, List<Holder> holderList, string[] ValueType, string SearchFilter = "")
        {
            var holder = vmModule.GetOutputTreeNode(targetModule, ValueType, SearchFilter);
            if (holder != null)
                holderList.Add(holder);
        }
        /// <summary>
        /// Depth first over the IO and its Childs, adding each node whose type is in ValueType and
        /// whose Name contains SearchFilter, case-sensitive; an empty filter matches every name. A
        /// matching container is added and its children are still searched.
        /// </summary>
        public static void FindAllSubNode(this VmIO filter, List<VmIO> forShownList, string[] ValueType, string SearchFilter = "")
        {
            if (ValueType.Contains(filter.TypeName) && filter.Name.Contains(SearchFilter))
            {
                forShownList.Add(filter);
            }
            foreach (VmIO item in filter.Childs)
            {
                FindAllSubNode(item, forShownList, ValueType, SearchFilter);
            }
        }
        public static void FindAllSubNodeA(this VmIO filter, List<DynamicIO> forShownList, string[] ValueType, string SearchFilter = "")
        {
            // Differs from FindAllSubNode in three ways: the localized name is searched, case is
            // ignored by lowering both sides, and names listed in VmModule.fTimeStamp are skipped.
            // Matches are wrapped in DynamicIO objects whose IoDataSource points back at the IO.
            if (ValueType.Contains(filter.TypeName) && AppLocalizationService.GetLang(filter.Name).ToLower().Contains(SearchFilter.ToLower()) && !(VmModule.fTimeStamp.Contains(filter.Name)))
            {
                DynamicIO dynamicIO = new DynamicIO()
                {
                    IoDataSource = filter,
                    DisplayNameA = filter.Name
                };
                forShownList.Add(dynamicIO);
            }
            foreach (VmIO item in filter.Childs)
            {
                FindAllSubNodeA(item, forShownList, ValueType, SearchFilter);
            }
        }

        public static Holder GetInputVmIOTreeNode(this VmModule vmModule, string[] ValueType, string SearchFilter = "")
        {
            if (vmModule.Inputs.Count > 0)
            {
                // Only leaf inputs that are Visible and CustomVisibleA and have a type in
                // ValueType are listed; a module with no inputs returns null before any search.
                var tempTreeList = vmModule.Inputs.GetAllLeafIO(null).Where(p => ValueType.Contains(p.TypeName) && p.CustomVisibleA && p.Visible).ToList();
                var forShownList = new List<Holder>();
                if (tempTreeList != null && tempTreeList.Count > 0)
                {
                    Holder Root = new Holder() { DisplayNameA = "%" + vmModule.Name + "%", HolderTarget = vmModule };
                    Stack stack = new Stack();
                    foreach (var filter in tempTreeList)
                    {
                        Holder parentTree = Root;
                        BuildFilterTreePath(filter, forShownList, stack);
                        while (stack.Count > 0)
                        {
                            Holder currentNode = stack.Pop() as Holder;
                            if (!parentTree.EnumEntrysA.Contains(currentNode))
                            {
                                currentNode.ParentTree = parentTree;
                                parentTree.EnumEntrysA.Add(currentNode);
                            }
                            parentTree = currentNode;
                        }
                        Holder treeNode = new Holder() { DisplayNameA = filter.Name, HolderTarget = filter };
                        treeNode.ParentTree = Root;
                        parentTree.EnumEntrysA.Add(treeNode);

                    }
                    return Root;
                }
                else
                    return null;
            }
            else
                return null;
        }

        public static Holder GetOutputVmIOTreeNode(this VmModule vmModule, string[] ValueType, string SearchFilter = "")
        {
            if (vmModule.Outputs.Count > 0)
            {
                // Same as the input variant but over outputs, and each leaf's ParentTree is its
                // innermost container holder.
                var tempTreeList = vmModule.Outputs.GetAllLeafIO(null).Where(p => ValueType.Contains(p.TypeName) && p.CustomVisibleA && p.Visible).ToList();
                var forShownList = new List<Holder>();
                if (tempTreeList != null && tempTreeList.Count > 0)
                {
                    Holder Root = new Holder() { DisplayNameA = "%" + vmModule.Name + "%", HolderTarget = vmModule };
                    Stack stack = new Stack();
                    foreach (var filter in tempTreeList)
                    {
                        Holder parentTree = Root;
                        BuildFilterTreePath(filter, forShownList, stack);
                        while (stack.Count > 0)
                        {
                            Holder currentNode = stack.Pop() as Holder;
                            if (!parentTree.EnumEntrysA.Contains(currentNode))
                            {
                                // A container holder whose target is an IO of type "ACQUIMAGE" is
                                // neither attached nor made the new parent, so whatever lies below
                                // it is attached to the holder above it instead.
                                if (currentNode.HolderTarget is VmIO vio)
                                {
                                    if (vio.TypeName == "ACQUIMAGE")
                                        continue;
                                }
                                currentNode.ParentTree = parentTree;
                                parentTree.EnumEntrysA.Add(currentNode);
                            }
                            parentTree = currentNode;
                        }
                        Holder treeNode = new Holder() { DisplayNameA = filter.Name, HolderTarget = filter };
                        treeNode.ParentTree = parentTree;
                        parentTree.EnumEntrysA.Add(treeNode);

                    }
                    return Root;
                }
                else
                    return null;
            }
            else
                return null;
        }

        public static Holder GetOutputTreeNode(this VmModule vmModule, VmModule targetModule, string[] ValueType, string SearchFilter = "")
        {
            // The Outputs count is tested even when inputs are the ones listed, so a module with
            // no outputs adds nothing.
            if (vmModule.Outputs.Count > 0)
            {
                // compareModule is true when the target is a direct child of vmModule; then
                // vmModule's inputs are offered, otherwise its outputs. Leaves must be
                // subscribable, visible and of a listed type, and names in VmModule.fTimeStamp are
                // left out.
                var compareModule = targetModule.Parent == vmModule;
                var vmIOCol = compareModule ? vmModule.Inputs : vmModule.Outputs;
                var tempTreeList = vmIOCol.GetAllLeafIO(null).Where(p => ValueType.Contains(p.TypeName) && p.CanSubscribeA && p.Visible && !(VmModule.fTimeStamp.Contains(p.Name))).ToList();
                //非输入的常规组件，则只出参显示为可选相关对象
                if (!compareModule)
                {
                    tempTreeList = tempTreeList.Where(p => !p.IsPrivate).ToList();
                }
                //如果是一条支路上紧随(自己或其子节点)其后的组件引用整数输出(排除流程级的(选择/提取)组件的"选择输入的序号")
                if (targetModule.Parent == vmModule)
                {
                    var mvsGroup = vmModule as QUALAVEXGroup;
                    if (mvsGroup != null)
                    {
                        // A child of an QUALAVEXGroup may also use the group's "LoopIndex" output when
                        // an int is wanted. It is added even if it is private or hidden, and a
                        // missing LoopIndex adds null.
                        var mvsGroupLoopIndexIO = mvsGroup.Outputs.GetLeafIO("LoopIndex");
                        if (ValueType.Contains("int"))
                        {
                            tempTreeList.Add(mvsGroupLoopIndexIO);
                        }
                    }
                }

                var forShownList = new List<Holder>();
                if (tempTreeList != null && tempTreeList.Count > 0)
                {
                    // The top holder is labelled with "ID Name" passed through
                    // AppLocalizationService.UnDoTranslate, e.g. "3 Foo" for ID 3 named Foo,
                    // without the "%" marks the other builders use.
                    Holder treeMain = new Holder()
                    {
                        DisplayNameA = AppLocalizationService.UnDoTranslate(vmModule.ID + " " + vmModule.Name),
                        HolderTarget = vmModule
                    };
                    Stack stack = new Stack();
                    foreach (var filter in tempTreeList)
                    {
                        Holder parentTree = treeMain;
                        BuildFilterTreePath(filter, forShownList, stack);
                        while (stack.Count > 0)
                        {
                            Holder currentNode = stack.Pop() as Holder;
                            if (!parentTree.EnumEntrysA.Contains(currentNode))
                            {
                                currentNode.ParentTree = parentTree;
                                parentTree.EnumEntrysA.Add(currentNode);
                            }
                            parentTree = currentNode;
                        }

                        // The IO itself is added as the leaf, not wrapped in a Holder, so users of
                        // this tree find VmIO leaves under Holder branches.
                        parentTree.EnumEntrysA.Add(filter);
                    }
                    return treeMain;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Fills the caller's dylist with DynamicIO matches from every output subtree and builds
        /// the tree from the whole list, so entries already in dylist before the call are placed in
        /// the tree too. Intermediate holders get localized names when first attached, and each
        /// DynamicIO gets its ParentTree and becomes a leaf.
        /// </summary>
        public static Holder GetOutputTreeNodeA(this VmModule vmModule, List<DynamicIO> dylist, string[] ValueType, string SearchFilter = "")
        {
            if (vmModule.Outputs != null && vmModule.Outputs.Count > 0)
            {
                var tempTreeList = new List<DynamicIO>();
                var forShownList = new List<Holder>();
                foreach (var varItem in vmModule.Outputs)
                {
                    varItem.FindAllSubNodeA(dylist, ValueType, SearchFilter);
                }
                if (dylist.Count > 0)
                {
                    Holder Root = new Holder()
                    {
                        DisplayNameA = vmModule.Name,
                        HolderTarget = vmModule
                    };
                    Stack stack = new Stack();
                    foreach (var tt in dylist)
                    {
                        // Entries whose NameA is in VmModule.fTimeStamp are left out of the tree
                        // but remain in dylist.
                        if (!VmModule.fTimeStamp.Contains(tt.NameA))
                        {
                            Holder parentTree = Root;
                            tt.IoDataSource.BuildFilterTreePath(forShownList, stack);
                            while (stack.Count > 0)
                            {
                                Holder currentNode = stack.Pop() as Holder;
                                if (!parentTree.EnumEntrysA.Contains(currentNode))
                                {
                                    currentNode.ParentTree = parentTree;
                                    currentNode.DisplayNameA = AppLocalizationService.GetLang(currentNode.DisplayNameA);
                                    parentTree.EnumEntrysA.Add(currentNode);
                                }
                                parentTree = currentNode;
                            }
                            tt.ParentTree = parentTree;
                            parentTree.EnumEntrysA.Add(tt);
                        }
                    }
                    return Root;
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Same ancestor walk as BuildCombinationTreePath, as an extension method. Example: leaf X
        /// inside B inside A pushes B then A; callers pop A and attach it under the module holder,
        /// then attach B under A and finally X under B.
        /// </summary>
        public static void BuildFilterTreePath(this VmIO filter, List<Holder> forShownList, Stack stack)
        {
            var parentObj = filter.Parent as VmIO;
            if (parentObj != null)
            {
                Holder temp = forShownList.Find(p => p.HolderTarget == parentObj);
                if (temp == null)
                {
                    temp = new Holder() { DisplayNameA = parentObj.Name, HolderTarget = parentObj };
                    forShownList.Add(temp);
                }
                stack.Push(temp);
                BuildFilterTreePath(parentObj, forShownList, stack);
            }
        }
        #endregion

        #region 动态增加/删除动态模块输入输出
        /// <summary>
        /// Returns a new container on every call; IsOutput is true only for the exact name
        /// "Output", so any other name, "Input" included, gives an input container.
        /// </summary>
        public static object GetInOutputByName(this VmModule vmModule, string name) => new DynamicIOContainer<DynamicIO>() { IsOutput = name == "Output", DataSource = vmModule };

        /// <summary>
        /// 动态输入输出操作
        /// </summary>
        /// <param name="vmModule"></param> 组件
        /// <param name="intoutName"></param>输入/输出
        /// <param name="ioName"></param> 名字
        /// <param name="ioType"></param> 类型
        /// <returns></returns>
        public static DynamicVmIO AddIOByNameType(this VmModule vmModule, string intoutName, string ioName, string ioType)
        {
            // The new IO has vmModule as both Root and Parent. intoutName must be exactly "Input"
            // or "Output"; for any other value the IO is returned without being added to either
            // collection.
            DynamicVmIO exVmIO = new DynamicVmIO() { Name = ioName, TypeName = ioType, Root = vmModule, Parent = vmModule };
            if (intoutName == "Input")
            {
                vmModule.Inputs.Add(exVmIO);
            }
            else if (intoutName == "Output")
            {
                vmModule.Outputs.Add(exVmIO);
            }
            return exVmIO;
        }
        #endregion
        #region IVmModule基础扩展
        /// <summary>
        /// Turns parameter items into VmIO descriptors named "[Params].&lt;item name&gt;" with Tag
        /// pointing at the item, visiting tabs in StrParamNames order. An empty ValueType accepts
        /// every kind; otherwise only descriptors of exactly that type are kept.
        /// </summary>
        public static IList<IVmIO> GetParamsDataEditSources(this VmModule module, string ValueType = "", string findByNodeName = "")
        {
            var result = new List<IVmIO>();
            if (module == null || module.Params == null)
                return result;
            // A fresh AlgorithmTabRoot is built here rather than the cached one from GetParamRoot.
            var root = new AlgorithmTabRoot(module.Params);

            var tabs = root.Tabs;
            if (tabs == null)
                return result;

            foreach (var strName in StrParamNames)
            {
                var tab = tabs.OfType<Tab>().FirstOrDefault(p => p.Name == strName);
                if (tab == null)
                    continue;
                if (tab.Categorys == null)
                    continue;
                var categorys = tab.Categorys.OfType<Category>();
                // A tab that is found but has no categories ends the whole search and returns what
                // has been collected so far.
                if (categorys == null || categorys.Count() == 0) { return result; }
                // With findByNodeName, only the first tab present is searched: each category
                // contributes its first NameValueItem whose NameA equals the name, typed with
                // ValueType as given, and the method returns after that tab.
                if (!string.IsNullOrWhiteSpace(findByNodeName))
                {
                    foreach (var cate in categorys)
                    {
                        if (cate.Items == null) { continue; }
                        // Items that are not a NameValueItem are skipped.
                        var item = cate.Items.FirstOrDefault(f => f is NameValueItem nvItem && nvItem.NameA.Equals(findByNodeName)) as NameValueItem;
                        if (item == null) { continue; }
                        result.Add(new VmIO()
                        {
                            Name = item.Name,
                            Root = module,
                            TypeName = ValueType,
                            CustomName = item.DisplayName,
                            Tag = item
                        });
                    }
                    return result;
                }
                foreach (var cate in categorys)
                {
                    if (cate.Items == null) { continue; }
                    foreach (var item in cate.Items)
                    {
                        var vItem = item as NameValueItem;
                        if (vItem == null) { continue; }
                        // The display name joins the localized tab, category and item labels with
                        // "_". Example: tab "Tab_Run Params", category "Filter" and item
                        // DisplayName "Size" give "<tab>_<category>_<item>" after localization; an
                        // item with no DisplayName uses its raw Name.
                        var disPlayName = AppLocalizationService.GetLang(strName) + "_" + AppLocalizationService.GetLang(cate.Name) + "_" + (string.IsNullOrEmpty(vItem.DisplayName) ? vItem.Name : AppLocalizationService.GetLang(vItem.DisplayName));
                        // Range items expand to one IO per bound, sorted by NameA and typed int or
                        // float. A non-empty ValueType other than that type skips the whole item.
                        if (vItem is IntegerBettween || vItem is FloatBettween)
                        {
                            if (vItem is IntegerBettween)
                            {
                                if (!string.IsNullOrWhiteSpace(ValueType) && "int" != ValueType) { continue; }
                                var intBetweenItem = vItem as IntegerBettween;
                                if (intBetweenItem.IntegersA == null) { continue; }
                                var intBetweenIntegersA = intBetweenItem.IntegersA.OfType<Integer>().OrderBy(b => b.NameA).ToArray();
                                foreach (var intBetweenIntegerA in intBetweenIntegersA)
                                {
                                    // Each bound gets the name "[Params]." plus the bound's own
                                    // Name, and its Tag is the range item rather than the bound.
                                    VmIO vmIntegerIO = new VmIO()
                                    {
                                        Name = "[Params]." + intBetweenIntegerA.Name,
                                        Root = module,
                                        TypeName = "int",
                                        CustomName = disPlayName + "_" + (string.IsNullOrEmpty(intBetweenIntegerA.DisplayName) ? intBetweenIntegerA.Name : AppLocalizationService.GetLang(intBetweenIntegerA.DisplayName))
                                    };
                                    if (string.IsNullOrWhiteSpace(vmIntegerIO.Name) || string.IsNullOrWhiteSpace(vmIntegerIO.TypeName))
                                    {
                                        continue;
                                    }
                                    vmIntegerIO.Tag = vItem;
                                    result.Add(vmIntegerIO);
                                }
                            }
                            else if (vItem is FloatBettween)
                            {
                                if (!string.IsNullOrWhiteSpace(ValueType) && "float" != ValueType) { continue; }
                                var intBetweenItem = vItem as FloatBettween;
                                if (intBetweenItem.FloatsA == null) { continue; }
                                var intBetweenFloatsA = intBetweenItem.FloatsA.OfType<Float>().OrderBy(b => b.NameA).ToArray();
                                foreach (var intBetweenFloatA in intBetweenFloatsA)
                                {
                                    VmIO vmFloatIO = new VmIO()
                                    {
                                        Name = "[Params]." + intBetweenFloatA.Name,
                                        Root = module,
                                        TypeName = "float",
                                        CustomName = disPlayName + "_" + (string.IsNullOrEmpty(intBetweenFloatA.DisplayName) ? intBetweenFloatA.Name : AppLocalizationService.GetLang(intBetweenFloatA.DisplayName))
                                    };
                                    if (string.IsNullOrWhiteSpace(vmFloatIO.Name) || string.IsNullOrWhiteSpace(vmFloatIO.TypeName))
                                    {
                                        continue;
                                    }
                                    vmFloatIO.Tag = vItem;
                                    result.Add(vmFloatIO);
                                }
                            }
                        }
                        else
                        {
                            // Single-value items map Integer to int, Float to float, Boolean to
                            // bool and String to string; any other item leaves Name empty and is
                            // dropped by the check below.
                            VmIO vmIO = new VmIO();
                            if (vItem is Integer)
                            {
                                vmIO.Name = "[Params]." + vItem.Name;
                                vmIO.Root = module;
                                vmIO.TypeName = "int";
                                vmIO.CustomName = disPlayName;
                            }
                            else if (vItem is IntegerBettween)
                            {
                                var intBetweenItem = vItem as IntegerBettween;
                                if (intBetweenItem.IntegersA == null) { continue; }
                                var intBetweenIntegersA = intBetweenItem.IntegersA.OfType<Integer>().ToArray();
                                foreach (var intBetweenIntegerA in intBetweenIntegersA)
                                {
                                    var arrayCopy = new Integer[intBetweenIntegersA.Length];
                                    Array.Copy(intBetweenIntegersA, arrayCopy, intBetweenIntegersA.Length);
                                    arrayCopy[arrayCopy.Length - 1] = intBetweenIntegerA;
                                    vmIO.Name = "[Params]." + vItem.Name;
                                    vmIO.Root = module;
                                    vmIO.TypeName = "int";
                                    vmIO.CustomName = disPlayName + "_" + (string.IsNullOrEmpty(intBetweenIntegerA.DisplayName) ? intBetweenIntegerA.Name : AppLocalizationService.GetLang(intBetweenIntegerA.DisplayName));
                                }
                            }
                            else if (vItem is Float)
                            {
                                vmIO.Name = "[Params]." + vItem.Name;
                                vmIO.Root = module;
                                vmIO.TypeName = "float";
                                vmIO.CustomName = disPlayName;
                            }
                            else if (vItem is FloatBettween)
                            {
                                var intBetweenItem = vItem as FloatBettween;
                                if (intBetweenItem.FloatsA == null) { continue; }
                                var intBetweenFloatsA = intBetweenItem.FloatsA.OfType<Float>().ToArray();
                                foreach (var intBetweenFloatA in intBetweenFloatsA)
                                {
                                    var arrayCopy = new Float[intBetweenFloatsA.Length];
                                    Array.Copy(intBetweenFloatsA, arrayCopy, intBetweenFloatsA.Length);
                                    arrayCopy[arrayCopy.Length - 1] = intBetweenFloatA;
                                    vmIO.Name = "[Params]." + vItem.Name;
                                    vmIO.Root = module;
                                    vmIO.TypeName = "float";
                                    vmIO.CustomName = disPlayName + "_" + (string.IsNullOrEmpty(intBetweenFloatA.DisplayName) ? intBetweenFloatA.Name : AppLocalizationService.GetLang(intBetweenFloatA.DisplayName));
                                }
                            }
                            else if (vItem is Boolean)
                            {
                                //Rd算法里有一个  boolean 参数 ->  名字为  Assist0              
                                if (vItem.Name == "Assist0")
                                    continue;

                                vmIO.Name = "[Params]." + vItem.Name;
                                vmIO.Root = module;
                                vmIO.TypeName = "bool";
                                vmIO.CustomName = disPlayName;
                            }
                            else if (vItem is String)
                            {
                                if (vItem.Name == "FontFilterInfo")//该节点在显示文字及可变文字前，会导致变为中文，不合理，暂时屏蔽
                                    continue;

                                vmIO.Name = "[Params]." + vItem.Name;
                                vmIO.Root = module;
                                vmIO.TypeName = "string";
                                vmIO.CustomName = disPlayName;
                            }
                            if (string.IsNullOrWhiteSpace(vmIO.Name) || string.IsNullOrWhiteSpace(vmIO.TypeName))
                            {
                                continue;
                            }
                            // Type filtering happens only after the kind is known, so an empty or
                            // whitespace ValueType keeps every kind.
                            if (!string.IsNullOrWhiteSpace(ValueType) && vmIO.TypeName != ValueType) { continue; }
                            vmIO.Tag = vItem;
                            result.Add(vmIO);
                        }
                    }
                }
            }

            return result;
        }
        // 获取可放入参组件的显示区图像的参数数据编辑源集合
        public static IEnumerable<VmIO> GetDisplaySources(this VmModule module, string ValueType = "")
        {
            // Reads the display tree through the solution path "<FullPath>.[Display]". Objects are
            // kept when TypeA equals ValueType (or "image" when ValueType is blank) or is
            // "pixelinfoimage", and NameA is not one of the three listed input-image names.
            var currentTree = VmSolution.Instance[module.FullPath + ".[Display]"] as ParamRoot;
            var displayList = currentTree.GetDisplayList().OfType<Object>().Where(p => (p.TypeA == (string.IsNullOrWhiteSpace(ValueType) ? ObjectTypeEnum.image.ToString() : ValueType) || p.TypeA == "pixelinfoimage") && (p.NameA != "Display Input Image" && p.NameA != "InputImage" && p.NameA != "InImage"));
            // Select is deferred, so each enumeration of the result creates new VmIO objects.
            // Every result is typed "image" and named "[Display].<NameA>", whichever TypeA
            // matched.
            var result = displayList.Select(s =>
            {
                VmIO vmIO = new VmIO();
                vmIO.Name = "[Display]." + s.NameA;
                vmIO.Root = module;
                vmIO.TypeName = ObjectTypeEnum.image.ToString();
                vmIO.CustomName = AppLocalizationService.GetLang(s.NameA);
                return vmIO;
            });
            return result;
        }
        /// <summary>
        /// intoutName indexes the module, e.g. "Inputs" as GetRelatedImageSourceModule passes;
        /// anything that is not a VmIOCollection gives an empty list. Two levels are searched: a
        /// top IO of a listed type is taken whole without examining its children, otherwise its
        /// direct children are tested.
        /// </summary>
        public static IList GetVmIOByType(this IVmModule iVmModule, string intoutName, params string[] ioTypes)
        {
            var result = new List<VmIO>();
            //input/output
            if (iVmModule is VmModule vmModule)
            {
                if (vmModule[intoutName] is VmIOCollection localIOCollection)
                {
                    foreach (VmIO vmViocol in localIOCollection)
                    {
                        //组合IO是叶子节点
                        if (ioTypes.Contains(vmViocol.TypeName))
                        {
                            result.Add(vmViocol);
                            continue;
                        }

                        //组合IO是非叶子节点
                        if (vmViocol.GetChildren() is VmIOCollection childrenIO)
                        {
                            foreach (VmIO vmLeafIO in childrenIO)
                            {
                                if (ioTypes.Contains(vmLeafIO.TypeName))
                                {
                                    result.Add(vmLeafIO);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 组合IO或叶子IO在最后一次执行时的值
        /// </summary>
        /// <param name="iVmIO"></param>
        /// <param name="excuteCount"></param>
        /// <returns></returns>
        public static object GetCombinationValueByType(this IVmIO iVmIO, uint excuteCount)
        {
            // Only IOs of type "IMAGE" yield a value; every other type, and any IVmIO that is not
            // a VmIO, returns null.
            if (iVmIO is VmIO vmIO1)
            {
                switch (vmIO1.TypeName)
                {
                    case "IMAGE":
                        return VmModuleExtern.GetImageValue(vmIO1, excuteCount);
                    default:
                        break;
                }
                return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Assembles an image from the IO's children: the child typed "image" gives the pixels, as
        /// a memory address or a byte buffer, and the first children whose names contain "height",
        /// "width" and "format" in any case give size and format. Example: height 480, width 640
        /// and a buffer give a 640x480 ImageData; height 0 or no data gives null.
        /// </summary>
        private static object GetImageValue(VmIO io, uint excuteCount)
        {
            byte[] imageBuffer = null;
            string MemoryAddress = null;
            int height = 0;
            int width = 0;
            int pixelFormat = 0;
            if (io.Childs != null)
            {
                var value = io.Childs.FirstOrDefault(p => p.TypeName == "image")?.GetValue(excuteCount, 0);
                if (value is QUALAVEX_MODULE_CHUNK_VALUE_EX_Data data)
                {
                    if (data.IsMemory)
                    {
                        MemoryAddress = data.GetRealMemoryAddress();
                    }
                    else
                    {
                        imageBuffer = data.GetData();
                    }
                }
                // A missing child counts as 0 through the null-coalescing operator, which then
                // leads to the null result below.
                height = (int)(io.Childs.FirstOrDefault(p => p.Name.ToLower().Contains("height"))?.GetValue(excuteCount, 0) ?? 0);
                width = (int)(io.Childs.FirstOrDefault(p => p.Name.ToLower().Contains("width"))?.GetValue(excuteCount, 0) ?? 0);
                pixelFormat = (int)(io.Childs.FirstOrDefault(p => p.Name.ToLower().Contains("format"))?.GetValue(excuteCount, 0) ?? 0);
                if (height == 0 || width == 0 || (imageBuffer == null && MemoryAddress == null))
                {
                    return null;
                }
                else
                {
                    var imagedata = new ImageData();
                    imagedata.ImageBuffer = imageBuffer;
                    imagedata.MemoryAddress = MemoryAddress;
                    imagedata.Width = width;
                    imagedata.Height = height;
                    // The stored format number is mapped to a pixel format by
                    // ImageData.GetPixelFormatByProtocol.
                    imagedata.PixelFormat = ImageData.GetPixelFormatByProtocol((uint)pixelFormat);
                    return imagedata;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Like FindAllSubNode with an exclusion list: an IO whose type is in exceptValuetype is
        /// neither added nor descended into, so its whole subtree is hidden. Name matching is
        /// case-sensitive and names in VmModule.fTimeStamp are skipped.
        /// </summary>
        public static void FindSubNodeList(this VmIO filter, List<DynamicIO> forShownList, string[] ValueType,
                                           string[] exceptValuetype, string SearchFilter = "")
        {
            if (ValueType.Contains(filter.TypeName) && filter.Name.Contains(SearchFilter) && !(VmModule.fTimeStamp.Contains(filter.Name)) && !exceptValuetype.Contains(filter.TypeName))
            {
                DynamicIO dynamicIO = new DynamicIO()
                {
                    IoDataSource = filter,
                    DisplayNameA = filter.Name
                };
                forShownList.Add(dynamicIO);
            }

            if (!exceptValuetype.Contains(filter.TypeName))
            {
                foreach (VmIO item in filter.Childs)
                {
                    FindSubNodeList(item, forShownList, ValueType, exceptValuetype, SearchFilter);
                }
            }
        }

        /// <summary>
        /// Returns a flat list of holders wrapping DynamicIO objects: null when the module has no
        /// inputs, an empty list when inputs exist but none match. No sorting or null entry is
        /// added.
        /// </summary>
        public static IList GetInputTreeNode(this VmModule vmModule, string[] ValueType, string[] exceptValuetype, string SearchFilter = "")
        {
            if (vmModule.Inputs != null && vmModule.Inputs.Count > 0)
            {
                var tempTreeList = new List<DynamicIO>();
                foreach (VmIO vmIO in vmModule.Inputs)
                {
                    vmIO.FindSubNodeList(tempTreeList, ValueType, exceptValuetype, SearchFilter);
                }

                var forShownList = new List<Holder>();
                foreach (var item in tempTreeList)
                {
                    forShownList.Add(new Holder() { DisplayNameA = item.NameA, HolderTarget = item });
                }
                return forShownList;
            }
            else
                return null;
        }
        #endregion


        /// <summary>
        /// 依据IO整体组合类型返回其触发器
        /// </summary>
        /// <param name="vmIO"></param>
        /// <param name="owner"></param>
        /// <param name="isInput"></param>
        /// <returns></returns>
        public static ButtonSelecter GetButtonSelecter(this VmIO vmIO, object owner, bool isInput)
        {
            // Picks a template group from GroupsRoot: leaf IOs use "SubscriptionFilterGroup" in
            // either direction, combined IOs use "SubscriptionCombinationGroup" for inputs and
            // "SubscriptionCombinationGroupOfOut" for outputs. Only the first item of the cloned
            // group is considered, and the result is null when it is not a ButtonSelecter.
            ButtonSelecter resultButton = null;
            BaseNode groupItem = null;
            if (isInput)
            {
                if (vmIO.IsLeafNode)
                {
                    groupItem = GroupsRoot.GetInstance()["SubscriptionFilterGroup"];
                }
                else
                {
                    groupItem = GroupsRoot.GetInstance()["SubscriptionCombinationGroup"];
                }
            }
            else
            {
                if (vmIO.IsLeafNode)
                {
                    groupItem = GroupsRoot.GetInstance()["SubscriptionFilterGroup"];
                }
                else
                {
                    groupItem = GroupsRoot.GetInstance()["SubscriptionCombinationGroupOfOut"];
                }
            }
            //找到触发器所在组结点并找到该组
            if (groupItem is GroupInfoItem groupTemplate)
            {
                var groupContainer = groupTemplate.Clone<GroupInfoItem>();
                if (groupContainer != null)
                {
                    if (groupContainer.Items != null)
                    {
                        foreach (var item1 in groupContainer.Items)
                        {
                            resultButton = item1 as ButtonSelecter;
                            break;
                        }
                    }
                }
            }

            //弹出选择(滤波器/组合包) 得到触发器
            if (resultButton != null)
            {
                resultButton.SetParentNode(owner);
                // DropOpenSetter receives the IO type for combined IOs and the IO name for leaves;
                // the first Setter of the first Trigger and the first Initer receive the IO name.
                // These First calls throw InvalidOperationException when the template lacks such
                // entries, and InniterBusiness runs only after all parameters are set.
                resultButton.DropOpenSetter.OperationParams = vmIO.TypeName;
                if (vmIO.IsLeafNode)
                    resultButton.DropOpenSetter.OperationParams = vmIO.Name;
                resultButton.Triggers.OfType<Trigger>().First().Setters.OfType<Setter>().First().OperationParams = vmIO.Name;
                resultButton.Initers.OfType<Setter>().First().OperationParams = vmIO.Name;
                resultButton.InniterBusiness();
                return resultButton;
            }
            else
                return null;
        }

        /// <summary>
        /// 依据数据显示对象返回其触发器
        /// </summary>
        /// <param name="displayObj"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static ButtonSelecter GetButtonSelecterFromGroup(this Object displayObj, object owner)
        {
            // Same as GetButtonSelecter but with the fixed group
            // "ObjectSubscriptionCombinationGroup"; the drop setter receives the object's TypeA
            // and the trigger and initer receive its Name.
            ButtonSelecter resultButton = null;
            var groupItem = GroupsRoot.GetInstance()["ObjectSubscriptionCombinationGroup"];
            //找到触发器所在组结点并找到该组
            if (groupItem is GroupInfoItem groupTemplate)
            {
                var groupContainer = groupTemplate.Clone<GroupInfoItem>();
                if (groupContainer != null)
                {
                    if (groupContainer.Items != null)
                    {
                        foreach (var item1 in groupContainer.Items)
                        {
                            resultButton = item1 as ButtonSelecter;
                            break;
                        }
                    }
                }
            }

            string typeName = displayObj.TypeA;
            //弹出选择(滤波器/组合包) 得到触发器
            if (resultButton != null)
            {
                resultButton.SetParentNode(owner);
                resultButton.DropOpenSetter.OperationParams = typeName;

                resultButton.Triggers.OfType<Trigger>().First().Setters.OfType<Setter>().First().OperationParams = displayObj.Name;
                resultButton.Initers.OfType<Setter>().First().OperationParams = displayObj.Name;
                resultButton.InniterBusiness();
                return resultButton;
            }
            else
                return null;
        }


        /// <summary>
        /// Strips one pair of enclosing "%" from the IO name. Example: "%3 Foo%" becomes "3 Foo",
        /// "Foo" stays as is, and a lone "%" stays because its length is 1. A null IO gives an
        /// empty string, an empty name gives null, and any exception gives an empty string.
        /// </summary>
        public static string RealName(this VmIO vmIO)
        {
            try
            {
                if (vmIO == null)
                {
                    return "";
                }
                if (string.IsNullOrEmpty(vmIO.Name))
                    return null;
                string tmp = vmIO.Name;
                if (tmp[0] == '%' && tmp[tmp.Length - 1] == '%' && tmp.Length > 1)
                {
                    return tmp.Substring(1, tmp.Length - 2);
                }
                else
                    return tmp;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// 全局变量-绑定/重新绑定
        /// </summary>
        /// <param name="io"></param>
        /// <param name="strGlobalVariableName"></param>
        /// <exception cref="Exception"></exception>
        public static void BindingGlobalVariable(this IVmIO io, string strGlobalVariableName)
        {
            // Builds the SDK bind structure and sends it to the global module manager. A structure
            // with nNum 0, produced when module 13000 or the IO's owner is missing, is reported as
            // a localized exception instead of being sent. On success Tag takes the variable name
            // and a "Tag" change notification is raised through the ModelBase cast.
            LogHelper.objLog.Info("输出参数" + io.FullName + " try Binding GlobalVariable " + strGlobalVariableName);

            var root = ConvertToBindRelationStruct(io, strGlobalVariableName);

            if (root.nNum != 0)
            {
                try
                {
                    ServerSDKManager.serverSDKManager.mGlobalModuleManager.BindGlobalVarParam(root);
                    io.Tag = strGlobalVariableName;
                    (io as ModelBase).OnPropertyChanged("Tag");
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
                //弹出无此依赖模块
                throw new Exception(AppLocalizationService.GetLang("Lang_GlobalVariableGetModuleListERR"));
            }
        }

        //GlobalVariable器
        private static QUALAVEX_BIND_GLOBALVAR_PARAM_INFO_LIST ConvertToBindRelationStruct(IVmIO io, string GlobalVarName)
        {
            // Fills exactly one entry of a 128-slot array, binding global variable GlobalVarName
            // on module 13000 to parameter io.Name of io's owner, with both names as fixed
            // 128-byte UTF-8 fields. Without module 13000 or an owner, nNum is 0 and the array is
            // left unset.
            QUALAVEX_BIND_GLOBALVAR_PARAM_INFO_LIST paramInfoList = new QUALAVEX_BIND_GLOBALVAR_PARAM_INFO_LIST();
            var module = VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);

            if (module != null && io.Owner != null)
            {
                int nModuleId = (int)module.ID;

                paramInfoList.nNum = 1;
                paramInfoList.astBindGlobalVarList = new QUALAVEX_BIND_GLOBALVAR_PARAM_INFO[128];

                paramInfoList.astBindGlobalVarList[0].nModuleId = (uint)nModuleId;
                paramInfoList.astBindGlobalVarList[0].strParamName = StringUtil.UTF8GetFixLenBytes(GlobalVarName, 128);

                paramInfoList.astBindGlobalVarList[0].stBindValue = new QUALAVEX_SUBSCRIBE_MODU_PARAM_INFO();
                paramInfoList.astBindGlobalVarList[0].stBindValue.eVarType = (QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE)SubScribeVarType.ModuleParam;

                paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue = new QUALAVEX_VARIABLE_VALUE_INFO();
                paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue.eIndexType = (QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE)ParamIndexType.Index;

                paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue.strIndexConstant = new byte[256];
                // The index constant is the 4-byte form of the int 0, copied into the start of a
                // 256-byte field, paired with index type Index.
                byte[] IndexConstant = BitConverter.GetBytes(0);
                for (int i = 0; i < IndexConstant.Length; i++)
                {
                    paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue.strIndexConstant[i] = IndexConstant[i];
                }

                paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue.stModuleParam = new QUALAVEX_SUBSCRIBE_MODULE_PARAM_INFO();
                paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue.stModuleParam.nModuleId = (int)io.Owner.ID;
                paramInfoList.astBindGlobalVarList[0].stBindValue.stVariableValue.stModuleParam.byParamName = StringUtil.UTF8GetFixLenBytes(io.Name, 128);

                // Only int, float and string set eGlobalVarType; any other IO type leaves that
                // field at its default value.
                switch (io.TypeName)
                {
                    case "int":
                        {
                            paramInfoList.astBindGlobalVarList[0].eGlobalVarType = (QUALAVEX_ENUM_MODULE_RESULT_TYPE)ModuleResultType.Int;
                            break;
                        }
                    case "float":
                        {
                            paramInfoList.astBindGlobalVarList[0].eGlobalVarType = (QUALAVEX_ENUM_MODULE_RESULT_TYPE)ModuleResultType.Float;
                            break;
                        }
                    case "string":
                        {
                            paramInfoList.astBindGlobalVarList[0].eGlobalVarType = (QUALAVEX_ENUM_MODULE_RESULT_TYPE)ModuleResultType.String;
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                //解绑
                paramInfoList.nNum = 0;
            }

            return paramInfoList;
        }
        /// <summary>
        /// Mirrors a Combination/Filter description as DynamicVmIO nodes under module. A
        /// Combination becomes a node typed by its Style, added to parentList, and its Filters are
        /// added recursively into that node's Childs; that node is returned. A Filter becomes a
        /// leaf typed by ValueTypeA, yet the method returns null for it, as for any other object.
        /// </summary>
        public static DynamicVmIO AddIO(this VmModule module, object obj, object parent, IList parentList)
        {
            if (obj is Combination combination)
            {
                var combinationTemp = new DynamicVmIO();
                combinationTemp.Root = module;
                combinationTemp.Parent = parent;
                combinationTemp.Name = combination.Name;
                combinationTemp.TypeName = combination.Style;
                var result = combinationTemp;
                parentList.Add(result);

                foreach (var filter in combination.Filters)
                {
                    module.AddIO(filter, result, result.Childs);
                }
                return result;
            }
            else if (obj is Filter filter)
            {
                AddLeafIO(module, filter.ValueTypeA, parent, parentList, (obj as Filter).Name);
            }
            return null;
        }
        /// <summary>
        /// Creates the leaf with module as Root and the given parent, appends it to parentList and
        /// returns it.
        /// </summary>
        public static DynamicVmIO AddLeafIO(VmModule module, string typeName, object parent, IList parentList, string ioName)
        {
            var tempLeaf = new DynamicVmIO();
            tempLeaf.Root = module;
            tempLeaf.Parent = parent;
            tempLeaf.Name = ioName;
            tempLeaf.TypeName = typeName;
            var result = tempLeaf;
            parentList.Add(result);
            return result;
        }

        /// <summary>
        /// Searches only the upstream modules and the parent, comparing FullName exactly; null when
        /// none matches.
        /// </summary>
        public static VmModule GetFrontModuleByFullName(this VmModule owner, string fullName)
        {
            var resultList = owner.GetFrontParamItems();
            return resultList.FirstOrDefault(p => p.FullName == fullName);
        }
        /// <summary>
        /// Parses the numeric ID before the first space and finds that module anywhere in set
        /// through GetAllModule. Example: "12 Blob.Center" gives ID 12, while "Blob" (no space) or
        /// "x 12" returns null. The text after the ID is not compared with the module's name.
        /// </summary>
        public static VmModule GetModuleByPath(this VmModuleSet set, string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            int index = str.IndexOf(' ', 0);
            if (index < 0)
                return null;
            string idStr = str.Substring(0, index);
            int id = -1;

            if (!int.TryParse(idStr, out id))
                return null;

            var all = new List<VmModule>();
            set.GetAllModule(all);

            return all.FirstOrDefault(p => p.ID == id);
        }

        /// <summary>
        /// Requires a "." and a resolvable ID, then uses only the text after the last "." as the
        /// indexer key. Example: "12 Foo.Out.X" finds module 12 and returns module["X"] when that
        /// is a VmIO.
        /// </summary>
        public static VmIO GetIoByPath(this VmModuleSet set, string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            if (!str.Contains('.'))
                return null;
            var module = set.GetModuleByPath(str);
            if (module == null)
                return null;

            var strs = str.Split('.');
            string result = strs.Last();
            return module[result] as VmIO;
        }

        /// <summary>
        /// Searches a small neighbourhood in fixed order: the node itself, ID 13000 at solution
        /// level, siblings in the parent set, the parent set itself, then the node's own children
        /// when it is a set. The first hit wins; an ID outside these scopes gives null.
        /// </summary>
        public static VmModule GetAroundModuleById(this VmModule node, int id)
        {
            if (node.ID == id)
                return node;
            if (id == 13000)
            {
                return VmSolution.Instance.Modules.FirstOrDefault(p => p.ID == id);
            }
            if (node.Parent is VmModuleSet parentSet)
            {
                var eNode = parentSet.Modules.FirstOrDefault(p => p.ID == id);
                if (eNode == null)
                {
                    if (parentSet.ID == id)
                        return parentSet;
                }
                else
                    return eNode;
            }
            if (node is VmModuleSet set)
            {
                var e = set.Modules.FirstOrDefault(p => p.ID == id);
                if (e != null)
                    return e;
            }

            return null;
        }
        /// <summary>
        /// Same ID parsing as GetModuleByPath, but resolves through GetAroundModuleById instead of
        /// the whole set.
        /// </summary>
        public static VmModule GetModuleByPathFromAround(this VmModule node, string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            int index = str.IndexOf(' ', 0);
            if (index < 0)
                return null;
            string idStr = str.Substring(0, index);
            int id = -1;

            if (!int.TryParse(idStr, out id))
                return null;

            return node.GetAroundModuleById(id);
        }

        /// <summary>
        /// Matches the last dotted segment against visible IOs at every depth, by raw name or
        /// localized name, preferring outputs over inputs. Example: "4 Foo.Area" searches module
        /// 4's outputs for "Area" first, then its inputs.
        /// </summary>
        public static VmIO GetIoByPathFromAround(this VmModule node, string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            if (!str.Contains('.'))
                return null;
            var module = node.GetModuleByPathFromAround(str);
            if (module == null)
                return null;

            var strs = str.Split('.');
            string paramName = strs.Last();
            var resultIo = module.Outputs.GetAllIO(null).Where(p => (p.Name == paramName || AppLocalizationService.GetLang(p.Name) == paramName) && p.Visible).FirstOrDefault();
            if (resultIo == null)
                resultIo = module.Inputs.GetAllIO(null).Where(p => (p.Name == paramName || AppLocalizationService.GetLang(p.Name) == paramName) && p.Visible).FirstOrDefault();
            return resultIo;
        }

        /// <summary>
        /// Produces "ID Name", the form that GetModuleByPath and GetModuleByPathFromAround parse
        /// back by reading up to the first space.
        /// </summary>
        public static string GetIdName(this VmModule m)
        {
            return m.ID + " " + m.Name;
        }


        /// <summary>
        /// 获得动态IO配置Str
        /// </summary>
        /// <param name="module"></param>
        /// <param name="ValueType"></param>
        /// <param name="findByNodeName"></param>
        /// <returns></returns>
        public static List<string> GetDynamicIOParamsByTypeEx(this VmModule module, string ValueType = "", string findByNodeName = "")
        {
            // Returns the names from the "name,type" pairs in the DynamicParams text, keeping only
            // pairs whose type equals ValueType when one is given. Example: "a,int;b,float;" gives
            // ["a","b"] with no type and ["a"] for "int". Pairs with fewer than two fields are
            // skipped, and any exception returns what was gathered so far.
            var result = new List<string>();
            if (module == null || module.Params == null)
                return result;

            try
            {
                var paramStr = module.Params[DynamicParamsKey];
                if (!string.IsNullOrWhiteSpace(paramStr))
                {
                    // Trim(';') removes leading and trailing separators so the split gives no
                    // empty piece at either end.
                    var arr = paramStr.Trim(';').Split(';');
                    foreach (var item in arr)
                    {
                        var ss = item.Split(',');
                        if (ss.Count() < 2)
                            continue;
                        if (!string.IsNullOrWhiteSpace(ValueType) && ss[1] != ValueType)
                            continue;
                        result.Add(ss[0]);
                    }
                }

                return result;
            }
            catch
            {
                return result;
            }
        }

        /// <summary>
        /// 找到当前流程级上游图像源
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static IVmModule GetRelatedImageSourceModule(this IVmModule module)
        {
            //1.找到一个入参io
            VmIO inPutIo = ((module as IVmModule)?.GetVmIOByType("Inputs", new string[] { "IMAGE" }) as List<VmIO>)?.FirstOrDefault();

            //2.找到 关系数组IO找到上级非图像源 通过关联出参IO
            var ioTmp = inPutIo?.RelateIO?.Root;
            // Walks upstream through IMAGE inputs: from the first IMAGE input, take the module
            // owning its linked output, and repeat until a module implementing IImageSourceNode is
            // reached. A missing link or reaching a module set returns null. Example: C ← B ← A
            // with A an image source, called on C, returns A.
            while (!(ioTmp is IImageSourceNode))
            {
                if (ioTmp == null || ioTmp is IVmModuleSet)
                {
                    return null;
                }
                else
                {
                    inPutIo = (ioTmp?.GetVmIOByType("Inputs", new string[] { "IMAGE" }) as List<VmIO>)?.FirstOrDefault();
                    ioTmp = inPutIo?.RelateIO?.Root;
                }
            }

            return ioTmp;
        }


        /// <summary>
        /// 流程级运行检查扩展
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="workStateInfo"></param>
        /// <returns></returns>
        public static bool RunCheck(this VmProcedure procedure, ref string workStateInfo)
        {
            // IsReady is three-valued. null and false each write a different localized message
            // into workStateInfo, false naming UnReadyModuleID and UnReadyModuleName, and both
            // return false; only true returns true and leaves workStateInfo untouched.
            if (procedure.IsReady == false || procedure.IsReady == null)
            {
                if (procedure.IsReady == null)
                {
                    workStateInfo = AppLocalizationService.GetLang("等待添加组件");
                }
                if (procedure.IsReady == false)
                {
                    workStateInfo = procedure.UnReadyModuleID + " " + procedure.UnReadyModuleName + " " + AppLocalizationService.GetLang("Param not Complete");
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Replaces solution.CustomModule with a new ExternModule when it is null or of another
        /// type, then returns it through the as-cast.
        /// </summary>
        public static ExternModule GetCustomModule(this VmSolution solution)
        {
            if (!(solution.CustomModule is ExternModule))
            {
                solution.CustomModule = new ExternModule();
            }
            return solution.CustomModule as ExternModule;
        }

        /// <summary>
        /// 流程后继组件使用前置ROI，前置组件修改ROI（修改后均开启ROI更新）
        /// </summary>
        /// <param name="vmModule"></param>
        public static void UpdateROI(this IVmModule vmModule)
        {

            // Uses the cached root from GetParamRoot, creating it on first use; the cast requires
            // the module to be a VmModule.
            var paramRoot = (vmModule as VmModule).Params.GetParamRoot();
            paramRoot.UpdateROI();// 标记 ROI 修改过的组件， 以便流程查找使用过的 ROI 的组件，刷新 ROI
        }

        /// <summary>
        /// Visits the module and, recursively, every downstream module, with checkedModules
        /// stopping a second visit. For each non-set module, subscribed values whose text starts
        /// with a module ID that is neither upstream, the parent, nor 13000 are cleared. Example: a
        /// value subscribed to "7 Foo.Out" is cleared once module 7 is no longer in front of this
        /// module.
        /// </summary>
        public static void UnSubModuleRunParam(this IVmModule vmModule, List<IVmModule> checkedModules = null)
        {
            if (checkedModules == null)
                checkedModules = new List<IVmModule>();
            if (checkedModules.Contains(vmModule))
                return;
            checkedModules.Add(vmModule);

            // The upstream set is computed once per visited module, before its values are checked.
            var preModules = (vmModule as VmModule).GetFrontParamItems();
            if (!(vmModule is VmModuleSet))
            {
                var paramRoot = (vmModule as VmModule).Params.GetParamRoot();
                var allItems = paramRoot.GetItem(p => p is ValueBase)?.ToList();
                if (allItems != null)
                {
                    foreach (var valueBase in allItems)
                    {
                        if ((valueBase as ValueBase).IsSubA)
                        {
                            string strSub = (valueBase as ValueBase).SubData.CurValueA;
                            if (!string.IsNullOrEmpty(strSub))
                            {
                                var strArr = strSub.Split(' ');
                                if (strArr.Length > 0)
                                {
                                    var idStr = strArr[0];
                                    // The first space-separated token must be an integer;
                                    // otherwise int.Parse throws FormatException and the walk
                                    // stops there.
                                    int nId = int.Parse(idStr);
                                    var vmMoInFront = preModules.Any((p) => p.ID == nId);
                                    if (vmMoInFront == false && nId != 13000)
                                    {
                                        (valueBase as ValueBase).SubData.CurValueA = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Downstream modules are reached through NextModules, so a module only connected
            // upstream is not visited.
            foreach (VmModule vmNextModule in vmModule.NextModules)
            {
                if (!checkedModules.Contains(vmNextModule))
                {
                    vmNextModule.UnSubModuleRunParam(checkedModules);
                }
            }
        }

    }
}
