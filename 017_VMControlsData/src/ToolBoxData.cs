/*
 * Builds and caches the tool-box palette from the module directory tree: LoadData reads one group
 * node per subfolder of the modules directory into a static root, ChangePriorityByInfo adjusts
 * group priorities from configuration, and GetItems flattens the groups into ordered
 * ObservableCollections for the ToolSource and GlobleToolSource bindings. Non-global groups start
 * with only their first tool, and UpdateLoad, run by ExpandCommand, swaps that placeholder for the
 * group's full tool list in place. Reload, Refresh, AddToolItem and DeleteToolItem clear cached
 * sources and raise PropertyChanged, so the next property read rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Apps.Data;
using GateWay.Data;
using Apps.Log;
using Mvvm.Commands;
using VM.AppData;
using VM.Utility;
using VM.Utility.SingleInstance;

namespace VMControls.Data

{
    public class ToolBoxData : NotifyPropertyChangedBase
    {
        private static Object syncObj = new Object();
        public static ToolBoxData instance = null;
        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock once the instance exists, and
        /// the second test inside the lock stops two threads that both saw null from each creating
        /// one.
        /// </summary>
        public static ToolBoxData GetInstance()
        {
            if (instance == null)
            {
                lock (syncObj)
                {
                    if (instance == null)
                    {
                        instance = new ToolBoxData();
                    }
                }
            }

            return instance;
        }

        public static ToolBoxData Instance
        {
            get { return GetInstance(); }
        }
        /// <summary>
        /// Static tree root shared by both palettes; null means LoadData must run before either can
        /// be built.
        /// </summary>
        internal static ToolBoxItemData toolBoxSource;
        private object globleToolSource;
        private const string GlobleToolsName = "Lang_Tools";
        /// <summary>
        /// Only tools whose folder name appears here are shown in the global palette.
        /// </summary>
        public static string[] GlobalToolName = { "ProcedureModule", "GlobalCameraModule", "DataQueueModule" };
        /// <summary>
        /// Tools whose folder name appears here are hidden while RemoteOperate reports remote mode.
        /// </summary>
        public static string[] RemoteNotToolName = { "ShellModule" };
        DelegateCommand<object> expandCommand = null;
        public ICommand ExpandCommand
        {
            get
            {
                return this.expandCommand ??
                       (this.expandCommand =
                           new DelegateCommand<object>(this.ExpandCommandExecute));
            }
        }
        private void ExpandCommandExecute(object param)
        {
            this.UpdateLoad(param);
        }

        /// <summary>
        /// 供软件内部，远程链接前调用刷新数据释放内存
        /// </summary>
        public void Reload()
        {
            LogHelper.Info("ToolBoxData.Reload");
            // All three caches are dropped, so the next read of either property rescans the module
            // directories from disk.
            this.globleToolSource = null;
            this.toolSource = null;
            toolBoxSource = null;

            this.OnPropertyChanged("GlobleToolSource");
            this.OnPropertyChanged("ToolSource");
        }
        bool isInit = true;
        public void UpdateLoad(object GroupObject)
        {
            if (GroupObject == null) return;
            // The argument is expected to be a CollectionViewGroup whose Name is the group's
            // ToolBoxItemData; the global group is skipped because LoadData already loaded all of
            // its tools.
            var groupData = ((GroupObject as CollectionViewGroup).Name as ToolBoxItemData);
            if (groupData.Name == GlobleToolsName)
            {
                return;
            }
            // IsInit is set before loading, so expanding the same group again does nothing, even
            // when the early return for an empty group was taken.
            if (!groupData.IsInit)
            {
                groupData.IsInit = true;
                DirectoryInfo di = new DirectoryInfo(groupData.DirPath);
                DirectoryInfo[] dis = di.GetDirectories();
                // The single tool LoadData put in the group is the placeholder whose position in
                // toolSource marks where the full list goes.
                var oNode = ((groupData.Items as List<ItemData>)).FirstOrDefault();
                if (oNode == null) return;
                groupData.Items.Clear();
                foreach (DirectoryInfo dinfo in dis)
                {
                    var xml = dinfo.GetFiles().SingleOrDefault(p => p.Name == AppData.ToolInfoName);
                    if (xml != null)
                    {
                        var toolNode = new ToolBoxItemData();
                        toolNode.Info = dinfo.Name;
                        toolNode.DirPath = dinfo.FullName;
                        toolNode.loadXml(xml.FullName, false);
                        groupData.items.Add(toolNode);
                        toolNode.SetParentNode(groupData);
                    }
                }

                groupData.items.Sort(SortItemDateCompare);
                // insertIndex is negative when toolSource no longer holds the placeholder, for
                // example after a Refresh rebuilt it with new nodes; the cache is then discarded
                // and rebuilt on the next read instead of patched.
                int insertIndex = (this.toolSource as ObservableCollection<ToolBoxItemData>).IndexOf(oNode as ToolBoxItemData);
                var isRemote = RemoteOperate.IsRemoteMode;
                if (insertIndex < 0)
                {
                    this.toolSource = null;
                    this.OnPropertyChanged("ToolSource");
                    return;
                }
                foreach (var node in groupData.items)
                {
                    // Inserting at an increasing index keeps the sorted order: with the
                    // placeholder at 4 and three tools, they land at 4, 5 and 6, pushing the
                    // placeholder to 7 before it is removed.
                    if (isRemote && RemoteNotToolName.Contains((node as ToolBoxItemData).Info)) continue;
                    (this.toolSource as ObservableCollection<ToolBoxItemData>).Insert(insertIndex, node as ToolBoxItemData);
                    insertIndex++;
                }
                (this.toolSource as ObservableCollection<ToolBoxItemData>).Remove(oNode as ToolBoxItemData);
                this.OnPropertyChanged("ToolSource");
            }
        }

        /// <summary>
        /// 供项目（相当于加载项模块增加/删除也可动态加载）添加工具时调用，刷新数据
        /// </summary>
        private void Refresh()
        {
            LogHelper.Info("ToolBoxData.Refresh");
            // Unlike Reload, this keeps globleToolSource and raises only ToolSource, so the global
            // palette is not rebuilt.
            this.toolSource = null;
            toolBoxSource = null;

            this.OnPropertyChanged("ToolSource");
        }

        public static void AddToolItem(string path)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            var xml = di.GetFiles().SingleOrDefault(p => p.Name == AppData.ToolInfoName);
            if (xml != null)
            {
                var toolNode = new ToolBoxItemData();
                toolNode.Info = di.Name;
                toolNode.DirPath = di.FullName;
                toolNode.loadXml(xml.FullName, false);
                // toolBoxSource must already be loaded, since it is read without a null check; the
                // tool is added only when a group named GroupTools exists.
                var groupToolsNode = ToolBoxData.toolBoxSource.items.FirstOrDefault(p => p.name == "GroupTools");
                if (groupToolsNode != null)
                {
                    groupToolsNode.items.Add(toolNode);
                    toolNode.SetParentNode(groupToolsNode);
                    // Refresh discards the cached tree, so the next ToolSource read reloads it
                    // from disk through LoadData.
                    GetInstance().Refresh();
                }
            }
        }

        public static void DeleteToolItem(string path, ToolBoxItemData toolItem)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            DirectoryInfo di = new DirectoryInfo(path);
            // The folder is removed from disk before the in-memory node, so the deletion happens
            // even when no GroupTools group is found.
            di.Delete(true);
            var groupToolsNode = ToolBoxData.toolBoxSource.items.FirstOrDefault(p => p.name == "GroupTools");
            if (groupToolsNode != null)
            {
                groupToolsNode.items.Remove(toolItem);
                GetInstance().Refresh();
            }
        }

        public object GlobleToolSource
        {
            get
            {
                // The collection is built once and cached until Reload or Refresh nulls the field;
                // the remote flag only matters at build time.
                return GetItems(ref this.globleToolSource, true, RemoteOperate.IsRemoteMode);
            }
        }

        private object toolSource;
        public object ToolSource
        {
            get
            {
                return GetItems(ref this.toolSource, false, RemoteOperate.IsRemoteMode);
            }
        }

        private int SortItemDateCompare(ItemData obj1, ItemData obj2)
        {
            return SortToolBoxItemCompare(obj1 as ToolBoxItemData, obj2 as ToolBoxItemData);
        }

        /// <summary>
        /// Orders nulls first, then by ascending Priority; equal priorities compare as 0, and since
        /// List.Sort is not stable their relative order is not guaranteed.
        /// </summary>
        private int SortToolBoxItemCompare(ToolBoxItemData obj1, ToolBoxItemData obj2)
        {
            var iResult = 0;

            if (obj1 == null && obj2 == null) return 0;
            if (obj1 != null && obj2 == null) return 1;
            if (obj1 == null && obj2 != null) return -1;

            if (obj1.Priority > obj2.Priority)
                iResult = 1;
            else if (obj1.Priority < obj2.Priority)
                iResult = -1;
            return iResult;
        }

        private object GetItems(ref object source, bool isGloble, bool isRemote = false)
        {
            // The first read of either property loads the directory tree and applies the
            // configured priorities.
            if (toolBoxSource == null)
            {
                LoadData();
                ChangePriorityByInfo();
            }

            if (source == null)
            {
                // The comparison picks the global group when isGloble is true and every other
                // group when it is false.
                var groups = toolBoxSource.Items.OfType<ToolBoxItemData>().Where(p => (p.Name == GlobleToolsName) == isGloble).ToList();
                groups.Sort(SortToolBoxItemCompare);
                var toolsByGroup = groups.Select(p => p.Items.OfType<ToolBoxItemData>().ToList()).ToList();
                toolsByGroup.ForEach(p => p.Sort(SortToolBoxItemCompare));

                // Tools are flattened group by group, so a lower-priority group's tools all
                // precede a higher-priority group's, whatever the tools' own priorities.
                var tools = isGloble ? toolsByGroup.SelectMany(p => p.ToArray()).Where(p => GlobalToolName.Contains(p.Info)).ToList() : toolsByGroup.SelectMany(p => p.ToArray()).ToList();
                //远程时不允许终端
                if (isRemote)
                {
                    tools = tools.Where(m => !RemoteNotToolName.Contains(m.Info)).ToList();
                }
                var collection = new ObservableCollection<ToolBoxItemData>();
                foreach (var tbd in tools)
                {
                    collection.Add(tbd);
                }

                source = collection;
            }

            return source;
        }

        public static void ChangePriorityByInfo()
        {
            // Without a ToolBoxType setting, group priorities keep their current values.
            var priorityStrategyInfo = ConfigurationHelper.GetConfig("ToolBoxType");
            if (!string.IsNullOrEmpty(priorityStrategyInfo))
            {
                if (toolBoxSource == null)
                {
                    LogHelper.Error("工具栏数据意外为空");
                    throw new Exception("工具栏数据意外为空");
                }
                // Only groups with a DirPath are visited, which excludes the global group since
                // LoadData never sets its path.
                foreach (var groupData in
                    toolBoxSource.items.OfType<ToolBoxItemData>().Where(p => p.DirPath != null))
                {
                    var info = groupData.PriorityStrategyInfo;
                    if (!string.IsNullOrEmpty(info))
                    {
                        // PriorityStrategyInfo is a ';'-separated list of key:value pairs; with
                        // setting "B" and "A:1;B:2.5", Priority becomes 2.5. Pieces without
                        // exactly one colon are dropped, a repeated key lets the last match win,
                        // and float.Parse throws on a non-numeric value.
                        var pairs = info.Split(';').Select(p => p.Split(':')).Where(p => p.Length == 2).ToList();

                        pairs.Select(fp => new Tuple<string, string>(fp[0], fp[1])).ToList().ForEach(p =>
                        {
                            if (p.Item1 == priorityStrategyInfo)
                            {
                                groupData.Priority = float.Parse(p.Item2);
                            }
                        });
                    }
                }
            }
        }

        public static void LoadData()
        {
            LogHelper.Info("ToolBoxData.LoadData(start)");
            var root = new ToolBoxItemData();

            DirectoryInfo di = new DirectoryInfo(AppData.ModulesDir);
            DirectoryInfo[] dis = di.GetDirectories();
            foreach (DirectoryInfo dinfo in dis)
            {
                // A folder becomes a group when it holds the group info file or is named Global;
                // the Global folder gets the fixed name Lang_Tools instead of XML-loaded data.
                var file = dinfo.GetFiles().SingleOrDefault(p => p.Name == AppData.GroupInfoName);
                var isGloble = dinfo.Name == "Global";
                if (file != null | isGloble)
                {
                    var groupNode = new ToolBoxItemData();
                    if (!isGloble)
                    {
                        groupNode.DirPath = dinfo.FullName;
                        groupNode.loadXml(file.FullName, false);
                    }
                    else
                    {
                        groupNode.Name = GlobleToolsName;
                    }
                    root.items.Add(groupNode);
                    groupNode.SetParentNode(root);

                    DirectoryInfo[] tdis = dinfo.GetDirectories();
                    foreach (DirectoryInfo tdinfo in tdis)
                    {
                        var tfile = tdinfo.GetFiles().SingleOrDefault(p => p.Name == AppData.ToolInfoName);
                        if (tfile != null)
                        {
                            var toolNode = new ToolBoxItemData();
                            toolNode.Info = tdinfo.Name;
                            toolNode.DirPath = tdinfo.FullName;
                            toolNode.loadXml(tfile.FullName, false);
                            groupNode.items.Add(toolNode);
                            toolNode.SetParentNode(groupNode);
                            // Non-global groups keep just their first tool as a placeholder for
                            // UpdateLoad; the global group loads every tool at once.
                            if (!isGloble)
                                break;
                        }
                    }
                }
            }

            toolBoxSource = root;
            LogHelper.Info("ToolBoxData.LoadData(end)");
        }
    }
}
