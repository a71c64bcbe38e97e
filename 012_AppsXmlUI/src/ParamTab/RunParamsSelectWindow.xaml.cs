/*
 * A WPF dialog for choosing run parameters across every procedure and module of the solution that
 * owns the decorated source module. RunParamsSelectData walks procedures, then modules and nested
 * module sets, and builds Holder trees whose leaves are RunParamsBaseNode objects. Each node wraps
 * a NameValueItem or a DynamicIO. Nodes are cached per module ID in AllModuleRunParams, so
 * toggling OutputEnabled in the tree changes the same objects that confirmation later collects.
 * ModuleInputSelectData reuses the walk to list module input IOs instead. The window rebuilds the
 * tree when the type filter changes and, on confirm, accepts at most 32 checked nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Apps.Localization;
using Apps.XmlParser.ParamTab;
using Apps.XmlUI.ParamTab;
using VM.Controls;
using VMControls.Interface;

namespace Apps.XmlUI.ParamTab
{
    /// <summary>
    /// RunParamsSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RunParamsSelectWindow : BaseWindow
    {
        //最多添加32个
        private const int MaxCheckedCount = 32;
        /// <summary>
        /// SelectRunParams is set before InitializeComponent and DataContext, so bindings first see
        /// the caller's earlier selection; the tree source comes from paramsData.DecorateSource as
        /// the caller prepared it.
        /// </summary>
        public RunParamsSelectWindow(List<RunParamsBaseNode> selectRunparams, RunParamsSelectData paramsData)
        {
            runParamsSelectData = paramsData;
            runParamsSelectData.SelectRunParams = selectRunparams;
            InitializeComponent();
            DataContext = runParamsSelectData;
 
        }

        /// <summary>
        /// The binding source for the whole window; after either constructor it is the DataContext.
        /// </summary>
        private RunParamsSelectData runParamsSelectData = null;
        /// <summary>
        /// Uses the base RunParamsSelectData with no prior selection; dataSource becomes
        /// DecorateSource, from which GetProcessHolderTree finds the solution.
        /// </summary>
        public RunParamsSelectWindow(object dataSource)
        {
            runParamsSelectData = new RunParamsSelectData();
            InitializeComponent();
            runParamsSelectData.DecorateSource = dataSource;
            DataContext = runParamsSelectData;
        }

        /// <summary>
        /// Returns the caller's list until the user confirms; after confirm it returns the list
        /// rebuilt by GetSelectedRunParams.
        /// </summary>
        public List<RunParamsBaseNode> GetSelectedParams()
        {
            return runParamsSelectData?.SelectRunParams;
        }

        /// <summary>
        /// Replaces the selection used to pre-check nodes on the next tree build; nodes already
        /// cached keep their state.
        /// </summary>
        public void SetSelectedParams(List<RunParamsBaseNode> selectRunparams)
        {
            if (runParamsSelectData != null)
            {
                runParamsSelectData.SelectRunParams = selectRunparams;
            }
        }

        //确定
        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            // Rebuilds SelectRunParams from the cached nodes with OutputEnabled set, so the count
            // check below sees the current tree state.
            runParamsSelectData.GetSelectedRunParams();

            // The limit is MaxCheckedCount, 32: with 33 checked nodes the message shows and the
            // window stays open, and with 32 it closes.
            if(runParamsSelectData.SelectRunParams != null && runParamsSelectData.SelectRunParams.Count > MaxCheckedCount)
            {
                //最多添加32
                DorderixMessageBox.Show(AppLocalizationService.GetLang("最多添加")+ ":"+ MaxCheckedCount);
                // The rebuilt selection stays in SelectRunParams even though the dialog stays
                // open.
                return;
            }
            // Setting DialogResult to true tells the ShowDialog caller to read GetSelectedParams.
            DialogResult = true;
            Close();
        }



        //删除
        private void Delete_OnHandler(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's node; any other context makes node null and
            // the click does nothing.
            var node = ((sender as Button)?.DataContext as RunParamsBaseNode);
            if (node != null)
            {
                // Unchecking the node is the removal: if it is one of the cached nodes, the next
                // confirm leaves it out.
                node.OutputEnabled = false;
            }
        }
        private void SearchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; that hits GetValueType's default
            // branch and shows all types.
            runParamsSelectData.GetSelectRunParams(SearchComboBox.SelectedIndex);
        }
    }


    /// <summary>
    /// 变量枚举类
    /// </summary>
    public class RunParamsSelectData : INotifyPropertyChanged,IDecorate
    {
        //全部工程运行参数
        public Dictionary<int,IList<RunParamsBaseNode>> AllModuleRunParams = new Dictionary<int, IList<RunParamsBaseNode>>();
        /// <summary>
        /// Null is the marker for "all types": the base GetSelectRunParams checks it to choose the
        /// unfiltered path.
        /// </summary>
        public static readonly string[] allType = null;
        public static readonly string[] intType = new string[] { "integer", "integerbettween" };
        public static readonly string[] floatType = new string[] { "float", "floatbettween" };
        public static readonly string[] stringType = new string[] { "string", "stringcompare", "stringex" };
        /// <summary>
        /// Backing store for EnumEntrysA, the root of the tree shown in the window.
        /// </summary>
        private IEnumerable EnumEntrys;
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(proName));
        }
        
        /// <summary>
        /// Labels are listed in the same order as the searchType cases in GetValueType: all,
        /// integer, float, string. A new list is built on each read.
        /// </summary>
        public List<string> SelectedType
        {
            get
            {
                return new List<string>()
                {
                    AppLocalizationService.GetLang("All_Type"), AppLocalizationService.GetLang("Lang_Integer"),AppLocalizationService.GetLang("Lang_Float"),AppLocalizationService.GetLang("Lang_String")
                };
            }
        }

        /// <summary>
        /// Builds the tree for a type filter, for example index 2 gives floatType and isAllType
        /// false. The flat RunParamsA list is built once, from whatever the first pass cached.
        /// </summary>
        public virtual void GetSelectRunParams(int index)
        {
            string[] valueType = GetValueType(index);
            bool isAllType = false;
            // Only an all-types pass fills the cache, so a filtered pass shows only modules an
            // earlier all-types pass already cached.
            if (valueType == null)
            {
                isAllType = true;
            }

            // AllModuleRunParams is passed by ref and grows as uncached modules are met;
            // SelectRunParams only seeds checked states for new nodes.
            EnumEntrysA = GetRunParamsTree(valueType, ref AllModuleRunParams, SelectRunParams, isAllType);
            // Because it is set only while null, later filter changes leave RunParamsA unchanged.
            if(RunParamsA == null)
            {
                RunParamsA = GetRunParams();
            }
        }

        List<RunParamsBaseNode> RunParams = null;
        /// <summary>
        /// 获取所有变量列表，用于设置选择变量
        /// </summary>
        /// <returns></returns>
        public List<RunParamsBaseNode> GetRunParams()
        {
            // Concatenates each module's cached list in dictionary order and skips null lists; an
            // empty cache gives an empty list, never null.
            List<RunParamsBaseNode> allRunparams = new List<RunParamsBaseNode>();
            if(AllModuleRunParams != null)
            {
                foreach (var item in AllModuleRunParams)
                {
                    if (item.Value != null)
                        allRunparams.AddRange(item.Value);
                }
            }
           
            return allRunparams;
        }
        /// <summary>
        /// The selected node list: the caller's list before confirmation, then a fresh list from
        /// GetSelectedRunParams.
        /// </summary>
        public List<RunParamsBaseNode> SelectRunParams = null;
        /// <summary>
        /// 获取选中的所有运行参数
        /// </summary>
        public void GetSelectedRunParams()
        {
            // Clear empties the old list object itself, so a list the caller passed in is emptied
            // too before a new one replaces it.
            SelectRunParams?.Clear();
            SelectRunParams = new List<RunParamsBaseNode>();
            if(AllModuleRunParams != null)
            {
                foreach (var item in AllModuleRunParams)
                {
                    // Only nodes checked in the tree, that is OutputEnabled true, are collected,
                    // in cache order.
                    if (item.Value != null)
                        SelectRunParams.AddRange(item.Value.Where(x => x.OutputEnabled).ToList());
                }

            }

        }
        /// <summary>
        /// Raises a change on every set, even with the same reference, so the bound tree reloads on
        /// each filter change.
        /// </summary>
        public IEnumerable EnumEntrysA
        {
            get
            {
                return EnumEntrys;
            }
            set
            {
                EnumEntrys = value;
                OnPropertyChanged("EnumEntrysA");
            }
        }
        public string WindowTitle { get; set; }
        /// <summary>
        /// Flat list of all cached nodes, filled once by GetSelectRunParams.
        /// </summary>
        public List<RunParamsBaseNode> RunParamsA
        {
            get
            {
                return RunParams;
            }

            set
            {
                RunParams = value;
                OnPropertyChanged("RunParamsA");
            }
        }
        /// <summary>
        /// 根据搜索类型搜索
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string[] GetValueType(int index)
        {
            // The int index is cast to searchType; any index that matches no case, such as -1,
            // falls back to all types.
            switch ((searchType)index)
            {
                case searchType.AllType:
                    return allType;
                case searchType.IntType:
                    return intType;
                case searchType.FloatType:
                    return floatType;
                case searchType.StringType:
                    return stringType;
                default:
                    return allType;
            }

        }


        /// <summary>
        /// Expected to be an IVmModule whose Parent is a VmSolution; anything else makes
        /// GetProcessHolderTree return null and the tree empty.
        /// </summary>
        public object DecorateSource { get; set; }

        /// <summary>
        /// Recursive step: a module set recurses into its child modules, while a plain module
        /// becomes a leaf holding its parameter nodes.
        /// </summary>
        public virtual void GetSubRunParamsTree(Holder module, string[] valueType, ref Dictionary<int, IList<RunParamsBaseNode>> allrunParams, List<RunParamsBaseNode> selectrunParams, bool isAllType = true, string searchModuleFilter = "")
        {
            // Module sets are tested first, so a holder matching both interfaces is treated as a
            // set.
            if (module.HolderTarget is IVmModuleSet)
            {
                var modulesetTree = GetModuleHolderTree(module.HolderTarget as VM.Core.VmModuleSet, module, searchModuleFilter);
                foreach (var item in modulesetTree)
                {
                    GetSubRunParamsTree(item, valueType, ref allrunParams, selectrunParams, isAllType, searchModuleFilter);
                    // Only children that ended up with entries are attached, so empty branches are
                    // pruned from the set.
                    if (item.EnumEntrysA != null && ((System.Collections.ObjectModel.ObservableCollection<object>)item.EnumEntrysA).Count > 0)
                    {
                        ((System.Collections.ObjectModel.ObservableCollection<object>)module.EnumEntrysA).Add(item);
                    }
                }
            }
            else if (module.HolderTarget is IVmModule)
            {
                // The module ID is the cache key; one module reached along more than one path
                // shares one node list.
                int moduleid = (int)((module.HolderTarget as VM.Core.VmModule).ID);

                IList<RunParamsBaseNode> subrunParams = null;
                // Cache miss: nodes are created from the module's parameter root, but they are
                // stored only on an all-types pass.
                if (!allrunParams.ContainsKey(moduleid))
                {
                    var algTree = (module.HolderTarget as VM.Core.VmModule)?.Params?.GetParamRoot();
                    if (algTree == null)
                    {
                        return;
                    }
                    var targetTree = algTree.GetRunParamsTree();

                    if (targetTree != null)
                    {
                        // On a filtered pass with a cache miss, subrunParams stays null and the
                        // module shows nothing.
                        if (isAllType)
                        {
                            subrunParams = targetTree.Select(p => new RunParamsBaseNode()
                            {
                                OutputEnabled = p.OutputEnabled,
                                TargetObject = p.HolderTarget as NameValueItem,
                                ParentTree = module
                            }).ToList();

                            // Restores earlier choices: for each selected node of this module, the
                            // new node with the same Name takes its OutputEnabled. Unmatched names
                            // are ignored.
                            if (selectrunParams != null)
                            {
                                foreach (var item in selectrunParams.Where(x => x.ModuleID == (uint)moduleid))
                                {
                                    // Matching is by Name only within the module; with duplicate
                                    // names, only the first new node takes the state.
                                    var tmp = subrunParams.FirstOrDefault(x => x.Name == item.Name);
                                    if (tmp != null)
                                    {
                                        tmp.OutputEnabled = item.OutputEnabled;
                                    }
                                }

                            }
                            // Add would throw on a repeat key, but the cache check above makes
                            // this branch run only for unseen IDs.
                            allrunParams.Add(moduleid, subrunParams);
                        }
                    }
                }
                else
                {
                    // Filtering lowercases DisplayType, so "FloatBettween" matches "floatbettween"
                    // in floatType; a null DisplayType matches nothing.
                    subrunParams =isAllType? allrunParams[moduleid]: allrunParams[moduleid].Where(x => valueType.Contains(x.DisplayType?.ToLower())).ToList();
                    foreach (var item in subrunParams)
                    {
                        item.ParentTree = module;
                    }

                }

                // The reused cached nodes have their ParentTree reset above, so change notices
                // bubble to the holder now shown.
                if (subrunParams != null && subrunParams.Count > 0)
                {
                    module.EnumEntrysA = new System.Collections.ObjectModel.ObservableCollection<object>(subrunParams);
                }
            }
        }

        /// <summary>
        /// Builds the full tree: one holder per procedure, then its modules filtered by
        /// searchModuleFilter, then each module's subtree. Procedures are returned even when no
        /// module under them has entries.
        /// </summary>
        public virtual IList<Holder> GetRunParamsTree(string[] valueType, ref Dictionary<int, IList<RunParamsBaseNode>> allrunParams, List<RunParamsBaseNode> selectrunParams, bool isAllType = true, string searchModuleFilter = "")
        {
            // Null here, meaning no usable DecorateSource, makes the method return null, and the
            // window shows no tree.
            var processTree = GetProcessHolderTree();

            if (processTree == null)
            {
                return null;
            }
            foreach (var item in processTree)
            {

                var modulesetTree = GetModuleHolderTree(item.HolderTarget as VM.Core.VmProcedure, item, searchModuleFilter);



                foreach (var subItem in modulesetTree)
                {
                    GetSubRunParamsTree(subItem, valueType, ref allrunParams, selectrunParams, isAllType, searchModuleFilter);
                    // A module with no matching parameters is left out of its procedure's
                    // children.
                    if (subItem.EnumEntrysA != null && ((System.Collections.ObjectModel.ObservableCollection<object>)subItem.EnumEntrysA).Count > 0)
                    {
                        ((System.Collections.ObjectModel.ObservableCollection<object>)item.EnumEntrysA).Add(subItem);
                    }
                }
            }

            return processTree;
        }
        /// <summary>
        /// Lists the solution's procedures as the tree roots, each holder pointing at its
        /// VmProcedure.
        /// </summary>
        public IList<Holder> GetProcessHolderTree()
        {
            if (DecorateSource == null)
            {
                return null;
            }

            // Only an IVmModule source is handled; other objects, or a module whose Parent is not
            // a VmSolution, give null.
            if (DecorateSource is IVmModule)
            {
                var solution = ((DecorateSource as IVmModule).Parent as VM.Core.VmSolution);
                if (solution != null)
                {
                    return solution.Modules.OfType<VM.Core.VmProcedure>().Select(p => new Holder()
                    {
                        DisplayNameA = p.Name,
                        HolderTarget = p
                    }).ToList();
                }               
            }
           

            return null;
        }

        /// <summary>
        /// Wraps each child module of proc in a Holder linked to parent, for tree display and
        /// notice bubbling.
        /// </summary>
        public IList<Holder> GetModuleHolderTree(VM.Core.VmModuleSet proc, Holder parent, string filter)
        {
            // The match is a case-sensitive substring test on the name; the default empty filter
            // matches every module.
            return proc.Modules.Where(p => p.Name.Contains(filter)).Select(p => new Holder()
            {
                DisplayNameA = p.Name,
                HolderTarget = p,
                ParentTree = parent
            }).ToList();
        }

    }

    /// <summary>
    /// Dataconfig节点
    /// </summary>
    public class RunParamsBaseNode : IOutputTree
    {
        private IOutputTree _parentTree;
        /// <summary>
        /// Checked state shown in the tree and read by GetSelectedRunParams and Delete_OnHandler.
        /// </summary>
        public bool OutputEnabled
        {
            get { return _outputEnabled; }
            set
            {
                // Raising only on a real change avoids extra notices when restoring a state that
                // is already set.
                if (value != _outputEnabled)
                {
                    _outputEnabled = value;
                    OnPropertyChanged("OutputEnabled");
                    // Bubbles the change up the holder chain so parent rows can refresh their view
                    // of their children.
                    OnPropertyChangedParentTree("OutputEnabled");
                }
            }
        }

        /// <summary>
        /// Set when a node is created and again each time a cached node is placed under a new
        /// holder.
        /// </summary>
        public IOutputTree ParentTree
        {
            get { return _parentTree; }
            set { _parentTree = value; }
        }

        private bool _outputEnabled = false;
        //存储对象
        public object TargetObject = null;
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Name shown for the row: a NameValueItem gives its localized display name, and a
        /// DynamicIO gives its name without enclosing percent signs.
        /// </summary>
        public string DisplayNameA
        {
            get
            {
                if (TargetObject is NameValueItem)
                {
                    return (TargetObject as NameValueItem).MultiLanguageDisplayNameA;
                }
                else if (TargetObject is DynamicIO)
                {
                    // Strips one leading and trailing '%', so "%Width%" becomes "Width"; a lone
                    // "%" fails the length test and stays "%".
                    if ((TargetObject as DynamicIO).NameA[0] == '%' && (TargetObject as DynamicIO).NameA[(TargetObject as DynamicIO).NameA.Length - 1] == '%' && (TargetObject as DynamicIO).NameA.Length > 1)
                    {
                        return (TargetObject as DynamicIO).NameA.Substring(1, (TargetObject as DynamicIO).NameA.Length - 2);
                    }
                    else
                        return (TargetObject as DynamicIO).NameA;
                }
                return null;
            }
        }
        /// <summary>
        /// The same '%' stripping as DisplayNameA, applied to any given name; used when building
        /// the full name.
        /// </summary>
        public string DisplayIoName(string name)
        {
            if (name[0] == '%' && name[name.Length - 1] == '%' && name.Length > 1)
            {
                return name.Substring(1, name.Length - 2);
            }
            else
                return name;
        }
        /// <summary>
        /// Qualified name: the NameValueItem's full display name, or for a DynamicIO the root's
        /// FullName, a dot, then the stripped IO name.
        /// </summary>
        public string FunllParamsNameA
        {
            get
            {
                if (TargetObject is NameValueItem)
                {
                    return (TargetObject as NameValueItem).FullDisplayName;
                }
                else if (TargetObject is DynamicIO)
                {
                    return (TargetObject as DynamicIO).IoDataSource.Root.FullName + "." + DisplayIoName((TargetObject as DynamicIO).NameA);
                }
                return null;
            }
        }
        /// <summary>
        /// Type string used by the type filter, lowercased there; null for a TargetObject of any
        /// other kind.
        /// </summary>
        public string DisplayType
        {
            get
            {
                if (TargetObject is NameValueItem)
                {
                    return (TargetObject as NameValueItem).DisplayType;
                }
                else if (TargetObject is DynamicIO)
                {
                    return (TargetObject as DynamicIO).ValueTypeA;
                }

                return null;
            }
        }
        public string Name
        {
            get
            {
                if (TargetObject is NameValueItem)
                {
                    return (TargetObject as NameValueItem).NameA;
                }
                else if (TargetObject is DynamicIO)
                {
                    return (TargetObject as DynamicIO).NameA;
                }

                return null;
            }
        }
        /// <summary>
        /// Owning module ID, used to match earlier selections to this module's new nodes; null when
        /// the owner can't be found.
        /// </summary>
        public uint? ModuleID
        {
            get
            {
                if (TargetObject is NameValueItem)
                {
                    return (TargetObject as NameValueItem).GetVmModule()?.ID;
                }
                else if (TargetObject is DynamicIO)
                {
                    return (TargetObject as DynamicIO).IoDataSource?.Root.ID;
                }

                return null;
            }
        }

        private bool? checkEnabled = null;

        /// <summary>
        /// Separate three-state flag with the same change-only notice and bubbling as
        /// OutputEnabled.
        /// </summary>
        public bool? CheckEnabled
        {
            get
            {
                return checkEnabled;
            }

            set
            {
                if (checkEnabled != value)
                {
                    checkEnabled = value;
                    OnPropertyChanged("CheckEnabled");

                    OnPropertyChangedParentTree("CheckEnabled");
                }
            }
        }

        /// <summary>
        /// Notifies the parent, then asks the parent to pass the notice on, so it reaches every
        /// ancestor up to the root.
        /// </summary>
        public void OnPropertyChangedParentTree(string name)
        {
            ParentTree?.OnPropertyChanged(name);
            ParentTree?.OnPropertyChangedParentTree(name);

        }
    }
    /// <summary>
    /// 模块输入变量选择
    /// </summary>
    public class ModuleInputSelectData : RunParamsSelectData
    {
        /// <summary>
        /// All-types list for inputs; GetSelectRunParams tests this exact array instance to detect
        /// the unfiltered case.
        /// </summary>
        private string[] IoallType = new string[] { "int", "float", "string" };
        /// <summary>
        /// Input types passed to GetInputTreeNode as the types to exclude.
        /// </summary>
        private string[] ExceptType = new string[] { "IMAGE", "ROIBOX", "ROIANNULUS", "ANNULUS", "FIXTURE" };
        /// <summary>
        /// Same index mapping as the base class, but with IO type names; the single-type cases
        /// return new arrays, so only IoallType means "all".
        /// </summary>
        public override string[] GetValueType(int index)
        {
            switch ((searchType)index)
            {
                case searchType.AllType:
                    return IoallType;
                case searchType.IntType:
                    return new string[] { "int" };
                case searchType.FloatType:
                    return new string[] { "float" };
                case searchType.StringType:
                    return new string[] { "string" };
                default:
                    return IoallType;
            }

        }

        /// <summary>
        /// Same flow as the base version, but "all" is detected by reference to IoallType rather
        /// than by null.
        /// </summary>
        public override void GetSelectRunParams(int index)
        {
            string[] valueType = GetValueType(index);
            bool isAllType = false;
            if (valueType == IoallType)
            {
                isAllType = true;
            }

            EnumEntrysA = GetRunParamsTree(valueType, ref AllModuleRunParams, SelectRunParams, isAllType);
            if (RunParamsA == null)
            {
                RunParamsA = GetRunParams();
            }
        }

        public override void GetSubRunParamsTree(Holder module, string[] valueType, ref Dictionary<int, IList<RunParamsBaseNode>> allrunParams, List<RunParamsBaseNode> selectrunParams, bool isAllType = true, string searchModuleFilter = "")
        {
            // Module sets are handled here too: their own inputs are listed first, and then their
            // child modules are walked below.
            if (module.HolderTarget is IVmModule || module.HolderTarget is IVmModuleSet)
            {
                // The holder target is read as a VmModule for both kinds, since the set's ID keys
                // the cache as well.
                int moduleid = (int)((module.HolderTarget as VM.Core.VmModule).ID);

                // Starts empty rather than null, so an uncached module on a filtered pass just
                // yields no entries.
                IList<RunParamsBaseNode> subrunParams = new List<RunParamsBaseNode>();
                if (!allrunParams.ContainsKey(moduleid))
                {
                    // Fetches the module's input nodes limited to valueType and excluding
                    // ExceptType; each becomes a node wrapping its DynamicIO.
                    var inputList = VmModuleExtern.GetInputTreeNode(module.HolderTarget as VM.Core.VmModule, valueType, ExceptType, "");

                    if (inputList != null)
                    {
                        if (isAllType)
                        {
                            foreach (Holder item in inputList)
                            {

                                subrunParams.Add(new RunParamsBaseNode()
                                {
                                    OutputEnabled = item.OutputEnabled,
                                    TargetObject = item.HolderTarget as DynamicIO,
                                    ParentTree = module
                                });
                            }

                            if (selectrunParams != null)
                            {
                                // Same name-based restore of earlier choices as the base class,
                                // matching on module ID.
                                foreach (var item in selectrunParams.Where(x => x.ModuleID == moduleid))
                                {
                                    var tmp = subrunParams.FirstOrDefault(x => x.Name == item.Name);
                                    if (tmp != null)
                                    {
                                        tmp.OutputEnabled = item.OutputEnabled;
                                    }
                                }

                            }
                            allrunParams.Add(moduleid, subrunParams);
                        }
                    }
                }
                else
                {
                    // Cached input nodes are filtered by lowercased ValueTypeA, so "Int" matches
                    // "int".
                    subrunParams = isAllType?allrunParams[moduleid]: allrunParams[moduleid].Where(x => valueType.Contains(x.DisplayType?.ToLower())).ToList();
                    foreach (var item in subrunParams)
                    {
                        item.ParentTree = module;
                    }
                }

                if (subrunParams != null && subrunParams.Count > 0)
                {
                    module.EnumEntrysA = new System.Collections.ObjectModel.ObservableCollection<object>(subrunParams);
                }
            }
            // For a module set, child modules that have entries are appended after the set's own
            // inputs in its EnumEntrysA.
            if (module.HolderTarget is IVmModuleSet)
            {
                var modulesetTree = GetModuleHolderTree(module.HolderTarget as VM.Core.VmModuleSet, module, searchModuleFilter);
                foreach (var item in modulesetTree)
                {
                    GetSubRunParamsTree(item, valueType, ref allrunParams, selectrunParams, isAllType, searchModuleFilter);
                    if (item.EnumEntrysA != null && ((System.Collections.ObjectModel.ObservableCollection<object>)item.EnumEntrysA).Count > 0)
                    {
                        ((System.Collections.ObjectModel.ObservableCollection<object>)module.EnumEntrysA).Add(item);
                    }
                }
            }
        }
    }
}
