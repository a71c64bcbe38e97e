/*
 * Builds a flat list of bindable data sources from every procedure in the current solution, shows
 * it as a tree and lets the user pick one entry by double-click. The constructor only stores a
 * filter type string and five flags, and Window_Loaded passes them to GetAllDataEditSources. That
 * method walks each procedure, recursing into module sets, and GetSingleModuleInfo appends a
 * non-selectable node for each module followed by selectable entries picked by the filter and
 * flags. Fixed root entries for some filter values are appended after that, and the tree is then
 * assembled from the Id/ParentId links. The double-click handler maps the clicked element back to
 * a list entry by its binding path, may ask a registered global-variable picker for a parameter
 * name, and closes with DialogResult true only when that entry is selectable.
 */
using Apps.Localization;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VM.Controls;
using FrontendUI.WPF.Controls;
using System.Windows.Controls;
using VM.Core;
using VMControls.Interface;
using Apps.XmlParser.ParamTab;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// BindingPathCollectionTreeView.xaml 的交互逻辑
    /// </summary>
    public partial class BindingPathCollectionTreeView : BaseWindow
    {
        /// <summary>
        /// 是否显示全局变量
        /// </summary>
        private bool _showGlobalVar = false;

        /// <summary>
        /// 是否显示解决方案路径
        /// </summary>
        private bool _showSolutionPath = false;

        /// <summary>
        /// 选择的数据
        /// </summary>
        public DataSourceEditorType SelectedItem { get; set; }

        /// <summary>
        /// 返回所有的可绑定数据源
        /// </summary>        
        private List<DataSourceEditorType> dataSource = new List<DataSourceEditorType>();

        /// <summary>
        /// 筛选类型
        /// </summary>
        private string _strFilterType = string.Empty;

        /// <summary>
        /// 显示参数是否需要
        /// </summary>
        private bool _isDisplayParamsAreRequired = true;

        /// <summary>
        /// 输入输出参数是否需要
        /// </summary>
        private bool _isInputAndOutputParametersAreRequired = true;

        /// <summary>
        /// 标签页参数数据是否需要
        /// </summary>
        private bool _isTabParamsDataAreRequired = true;

        /// <summary>
        /// Only stores the arguments; the solution is not queried until Window_Loaded runs, so the
        /// list reflects the modules that exist when the window loads, not when it was constructed.
        /// </summary>
        public BindingPathCollectionTreeView(string strFilterType, bool isDisplayParamsAreRequired, bool isInputAndOutputParametersAreRequired, bool isTabParamsDataAreRequired, bool showGlobalVar, bool showSolutionPath)
        {
            InitializeComponent();
            _strFilterType = strFilterType;
            _isDisplayParamsAreRequired = isDisplayParamsAreRequired;
            _isInputAndOutputParametersAreRequired = isInputAndOutputParametersAreRequired;
            _isTabParamsDataAreRequired = isTabParamsDataAreRequired;
            _showGlobalVar = showGlobalVar;
            _showSolutionPath = showSolutionPath;
        }

        /// <summary>
        /// 控件加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If building the list throws, the error is shown and logged, the tree gets no items,
            // and dataSource keeps its previous value, which on first load is the empty list from
            // the field initializer.
            try
            {
                //获取绑定的控件的可选择值
                dataSource = GetAllDataEditSources(_strFilterType, _isDisplayParamsAreRequired, _isInputAndOutputParametersAreRequired, _isTabParamsDataAreRequired, _showGlobalVar, _showSolutionPath);

                //绑定树状形势
                treeView.SetItemsSourceData(dataSource, p => p.ShowName, p => p.Id, p => p.ParentId);
            }
            catch (Exception ex)
            {
                DorderixMessageBox.Show(ex.Message.ToString(), VM.Controls.MessageIcons.error, false);
                Apps.Log.LogHelper.frontedLog.Error(ex);
            }
        }

        /// <summary>
        /// 双击结果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element is resolved to its tree item model in one of two shapes, and any
            // other source ends the handler without a change.
            if (e == null || e.OriginalSource == null)
            {
                return;
            }

            CommonTreeViewItemModel getSelectedItem = null;
            // Shape one: a TextBlock whose DataContext is the item model itself.
            if (e.OriginalSource is TextBlock)
            {
                if ((e.OriginalSource as TextBlock).DataContext == null)
                {
                    return;
                }
                if (!((e.OriginalSource as TextBlock).DataContext is CommonTreeViewItemModel))
                {
                    return;
                }
                getSelectedItem = (e.OriginalSource as TextBlock).DataContext as CommonTreeViewItemModel;
            }
            else if (e.OriginalSource is Border)
            {
                // Shape two: a Border whose child Grid holds at least three children, with the
                // item model as the DataContext of the second child (index 1); only that child is
                // read.
                if (!((e.OriginalSource as Border).Child is Grid))
                {
                    return;
                }
                Grid gridSele = (e.OriginalSource as Border).Child as Grid;
                if (gridSele == null || gridSele.Children.Count < 3)
                {
                    return;
                }
                if (!(gridSele.Children[1] is FrameworkElement))
                {
                    return;
                }
                if (!((gridSele.Children[1] as FrameworkElement).DataContext is CommonTreeViewItemModel))
                {
                    return;
                }
                getSelectedItem = (gridSele.Children[1] as FrameworkElement).DataContext as CommonTreeViewItemModel;
            }
            else
            {
                return;
            }

            if (getSelectedItem == null)
            {
                return;
            }

            // Continues only when the model's Tag is a DataSourceEditorType with a non-blank
            // BindingPathString; a null or other Tag makes the as-cast yield null and the click is
            // ignored.
            string getSelectedStr = (getSelectedItem.Tag as DataSourceEditorType)?.BindingPathString;
            if (string.IsNullOrWhiteSpace(getSelectedStr))
            {
                return;
            }

            // The entry is looked up by path string, so when several entries share a
            // BindingPathString the first in list order wins; module nodes use module.Name as
            // their path, so two modules with the same name both resolve to the earlier one.
            // SelectedItem is assigned here, before the selectability check, so it changes even
            // when the dialog stays open.
            SelectedItem = dataSource.FirstOrDefault(f => f.BindingPathString == getSelectedStr);
            string strGlobalModuleKey = GetGlobalVariableModuleKey();
            // A match means the user clicked the global variable module's root entry, whose path
            // is that module's name; the name returned by the picker is appended with a dot, e.g.
            // key "Global" and parameter "Count" give "Global.Count". When no such module exists
            // the key is empty and never matches, because blank paths already returned above.
            if (getSelectedStr == strGlobalModuleKey)
            {
                // With no picker delegate registered, the global variable entry cannot be
                // completed and the dialog stays open unchanged.
                if (FrontendWindowInstanceHelper._globalvariableselectdlgFunction == null)
                {
                    return;
                }
                string strGlobalVarParameterName = FrontendWindowInstanceHelper._globalvariableselectdlgFunction(_strFilterType);
                // Writes onto the entry held in dataSource itself, not onto a copy of it.
                SelectedItem.BindingPathString = strGlobalModuleKey + "." + strGlobalVarParameterName;
            }

            // Module nodes are created with IsCanSelected false, so double-clicking one leaves the
            // dialog open; only leaf and fixed entries end it.
            if (SelectedItem.IsCanSelected)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        #region   获取所有的绑定数据源
        /// <summary>
        /// 获取方案中所有流程下各模块的参数数据源
        /// </summary>
        /// <returns></returns>
        public static IList<IVmIO> GetAllDataEditSources2()
        {
            // Collects raw IVmIO items from the procedures directly in
            // VmSolution.Instance.Modules, reading only each procedure's direct Modules without
            // descending into module sets, and passes empty strings for both filter arguments.
            // Procedures with a null or empty module list are skipped.
            List<IVmIO> io = new List<IVmIO>();
            IEnumerable<VmProcedure> solution = VmSolution.Instance.Modules.OfType<VmProcedure>();
            if (solution == null || solution.Count() == 0)
            {
                return io;
            }

            foreach (var item in solution)
            {
                if (item == null || item.Modules == null || item.Modules.Count == 0)
                {
                    continue;
                }

                foreach (var module in item.Modules)
                {
                    io.AddRange(module.GetParamsDataEditSources("", ""));
                }
            }
            return io;
        }

        /// <summary>
        /// 获取所有的绑定数据源
        /// </summary>
        /// <param name="strFilterType"></param>
        /// <param name="isDisplayParamsAreRequired"></param>
        /// <param name="isInputAndOutputParametersAreRequired"></param>
        /// <param name="isTabParamsDataAreRequired"></param>
        /// <param name="showGlobalVar"></param>
        /// <param name="showSolutionPath"></param>
        /// <returns></returns>
        public static List<DataSourceEditorType> GetAllDataEditSources(string strFilterType, bool isDisplayParamsAreRequired, bool isInputAndOutputParametersAreRequired, bool isTabParamsDataAreRequired, bool showGlobalVar, bool showSolutionPath)
        {
            // Result order is each procedure's node and contents in enumeration order, followed by
            // the fixed root entries for the filter type.
            List<DataSourceEditorType> bindSources = new List<DataSourceEditorType>();
            // A procedure with no child modules contributes nothing, not even its own node,
            // because of the check below.
            IEnumerable<VmProcedure> allmodules = VmSolution.Instance.GetAllModule().OfType<VmProcedure>();
            foreach (var singleModule in allmodules)
            {
                if (singleModule == null || singleModule.Modules == null || singleModule.Modules.Count == 0)
                {
                    continue;
                }

                int getModuleID;
                // Procedures whose ID text does not parse as an int are skipped with all their
                // contents.
                if (!int.TryParse(singleModule.ID.ToString(), out getModuleID))
                {
                    continue;
                }

                // The procedure is passed as both parent and module; being an IVmProcedure, its
                // node gets a null ParentId and becomes a tree root.
                GetSingleModuleInfo(strFilterType, isDisplayParamsAreRequired, isInputAndOutputParametersAreRequired, isTabParamsDataAreRequired, bindSources, singleModule, singleModule);

                //递归子模块信息包含子节点
                foreach (var childModule in singleModule.Modules)
                {
                    // Module sets are descended into recursively; any other child is added
                    // directly with the procedure as its parent.
                    VmModuleSet getNewModuleCollection = childModule as VmModuleSet;
                    if (getNewModuleCollection != null)
                    {
                        RecursiveGetInfo(strFilterType, isDisplayParamsAreRequired, isInputAndOutputParametersAreRequired, isTabParamsDataAreRequired, bindSources, singleModule, getNewModuleCollection);
                    }
                    else
                    {
                        GetSingleModuleInfo(strFilterType, isDisplayParamsAreRequired, isInputAndOutputParametersAreRequired, isTabParamsDataAreRequired, bindSources, singleModule, childModule);
                    }
                }
            }

            //添加子功能模块
            if (!string.IsNullOrWhiteSpace(strFilterType))
            {
                // string.Equals here is ordinal and case-sensitive, so only the exact values
                // "command", "command2", "string", "int" and "float" reach these branches. Each
                // fixed entry uses the same localized text for Id and ShowName and a null
                // ParentId, so it appears as a root after all procedures; "command" adds five of
                // them.
                if (strFilterType.Equals("command"))
                {
                    DataSourceEditorType cameraSetting = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_CameraSet"),
                        ParentId = null,
                        BindingPathString = "GlobalCameraManager",
                        ShowName = AppLocalizationService.GetLang("Lang_CameraSet"),
                        IsCanSelected = true
                    };
                    DataSourceEditorType CommSetting = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_CommSet"),
                        ParentId = null,
                        BindingPathString = "GlobalCommunicationManager",
                        ShowName = AppLocalizationService.GetLang("Lang_CommSet"),
                        IsCanSelected = true
                    };
                    DataSourceEditorType LightSetting = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_LightSet"),
                        ParentId = null,
                        BindingPathString = "GlobalLightSourceManagement",
                        ShowName = AppLocalizationService.GetLang("Lang_LightSet"),
                        IsCanSelected = true
                    };
                    DataSourceEditorType GobalVariable = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_GlobalVariable"),
                        ParentId = null,
                        BindingPathString = "GlobalVariableManagement",
                        ShowName = AppLocalizationService.GetLang("Lang_GlobalVariable"),
                        IsCanSelected = true
                    };
                    DataSourceEditorType Log = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_Log"),
                        ParentId = null,
                        BindingPathString = "UILogManager",
                        ShowName = AppLocalizationService.GetLang("Lang_Log"),
                        IsCanSelected = true
                    };
                    bindSources.Add(cameraSetting);
                    bindSources.Add(CommSetting);
                    bindSources.Add(LightSetting);
                    bindSources.Add(GobalVariable);
                    bindSources.Add(Log);
                }
                else if (strFilterType.Equals("command2"))
                {
                    // "command2" adds three roots; the first two join two localized texts into one
                    // Id and name.
                    DataSourceEditorType calculator = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("RunParam_SelectAll") + AppLocalizationService.GetLang("Tab_Calculator"),
                        ParentId = null,
                        BindingPathString = "AllCalculators",
                        ShowName = AppLocalizationService.GetLang("RunParam_SelectAll") + AppLocalizationService.GetLang("Tab_Calculator"),
                        IsCanSelected = true
                    };
                    DataSourceEditorType dataQueu = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("RunParam_SelectAll") + AppLocalizationService.GetLang("Lang_DataQueue"),
                        ParentId = null,
                        BindingPathString = "AllDataQueueModules",
                        ShowName = AppLocalizationService.GetLang("RunParam_SelectAll") + AppLocalizationService.GetLang("Lang_DataQueue"),
                        IsCanSelected = true
                    };
                    DataSourceEditorType SolutionSaveAs = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_SaveSol"),
                        ParentId = null,
                        BindingPathString = "SaveSolution",
                        ShowName = AppLocalizationService.GetLang("Lang_SaveSol"),
                        IsCanSelected = true
                    };
                    bindSources.Add(calculator);
                    bindSources.Add(dataQueu);
                    bindSources.Add(SolutionSaveAs);
                }
                else if ((strFilterType.Equals("string") || strFilterType.Equals("int") || strFilterType.Equals("float")) && showGlobalVar)
                {
                    // The global variable root is added only for string, int or float filters with
                    // showGlobalVar true and only when the module with ID 13000 exists. Its Id,
                    // path and name are all that module's name, which is exactly the value the
                    // double-click handler compares against to open the picker.
                    string strGlobalModuleKey = GetGlobalVariableModuleKey();
                    if (!string.IsNullOrWhiteSpace(strGlobalModuleKey))
                    {
                        DataSourceEditorType variables = new DataSourceEditorType()
                        {
                            Id = strGlobalModuleKey,
                            ParentId = null,
                            BindingPathString = strGlobalModuleKey,
                            ShowName = strGlobalModuleKey,
                            IsCanSelected = true
                        };
                        bindSources.Add(variables);
                    }
                }

                // A separate if, so a "string" filter can yield both the global variable root and
                // the solution path root.
                if (strFilterType.Equals("string") && showSolutionPath)
                {
                    DataSourceEditorType solutionPath = new DataSourceEditorType()
                    {
                        Id = AppLocalizationService.GetLang("Lang_SolutionPath"),
                        ParentId = null,
                        BindingPathString = "SolutionPath",
                        ShowName = AppLocalizationService.GetLang("Lang_SolutionPath"),
                        IsCanSelected = true
                    };
                    bindSources.Add(solutionPath);
                }
            }

            return bindSources;
        }

        /// <summary>
        /// 递归查找所有数据源
        /// </summary>
        /// <param name="strFilterType"></param>
        /// <param name="isDisplayParamsAreRequired"></param>
        /// <param name="isInputAndOutputParametersAreRequired"></param>
        /// <param name="isTabParamsDataAreRequired"></param>
        /// <param name="bindSources"></param>
        /// <param name="parentModule"></param>
        /// <param name="moduleSet"></param>
        private static void RecursiveGetInfo(string strFilterType, bool isDisplayParamsAreRequired, bool isInputAndOutputParametersAreRequired, bool isTabParamsDataAreRequired, List<DataSourceEditorType> bindSources, VmModule parentModule, VmModuleSet moduleSet)
        {
            // Adds the set's own node under parentModule, then each child under the set, so
            // ParentId follows the nesting. Example: procedure P holding set S holding module M
            // gives P as root, S with ParentId P.ID and M with ParentId S.ID.
            GetSingleModuleInfo(strFilterType, isDisplayParamsAreRequired, isInputAndOutputParametersAreRequired, isTabParamsDataAreRequired, bindSources, parentModule, moduleSet);
            foreach (var childModule in moduleSet.Modules)
            {
                VmModuleSet getNewModuleCollection = childModule as VmModuleSet;
                if (getNewModuleCollection != null)
                {
                    RecursiveGetInfo(strFilterType, isDisplayParamsAreRequired, isInputAndOutputParametersAreRequired, isTabParamsDataAreRequired, bindSources, moduleSet, getNewModuleCollection);
                }
                else
                {
                    GetSingleModuleInfo(strFilterType, isDisplayParamsAreRequired, isInputAndOutputParametersAreRequired, isTabParamsDataAreRequired, bindSources, moduleSet, childModule);
                }
            }
        }

        /// <summary>
        /// 获取单个模块的各种数据源
        /// </summary>
        /// <param name="strFilterType"></param>
        /// <param name="isDisplayParamsAreRequired"></param>
        /// <param name="isInputAndOutputParametersAreRequired"></param>
        /// <param name="isTabParamsDataAreRequired"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        private static void GetSingleModuleInfo(string strFilterType, bool isDisplayParamsAreRequired, bool isInputAndOutputParametersAreRequired, bool isTabParamsDataAreRequired, List<DataSourceEditorType> bindSources, VmModule parentModule, VmModule module)
        {
            // A blank filter returns before anything is added, so an empty filter makes
            // GetAllDataEditSources return an empty list, since the fixed roots also need a
            // non-blank filter.
            if (string.IsNullOrWhiteSpace(strFilterType))
            {
                return;
            }
            if (bindSources == null)
            {
                return;
            }
            if (parentModule == null)
            {
                return;
            }
            if (module == null)
            {
                return;
            }

            // Every module gets a non-selectable node whose Id is its ID text; the entries added
            // below use the same ID text as their ParentId, which is what hangs them under this
            // node in the tree.
            DataSourceEditorType singleModule = new DataSourceEditorType()
            {
                Id = module.ID.ToString(),
                ParentId = module is IVmProcedure ? null : parentModule.ID.ToString(),
                BindingPathString = module.Name,
                ShowName = module.Name,
                IsCanSelected = false,
            };
            bindSources.Add(singleModule);
            // Under "command2" only modules whose StrModuleName is "CalculatorModule" go further;
            // any other module contributes only its bare node.
            if (strFilterType.Equals("command2") && module.StrModuleName != "CalculatorModule")
            {
                return;
            }

            //添加单个模块里面子功能获取
            if (strFilterType.Equals("command"))
            {
                // Under "command" every module, procedures included, gets a parameter-setting
                // entry whose path appends "ParameterSetting" to FullName with no separator, e.g.
                // FullName X gives "XParameterSetting".
                DataSourceEditorType pramSet = new DataSourceEditorType() { Id = module.FullName + AppLocalizationService.GetLang("Lang_ParamSet"), ParentId = module.ID.ToString(), BindingPathString = module.FullName + "ParameterSetting", ShowName = module.Name + AppLocalizationService.GetLang("Lang_ParamSet"), IsCanSelected = true };
                bindSources.Add(pramSet);
            }
            else if (strFilterType.Equals("command2"))
            {
                DataSourceEditorType pramRest = new DataSourceEditorType() { Id = module.FullName + AppLocalizationService.GetLang("参数重置"), ParentId = module.ID.ToString(), BindingPathString = module.FullName + "ParameterReset", ShowName = module.Name + AppLocalizationService.GetLang("参数重置"), IsCanSelected = true };
                bindSources.Add(pramRest);
            }
            else if (strFilterType.Equals("ModuleStatus") && !(module is IVmProcedure))
            {
                // Procedures get no status entry. The Id and path join FullName and the localized
                // "Status" text with a dot, while the shown name uses a different localized key.
                DataSourceEditorType status = new DataSourceEditorType() { Id = module.FullName + "." + AppLocalizationService.GetLang("Status"), ParentId = module.ID.ToString(), BindingPathString = module.FullName + "." + AppLocalizationService.GetLang("Status"), ShowName = module.Name + "." + AppLocalizationService.GetLang("信号灯"), IsCanSelected = true };
                bindSources.Add(status);
            }

            //获取模块类型
            string ValueType = strFilterType;
            // A failure here shows a message and is logged, but the module node and any command
            // entry already added stay in the list; the remaining categories of this module are
            // skipped, and the other modules still load.
            try
            {
                //如果需要获取管脚变量
                if (isInputAndOutputParametersAreRequired)
                {
                    // Output pins: every leaf output whose TypeName equals the filter string
                    // exactly and whose name is not listed in VmModule.fTimeStamp. The pin name
                    // doubles as the localization key for the shown name.
                    List<DataSourceEditorType> getIOs = module.Outputs.GetAllLeafIO(null).Where(w => w.TypeName == ValueType && !VmModule.fTimeStamp.Contains(w.Name)).Select(s =>
                           {
                               return new DataSourceEditorType()
                               {
                                   Id = s.Name,
                                   ParentId = module.ID.ToString(),
                                   BindingPathString = s.FullName,
                                   ShowName = AppLocalizationService.GetLang(s.Name),
                                   TypeName = s.TypeName,
                                   IsCanSelected = true
                               };
                           }).ToList();
                    bindSources.AddRange(getIOs);
                }

                //如果需要获取内部参数
                if (isTabParamsDataAreRequired)
                {
                    // Tab parameters are filtered by the module's GetParamsDataEditSources with
                    // the filter as type; these are the only entries here that copy a Tag from
                    // their source.
                    List<DataSourceEditorType> getIOParams = module.GetParamsDataEditSources(ValueType, "").Select(s =>
                          {
                              return new DataSourceEditorType()
                              {
                                  Id = s.Name,
                                  ParentId = module.ID.ToString(),
                                  BindingPathString = s.FullName,
                                  ShowName = s.CustomName,
                                  TypeName = s.TypeName,
                                  IsCanSelected = true,
                                  Tag = s.Tag,
                              };
                          }).ToList();
                    bindSources.AddRange(getIOParams);

                    //如果模块的参数可以添加动态管脚的，那么最中来绑定 
                    if (module.IsDynamicModu)
                    {
                        // Dynamic parameter names are used directly, e.g. FullName X and name P1
                        // give Id "[Params].P1" and path "X.[Params].P1". TypeName is set to the
                        // filter because only names come back. The Id is not prefixed with the
                        // module, so entries from different modules can share an Id.
                        List<DataSourceEditorType> modulDynamicParam = module.GetDynamicIOParamsByTypeEx(ValueType, "").Select(s =>
                        {
                            return new DataSourceEditorType()
                            {
                                //这是必须的[Params].BaseParam.Param1就是通常显示的
                                Id = "[Params]." + s,
                                //这个节点一般是参数绑定的时候会用到
                                ParentId = module.ID.ToString(),
                                //这个是通常绑定路径，拿参数中取值要加.[Params].不同
                                BindingPathString = module.FullName + ".[Params]." + s,//查找"X.动态参数1.动态参数2"的情况
                                //显示名就是传动态参数的时候看的名称
                                ShowName = s,
                                TypeName = ValueType,
                                IsCanSelected = true
                            };
                        }).ToList();
                        bindSources.AddRange(modulDynamicParam);
                    }
                }

                //如果需要获取运行参数
                if (isDisplayParamsAreRequired)
                {
                    // Run-time display values come from VmModuleExtern.GetDisplaySources for the
                    // filter type and are mapped with the same fields as the tab parameters, but
                    // without the Tag.
                    List<DataSourceEditorType> getRunParams = VmModuleExtern.GetDisplaySources(module, ValueType).Select(s =>
                         {
                             return new DataSourceEditorType()
                             {
                                 Id = s.Name,
                                 ParentId = module.ID.ToString(),
                                 BindingPathString = s.FullName,
                                 ShowName = s.CustomName,
                                 TypeName = s.TypeName,
                                 IsCanSelected = true
                             };
                         }).ToList();
                    bindSources.AddRange(getRunParams);
                }

                //只有模块为计算模块且筛选类型为calculator时才获取其输出
                if (module.StrModuleName == "CalculatorModule" && ValueType == "calculator")
                {
                    // Under the "calculator" filter a calculator module's outputs of any type are
                    // offered, except these four status-like names and the timestamp names.
                    string[] filternames = { "模块状态", "Status", "ModuStatus", "ResultShow" };
                    List<DataSourceEditorType> getIOs = module.Outputs.GetAllLeafIO(null).Where(w => !filternames.Contains(w.Name) && !VmModule.fTimeStamp.Contains(w.Name)).Select(s =>
                    {
                        return new DataSourceEditorType()
                        {
                            Id = s.Name,
                            ParentId = module.ID.ToString(),
                            BindingPathString = s.FullName,
                            ShowName = AppLocalizationService.GetLang(s.Name),
                            TypeName = s.TypeName,
                            IsCanSelected = true
                        };
                    }).ToList();
                    bindSources.AddRange(getIOs);
                }
            }
            catch (Exception e)
            {
                DorderixMessageBox.Show(e.Message.ToString(), MessageIcons.error, false);
                Apps.Log.LogHelper.frontedLog.ErrorFormat("Load Module Source Failed:" + e.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 获取全局变量模块
        /// </summary>
        /// <returns></returns>
        private static string GetGlobalVariableModuleKey()
        {
            // The global variable module is found by the fixed ID 13000 among all modules; its
            // Name is the key, and the result is empty when no module has that ID.
            IVmModule getModule = VmSolution.Instance.GetAllModule().FirstOrDefault(f => f.ID == 13000);
            if (getModule != null)
            {
                return getModule.Name;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
