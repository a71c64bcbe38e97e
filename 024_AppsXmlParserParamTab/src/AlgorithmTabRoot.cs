/*
 * Builds a parameter-page model from XML: the root holds a list of tabs and two lists of bottom
 * buttons, finds items by name across them, and keeps run-parameter subscriptions in step with
 * module bindings. Init or the path constructor loads the data, then OnXmlLoaded and DoIniter walk
 * tabs first and bottom buttons after, and value sync runs through InitItemsValueUnit and
 * GetItemsValueUnit. ROI commands raised by the view are routed to the ROI selecter whose ROIList
 * matches the event tag. The IUpdateItemRoot members scan each tab's Collection for ISubInfo
 * items, either directly or as children of an ISubInfoCollection, and turn each subscribed item's
 * reference text into a ParamSubManager binding on a module. SignalBindOperation and
 * SetBindingOperate share the parsing that sorts that text into a constant, an external IO, or an
 * output with a constant, variable or all-elements index.
 */
using Apps.Interface;
using Apps.XmlParser.ItemInterface;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using Dorderix.Util;
using Dorderix.Xml;
using Mvvm.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using VMControls.BaseInterface;
using VMControls.Interface;
using VMControls.RenderInterface;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Root of the parameter tree. Tabs, BottomExcuteButtons and BottomExcuteButtonsLeft are public
    /// fields, and the matching properties ending in A wrap them for binding, raising change
    /// notifications only when a different reference is assigned. Most members cast each element of
    /// Tabs to Tab, so that list must hold only Tab instances.
    /// </summary>
    public class AlgorithmTabRoot : BaseNode, INotifyPropertyChanged, IOwner, IRoot, IUpdateItemRoot, IGetNode, IDisposable
    {

        #region Attribute From Xml

        /// <summary>
        /// ConfigMaxButtonVisibility reads this field on every get, so changing the field changes
        /// what that property returns.
        /// </summary>
        public bool CustomMaxButtonVisibility = false;
        //是否存在最小化按钮
        public bool CustomMinButtonVisibility = false;
        //是否在任务栏显示窗口
        public bool CustomShowInTaskbar = false;
        public float ENCustomTabWidth;
        public float ENCustomTabHeight;
        public float ZHCustomTabWidth;
        public float ZHCustomTabHeight;

        /// <summary>
        /// ConfigWindowWidth and ConfigWindowHeight return CustomTabWidth and CustomTabHeight, so
        /// these values decide the reported window size.
        /// </summary>
        public float CustomTabWidth = 380;
        public float CustomTabCHWidth = 380;
        public float CustomTabENWidth = 460;
        public float CustomTabHeight = 420;

        public bool IsFullScreen = true;

        /// <summary>
        /// Maximum length of a subscription reference accepted by SignalBindOperation and
        /// SetBindingOperate. A 65-character reference shows a warning that names this limit, and
        /// no binding is made.
        /// </summary>
        private const int filterStrLen = 64;

        #endregion

        #region From IUIBase

        /// <summary>
        /// Asks each registered selecter to refresh its ROI, in ROISelecters order.
        /// </summary>
        public void UpdateROI()
        {
            foreach (IROISelecter selecter in ROISelecters)
            {
                selecter.UpdateROI();
            }
        }

        /// <summary>
        /// Targets for the ROI commands below: a command reaches a selecter only when that
        /// selecter's ROIList equals the event's Tag. The list is excluded from XML serialization.
        /// </summary>
        [XmlIgnore]
        public List<IROISelecter> ROISelecters { get; set; } = new List<IROISelecter>();

        private IROISelecter selectedROI;
        /// <summary>
        /// Raises PropertyChanged only when a different reference is assigned, so reassigning the
        /// current ROI stays silent.
        /// </summary>
        public IROISelecter SelectedROI
        {
            get
            {
                return selectedROI;
            }
            set
            {
                if (selectedROI != value)
                {
                    selectedROI = value;
                    OnPropertyChanged("SelectedROI");
                }
            }
        }

        private float configWindowWidth;
        /// <summary>
        /// Reads return CustomTabWidth after copying it into the backing field; the setter notifies
        /// only when the value differs from the last cached one.
        /// </summary>
        public float ConfigWindowWidth
        {
            get
            {
                configWindowWidth = CustomTabWidth;
                return configWindowWidth;
            }
            set
            {
                if (configWindowWidth != value)
                {
                    configWindowWidth = value;
                    OnPropertyChanged("ConfigWindowWidth");
                }
            }
        }
        private float configWindowHeight;
        /// <summary>
        /// Reads return CustomTabHeight after copying it into the backing field; the setter
        /// notifies only on change.
        /// </summary>
        public float ConfigWindowHeight
        {
            get
            {
                configWindowHeight = CustomTabHeight;
                return configWindowHeight;
            }
            set
            {
                if (configWindowHeight != value)
                {
                    configWindowHeight = value;
                    OnPropertyChanged("ConfigWindowHeight");
                }
            }
        }
        private bool configMaxButtonVisibility;
        public bool ConfigMaxButtonVisibility
        {
            get
            {
                configMaxButtonVisibility = CustomMaxButtonVisibility;
                return configMaxButtonVisibility;
            }
            set
            {
                if (configMaxButtonVisibility != value)
                {
                    configMaxButtonVisibility = value;
                    OnPropertyChanged("ConfigMaxButtonVisibility");
                }
            }
        }

        private int curImageWidth;
        private int curImageHeight;
        /// <summary>
        /// A new width is stored, announced, then pushed to every selecter in ROISelecters at that
        /// moment. Because an equal value returns early, a selecter added later receives the width
        /// only on the next real change.
        /// </summary>
        public int CurImageWidth
        {
            get
            {
                return curImageWidth;
            }
            set
            {
                if (curImageWidth != value)
                {
                    curImageWidth = value;
                    OnPropertyChanged("CurImageWidth");
                    foreach (IROISelecter item in ROISelecters)
                    {
                        item.CurImageWidth = value;
                    }
                }
            }
        }
        /// <summary>
        /// Behaves like CurImageWidth for the height: stored, announced, then pushed to every
        /// current selecter, and only on change.
        /// </summary>
        public int CurImageHeight
        {
            get
            {
                return curImageHeight;
            }
            set
            {
                if (curImageHeight != value)
                {
                    curImageHeight = value;
                    OnPropertyChanged("CurImageHeight");
                    foreach (IROISelecter item in ROISelecters)
                    {
                        item.CurImageHeight = value;
                    }
                }
            }
        }

        #region Commands

        /// <summary>
        /// Each command in this region is created on first read and cached, so every binding that
        /// reads the property gets the same instance.
        /// </summary>
        private ICommand _ImageSizeChangedCommand = null;
        public ICommand ImageSizeChangedCommand
        {
            get
            {
                return _ImageSizeChangedCommand ?? (_ImageSizeChangedCommand =
                    new DelegateCommand<object>(ImageSizeChangedCommandExecute));
            }
        }
        /// <summary>
        /// Expects a boxed System.Windows.Size; any other payload fails the unboxing cast. Each
        /// axis is truncated by the int cast, so 640.9 by 480.2 becomes 640 by 480, and the two
        /// setters then pass the sizes on to the selecters.
        /// </summary>
        private void ImageSizeChangedCommandExecute(object data)
        {
            Size size = (Size)data;
            CurImageWidth = (int)size.Width;
            CurImageHeight = (int)size.Height;
        }

        private ICommand _RoiSelectedCommand = null;
        public ICommand RoiSelectedCommand
        {
            get
            {
                return _RoiSelectedCommand ?? (_RoiSelectedCommand =
                    new DelegateCommand<RoiWithTagEventArgs>(RoiSelectedCommandExecute));
            }
        }
        /// <summary>
        /// Finds the selecter whose ROIList equals the tag and forwards the selected ROI. With no
        /// match nothing happens; with more than one match SingleOrDefault throws
        /// InvalidOperationException.
        /// </summary>
        private void RoiSelectedCommandExecute(RoiWithTagEventArgs args)
        {
            object tag = args.Tag;
            IROI roi = ((RoiEventArgs)args).Roi;
            IROISelecter selecter;
            if ((selecter = ROISelecters.SingleOrDefault(p => p.ROIList == tag)) != null)
            {
                selecter.DoRoiSelect(roi);
            }
        }

        private ICommand _RoiDelCommand = null;
        public ICommand RoiDelCommand
        {
            get
            {
                return _RoiDelCommand ?? (_RoiDelCommand =
                    new DelegateCommand<RoiWithTagEventArgs>(RoiDelCommandExecute, CanRoiDelCommandExecute));
            }
        }
        /// <summary>
        /// Delete is enabled only when a matching selecter exists and its CanDeleted accepts the
        /// ROI; without a match the command stays disabled.
        /// </summary>
        private bool CanRoiDelCommandExecute(RoiWithTagEventArgs args)
        {
            object tag = args.Tag;
            IROI roi = ((RoiEventArgs)args).Roi;
            IROISelecter selecter;
            if ((selecter = ROISelecters.SingleOrDefault(p => p.ROIList == tag)) != null)
            {
                return selecter.CanDeleted(roi);
            }
            return false;
        }
        /// <summary>
        /// Uses the same tag lookup as CanRoiDelCommandExecute, then lets the selecter delete the
        /// ROI.
        /// </summary>
        private void RoiDelCommandExecute(RoiWithTagEventArgs args)
        {
            object tag = args.Tag;
            IROI roi = ((RoiEventArgs)args).Roi;
            IROISelecter selecter;
            if ((selecter = ROISelecters.SingleOrDefault(p => p.ROIList == tag)) != null)
            {
                selecter.DoRoiDeleted(roi);
            }
        }

        private ICommand _RoiCopyCommand = null;
        public ICommand RoiCopyCommand
        {
            get
            {
                return _RoiCopyCommand ?? (_RoiCopyCommand =
                    new DelegateCommand<RoiWithTagEventArgs>(RoiCopyCommandExecute, CanRoiCopyCommandExecute));
            }
        }
        /// <summary>
        /// Copy is enabled only when the matching selecter's CanCopy accepts the ROI; no match
        /// disables it.
        /// </summary>
        private bool CanRoiCopyCommandExecute(RoiWithTagEventArgs args)
        {
            object tag = args.Tag;
            IROI roi = ((RoiEventArgs)args).Roi;
            IROISelecter selecter;
            if ((selecter = ROISelecters.SingleOrDefault(p => p.ROIList == tag)) != null)
            {
                return selecter.CanCopy(roi);
            }
            return false;
        }
        private void RoiCopyCommandExecute(RoiWithTagEventArgs args)
        {
        }

        private ICommand _RoiPasteCommand = null;
        public ICommand RoiPasteCommand
        {
            get
            {
                return _RoiPasteCommand ?? (_RoiPasteCommand =
                    new DelegateCommand<RoiWithTagEventArgs>(RoiPasteCommandExecute));
            }
        }
        /// <summary>
        /// Paste passes the event's ROI to the matching selecter. This command is built without a
        /// can-execute check, unlike delete and copy.
        /// </summary>
        private void RoiPasteCommandExecute(RoiWithTagEventArgs args)
        {
            object tag = args.Tag;
            IROI roi = ((RoiEventArgs)args).Roi;
            IROISelecter selecter;
            if ((selecter = ROISelecters.SingleOrDefault(p => p.ROIList == tag)) != null)
            {
                selecter.DoRoiPaste(roi);
            }
        }

        private ICommand _RoiVisibleChangedCommand = null;
        public ICommand RoiVisibleChangedCommand
        {
            get
            {
                return _RoiVisibleChangedCommand ?? (_RoiVisibleChangedCommand =
                    new DelegateCommand<object>(RoiVisibleChangedCommandExecute));
            }
        }
        /// <summary>
        /// The payload must be a boxed bool. Hiding clears the selection on every selecter, and
        /// showing reselects the static ROISelecter.OldROI on every selecter, so all of them
        /// receive that same ROI.
        /// </summary>
        private void RoiVisibleChangedCommandExecute(object args)
        {
            bool b = (bool)args;
            if (!b)
            {
                foreach (IROISelecter selecter in this.ROISelecters)
                {
                    selecter.DoRoiSelect(null);
                }
            }
            else
            {
                foreach (IROISelecter selecter in this.ROISelecters)
                {
                    selecter.DoRoiSelect(ParamTab.ROISelecter.OldROI);
                }
            }
        }
        #endregion

        #endregion

        #region XmlAttri

        /// <summary>
        /// Config data handed to the constructor. GetItemsValueUnit throws ArgumentNullException
        /// when it is null.
        /// </summary>
        public IParamsConfig UserStringData { get; set; }

        /// <summary>
        ///读取节点信息
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override BaseNode Init(XmlNode node)
        {
            // defaultNameSpace is switched to this namespace only around base.Init, so that parse
            // resolves names against this namespace; the previous value is put back right after.
            string namespaceBack = defaultNameSpace;
            defaultNameSpace = "Apps.XmlParser.ParamTab";
            base.Init(node);
            defaultNameSpace = namespaceBack;
            // The root is detached from any parent once parsing is done.
            this.SetParentNode(null);
            // When NeedNotifyLoaded is false, both the XmlLoaded event and OnXmlLoaded are
            // skipped. Otherwise the event fires first, and the tabs and buttons get their loaded
            // callbacks after it.
            if (!NeedNotifyLoaded)
            {
                return this;
            }
            if (this.XmlLoaded != null)
            {
                this.XmlLoaded(this, new EventArgs());
            }
            this.OnXmlLoaded();
            return this;
        }

        /// <summary>
        /// Static, so turning it off suppresses load notifications for every root parsed afterwards
        /// until it is set back to true.
        /// </summary>
        public static bool NeedNotifyLoaded = true;

        /// <summary>
        /// 载入的xml由外部传入
        /// </summary>
        /// <param name="fileData"></param>
        internal void Load(byte[] fileData)
        {
            // Loads from bytes the caller supplies. The path constructor calls loadXml with true
            // for this flag instead of false.
            base.loadXml(fileData, false);
        }
        #endregion

        #region Property
        /// <summary>
        /// True only while OnXmlLoaded is passing the loaded callback to tabs and buttons.
        /// </summary>
        [XmlIgnore]
        public bool IsOnInit { get; set; }

        /// <summary>
        /// Calls OnXmlLoaded on each tab, then XmlLoadedTask on the BottomCommand entries of
        /// BottomExcuteButtons and then of BottomExcuteButtonsLeft. Button entries of other types
        /// are skipped.
        /// </summary>
        public void OnXmlLoaded()
        {
            IsOnInit = true;
            if (this.Tabs != null)
            {
                foreach (var tab in Tabs)
                {
                    ((Tab)tab).OnXmlLoaded();
                }
            }
            if (this.BottomExcuteButtons != null)
            {
                foreach (var btn in BottomExcuteButtons)
                {
                    (btn as BottomCommand)?.XmlLoadedTask();
                }
            }
            if (this.BottomExcuteButtonsLeft != null)
            {
                foreach (var btn in BottomExcuteButtonsLeft)
                {
                    (btn as BottomCommand)?.XmlLoadedTask();
                }
            }

            IsOnInit = false;
        }

        /// <summary>
        /// Creates an empty root with no owner or config; Init can fill it from an XmlNode.
        /// </summary>
        public AlgorithmTabRoot()
        {

        }

        #endregion

        #region 构造函数、初始化

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="userStringData"></param>
        public AlgorithmTabRoot(IParamsConfig userStringData) : this(userStringData?.XmlPath, (userStringData as IParent)?.Parent, userStringData)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="path"></param>
        public AlgorithmTabRoot(string path, object owner, IParamsConfig userStringData)
        {
            // Config and owner are set before any XML is read. A null config from the chained
            // constructor gives a null path, so nothing is loaded.
            UserStringData = userStringData;
            Owner = owner;
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    loadXml(path, true);
                    DynamicSetProperty();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Cache of objects keyed by parameter name; only GetInOutputByName fills it.
        /// </summary>
        private Dictionary<string, object> InOutPutObjectData = new Dictionary<string, object>();
        /// <summary>
        /// Get-or-add. An unknown name with obj null returns null and stores nothing. An unknown
        /// name with obj stores and returns obj. A known name returns the stored object and ignores
        /// obj, so calling with ("a", x) and then with ("a", y) returns x both times.
        /// </summary>
        public object GetInOutputByName(string paramName, object obj = null)
        {
            if (!InOutPutObjectData.ContainsKey(paramName))
            {
                if (obj == null)
                {
                    return null;
                }
                InOutPutObjectData.Add(paramName, obj);
            }

            return InOutPutObjectData[paramName];
        }

        #endregion

        #region Operation

        /// <summary>
        /// Raised from the Owner setter, before its PropertyChanged notifications.
        /// </summary>
        public event EventHandler Owner_Set;
        public event EventHandler XmlLoaded;
        /// <summary>
        /// Assigning the current reference does nothing. A different one raises Owner_Set, then
        /// PropertyChanged for "Owner" and for "OwnerType".
        /// </summary>
        [XmlIgnore]
        public object Owner
        {
            get { return _owner; }
            set
            {
                if (_owner != value)
                {
                    _owner = value;

                    if (this.Owner_Set != null) Owner_Set(this, new EventArgs());

                    OnPropertyChanged("Owner");
                    OnPropertyChanged("OwnerType");
                }
            }
        }

        /// <summary>
        /// Null unless Owner implements IVmModule.
        /// </summary>
        [XmlIgnore]
        public string OwnerTypeName { get { return (Owner as IVmModule)?.ModuleTypeName; } }

        #region 需要转换的属性
        /// <summary>
        /// Tab list. Lookups, loading callbacks and binding scans all cast its elements to Tab.
        /// </summary>
        public ObservableCollection<object> Tabs;
        [XmlIgnore]
        public ObservableCollection<object> TabsA
        {
            get { return Tabs; }
            set
            {
                if (Tabs != value)
                {
                    Tabs = value;
                    OnPropertyChanged("TabsA");
                }
            }
        }
        /// <summary>
        /// Cached subset of Tabs holding the tabs that were visible when it was built.
        /// </summary>
        private ObservableCollection<object> VisibleTabs;
        [XmlIgnore]
        public ObservableCollection<object> VisibleTabsA
        {
            // Built once on first read from the tabs whose IsVisible is true at that moment. Later
            // changes to Tabs or to IsVisible are not reflected until VisibleTabsA is assigned. If
            // Tabs is null at that first read, the empty collection is cached.
            get
            {
                if (VisibleTabs == null)
                {
                    VisibleTabs = new ObservableCollection<object>();
                    if (Tabs == null) return VisibleTabs;
                    foreach (Tab tab in this.Tabs)
                    {
                        if (tab.IsVisible) VisibleTabs.Add(tab);
                    }
                }
                return VisibleTabs;
            }
            set
            {
                // Assignment always notifies, even when the same reference is assigned.
                VisibleTabs = value;
                OnPropertyChanged("VisibleTabsA");
            }
        }

        /// <summary>
        /// FindBaseNodeByName searches this list by exact Name once no tab has matched.
        /// </summary>
        public ObservableCollection<object> BottomExcuteButtons;
        [XmlIgnore]
        public ObservableCollection<object> BottomExcuteButtonsA
        {
            get { return BottomExcuteButtons; }
            set
            {
                if (BottomExcuteButtons != value)
                {
                    BottomExcuteButtons = value;
                    OnPropertyChanged("BottomExcuteButtonsA");
                }
            }
        }

        /// <summary>
        /// DoIniter and OnXmlLoaded process this list after BottomExcuteButtons.
        /// </summary>
        public ObservableCollection<object> BottomExcuteButtonsLeft;
        [XmlIgnore]
        public ObservableCollection<object> BottomExcuteButtonsLeftA
        {
            get { return BottomExcuteButtonsLeft; }
            set
            {
                if (BottomExcuteButtonsLeft != value)
                {
                    BottomExcuteButtonsLeft = value;
                    OnPropertyChanged("BottomExcuteButtonsLeftA");

                }
            }
        }
        #endregion

        #endregion

        #region Initizlize

        /// <summary>
        /// Stops at the first tab whose InitItemsValueUnit returns false and returns false, so the
        /// tabs after it are not initialized. A null Tabs counts as success.
        /// </summary>
        public bool InitItemsValueUnit()
        {
            if (this.Tabs != null)
            {
                foreach (Tab tabItem in Tabs)
                {
                    if (!tabItem.InitItemsValueUnit()) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unless the owner is a module set, an owner that implements IParamsOperator refreshes its
        /// parameters first; the values are then read into every tab.
        /// </summary>
        public bool GetItemsAllValueUnit()
        {
            if (!(Owner is IVmModuleSet)) (Owner as IParamsOperator)?.GetParamsForConfig(); //Config不更新参数
            return GetItemsValueUnit();
        }

        /// <summary>
        /// Requires UserStringData and visits every tab, even after one of them returns false.
        /// </summary>
        public bool GetItemsValueUnit()
        {
            if (this.UserStringData == null) throw new ArgumentNullException("UserStringData");
            if (this.Tabs != null)
            {
                foreach (Tab tabItem in this.Tabs)
                {
                    if (!tabItem.GetItemsValueUnit())
                    {
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs every tab's initializer first, then InniterBusiness on the NameValueItem entries of
        /// BottomExcuteButtons, then on those of BottomExcuteButtonsLeft. Entries of other types
        /// are skipped.
        /// </summary>
        public void DoIniter()
        {
            if (this.Tabs != null)
            {
                foreach (Tab tabItem in this.Tabs)
                {
                    tabItem.DoIniter();
                }
            }

            if (this.BottomExcuteButtons != null)
            {
                foreach (object btn in this.BottomExcuteButtons)
                {
                    (btn as NameValueItem)?.InniterBusiness();
                }
            }

            if (this.BottomExcuteButtonsLeft != null)
            {
                foreach (object btn in this.BottomExcuteButtonsLeft)
                {
                    (btn as NameValueItem)?.InniterBusiness();
                }
            }
        }

        /// <summary>
        /// Only tabs are finalized here; bottom buttons get no finish call.
        /// </summary>
        public void DoFinish()
        {
            if (this.Tabs != null)
            {
                foreach (Tab tabItem in this.Tabs)
                {
                    tabItem.DoFinish();
                }
            }

        }
        #endregion

        #region Management Module

        /// <summary>
        /// Tabs are searched in order and the first match wins, so a name used in two tabs resolves
        /// to the earlier one. BottomExcuteButtons is checked by exact Name only when no tab
        /// matched. Returns null when nothing matches.
        /// </summary>
        public BaseNode FindBaseNodeByName(string Name)
        {
            if (this.Tabs != null)
            {
                foreach (Tab tabItme in this.Tabs)
                {
                    BaseNode targetNode = tabItme.FindBaseNodeByName(Name);
                    if (targetNode != null)
                    {
                        return targetNode;
                    }
                }
            }

            if (this.BottomExcuteButtons != null)
            {
                foreach (var btn in this.BottomExcuteButtons)
                {
                    if ((btn is NameValueItem) && ((NameValueItem)btn).Name == Name)
                    {
                        return (NameValueItem)btn;
                    }
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Explicit IGetNode entry that runs the same search as FindBaseNodeByName.
        /// </summary>
        object IGetNode.GetNode(string name)
        {
            return this.FindBaseNodeByName(name);
        }

        /// <summary>
        /// 通过名称寻找Category，避免手动索引
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        internal Category FindCategoryByName(string Name)
        {
            // The first tab that returns a Category wins. A null Tabs gives null.
            if (this.Tabs != null)
            {
                foreach (Tab tab in this.Tabs)
                {
                    Category targetNode = tab.FindCategoryByName(Name);
                    if (targetNode != null)
                    {
                        return targetNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获取所有项
        /// </summary>
        /// <returns></returns>
        public IEnumerable<NameValueItem> GetAllItems()
        {
#pragma warning disable
            // Flattens Tab, then Categorys, then each Category's Items, and keeps only
            // NameValueItem; elements that are not Tab or Category are dropped by OfType. Tabs
            // must not be null here.
            return Tabs.OfType<Tab>().SelectMany(p => p.Categorys.OfType<Category>().SelectMany(pt => pt.Items)).OfType<NameValueItem>();
#pragma warning restore
        }

        /// <summary>
        /// Unknown names and nodes that are not NameValueItem are ignored. On a hit the value is
        /// written first and SetParamUnit is called after it, so that call sees the new value.
        /// </summary>
        public void SetParamByName(string Name, string Value)
        {
            NameValueItem item = FindBaseNodeByName(Name) as NameValueItem;
            if (item != null)
            {
                item.Value = Value;
                item.SetParamUnit();
            }
        }

        /// <summary>
        /// 通过参数 名称 获取Param的值
        /// </summary>
        /// <param name="Name">名称</param>
        /// <returns>string </returns>
        public string GetParamByName(string Name)
        {
            // Returns null both for an unknown name and for a node that is not a NameValueItem.
            NameValueItem item = this.FindBaseNodeByName(Name) as NameValueItem;
            if (item != null)
            {
                return item.Value;
            }
            return null;
        }

        public IEnumerable<NameValueItem> GetModuleSelector()
        {
            try
            {
                // Gathers the NameValueItem entries of every Tab's Collection and keeps the
                // Enumeration_ModuleSelector instances; a null Tabs yields null. The LINQ query is
                // deferred, so it runs when the caller enumerates it.
                return Tabs?.SelectMany(p => (p as Tab)?.Collection)?.OfType<NameValueItem>()?.Where(p => p is Enumeration_ModuleSelector);
            }
            catch
            {
                return null;
            }
        }

        public IEnumerable<NameValueItem> GetItem(Func<NameValueItem, bool> predicate)
        {
            try
            {
                // Uses the same traversal as GetModuleSelector, but with the caller's predicate.
                // It is also deferred until the caller enumerates it.
                return Tabs?.SelectMany(p => (p as Tab)?.Collection)?.OfType<NameValueItem>()?.Where(predicate);
            }
            catch
            {
                return null;
            }
        }

        #region Run Tab --> Parameter tools

        public IList<Holder> GetRunParamsTree()
        {
            // Only the tab named "Tab_Run Params" is used. If no tab has that name the list comes
            // back empty; two tabs with that name make SingleOrDefault throw.
            ObservableCollection<object> runCollection = (Tabs.SingleOrDefault(p => (p as Tab)?.Name == "Tab_Run Params") as Tab)?.Collection;
            List<Holder> runParamsTree = new List<Holder>();
            IDynamicChild dyChild;
            if (runCollection != null)
            {
                foreach (var runParam in runCollection)
                {
                    // An IDynamicChild entry contributes its dynamic children instead of itself,
                    // and each child then goes through the same filtering as a plain entry.
                    if ((dyChild = runParam as IDynamicChild) != null)
                    {
                        foreach (var childItem in dyChild.GetDynamicChild())
                        {
                            AddSubChildToTree(childItem, runParamsTree);
                        }
                    }
                    else
                    {
                        AddSubChildToTree(runParam, runParamsTree);
                    }
                }
            }

            return runParamsTree;
        }

        private void AddSubChildToTree(object runParam, List<Holder> runParamsTree)
        {
            // Entries must be NameValueItem, because the cast result is dereferenced. Entries with
            // an empty display name are left out of the tree.
            if (!string.IsNullOrEmpty((runParam as NameValueItem).DisplayNameA))
            {
                IntegerBettween integerSelector;
                // An integer or float between-item adds one Holder per element of IntegersA or
                // FloatsA instead of one Holder for itself. Any other entry adds itself.
                if ((integerSelector = runParam as IntegerBettween) != null)
                {
                    AddBetweenRunParamsTree(ref runParamsTree, integerSelector.IntegersA);
                }
                else
                {
                    FloatBettween FloatSelector;
                    if ((FloatSelector = runParam as FloatBettween) != null)
                    {
                        AddBetweenRunParamsTree(ref runParamsTree, FloatSelector.FloatsA);
                    }
                    else
                    {
                        AddRunParamsTree(ref runParamsTree, runParam);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Holder per element, in list order.
        /// </summary>
        private void AddBetweenRunParamsTree(ref List<Holder> runParamsTree, List<object> betweenParams)
        {
            foreach (object betweenParam in betweenParams)
            {
                AddRunParamsTree(ref runParamsTree, betweenParam);
            }
        }

        #endregion

        private void DynamicSetProperty()
        {
        }

        /// <summary>
        /// The Holder shows the item's multi-language display name and keeps the item itself as its
        /// target. An object that is not a NameValueItem gets a null display name.
        /// </summary>
        private static void AddRunParamsTree(ref List<Holder> runParamsTree, object param)
        {
            runParamsTree.Add(new Holder
            {
                DisplayNameA = (param as NameValueItem)?.MultiLanguageDisplayNameA,
                HolderTarget = param
            });
        }

        /// <summary>
        /// Rebinds every BridgeItemBase found in the tab collections to objects from the owner's
        /// ParamRoot, read from the solution at the owner's full path plus ".[Display]". Both the
        /// owner's IVmFullPath and that ParamRoot are dereferenced, so they must exist.
        /// </summary>
        void IUpdateItemRoot.UpdateRootItem(string key)
        {
            ParamRoot paramRoot = (VmSolution.Instance[(this.Owner as IVmFullPath).FullPath + ".[Display]"] as ParamRoot);
            (from p in Tabs
             from q in (p as Tab).Collection
             where q is BridgeItemBase
             select q).ToList().ForEach(x =>
             {
                 BridgeItemBase bridgeItem = x as BridgeItemBase;
                 Object bObject;
                 // An Object bridge is replaced by the Object of the same name in the current
                 // display list, or by null if none has that name.
                 if ((bObject = (bridgeItem.BridgeObjA as Object)) != null)
                 {
                     bridgeItem.BridgeObjA = paramRoot.GetDisplayList().OfType<Object>().FirstOrDefault(p => p.Name == bObject.Name);
                 }
                 else
                 {
                     Feature f;
                     if ((f = bridgeItem.BridgeObjA as Feature) != null)
                     {
                         // A Feature bridge is rebuilt only when OperationParams has at least two
                         // ';' segments: the first names the object and the second the feature. So
                         // "ObjA;Edge1" looks up Object ObjA, then its feature Edge1, and a
                         // missing object yields null. With fewer segments the bridge keeps its
                         // old feature.
                         if (bridgeItem.BrigdgeSetter.OperationParams?.Split(';').Length > 1)
                         {
                             string objectName = bridgeItem.BrigdgeSetter.OperationParams.Split(';')[0];
                             string feaName = bridgeItem.BrigdgeSetter.OperationParams.Split(';')[1];
                             bridgeItem.BridgeObjA = paramRoot.GetDisplayList().OfType<Object>()
                                                            .FirstOrDefault(p => p.Name == objectName)?.GetFeatureByName(feaName);
                         }
                     }
                 }
             });
        }
        /// <summary>
        /// Given a changed IO name: group items bound to that name drop their item lists, and so
        /// does every group item that is also ISubChild. Bridge items whose bridged object is a
        /// group item drop that object's list whatever the name.
        /// </summary>
        void IUpdateItemRoot.UpdatDynamicIO(string name)
        {
            IEnumerable<object> items = (from p in Tabs from q in (p as Tab).Collection select q);

            foreach (object item in items)
            {
                IUpdateGroupItems CItem;
                if ((CItem = item as IUpdateGroupItems) != null)
                {
                    //重连对象更新Items
                    if (CItem.CurrentParamName == name || (item is ISubChild)) CItem.SetItemsNull();
                }
                BridgeItemBase BBitem;
                if ((BBitem = item as BridgeItemBase) != null)
                {
                    IUpdateGroupItems CBItem;
                    if ((CBItem = BBitem.BridgeObjA as IUpdateGroupItems) != null) CBItem.SetItemsNull();
                }
            }
        }

        /// <summary>
        /// Clears IsSubA on every subscribed item in all tabs, and for collections on each
        /// subscribed child. A subscribed item is handled only as ISubInfo, so if it is also a
        /// collection its children are not visited.
        /// </summary>
        public void ResetRunParamBind()
        {
            (from p in Tabs
             from q in (p as Tab).Collection
             where q is ISubInfoCollection || q is ISubInfo
             select q).ToList().ForEach(x =>
             {
                 ISubInfo subInfo = x as ISubInfo;
                 if (subInfo != null && subInfo.IsSubA)
                 {
                     subInfo.IsSubA = false;
                 }
                 else
                 {
                     ISubInfoCollection subCollection;
                     if ((subCollection = x as ISubInfoCollection) != null)
                     {
                         foreach (object objChild in subCollection.SubChildren.ToList())
                         {
                             ISubInfo child = objChild as ISubInfo;

                             if (child != null && child.IsSubA)
                             {
                                 child.IsSubA = false;
                             }
                         }
                     }
                 }
             });
        }

        /// <summary>
        /// Removes bindings that point at outputs of a module being deleted, and does nothing
        /// unless module is a VmModule. registeCount is shared by ref across all items, so the
        /// expression runs at most once per call.
        /// </summary>
        void IUpdateItemRoot.DeleteRunParamBind(object module, object curModule, System.Linq.Expressions.Expression<Action<object>> expression)
        {
            VmModule delModu = module as VmModule;
            if (delModu == null) return;
            int registeCount = 0;
            (from p in Tabs
             from q in (p as Tab).Collection
             where q is ISubInfoCollection || q is ISubInfo
             select q).ToList().ForEach(x =>
             {
                 ISubInfo subInfo = x as ISubInfo;
                 if (subInfo != null && subInfo.IsSubA)
                 {
                     DeleteRunParamBind(subInfo, delModu, curModule, expression, ref registeCount);
                 }
                 else
                 {
                     ISubInfoCollection subCollection;
                     if ((subCollection = x as ISubInfoCollection) != null)
                     {
                         foreach (object objChild in subCollection.SubChildren.ToList())
                         {
                             ISubInfo child = objChild as ISubInfo;
                             if (child != null && child.IsSubA)
                             {
                                 DeleteRunParamBind(child, delModu, curModule, expression, ref registeCount);
                             }
                         }
                     }
                 }
             });
        }

        /// <summary>
        /// Items with an empty reference are skipped. For each leaf output of the deleted module
        /// whose TypeName equals this item's type, a reference that contains that output's
        /// ModulePathName is cleared. The first clear compiles and invokes expression on curModule
        /// and bumps the shared count, so later clears do not invoke it again.
        /// </summary>
        private void DeleteRunParamBind(ISubInfo info, VmModule module, object curModule, System.Linq.Expressions.Expression<Action<object>> expression, ref int registCount)
        {
            string curValue = info.SubData.CurValueA;
            if (string.IsNullOrEmpty(curValue)) return;
            string comType = info.SubData.DropOpenSetterA.OperationParamsA;

            var outPuts = module.Outputs.GetAllLeafIO(null).Where(q => q.TypeName.Equals(comType));
            foreach (VmIO io in outPuts)
            {
                if (curValue.Contains(io.ModulePathName))
                {
                    if (registCount == 0)
                    {
                        expression.Compile()(curModule);
                        ++registCount;
                    }
                    info.SubData.CurValueA = null; //知会界面立即刷新 避免闪烁
                }
            }
        }

        /// <summary>
        /// Copies bindings from this root to newModule. When newModule has no Params.Data, bindings
        /// are written directly through ParamSubManager; otherwise newModule's own root is brought
        /// in line with this one.
        /// </summary>
        void IUpdateItemRoot.UpdateSingleParamBind(object oldModule, object newModule)
        {
            if ((newModule as VmModule).Params.Data == null) CopyParamsNoOpen(oldModule as VmModule, newModule as VmModule); else CopyParamsWithOpen(oldModule as VmModule, newModule as VmModule);
        }

        /// <summary>
        /// Writes every ISubInfo of this root, outside tabs whose TabType is 1, to newModule.
        /// Unsubscribed items pass an empty reference, which deletes that binding.
        /// </summary>
        private void CopyParamsNoOpen(VmModule oldModule, VmModule newModule)
        {
            Dictionary<string, ISubInfo> oldSubInfos = new Dictionary<string, ISubInfo>();
            DirectForValue(this, oldSubInfos);
            oldSubInfos.Keys.ToList().ForEach(x =>
            {
                SignalBindOperation(oldSubInfos[x], oldModule, newModule);
            });
        }
        /// <summary>
        /// Turns one item's reference into a ParamSubManager binding on newModule, keyed by ComName
        /// and typed by the selecter's OperationParamsA; oldModule is not read. A null or empty
        /// ComName does nothing. Unless a warning aborts the call, the IsSubA text is then stored
        /// in the module's UserData under "@" plus ComName.
        /// </summary>
        private void SignalBindOperation(ISubInfo info, VmModule oldModule, VmModule newModule)
        {
            ButtonSelecter selecter = info.SubData;
            string comType = selecter.DropOpenSetterA.OperationParamsA;
            // An unsubscribed item uses an empty reference, so the binding is deleted below.
            string curValue = info.IsSubA ? info.SubData.CurValueA : "";

            string ExtraParams = ((NameValueItem)info).ComName;
            if (ExtraParams == null) return;
            VmModule module;
            if ((module = newModule) != null)
            {
                if (ExtraParams.Length > 0)
                {
                    string comName = ExtraParams;
                    bool intiOper = true;
                    if (string.IsNullOrEmpty(curValue))
                    {
                        module.ParamSubManager.DelModuleParamBinding(comName, comType);
                    }
                    else
                    {
                        // An over-long reference shows a warning that states the limit, then
                        // returns before any binding and before UserData is written.
                        if (curValue.Length > filterStrLen)
                        {
                            string[] texts = new string[3];
                            texts[0] = Apps.Localization.AppLocalizationService.GetLang("Lang_ContentTooLarge");
                            texts[1] = Apps.Localization.AppLocalizationService.GetLang("长度上限");
                            texts[2] = filterStrLen.ToString();
                            DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_Err"), texts, VM.Controls.MessageIcons.Warning);
                            return;
                        }
                        // Numbers and constants, as MathHelper judges them, bind as constant
                        // values. The two trigger keywords are the exception and go on to the IO
                        // branches below.
                        bool isNumOrConst = (MathHelper.IsNumber(curValue) || MathHelper.IsConst(curValue))
                                            && curValue != "TRIGGER_STRING"
                                            && curValue != "TRIGGER_STRING[]";
                        if (isNumOrConst)
                        {
                            intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_CONST, curValue, 0, "",
                            QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_NONE, "", 0, "");
                        }
                        else if (curValue.Equals(VM.Core.VmSolution.ExternIO.Name + "[]") || curValue == VM.Core.VmSolution.ExternIO.Name)
                        {
                            // A reference equal to the external IO name, with or without a
                            // trailing "[]", binds as an inner variable under that name.
                            intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_INNER, "", 0, VM.Core.VmSolution.ExternIO.Name,
                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_NONE, "", 0, "");
                        }
                        else
                        {
                            #region Deal shell
                            // Splits an index suffix off the reference. For "Mod.Out[3]" the first
                            // '[' is at position 7, so indexValue becomes "3" and curValue becomes
                            // "Mod.Out". All brackets are removed, so "[1][2]" yields "12". A '['
                            // at position 0 is not treated as an index.
                            string indexValue = "";
                            int index = curValue.IndexOf('[', 0);
                            if (index > 0)
                            {
                                indexValue = curValue.Substring(index);
                                indexValue = indexValue.Replace("[", "")
                                                        .Replace("]", "");
                                curValue = curValue.Remove(curValue.IndexOf('[', 0));
                            }

                            // The path is looked up across the solution first, then through the
                            // solution indexer. If both fail, a warning is shown and nothing is
                            // bound.
                            VmIO valueUnit = VmModuleExtern.GetIoByPath(VmSolution.Instance, curValue);
                            if (valueUnit == null)
                            {
                                valueUnit = VmSolution.Instance[curValue] as VmIO;
                            }
                            if (valueUnit == null)
                            {
                                DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_Err"), Apps.Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"),
                                       VM.Controls.MessageIcons.Warning, true);
                                return;
                            }

                            // An index containing '.' is itself an IO path, resolved near the
                            // module and bound as a variable index. An index that MathHelper calls
                            // a number binds as a constant index, and any other index binds all
                            // elements.
                            if (indexValue.Contains('.'))
                            {
                                VmIO indexUnit = VmModuleExtern.GetIoByPathFromAround(module, indexValue);
                                if (indexUnit == null)
                                {
                                    DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_Err"), Apps.Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"),
                                   VM.Controls.MessageIcons.Warning, true);
                                    return;
                                }
                                intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_OUTER, ""
                                    , valueUnit.Root.ID, valueUnit.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_VAR, "", indexUnit.Root.ID, indexUnit.Name);
                            }
                            else if (MathHelper.IsNumber(indexValue))
                            {
                                intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_OUTER, ""
                                    , valueUnit.Root.ID, valueUnit.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_CONST, indexValue, 0, "");
                            }
                            else
                            {
                                intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_OUTER, ""
                                    , valueUnit.Root.ID, valueUnit.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_ALL, "All", 0, "");
                            }
                            #endregion
                        }
                    }
                    // A false result from the binding call shows a localized error, but the
                    // UserData flag below is still written.
                    if (!intiOper)
                    {
                        DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("订阅失败"), VM.Controls.MessageIcons.Error);
                    }
                    // Stores the IsSubA text as UTF-8 bytes through
                    // StringUtil.UTF8GetBytesPadZero.
                    module.UserData["@" + comName] = StringUtil.UTF8GetBytesPadZero(info.IsSubA.ToString());
                }
            }
        }

        /// <summary>
        /// Brings the opened new root in line with this one, matching items by ComName. Every old
        /// key is used to index newSubInfos, so both roots must expose the same ComNames. An
        /// unsubscribed old item unsubscribes the new one. A subscribed old item is bound, and the
        /// new one reset with SetInit, when the new one is unsubscribed or holds a different
        /// reference; equal references are left alone.
        /// </summary>
        private void CopyParamsWithOpen(VmModule oldModule, VmModule newModule)
        {
            Dictionary<string, ISubInfo> oldSubInfos = new Dictionary<string, ISubInfo>();
            Dictionary<string, ISubInfo> newSubInfos = new Dictionary<string, ISubInfo>();
            DirectForValue(this, oldSubInfos);
            DirectForValue(newModule.Params.Data as AlgorithmTabRoot, newSubInfos);

            foreach (string key in oldSubInfos.Keys)
            {
                if (oldSubInfos[key].IsSubA == false)
                {
                    if (newSubInfos[key].IsSubA) newSubInfos[key].IsSubA = false;
                }
                else
                {
                    if (!newSubInfos[key].IsSubA)
                    {
                        SignalBindOperation(oldSubInfos[key], oldModule, newModule);
                        newSubInfos[key].SetInit();
                    }
                    else if (newSubInfos[key].SubData.CurValueA != oldSubInfos[key].SubData.CurValueA)
                    {
                        SignalBindOperation(oldSubInfos[key], oldModule, newModule);
                        newSubInfos[key].SetInit();
                    }
                }
            }
        }

        /// <summary>
        /// Collects ISubInfo items by ComName from every tab whose TabType is not 1, plus the
        /// ISubInfo children of items that are both ISubChild and ISubInfoCollection.
        /// Dictionary.Add throws on a repeated ComName, so names must be unique across those tabs.
        /// </summary>
        private void DirectForValue(AlgorithmTabRoot root, Dictionary<string, ISubInfo> dict)
        {
            (from p in root.Tabs.Where(t => (t as Tab).TabType != 1)
             from q in (p as Tab).Collection
             where q is ISubChild || q is ISubInfo
             select q).ToList().ForEach(x =>
             {
                 ISubInfo subInfo;
                 if ((subInfo = x as ISubInfo) != null)
                 {
                     dict.Add(((NameValueItem)subInfo).ComName, subInfo);
                 }
                 else
                 {
                     ISubInfoCollection subCollection;
                     if ((subCollection = x as ISubInfoCollection) != null)
                     {
                         (from t in subCollection.SubChildren
                          where t is ISubInfo
                          select t).ToList().ForEach(y =>
                          {
                              ISubInfo child = y as ISubInfo;
                              dict.Add(((NameValueItem)child).ComName, child);
                          });
                     }
                 }

             });
        }

        /// <summary>
        /// Calls SetInit on subscribed items whose ComName is in the list. A null or empty list
        /// returns at once, and names with no subscribed item are ignored. Tabs whose TabType is 1
        /// are skipped, and a repeated ComName among subscribed items throws from Dictionary.Add.
        /// </summary>
        void IUpdateItemRoot.UpdateRunParamStatus(IList<string> comNames)
        {
            if (comNames == null) return;
            if (comNames.Count == 0) return;
            Dictionary<string, ISubInfo> dict = new Dictionary<string, ISubInfo>();
            (from p in Tabs.Where(t => (t as Tab).TabType != 1)
             from q in (p as Tab).Collection
             where q is ISubChild || q is ISubInfo
             select q).ToList().ForEach(x =>
             {
                 ISubInfo subInfo = x as ISubInfo;

                 if (subInfo != null && subInfo.IsSubA)
                 {
                     dict.Add(((NameValueItem)subInfo).ComName, subInfo);
                 }
                 else
                 {
                     ISubInfoCollection subCollection;
                     if ((subCollection = x as ISubInfoCollection) != null)
                     {
                         foreach (object objChild in subCollection.SubChildren.ToList())
                         {
                             ISubInfo child = objChild as ISubInfo;

                             if (child != null && child.IsSubA)
                             {
                                 dict.Add(((NameValueItem)child).ComName, child);
                             }
                         }
                     }
                 }

             });
            comNames.ToList().ForEach(x =>
            {
                if (dict.ContainsKey(x)) dict[x].SetInit();
            });

        }

        /// <summary>
        /// Writes newSubscribe into the first subscribed item, or subscribed collection child,
        /// whose ComName equals paramName, then stops; with no match nothing changes. Items are
        /// visited in tab and collection order, and a direct match is checked before that item's
        /// children.
        /// </summary>
        void IUpdateItemRoot.UpdateRunParamSubscribe(string paramName, string newSubscribe)
        {
            List<object> NameValues = (from p in Tabs
                                       from q in (p as Tab).Collection
                                       where q is ISubInfoCollection || q is ISubInfo
                                       select q).ToList();

            foreach (object obj in NameValues)
            {
                ISubInfo subInfo = obj as ISubInfo;
                if (subInfo != null && subInfo.IsSubA
                    && (paramName == ((NameValueItem)subInfo).ComName))
                {
                    subInfo.SubData.CurValueA = newSubscribe;
                    break;
                }

                ISubInfoCollection subCollection;
                if ((subCollection = obj as ISubInfoCollection) != null)
                {
                    bool exitFlag = false;
                    foreach (object objChild in subCollection.SubChildren.ToList())
                    {
                        ISubInfo child = objChild as ISubInfo;

                        if (child != null && child.IsSubA
                            && (paramName == (child as NameValueItem)?.ComName))
                        {
                            child.SubData.CurValueA = newSubscribe;
                            exitFlag = true;
                            break;
                        }
                    }
                    if (exitFlag)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 更新新建工具的所有子绑定参数
        /// </summary>
        /// <param name="moduleName">工具Full Path</param>
        void IUpdateItemRoot.UpdateRunParamBind(string moduleName, Dictionary<object, object> moduleMap)
        {
            (from p in Tabs
             from q in (p as Tab).Collection
             where q is ISubInfoCollection || q is ISubInfo
             select q).ToList().ForEach(x =>
             {
                 // Each subscribed item, or each subscribed child of a collection, is rebound on
                 // the module named moduleName, and moduleMap is used to redirect its reference.
                 ISubInfo info = x as ISubInfo;
                 if (info != null && info.IsSubA)
                 {
                     BridgeBinding(info, moduleName, moduleMap);
                 }
                 else
                 {
                     ISubInfoCollection subCollection;
                     if ((subCollection = x as ISubInfoCollection) != null)
                     {
                         foreach (object objChild in subCollection.SubChildren.ToList())
                         {
                             ISubInfo child = objChild as ISubInfo;
                             if (child != null && child.IsSubA)
                             {
                                 BridgeBinding(child, moduleName, moduleMap);
                             }
                         }
                     }
                 }

             });
        }

        /// <summary>
        /// Skips items with a null ComName or an empty reference, so SetBindingOperate never
        /// receives an empty value from here.
        /// </summary>
        private void BridgeBinding(ISubInfo subInfo, string moduleName, Dictionary<object, object> moduleMap)
        {
            ButtonSelecter selecter = subInfo.SubData;
            string typeName = selecter.DropOpenSetterA.OperationParamsA;
            string value = subInfo.SubData.CurValueA;

            string ExtraParams = ((NameValueItem)subInfo).ComName;
            if (ExtraParams == null || string.IsNullOrEmpty(value)) return;
            SetBindingOperate(typeName, value, ExtraParams, moduleName, moduleMap);
        }

        /// <summary>
        /// Parses the reference like SignalBindOperation, with three differences: the module is
        /// fetched from the solution by moduleName, the reference is resolved near that module
        /// first, and references into a module listed in moduleMap are redirected to the mapped
        /// module. It writes no UserData flag, and a null module or empty ComName does nothing.
        /// </summary>
        private void SetBindingOperate(string typeName, string value, string ExtraParams, string moduleName, Dictionary<object, object> moduleMap)
        {
            VmModule newModule = VmSolution.Instance[moduleName] as VmModule;
            string comType = typeName;
            string curValue = value;

            VmModule module;
            if ((module = newModule) != null)
            {
                if (ExtraParams.Length > 0)
                {
                    string comName = ExtraParams;
                    bool intiOper = true;
                    if (string.IsNullOrEmpty(curValue))
                    {
                        // Unlike SignalBindOperation, the delete result is kept here, so a failed
                        // delete also reaches the error message below.
                        intiOper = module.ParamSubManager.DelModuleParamBinding(comName, comType);
                    }
                    else
                    {
                        if (curValue.Length > filterStrLen)
                        {
                            string[] texts = new string[3];
                            texts[0] = Apps.Localization.AppLocalizationService.GetLang("Lang_ContentTooLarge");
                            texts[1] = Apps.Localization.AppLocalizationService.GetLang("长度上限");
                            texts[2] = filterStrLen.ToString();
                            DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_Err"), texts, VM.Controls.MessageIcons.Warning);
                            return;
                        }
                        bool isNumOrConst = (MathHelper.IsNumber(curValue) || MathHelper.IsConst(curValue))
                                            && curValue != "TRIGGER_STRING"
                                            && curValue != "TRIGGER_STRING[]";
                        if (isNumOrConst)
                        {
                            intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_CONST, curValue, 0, "",
                            QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_NONE, "", 0, "");
                        }
                        else if (curValue.Equals(VM.Core.VmSolution.ExternIO.Name + "[]") || curValue == VM.Core.VmSolution.ExternIO.Name)
                        {
                            intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_INNER, "", 0, VM.Core.VmSolution.ExternIO.Name,
                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_NONE, "", 0, "");
                        }
                        else
                        {
                            #region Deal shell
                            string indexValue = "";
                            int index = curValue.IndexOf('[', 0);
                            if (index > 0)
                            {
                                indexValue = curValue.Substring(index);
                                indexValue = indexValue.Replace("[", "")
                                                        .Replace("]", "");
                                curValue = curValue.Remove(curValue.IndexOf('[', 0));
                            }
                            // Resolution tries the module's surroundings first and then the
                            // solution indexer. If both fail it returns without any message,
                            // unlike the later lookups.
                            VmIO valueUnit = VmModuleExtern.GetIoByPathFromAround(module, curValue);
                            if (valueUnit == null)
                            {
                                valueUnit = VmSolution.Instance[curValue] as VmIO;
                            }
                            if (valueUnit == null)
                            {
                                return;
                            }

                            // moduleMap keys and values are VmModule. When a key matches the
                            // output's root by ID and FullName, that root's ID followed by a space
                            // and its Name are replaced in the reference with the mapped module's.
                            // With root 12 named ModA mapped to module 30 named ModB, "12
                            // ModA.Out" becomes "30 ModB.Out". Every occurrence of the name is
                            // replaced; the path is then resolved again, and a miss warns and
                            // returns.
                            if (moduleMap.Keys.Where(p => (p as VmModule).ID == valueUnit.Root.ID && (p as VmModule).FullName == valueUnit.Root.FullName).FirstOrDefault() != null)
                            {
                                VmModule realModule = moduleMap[moduleMap.Keys.Where(p => (p as VmModule).ID == valueUnit.Root.ID && (p as VmModule).FullName == valueUnit.Root.FullName).FirstOrDefault()] as VmModule;
                                curValue = curValue.Replace(valueUnit.Root.ID + " ", realModule.ID + " ");
                                curValue = curValue.Replace(valueUnit.Root.Name + "", realModule.Name + "");

                                valueUnit = VmModuleExtern.GetIoByPathFromAround(module, curValue);
                                if (valueUnit == null)
                                {
                                    valueUnit = VmSolution.Instance[curValue] as VmIO;
                                }
                                if (valueUnit == null)
                                {
                                    DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_Err"), Apps.Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"),
                                        VM.Controls.MessageIcons.Warning, true);
                                    return;
                                }
                            }
                            // Index handling is the same as in SignalBindOperation: a dotted index
                            // is a variable, a numeric index is a constant, and anything else
                            // binds all elements.
                            if (indexValue.Contains('.'))
                            {
                                VmIO indexUnit = VmModuleExtern.GetIoByPathFromAround(module, indexValue);
                                if (indexUnit == null)
                                {
                                    DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_Err"), Apps.Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"),
                                   VM.Controls.MessageIcons.Warning, true);
                                    return;
                                }
                                intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_OUTER, ""
                                    , valueUnit.Root.ID, valueUnit.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_VAR, "", indexUnit.Root.ID, indexUnit.Name);
                            }
                            else if (MathHelper.IsNumber(indexValue))
                            {
                                intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_OUTER, ""
                                    , valueUnit.Root.ID, valueUnit.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_CONST, indexValue, 0, "");
                            }
                            else
                            {
                                intiOper = module.ParamSubManager.SetModuleParamBinding(comName, comType, QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_OUTER, ""
                                    , valueUnit.Root.ID, valueUnit.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_ALL, "All", 0, "");
                            }
                            #endregion
                        }
                    }
                    // This message appears for failed deletes as well as for failed bindings.
                    if (!intiOper)
                    {
                        DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("订阅失败"), VM.Controls.MessageIcons.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one SubscribeParam per subscribed item or subscribed child, in tab and
        /// collection order, carrying its type, reference and ComName. Each call builds a new list.
        /// </summary>
        IList<VMControls.Interface.ISubParam> IUpdateItemRoot.GetAllRunParamBind(string moduleName)
        {
            IList<VMControls.Interface.ISubParam> returnValue = new List<VMControls.Interface.ISubParam>();
            (from p in Tabs
             from q in (p as Tab).Collection
             where q is ISubInfoCollection || q is ISubInfo
             select q).ToList().ForEach(x =>
             {
                 ISubInfo info = x as ISubInfo;
                 if (info != null && info.IsSubA)
                 {
                     BuildSingleParamData(info, returnValue);
                 }
                 else
                 {
                     ISubInfoCollection subCollection;
                     if ((subCollection = x as ISubInfoCollection) != null)
                     {
                         foreach (object objChild in subCollection.SubChildren.ToList())
                         {
                             ISubInfo child = objChild as ISubInfo;

                             if (child != null && child.IsSubA)
                             {
                                 BuildSingleParamData(child, returnValue);
                             }
                         }
                     }
                 }

             });
            return returnValue;
        }

        /// <summary>
        /// Type comes from the selecter's OperationParamsA, the same type string that the binding
        /// routines pass as comType.
        /// </summary>
        private void BuildSingleParamData(ISubInfo info, IList<VMControls.Interface.ISubParam> targetList)
        {
            VMControls.Interface.ISubParam subPa = new SubscribeParam();
            subPa.Type = info.SubData.DropOpenSetterA.OperationParamsA;
            subPa.CurValue = info.SubData.CurValueA;
            subPa.ParamName = ((NameValueItem)info).ComName;
            targetList.Add(subPa);
        }

        #region IDispose

        public void Dispose()
        {
        }

        #endregion IDispose

        #region 属性变更
        private object _owner = null;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; with no handler attached nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
        }

        #endregion

    }
}
