/*
 * Builds a parameter-tab list in which each entry is a sub-module group cloned from the template
 * named by MODULE_NAME, one group per stitched image. AddList_ImageStitch restores its groups from
 * a space-separated string in the module's tag data on the first GetParamUnit. It then grows or
 * shrinks them through UpdateRoiList, adding renamed module inputs and a tag entry for each new
 * group and removing inputs for each dropped one. Its base, AddList_MultiSubModel, tracks the
 * selected group in CurItem and mirrors that group's ROISelecter into its own ROIList and drawing
 * state, so the list can stand in as an IROISelecter. SubModuleInfoItemEx closes the other groups'
 * detail views when one is opened, and Boolean is a two-state parameter that writes only changed
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Apps.BaseData;
using Apps.Data;
using Apps.ErrorCode;
using Apps.Interface;
using Apps.Localization;
using Apps.Log;
using Apps.XmlParser.ItemInterface;
using Dorderix.Xml;
using Mvvm.Commands;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.BaseInterface;
using VMControls.Interface;
using VMControls.RenderInterface;
using ICommand = System.Windows.Input.ICommand;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 图像拼接
    /// </summary>
    public class AddList_ImageStitch : AddList_MultiSubModel
    {
        /// <summary>
        /// Name of the template that DoAdd looks up in AddItemTemplates and clones for every new
        /// group.
        /// </summary>
        const string MODULE_NAME = "ImageRoi";
        /// <summary>
        /// Prefix of the tag string written by DoAdd for a freshly created group; the full text is
        /// this flag, the hash, an underscore, the template name and the index.
        /// </summary>
        const string ADD_FLAG = "Add:";

        /// <summary>
        /// Collapses an open group. Index 1 of the group's entries is the ButtonCommand_ImageStitch
        /// item built in AddItem, so its toggle is unchecked as well. The list source is cleared so
        /// the detail panel shows nothing.
        /// </summary>
        protected override void CloseTab(SubData_EdgeInspGroup item)
        {
            if (item?.IsOpenDetail ?? false)
            {
                item.IsOpenDetail = false;
                (item.EnumEntrysA[1] as SubModuleInfoItemEx).Checked_Btn1 = false;
                item.SetListSource(null, 0);
            }
        }

        /// <summary>
        /// Set only after GetParamUnit has parsed the stored tag value without an exception.
        /// UpdateRoiList does nothing until then, so groups restored from the tag are not
        /// duplicated by a resize that arrives first.
        /// </summary>
        private bool isInit = false;

        public override BaseNode Init(System.Xml.XmlNode node)
        {
            base.Init(node);
            // The inherited headers are dropped and replaced by two columns in HeadersA, 120 and
            // 150 wide. Each column is parented to this list so it can resolve its tree position.
            Headers = null;

            var header1 = "ImageSourceModule";
            var header2 = "Lang_ROISet";
            HeadItem tmp1 = new HeadItem { DisplayName = header1, Width =120 };
            tmp1.SetParentNode(this);
            HeadItem tmp2 = new HeadItem { DisplayName = header2, Width = 150 };
            tmp2.SetParentNode(this);
            HeadersA = new ObservableCollection<HeadItem>()
            {
                tmp1,
                tmp2
            };
            return this;
        }

        public override void InniterBusiness()
        {
            base.InniterBusiness();
        }


        /// <summary>
        /// 加载完成xml后执行的业务操作 --初始化 SoureTab和ParamTab
        /// </summary>
        public override void OnInniterBusinessFinish()
        {
            base.OnInniterBusinessFinish();
            // Each restored group's SourceTab gets DoFinish once the whole XML tree is built.
            // Setting CurItem to null afterwards runs the CurItem setter, which closes and
            // detaches a selected group; if none was selected the setter sees no change and does
            // nothing.
            foreach (var item in EnumEntrysA)
            {
                if (item is SubData_EdgeInspGroup tmp)
                {
                    tmp.SourceTab?.DoFinish();
                }
            }
            CurItem = null;
        }

        public override void DoAdd(string value = null, string hashCode = null, int moduleInfo = -1)
        {
            // A null hash marks a group that has never been saved, for example one added by
            // UpdateRoiList. A group restored by ParseValue from a "value_hash" token carries its
            // stored hash and skips the input and tag registration below.
            bool isFirst = false;
            if (hashCode == null)
            {
                isFirst = true;
            }

            // Without an AlgorithmTabRoot at the top of the tree, or an IVmModule owner on it, no
            // group is added.
            var root = GetTopBaseNode() as AlgorithmTabRoot;
            if (root == null) return;
            var topModule = root.Owner as IVmModule;
            if (topModule == null) return;

            if (AddItemTemplates != null)
            {
                var tmp = AddItemTemplates.FirstOrDefault(p => p.Name == MODULE_NAME);
                if (tmp != null)
                {
                    // The template is cloned so every group gets its own parameter and algorithm
                    // roots. Parent and owner are set before AddIo, because AddIo reads
                    // ModuleParamRoot.Owner as a VmModule and adds nothing when it is unset.
                    var subInfo = tmp.Clone<SubModuleInfo>();
                    if (subInfo != null)
                    {
                        subInfo.IsHasIndex = true;
                        subInfo.IndexA = value;
                        // New groups get an 8-character hash from GenerateUniqueText. That hash
                        // then suffixes their input names and algorithm item names.
                        subInfo.HashCode = hashCode ?? GenerateUniqueText(8);
                        subInfo.SetParentNode(topModule);
                        if (subInfo.ModuleParamRoot != null)
                            subInfo.ModuleParamRoot.Owner = topModule;
                        if (isFirst)
                        {
                            AddIo(subInfo);
                            // Example: with index "2" and hash "AB12CD34" the tag string is
                            // "Add:AB12CD34_" followed by the template name and "2".
                            SetParamUnit(ADD_FLAG + subInfo.HashCode + "_" + subInfo.Name + value);
                        }
                        if (subInfo.AlgorithmRoot != null)
                        {
                            subInfo.AlgorithmRoot.Owner = topModule;
                            subInfo.AlgorithmRoot.UserStringData = topModule.Params;
                            subInfo.AlgorithmRoot.HashCode = subInfo.HashCode;
                            subInfo.AlgorithmRoot.Root = root;
                            // Renames the algorithm items with the group's hash, as AddIo does for
                            // inputs, so several copies of the same template can live in one
                            // module.
                            subInfo.AlgorithmRoot.ChangeItemNames(subInfo.HashCode);
                        }
                        AddItem(subInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Registers every item of the new group's "Input" parameter category as an input on the
        /// owning VmModule. Each item is renamed with the hash first. Returns quietly if the node,
        /// its parameter root, the category or a VmModule owner is missing.
        /// </summary>
        private void AddIo(SubModuleInfo newNode)
        {
            if (newNode == null)
                return;
            var paramRoot = newNode.ModuleParamRoot;
            if (paramRoot == null)
                return;

            var ioCategory = paramRoot.GetParamCategoryByName("Input");
            if (ioCategory == null)
                return;

            var module = paramRoot.Owner as VmModule;
            if (module != null)
            {
                foreach (var item in ioCategory.ItemsA)
                {
                    ChangeParamName(item, newNode.HashCode);
                    VmIO curio = VmModuleExtern.AddIO(module, item, module, module.Inputs);
                }
            }
        }

        /// <summary>
        /// Appends "_" plus the hash to a Combination's name and, recursively, to each of its
        /// Filters. A lone Filter is renamed directly; any other object is left alone. Example: a
        /// Filter "Image" with hash "AB12CD34" becomes "Image_AB12CD34".
        /// </summary>
        void ChangeParamName(object obj, string hashCode)
        {
            if (obj is Combination tmp)
            {
                tmp.Name = tmp.Name + "_" + hashCode;
                foreach (var item in tmp.Filters)
                {
                    ChangeParamName(item, hashCode);
                }
            }
            else if (obj is Filter tmp1)
            {
                tmp1.Name = tmp1.Name + "_" + hashCode;
            }
        }

        /// <summary>
        /// 根据哈希码，找到控件，调用删除接口
        /// </summary>
        /// <param name="hashCode"></param>
        internal void DeleteIo(string hashCode)
        {
            var root = GetTopBaseNode() as AlgorithmTabRoot;
            var curModule = root.Owner as VmModule;

            List<VmIO> toDel = curModule.Inputs.Where(p => p.Name.EndsWith(hashCode + "%")).ToList();
            foreach (var item in toDel)
            {
                curModule.RemoveIo("Input", item);
            }
        }

        /// <summary>
        /// Wraps a cloned SubModuleInfo in a group with two entries: a label at index 0 and the
        /// stitch button at index 1. CloseTab and DoClick reach the button by that index.
        /// </summary>
        private void AddItem(SubModuleInfo node)
        {
            var templet = new SubModuleInfoItemEx { DisplayType = "Lable_EdgeInspGroup" };
            var templet1 = new SubModuleInfoItemEx { DisplayType = "ButtonCommand_ImageStitch" };

            var subData = new SubData_EdgeInspGroup { info = node, EnumEntrysA = new ObservableCollection<object> { templet, templet1 } };
            templet.SetParentNode(subData);
            templet1.SetParentNode(subData);
            subData.SetParentNode(this);
            EnumEntrysA.Add(subData);
        }

        /// <summary>
        /// 根据传入的图像数量，增加多个子模块组
        /// </summary>
        /// <param name="nImageNum">图像数量</param>
        public void UpdateRoiList(int nImageNum)
        {
            try
            {
                if (isInit)
                {
                    // Groups are added or removed only at the end. Example: with 2 groups and
                    // nImageNum 4, DoAdd("2") and DoAdd("3") run. With 3 groups and nImageNum 1,
                    // indices 2 and then 1 are removed.
                    int nCur = EnumEntrysA.Count;
                    if (nImageNum > nCur)
                    {
                        for (int n = nCur; n < nImageNum; ++n)
                            DoAdd(n.ToString());
                    }
                    else if (nImageNum < nCur)
                    {
                        for (int n = nCur - 1; n >= nImageNum; --n)
                        {
                            // Before a group is dropped, each of its IDelete entries is deleted,
                            // its ROI selecters' normalized ROI lists are cleared, and its
                            // hash-suffixed inputs are removed from the module.
                            SubData_EdgeInspGroup temp = EnumEntrysA.ElementAt(n) as SubData_EdgeInspGroup;

                            if (temp != null)
                            {
                                if (temp.EnumEntrys != null)
                                {
                                    foreach (var param in temp.EnumEntrys)
                                    {
                                        var ParamSup = param as IDelete;
                                        if (ParamSup != null)
                                        {
                                            ParamSup.Delete();
                                        }
                                    }
                                }

                                foreach (ROISelecter item in temp.info.AlgorithmRoot.ROISelecters)
                                {
                                    item.NormalizeROIList.Clear();
                                }
                                DeleteIo(temp.info.HashCode);
                            }
                            // The entry is removed even when it is not a SubData_EdgeInspGroup, so
                            // the count still reaches nImageNum. An exception stops the loop where
                            // it is and is only logged.
                            EnumEntrysA.RemoveAt(n);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                LogHelper.Error("UpdateRoiList error：" + error.Message);
            }
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns>成功时返回0，失败时返回-1</returns>  
        public override int GetParamUnit()
        {
            try
            {
                // Only the first successful call reads the tag; later calls return 0 without
                // re-reading. If parsing throws, isInit stays false, -1 is returned and the next
                // call tries again.
                if (!isInit)
                {
                    IUserStringData UserData = base.GetModuleTagInfo();

                    Value = UserData[ComName];
                    LogHelper.objLog.Info("ComName：" + ComName + " Value--" + Value);
                    ParseValue();

                    isInit = true;
                }

                return 0;
            }
            catch (Exception error)
            {
                LogHelper.Error("获取参数：" + ComName + "失败：" + error.Message);
                return -1;
            }
        }

        private void ParseValue()
        {
            if (string.IsNullOrEmpty(Value))
                return;

            // The stored value holds space-separated tokens, one per group. "2_AB12CD34" restores
            // index "2" with its hash. A token that does not split into exactly two parts is
            // passed whole as the index with no hash, and DoAdd then treats it as new.
            string[] items = Value.Split(' ');
            foreach (var item in items)
            {
                string[] reals = item.Split('_');
                if (reals.Length!=2)
                {
                    DoAdd(item);
                    continue;
                }
                string value = reals[0];
                string hashCode = reals[1];
                DoAdd(value, hashCode);
            }

            // After all groups exist, the module is asked to load its related IO, so inputs saved
            // under the hash-suffixed names can be matched to the restored groups.
            var root = GetTopBaseNode() as AlgorithmTabRoot;
            if (root != null)
            {
                var curModule = root.Owner as VM.Core.VmModule;
                curModule.LoadModuleRelateIO();
            }
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <returns>成功时返回0，失败时返回-1</returns>  
        public int SetParamUnit(string val)
        {
            try
            {
                LogHelper.objLog.Info("ComName：" + ComName + " value--" + val);
                IUserBytesData UserData = base.GetModuleTagInfo();
                // The string is stored as UTF-8 bytes under this item's ComName, the same key
                // GetParamUnit reads back.
                UserData[ComName] = System.Text.Encoding.UTF8.GetBytes(val);
                return 0;
            }
            catch (VmException error)
            {
                // A VmException carries its error code directly. It is turned into localized text,
                // shown in a message box and logged, and the item is marked as Warning.
                MyItemState = ItemState.Warning;

                string errInfo = ErrorCodeInfo.GetErrorInfo((int)error.errorCode);
                VM.Controls.DorderixMessageBox.Show(errInfo, VM.Controls.MessageIcons.Error);

                LogHelper.Error("设置参数：" + ComName + "失败：" + errInfo);
                return -1;
            }
            catch (Exception error)
            {
                MyItemState = ItemState.Warning;
                int tmp = 0;
                try
                {
                    // Any other exception's message is parsed as a hexadecimal code, so a message
                    // of "1A" looks up code 26. If the message is not hex the code stays 0.
                    tmp = Convert.ToInt32(error.Message, 16);
                }
                catch
                { }
                string errInfo = ErrorCodeInfo.GetErrorInfo(tmp);
                VM.Controls.DorderixMessageBox.Show(errInfo, VM.Controls.MessageIcons.Error);

                LogHelper.Error("设置参数：" + ComName + "失败：" + error.Message + errInfo);
                return -1;
            }
        }

        /// <summary>
        /// Builds a num-character string from one fresh GUID. Position i sums bytes i and num+i and
        /// takes the result modulo 35 as an index into values. The GUID has 16 bytes, so num must
        /// be at most 8. Example: bytes 200 and 100 give 300 % 35 = 20, which picks 'K'.
        /// </summary>
        public static string GenerateUniqueText(int num = 8)
        {
            string txt = string.Empty;
            string values = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] strArr = new char[num];
            Guid g = Guid.NewGuid();
            byte[] bArr = g.ToByteArray();
            for (int i = 0; i < num; i++)
            {
                strArr[i] = values[(bArr[i] + bArr[num + i]) % 35];//简单求和之后取模，获取一个0~34的数决定在该位置的字符
            }

            foreach (var item in strArr)
            {
                txt += item;
            }
            return txt;
        }
    }


    public class SubModuleInfoItemEx : SubModuleInfoItem
    {
        /// <summary>
        /// 执行点击事件
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="source"></param>
        /// <param name="index"></param>
        protected override void DoClick(object obj, SubModuleInfo source, int index)
        {
            if (obj is bool open)
            {
                SubData_EdgeInspGroup subData = this.GetParentNode() as SubData_EdgeInspGroup;
                if (subData != null)
                {
                    subData.IsOpenDetail = open;
                    if (subData.IsOpenDetail)
                    {
                        AddList_ImageStitch list = GetParentNode<AddList_ImageStitch>();
                        //判断集合中是否有已打开状态的数据，有则关闭它
                        try
                        {
                            // The cast to SubData_EdgeInspGroup and the lookup of the parent list
                            // can fail, and such failures are swallowed. The clicked group is
                            // still shown afterwards.
                            foreach (SubData_EdgeInspGroup item in list.EnumEntrysA)
                            {
                                if (item == subData)
                                    continue;
                                if (item.IsOpenDetail)
                                {
                                    item.IsOpenDetail = false;
                                    (item.EnumEntrysA[1] as SubModuleInfoItemEx).Checked_Btn1 = false;
                                    item.SetListSource(null, index);
                                }
                            }
                        }
                        catch { }
                        subData.SetListSource(source, index);
                    }
                    else
                    {
                        subData.SetListSource(null, index);
                    }
                }
            }
        }
    }


    //单个模块中多个出现的模块
    public class AddList_MultiSubModel : AddList, IROISelecter
    {
        /// <summary>
        /// Mirror of the selected group's ROISelecter list. The two CollectionChanged handlers
        /// below copy changes between the two lists in each direction.
        /// </summary>
        public ObservableRangeCollection<IROI> ROIList { get; set; } = new ROIObservableRangeCollection<IROI>();

        /// <summary>
        /// The ROISelecter named "RoiType" in the current group's first tab, or null when no group
        /// is attached. The forwarding members below pass work on to it.
        /// </summary>
        private ROISelecter CurSelectedROI = null;

        /// <summary>
        /// 当前选中ROI
        /// </summary>
        private IROI _CurROIData;
        public AddList_MultiSubModel()
        {
            // Copies ROIs added to this list into the attached selecter. Only Add actions are
            // forwarded in this direction.
            ROIList.CollectionChanged += ROIList_CollectionChanged1;
        }
        public IROI CurROIData
        {
            get { return _CurROIData; }
            set
            {
                if (_CurROIData != value)
                {
                    _CurROIData = value;
                    OnPropertyChanged("CurROIData");
                }
            }
        }

        void IROISelecter.SelectNone()
        {
        }

        private int curImageWidth;
        /// <summary>
        /// The image size is stored here and pushed to the attached selecter. SetROIAttach passes
        /// it on again when a new group becomes current.
        /// </summary>
        public int CurImageWidth
        {
            get { return curImageWidth; }
            set
            {
                if (curImageWidth != value)
                {
                    curImageWidth = value;
                    OnPropertyChanged("CurImageWidth");
                    if (CurSelectedROI != null)
                    {
                        CurSelectedROI.CurImageWidth = value;
                    }
                }
            }
        }

        private int curImageHeight;
        public int CurImageHeight
        {
            get { return curImageHeight; }
            set
            {
                if (curImageHeight != value)
                {
                    curImageHeight = value;
                    OnPropertyChanged("CurImageHeight");
                    if (CurSelectedROI != null)
                    {
                        CurSelectedROI.CurImageHeight = value;
                    }
                }
            }
        }
        
        private bool _IsStateForDrawROI;
        public bool IsStateForDrawROI
        {
            get { return _IsStateForDrawROI; }
            // Drawing mode is exclusive across the tab root. Turning it on turns it off on every
            // other selecter and makes this list root.SelectedROI. Turning it off clears
            // SelectedROI only if this list holds it.
            set
            {
                if (_IsStateForDrawROI != value)
                {
                    _IsStateForDrawROI = value;
                    OnPropertyChanged("IsStateForDrawROI");
                    AlgorithmTabRoot root = GetTopBaseNode() as AlgorithmTabRoot;
                    if (root != null)
                    {
                        if (value)
                        {
                            root.ROISelecters.ForEach((IROISelecter item) =>
                            {
                                if (item == this)
                                    return;
                                item.IsStateForDrawROI = false;
                            });
                            root.SelectedROI = this;
                        }
                        else
                        {
                            if (root.SelectedROI == this)
                            {
                                root.SelectedROI = null;
                            }
                        }
                    }
                }
            }
        }

        private Type _DrawROIType;
        public Type DrawROIType
        {
            get { return _DrawROIType; }
            set
            {
                if (_DrawROIType != value)
                {
                    _DrawROIType = value;
                    OnPropertyChanged("DrawROIType");
                }
            }
        }

        /// <summary>
        /// The interface property goes through the public setter so the root's exclusivity logic
        /// also runs for interface callers.
        /// </summary>
        bool IROISelecter.IsStateForDrawROI
        {
            get => this.IsStateForDrawROI;
            set
            {
                this.IsStateForDrawROI = value;
            }
        }

        #region ROISelecter操作命令

        /// <summary>
        /// Computed from the current selecter, so SetROIAttach raises a change notification for it
        /// after switching selecters.
        /// </summary>
        public ICommand AddROICommand => CurSelectedROI?.AddROICommand;
        #endregion

        public List<SubModuleInfo> AddItemTemplates;


        public IList Operators
        {
            get
            {
                // Exposes the same template list that DoAdd searches by name.
                return AddItemTemplates;
            }
        }

        #region 数据操作
        private SubData_EdgeInspGroup _CurItem;
        public SubData_EdgeInspGroup CurItem
        {
            get
            {
                return _CurItem;
            }
            // Changing selection detaches the old group's selecter before anything else, so its
            // events stop reaching this list. Setting null also closes the old group's tab. A
            // non-null value closes the other groups' tabs, attaches the new group's "RoiType"
            // selecter, then re-initializes the group's algorithm root and reloads its item
            // values.
            set
            {
                if (_CurItem != value)
                {
                    if (value == null)
                    {
                        if (_CurItem != null)
                        {
                            CloseTab(_CurItem);
                        }
                        DelROIAttach(_CurItem);
                    }

                    if (_CurItem != null)
                    {
                        DelROIAttach(_CurItem);
                    }

                    _CurItem = value;

                    OnPropertyChanged("CurItem");

                    if (_CurItem == null)
                        return;

                    foreach (SubData_EdgeInspGroup item in EnumEntrysA)
                    {
                        if (item == _CurItem)
                            continue;
                        CloseTab(item);
                    }

                    SetROIAttach(value);

                    _CurItem.info.AlgorithmRoot.DoIniter();
                    _CurItem.info.AlgorithmRoot.GetItemsValueUnit();
                }

            }
        }

        /// <summary>
        /// Returns the mirror to its empty state. IsStateForDrawROI goes through its setter, so the
        /// root's SelectedROI is released if this list held it.
        /// </summary>
        private void InitROI()
        {
            CurSelectedROI = null;
            IsStateForDrawROI = false;
            DrawROIType = null;
            ROIList.Clear();
        }

        /// <summary>
        /// Unsubscribes all three handlers that SetROIAttach adds, so a later attach does not stack
        /// duplicate subscriptions on the same selecter. It resets state even when no selecter was
        /// attached.
        /// </summary>
        private void DelROIAttach(SubData_EdgeInspGroup item)
        {
            if (CurSelectedROI != null)
            {
                CurSelectedROI.PropertyChanged -= CurSelectedROI_PropertyChanged;
                CurSelectedROI.ROIList.CollectionChanged -= ROIList_CollectionChanged;
                PropertyChangedEventManager.RemoveHandler(CurSelectedROI, CustomVisibleChanged, "CustomVisibleA");
            }

            InitROI();
        }

        private void SetROIAttach(SubData_EdgeInspGroup item)
        {
            ROIList.Clear();
            IsStateForDrawROI = false;

            // The selecter is found through the group's first entry and the first tab of its
            // algorithm root. If no "RoiType" ROISelecter exists there, CurSelectedROI keeps its
            // previous value, which is null after DelROIAttach.
            var info = (item.EnumEntrysA.First() as SubModuleInfoItem).info;
            Tab tab = info.AlgorithmRoot.Tabs.First() as Tab;
            var tmp = tab.FindBaseNodeByName("RoiType");
            ROISelecter selecter = tmp as ROISelecter;
            if (selecter!=null)
            {
                CurSelectedROI = selecter;

                //由内部ROI管理，不让外部设置ImageSize
                CurSelectedROI.needSetImageSize = false;

                CurSelectedROI.PropertyChanged += CurSelectedROI_PropertyChanged;
                CurSelectedROI.ROIList.CollectionChanged += ROIList_CollectionChanged;

                // Width, height and a cleared drawing state are pushed down so the selecter starts
                // in step with this list. The visibility flag is copied and then followed through
                // a weak CustomVisibleA subscription.
                CurSelectedROI.CurImageWidth = curImageWidth;
                CurSelectedROI.CurImageHeight = curImageHeight;
                CurSelectedROI.IsStateForDrawROI = false;
                CurSelectedROI.DrawROIType = null;
                (ROIList as IROIVisible).IsVisible = CurSelectedROI.CustomVisible;
                PropertyChangedEventManager.AddHandler(CurSelectedROI, CustomVisibleChanged, "CustomVisibleA");
            }
            OnPropertyChanged("AddROICommand");
        }

        private void CustomVisibleChanged(object sender, PropertyChangedEventArgs e)
        {
            (ROIList as IROIVisible).IsVisible = (sender as ROISelecter).CustomVisible;
        }

        /// <summary>
        /// Copies the selecter's drawing state and ROI type back into this list, so the root and
        /// the view see changes made on the selecter.
        /// </summary>
        private void CurSelectedROI_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsStateForDrawROI":
                    IsStateForDrawROI = CurSelectedROI.IsStateForDrawROI;
                    break;
                case "DrawROIType":
                    DrawROIType = CurSelectedROI.DrawROIType;
                    break;
                default:
                    break;
            }
        }

        private void ROIList_CollectionChanged1(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CurSelectedROI == null) return;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The reverse handler is unsubscribed around the AddRange, so the added items
                    // are not echoed back into ROIList. The same applies the other way in
                    // ROIList_CollectionChanged.
                    CurSelectedROI.ROIList.CollectionChanged -= new NotifyCollectionChangedEventHandler(ROIList_CollectionChanged);
                    CurSelectedROI.ROIList.AddRange(e.NewItems.OfType<IROI>()); //AddRange添加批量数据，只触发一次更新。
                    CurSelectedROI.ROIList.CollectionChanged += new NotifyCollectionChangedEventHandler(ROIList_CollectionChanged);
                    break;
                default:
                    break;
            }
        }
        private void ROIList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    ROIList.CollectionChanged -= new NotifyCollectionChangedEventHandler(ROIList_CollectionChanged1);
                    ROIList.AddRange(e.NewItems.OfType<IROI>());
                    ROIList.CollectionChanged += new NotifyCollectionChangedEventHandler(ROIList_CollectionChanged1);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removals and resets on the selecter's list are mirrored item by item, or by
                    // clearing, without unsubscribing. ROIList_CollectionChanged1 ignores these
                    // actions, so nothing is echoed back.
                    foreach (object item in e.OldItems)
                    {
                        ROIList.Remove(item as IROI);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ROIList.Clear();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Hook called when a group must stop showing its detail. It does nothing here;
        /// AddList_ImageStitch overrides it.
        /// </summary>
        protected virtual void CloseTab(SubData_EdgeInspGroup item)
        {            
        }
        #endregion      

        void IROISelecter.DoRoiSelect(IROI roi)
        {
            ((IROISelecter)CurSelectedROI)?.DoRoiSelect(roi);
        }

        void IROISelecter.DoRoiDeleted(IROI roi)
        {
            ((IROISelecter)CurSelectedROI)?.DoRoiDeleted(roi);
        }


        void IROISelecter.DoRoiPaste(IROI roi)
        {
            ((IROISelecter)CurSelectedROI)?.DoRoiPaste(roi);
        }

        bool IROISelecter.CanUpdateROI
        {
            // With no selecter attached, the list reports that ROIs can be updated, and writes are
            // dropped.
            get => ((IROISelecter)CurSelectedROI)?.CanUpdateROI ?? true;
            set
            {
                IROISelecter selecter = CurSelectedROI;
                if (selecter != null)
                {
                    selecter.CanUpdateROI = value;
                }
            }
        }

        void IROISelecter.UpdateROI()
        {
            ((IROISelecter)CurSelectedROI)?.UpdateROI();
        }

        /// <summary>
        /// ROIs cannot be deleted or copied through this list; both answers are fixed at false.
        /// </summary>
        bool IROISelecter.CanDeleted(IROI roi)
        {
            return false;
        }

        bool IROISelecter.CanCopy(IROI roi)
        {
            return false;
        }
    }

    /// <summary>
    /// Two-state parameter item. OldValue holds the last value written, and both SetParam and the
    /// command write only when the current value differs from it.
    /// </summary>
    public class Boolean : NameValueItem, IGroupRunParam
    {
        public bool CurValue;
        public bool DefaultValue;

        public bool CurValueA
        {
            set
            {
                if (this.CurValue != value)
                {
                    this.CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
            get { return this.CurValue; }
        }

        /// <summary>
        /// Unlike CurValueA, this setter raises a notification even when the value is unchanged.
        /// </summary>
        public bool DefaultValueA
        {
            set
            {
                this.DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
            get { return this.DefaultValue; }
        }

        public override string Value
        {
            set
            {
                // Null or empty text means false. Other text goes to bool.Parse, which accepts
                // "True" or "False" in any case and throws on anything else.
                this.CurValueA = string.IsNullOrEmpty(value) ? false : bool.Parse(value);
            }
            get
            {
                return this.CurValueA.ToString();
            }
        }

        #region 协议域
        #region 命令
        private DelegateCommand _ValueChangedCommand = null;
        public ICommand ValueChangedCommand
        {
            get
            {
                if (this._ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(this.ValueChangedCmdExecute);
                return this._ValueChangedCommand;
            }
        }

        /// <summary>
        /// Skipped while unconnected. A changed value is written; on success it becomes OldValue
        /// and a pre-run is started. A failed write leaves OldValue as it was, so the next command
        /// retries.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
                return;

            if (OldValue != Value)
            {
                int nRlt = this.SetParamUnit();
                if (nRlt == 0)
                {
                    OldValue = this.Value;

                    PreExecuteRun();
                }
            }

        }

        /// <summary>
        /// 设置参数
        /// </summary>
        public void SetParam()
        {
            // Same change check and write as the command, but without starting a pre-run.
            if (OldValue != Value)
            {
                int nRlt = this.SetParamUnit();
                if (nRlt == 0)
                {
                    OldValue = this.Value;
                }
            }
        }
        #endregion
        #endregion
        public Thickness Margin = new Thickness(0);
        public Thickness MarginA
        {
            get { return this.Margin; }
            set
            {
                this.Margin = value;
                OnPropertyChanged("MarginA");
            }
        }

        #region 序列化域        
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns>成功时返回0，失败时返回-1</returns>  
        public override int GetParamUnit()
        {
            // After a successful load, OldValue is set to the loaded value, so the first command
            // or SetParam does not write an unchanged value back.
            int nRet = base.GetParamUnit();
            if (nRet == 0)
            {
                this.OldValue = this.Value;
            }
            return nRet;
        }

        #endregion

        #region GroupRunParam
        /// <summary>
        /// This parameter gives no group display type and no decoration for group display.
        /// </summary>
        string IGroupRunParam.DisplayForGroupType => null;
        IDecorate IGroupRunParam.SupportDisplayForGroupData()
        {
            return null;
        }
        #endregion
    }
}
