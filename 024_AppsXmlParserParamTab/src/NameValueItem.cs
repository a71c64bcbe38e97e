/*
 * Represents one named parameter node in a tree of tabs and categories. The node reads and writes
 * its string value in a store reached through the tree's top AlgorithmTabRoot. Every property
 * change first raises PropertyChanged, then runs the matching Triggers, passes visibility changes
 * up to the parent Category and Tab, and reports current-value changes. Reads and writes check
 * AccessMode, run the Check hooks, set MyItemState and raise the completion events, returning 0,
 * -1 or -2. A static nesting counter holds back module runs requested while triggers are still
 * running, and starts one run when the outermost trigger pass ends. Reflection over the node and
 * over the owner's Operation object resolves properties by name, including dotted paths.
 */
using Apps.Data;
using Apps.BaseData;
using Apps.ErrorCode;
using Apps.Interface;
using Apps.Localization;
using Apps.UIHelper.Extern;
using Dorderix.Util;
using Dorderix.Xml;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.BaseInterface;
using VMControls.Interface;
using Apps.BaseData;

namespace Apps.XmlParser.ParamTab
{
    public class NameValueItem : BaseNode, INotifyPropertyChanged, IParamItem, ISaveNode, IName, IRunService, ICanTriggerExecute
    {
        /// <summary>
        /// Name of the property whose notification should skip trigger processing; an empty string
        /// means no property is skipped.
        /// </summary>
        private string TriggerCondition = "";

        public bool GroupRunParamEnable = true;

        /// <summary>
        /// vm运行对象
        /// </summary>
        private VmModule _vmModule = null;

        public bool Enable = true;
        public bool CustomVisible = true;
        public bool SupportCommTrigger = false;
        public string AlgorithmIndex;
        /// <summary>
        /// The setter always raises a notification named "AlgorithmIndex", not "AlgorithmIndexA",
        /// so triggers must check that exact name.
        /// </summary>
        public string AlgorithmIndexA
        {
            set
            {
                AlgorithmIndex = value;
                OnPropertyChanged("AlgorithmIndex");
            }
            get { return AlgorithmIndex; }
        }

        /// <summary>
        /// Cache filled by ParamsSource; GetModuleTagInfo only reads it and never stores its
        /// fallback into it.
        /// </summary>
        private IParamsConfig _moduleTag;

        [XmlMark(true)]
        public string Name;
        [XmlMark(true)]
        public string NameSpace;
        public string Description;
        public string DisplayName;
        public string Visibility;
        public string AccessMode;

        /// <summary>
        /// Entries are cast to ITrigger when enumerated in XmlLoadedTask and TriggerBusiness, so an
        /// entry of any other type throws InvalidCastException there.
        /// </summary>
        public ObservableCollection<object> Triggers;
        public ObservableCollection<object> Initers;
        public ObservableCollection<object> ExternIniters;
        public ObservableCollection<object> DeIniters;
        public string StayName;

        private ItemState _MyItemState = ItemState.Normal;

        public const uint QUALAVEX_E_MODU_CALLORDER = 0xA0000002;

        public const uint QUALAVEX_E_MODU_OVERTIME = 0xE0000108;

        /// <summary>
        /// Store cache filled lazily from the top AlgorithmTabRoot by the ByZmq and Direct methods
        /// the first time they need it.
        /// </summary>
        protected IUserStringData userStringData = null;

        protected static bool _IsResetAlgoParamsing = false;
        /// <summary>
        /// Static and shared by every item; when it is null, SetParamUnitByZmq writes no log line.
        /// </summary>
        public static ILogManager logManager;

        /// <summary>
        /// Key prefix for entries in the owner's IUserData store; ComName "Gain" gives the key
        /// "Param.Gain".
        /// </summary>
        public const string ParamPre = "Param.";

        public bool SubscribeVisible = true;

        public bool IsDeleteSubscribe = true;

        protected bool showErrorMessageBox = true;

        public event PropertyChangedEventHandler PropertyChanged;


        public event EventHandler SetValueCompleted;
        public event EventHandler GetValueCompleted;
        public event EventHandler SetValueBegin;


        /// <summary>
        /// PropertyChanged is raised before the TriggerCondition test, so bindings still see a
        /// change that SetPropertyValueByNameNotrigger is keeping from the triggers.
        /// </summary>
        public virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
            // A match means this notification came from SetPropertyValueByNameNotrigger, so
            // triggers, visibility propagation and OnCurValueChanged are all skipped.
            if (!string.IsNullOrEmpty(TriggerCondition) && TriggerCondition.Equals(proName))
                return;
            {
                try
                {
                    // Triggers run before the visibility and current-value handling below, so both
                    // of those see any values the triggers have just changed.
                    TriggerBusiness(proName);
                    if ("CustomVisibleA" == proName)///修改可见，影响父类组
                    {
                        Apps.XmlParser.Category parent = this.parentNode as Apps.XmlParser.Category;
                        if (parent != null)
                        {
                            // The Tab is asked to refresh only when the Category reports that its
                            // own visibility changed.
                            bool isTabChange = parent.VisibleChanged();
                            if (isTabChange == true)
                            {
                                Tab tab = this.GetParentNode<Tab>();
                                if (tab != null)
                                {
                                    tab.VisibleChanged();
                                }
                            }
                        }
                    }
                    // Raised through the instance event so that dependent controls can re-read
                    // this item's current value.
                    if ("CurValueA" == proName)  ///修改值，影响TriggerInitType==CurValue的控件值
                    {
                        if (OnCurValueChanged != null)
                        {
                            OnCurValueChanged(this, null);
                        }
                    }
                }
                catch (Exception eA)
                {
                    //陈列屏处填的 str算子 输出连lut算子输入 再删除str算子 会出现空指针异常
                    if ((proName == "CurValueA") && (this is ButtonSelecter))
                    {
                        // Exceptions are rethrown only for a CurValueA change on a ButtonSelecter;
                        // all other exceptions from triggers or propagation are swallowed.
                        throw new Exception(eA.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Stores the one property name whose notification OnPropertyChanged should keep from the
        /// triggers.
        /// </summary>
        private void SetTriggerDisable(string Condition)
        {
            TriggerCondition = Condition;
        }
        /// <summary>
        /// Clears the skip name, so that every later notification reaches the triggers again.
        /// </summary>
        private void SetTriggerEnable()
        {
            TriggerCondition = "";
        }

        protected bool IsUnConnect()
        {
            return false;
        }

        /// <summary>
        /// Calls Init on the Setters in Triggers, Initers, DeIniters and ExternIniters, in that
        /// order.
        /// </summary>
        public virtual void XmlLoadedTask()
        {
            if (Triggers != null)
            {
                foreach (ITrigger Trigger in Triggers)
                {
                    if (Trigger.GetSetters() != null)
                    {
                        foreach (Setter setter in Trigger.GetSetters())
                        {
                            setter.Init();
                        }
                    }
                }
            }
            if (Initers != null)
            {
                // Initers entries are tested with "as Setter" one by one, so non-Setter entries
                // are skipped here instead of throwing.
                foreach (object Initer in Initers)
                {
                    (Initer as Setter)?.Init();
                }
            }
            if (DeIniters != null)
            {
                foreach (ITrigger Trigger in DeIniters)
                {
                    if (Trigger.GetSetters() != null)
                    {
                        foreach (Setter setter in Trigger.GetSetters())
                        {
                            setter.Init();
                        }
                    }
                }
            }
            if (ExternIniters != null)
            {
                foreach (ITrigger Trigger in ExternIniters)
                {
                    if (Trigger.GetSetters() != null)
                    {
                        foreach (Setter setter in Trigger.GetSetters())
                        {
                            setter.Init();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Replays the CurValueA and CustomVisibleA notifications so that triggers and parent
        /// visibility are brought in line with the values already held; subclasses can override
        /// NeedInit to turn this off.
        /// </summary>
        public void NotifyTrigger()
        {
            if (NeedInit)
            {
                this.OnPropertyChanged("CurValueA");
                this.OnPropertyChanged("CustomVisibleA");
            }
        }

        /// <summary>
        /// Shared by all items: FilterPreRun counts how deeply TriggerBusiness calls are nested,
        /// and FilterPreRunSub counts the PreExecuteRun requests held back meanwhile.
        /// </summary>
        static Int32 FilterPreRun = 0;
        static Int32 FilterPreRunSub = 0;

        /// <summary>
        /// Runs in two passes: every matching trigger's ReOnTrigger runs before any OnTrigger, so
        /// all resets finish before any trigger applies its setters.
        /// </summary>
        protected void TriggerBusiness(string proName)
        {
            if (Triggers != null)
            {
                try
                {
                    // Raising the shared counter makes each PreExecuteRun call made by the
                    // triggers, on any item, only bump FilterPreRunSub instead of running the
                    // module.
                    Interlocked.Increment(ref FilterPreRun);
                    foreach (ITrigger trigger in Triggers)
                    {
                        if (trigger.CheckProperty(proName))
                                trigger.ReOnTrigger();
                    }
                    foreach (ITrigger trigger in Triggers)
                    {
                        if (trigger.CheckProperty(proName))
                            trigger.OnTrigger(this);
                    }
                }
                finally
                {
                    //请理静态变量
                    Interlocked.Decrement(ref FilterPreRun);
                    // Only the outermost pass runs the held-back request, and it runs once on this
                    // item; for example, two parameters set by triggers give FilterPreRunSub 2 but
                    // only one PreExecuteRun.
                    if (FilterPreRun == 0 && FilterPreRunSub > 0)
                    {
                        PreExecuteRun();
                    }
                }
            }
        }

        public override BaseNode Init(XmlNode node)
        {
            // Initers is checked only after base.Init has processed the node; each entry is cast
            // to Setter by the foreach, so it must be a Setter.
            base.Init(node);

            //从InIT文件中读取InIt,创建OP
            if (Initers != null && Initers.Count > 0)
            {
                foreach (Setter Initer in Initers)
                {
                    Initer.CreatOperateInstance();
                }
            }

            return this;
        }

        #region Init

        /// <summary>
        /// 只在addtovm触发，赋与原值
        /// </summary>
        public virtual void InniterBusiness()
        {
            // Initers apply their values before any ExternIniters trigger fires; each Initer runs
            // Operate with a null argument and false.
            if (Initers != null)
            {
                foreach (Setter Initer in Initers)
                {
                    Initer.Operate(null, false);
                }
            }

            if (ExternIniters != null)
            {
                foreach (ITrigger Initer in ExternIniters)
                {
                    Initer.OnTrigger(this);
                }
            }
        }

        public virtual void OnInniterBusinessFinish()
        {
        }

        #endregion

        #region DeInit

        /// <summary>
        /// Fires each DeIniters trigger with this item as the source.
        /// </summary>
        public virtual void OnShownFinish()
        {
            if (DeIniters != null)
            {
                foreach (ITrigger DeIniter in DeIniters)
                {
                    DeIniter.OnTrigger(this);
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a dotted path from the root to this item: for each ancestor, it adds the name of
        /// the public list field that holds the child and, if the ancestor is IName, the ancestor's
        /// own name.
        /// </summary>
        public string GetSaveString(NodePathType mode)
        {
            BaseNode node = this;
            BaseNode parentnode = node.GetParentNode() as BaseNode;

            StringBuilder SaveString = new StringBuilder(Name);

            // For example, an item "Gain" held in the Items list of a Category named "Cat1"
            // becomes "Cat1.Items.Gain" after one step, and the walk then continues from the
            // Category.
            while (parentnode != null)
            {
                FieldInfo[] fields = parentnode.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                var ListField = from p in fields where typeof(IList).IsAssignableFrom(p.FieldType) select p;
                bool bFind = false;
                foreach (var p in ListField)
                {
                    IList o = p.GetValue(parentnode) as IList;
                    if (o != null)
                    {
                        if (o.Contains(node))
                        {
                            SaveString.Insert(0, '.').Insert(0, p.Name);
                            if (parentnode is IName) SaveString.Insert(0, '.').Insert(0, (parentnode as IName).Name);
                            node = parentnode;
                            parentnode = node.GetParentNode() as BaseNode;
                            bFind = true;
                            break;
                        }
                    }
                }
                // An ancestor with no public IList field that contains the current node ends the
                // walk with an empty string.
                if (!bFind) return "";
            }

            // The path is returned only when the topmost node reached is an IOwner; any other root
            // gives an empty string.
            if (node is IOwner)
            {
                if (mode == NodePathType.VmNode)
                {
                }
            }
            else
                return "";

            return SaveString.ToString();
        }
        #region 获取模块算法

        /// <summary>
        /// Returns the _moduleTag cache when ParamsSource has filled it. Otherwise it returns
        /// UserStringData without caching it, so ParamsSource still prefers the owner.
        /// </summary>
        public IParamsConfig GetModuleTagInfo()
        {
            if (_moduleTag != null)
                return _moduleTag;

            AlgorithmTabRoot TabRoot = GetTopBaseNode() as AlgorithmTabRoot;
            if (TabRoot != null)
                return TabRoot.UserStringData;

            return _moduleTag;
        }

        /// <summary>
        /// Resolves lazily on the first get to the root's Owner when that is an IParamsConfig,
        /// otherwise to the root's UserStringData, and keeps the result. A null result is not
        /// cached, so it is looked up again on the next get.
        /// </summary>
        public IParamsConfig ParamsSource
        {
            get
            {
                if (_moduleTag == null)
                {
                    AlgorithmTabRoot TabRoot = GetTopBaseNode() as AlgorithmTabRoot;
                    if (TabRoot != null)
                    {
                        _moduleTag = TabRoot.Owner as IParamsConfig;

                        if (_moduleTag == null)
                        {
                            _moduleTag = TabRoot.UserStringData;
                        }
                    }
                }
                return _moduleTag;
            }
        }

        #endregion

        /// <summary>
        /// Finds the first public property with this exact name; a string value goes through that
        /// type's TypeConverter using the invariant culture, so "12" becomes 12 for an int
        /// property. An unknown name does nothing.
        /// </summary>
        public virtual void SetPropertyValueByName(string Name, object value)
        {
            PropertyInfo[] PlugInProperties = this.GetType().GetProperties();

            foreach (PropertyInfo pi in PlugInProperties)
            {
                if (pi.Name == Name)
                {
                    string strValue = value as string;
                    if (strValue != null)
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(pi.PropertyType);
                        if (converter.CanConvertFrom(typeof(string)))
                        {
                            object objValue = converter.ConvertFromInvariantString(strValue);
                            pi.SetValue(this, objValue);
                        }
                        else
                        {
                            // The type's converter cannot read strings, so the raw string is
                            // assigned and SetValue throws if the property type is not compatible.
                            pi.SetValue(this, value);
                        }
                    }
                    else
                    {
                        pi.SetValue(this, value);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the property value by name notrigger.
        /// </summary>
        /// <param name="Name">Name.</param>
        /// <param name="value">Value.</param>
        public void SetPropertyValueByNameNotrigger(string Name, object value)
        {
            // The skip name must equal the notification name the property setter raises, for
            // example "EnableA", or triggers still run. Only that one name is skipped, and only
            // until SetTriggerEnable clears it.
            SetTriggerDisable(Name);
            SetPropertyValueByName(Name, value);
            SetTriggerEnable();
        }

        /// <summary>
        /// Returns the value of the first public property with this exact name, or null when none
        /// matches, so a missing property and a null value look alike.
        /// </summary>
        public virtual object GetPropertyValueByName(string Name)
        {
            PropertyInfo[] PlugInProperties = this.GetType().GetProperties();

            foreach (PropertyInfo pi in PlugInProperties)
            {
                if (pi.Name == Name)
                {
                    return pi.GetValue(this, null);
                }
            }

            return null;
        }

        /// <summary>
        /// Caches the root's Owner only when it is a VmModule; otherwise the field stays null and
        /// the lookup is repeated on each call.
        /// </summary>
        public VmModule GetVmModule()
        {
            if (_vmModule != null)
            {
                return _vmModule;
            }
            AlgorithmTabRoot root = this.GetTopBaseNode() as AlgorithmTabRoot;
            if (root != null)
            {
                _vmModule = root.Owner as VmModule;
            }
            return _vmModule;
        }

        /// <summary>
        /// Gets or sets the name a.
        /// </summary>
        /// <value>The name a.</value>
        public virtual string NameA
        {
            get
            {
                return Name;
            }
            // NameA, CustomVisibleA, SupportCommTriggerA, EnableA, DescriptionA, DisplayNameA and
            // MyItemState notify only on a real change. NameSpaceA, VisibilityA, AccessModeA,
            // TriggersA and InitersA notify on every set.
            set
            {
                if (Name != value)
                {
                    this.Name = value;
                    OnPropertyChanged("NameA");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name space a.
        /// </summary>
        /// <value>The name space a.</value>
        public string NameSpaceA
        {
            get
            {
                return NameSpace;
            }
            set
            {
                NameSpace = value;
                OnPropertyChanged("NameSpaceA");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Apps.XmlParser.ParamTab.NameValueItem"/> custom visible a.
        /// </summary>
        /// <value><c>true</c> if custom visible a; otherwise, <c>false</c>.</value>
        public virtual bool CustomVisibleA
        {
            get
            {
                return CustomVisible;
            }
            set
            {
                if (CustomVisible != value)
                {
                    this.CustomVisible = value;
                    OnPropertyChanged("CustomVisibleA");
                }
            }
        }

        public bool SupportCommTriggerA
        {
            get
            {
                return SupportCommTrigger;
            }
            set
            {
                if (SupportCommTrigger != value)
                {
                    this.SupportCommTrigger = value;
                    OnPropertyChanged("SupportCommTriggerA");
                }
            }
        }

        public virtual bool NeedInit
        {
            get
            {
                return true;
            }
        }

        public bool EnableA
        {
            get
            {
                return Enable;
            }
            set
            {
                if (Enable != value)
                {
                    this.Enable = value;
                    OnPropertyChanged("EnableA");
                }
            }
        }

        public virtual string DescriptionA
        {
            get
            {
                return Description;
            }
            set
            {
                if (Description != value)
                {
                    this.Description = value;
                    OnPropertyChanged("DescriptionA");
                }
            }
        }

        public virtual string DisplayNameA
        {
            get
            {
                return DisplayName;
            }
            set
            {
                if (DisplayName != value)
                {
                    this.DisplayName = value;
                    OnPropertyChanged("DisplayNameA");
                }
            }
        }

        /// <summary>
        /// With no VmModule the prefix is null, so the result starts with a bare "." followed by
        /// the localized display name.
        /// </summary>
        public string FullDisplayName
        {
            get
            {
                return GetVmModule()?.FullName + "." + MultiLanguageDisplayNameA;
            }
        }

        public virtual string MultiLanguageDisplayNameA
        {
            get
            {
                // DisplayName is used as a localization key; a null DisplayName gives null, not a
                // lookup.
                return (DisplayName == null) ? null : AppLocalizationService.GetLang(DisplayName);
            }
        }

        public string VisibilityA
        {
            get
            {
                return Visibility;
            }
            set
            {
                this.Visibility = value;
                OnPropertyChanged("VisibilityA");
            }
        }

        public string AccessModeA
        {
            get
            {
                return AccessMode;
            }
            set
            {
                this.AccessMode = value;
                OnPropertyChanged("AccessModeA");
            }
        }

        public ObservableCollection<object> TriggersA
        {
            get
            {
                return Triggers;
            }
            set
            {
                Triggers = value;
                OnPropertyChanged("TriggersA");
            }
        }

        public ObservableCollection<object> InitersA
        {
            get
            {
                return Initers;
            }
            set
            {
                Initers = value;
                OnPropertyChanged("InitersA");
            }
        }

        /// <summary>
        /// Last value confirmed by the store: set after a successful write or a changed read, and
        /// copied back into Value when Check rejects a write.
        /// </summary>
        public string OldValue { set; get; }

        public virtual string Value { set; get; }

        /// <summary>
        /// Reports the runtime class name, so subclasses are told apart without overriding; the
        /// setter ignores its value.
        /// </summary>
        public virtual string DisplayType
        {
            get
            {
                return this.GetType().Name;
            }
            set
            {
            }
        }

        /// <summary>
        /// This Property is only for Groupbox
        /// </summary>
        public object GroupName
        {
            get
            {
                return this.GetParentNode();
            }
        }

        public int LangCameraNomalWidth
        {
            get
            {
                // Picks 120 when the localized "Language" entry reads "English" and 65 for any
                // other language.
                if (AppLocalizationService.GetLang("Language") == "English")
                    return 120;
                else
                    return 65;
            }
        }

        public override string ToString()
        {
            return DisplayType + " " + Name + " " + DisplayName;
        }

        /// <summary>
        /// Gets or sets my item state.
        /// </summary>
        /// <value>My item state.</value>
        public virtual ItemState MyItemState
        {
            get
            {
                return _MyItemState;
            }
            set
            {
                if (_MyItemState != value)
                {
                    _MyItemState = value;
                    OnPropertyChanged("MyItemState");
                }
            }
        }

        public string ComTailName { get; set; }

        /// <summary>
        /// The key used in the parameter stores, for example Name "Gain" with ComTailName "_1"
        /// gives "Gain_1"; a null tail gives just Name.
        /// </summary>
        public string ComName
        {
            get
            {
                return Name + (ComTailName == null ? "" : ComTailName);
            }
        }

        /// <summary>
        /// False when the parent Category sits in a Processing tab, the Category's own
        /// SubscribeVisibleA when it sits anywhere else, and true when the parent is not a
        /// Category.
        /// </summary>
        private bool CanSubscribe
        {
            get
            {
                Category categoryBase = this.parentNode as Category;
                if (categoryBase != null)
                {
                    Tab sTab = categoryBase.GetParentNode() as Tab;
                    if (sTab != null)
                    {
                        if (sTab.TabTypeA == TabTypeEnum.Processing)
                        {
                            return false;
                        }
                    }
                    return categoryBase.SubscribeVisibleA;
                }
                return true;
            }
        }
        /// <summary>
        /// The getter combines the local flag with CanSubscribe, so after setting true the getter
        /// can still return false.
        /// </summary>
        public bool SubscribeVisibleA
        {
            get
            {
                return CanSubscribe && SubscribeVisible;
            }
            set
            {
                if (SubscribeVisible != value)
                {
                    this.SubscribeVisible = value;
                    OnPropertyChanged("SubscribeVisibleA");
                }
            }
        }

        private bool? _canTriggerExecute = null;

        /// <summary>
        /// 是否可以触发执行
        /// </summary>
        public bool CanTriggerExecute
        {
            // The first get copies the parent's value, or false when the parent is not
            // ICanTriggerExecute, and the result is never recomputed; the setter ignores its
            // value.
            get
            {
                if (!_canTriggerExecute.HasValue)
                {
                    ICanTriggerExecute pr;
                    if ((pr = parentNode as ICanTriggerExecute) != null)
                    {
                        _canTriggerExecute = pr.CanTriggerExecute;
                        return _canTriggerExecute.Value;
                    }
                    else
                    {
                        _canTriggerExecute = false;
                        return _canTriggerExecute.Value;
                    }
                }
                return _canTriggerExecute.Value;
            }
            set
            {
            }
        }

        public bool IsDeleteSubscribeA
        {
            get
            {
                return IsDeleteSubscribe;
            }
            set
            {
                if (IsDeleteSubscribe != value)
                {
                    this.IsDeleteSubscribe = value;
                    OnPropertyChanged("IsDeleteSubscribeA");
                }
            }
        }

        #region 方案文件设备IO对象 do-di-ao-ai-ms


        /// <summary>
        /// Subscribers tell success from failure by the argument: EventArgs.Empty means success,
        /// and null means failure.
        /// </summary>
        protected virtual void OnSetValueCompleted(bool success)
        {
            if (SetValueCompleted != null)
                SetValueCompleted(this, success ? EventArgs.Empty : null);
        }

        protected virtual void OnGetValueCompleted(bool success)
        {
            if (GetValueCompleted != null)
                GetValueCompleted(this, success ? EventArgs.Empty : null);
        }

        protected virtual void OnSetValueBegin()
        {
            if (SetValueBegin != null)
                SetValueBegin(this, null);
        }

        /// <summary>
        /// Public non-virtual twins of the OnXxxCompleted methods, so calls through them bypass any
        /// subclass override of those methods.
        /// </summary>
        public void InvokeGetValueCompleted(bool success)
        {
            if (GetValueCompleted != null)
                GetValueCompleted(this, success ? EventArgs.Empty : null);
        }

        public void InvokeSetValueCompleted(bool success)
        {
            if (SetValueCompleted != null)
                SetValueCompleted(this, success ? EventArgs.Empty : null);
        }

        /// <summary>
        /// Writing needs a "w" in AccessMode, case-insensitively; "RW" passes, while "R" or null
        /// returns -2. A value that Check rejects is shown in a message box, Value is rolled back
        /// to OldValue, and -2 is returned.
        /// </summary>
        internal int SetParamUnit(NameValueItem parent)
        {
            if (AccessMode == null || !(AccessMode.ToLower().Contains("w")))
            {
                OnSetValueCompleted(false);
                return -2;
            }

            string value = Value;
            try
            {
                Check(parent, value);
            }
            catch (Exception exception)
            {
                string Set = AppLocalizationService.GetLang("Lang_ParamSetTip");
                DorderixMessageBox.Show(Set + exception.Message, MessageIcons.Error);
                Value = OldValue;
                OnSetValueCompleted(false);
                return -2;
            }
            return SetParamUnitByZmq(parent, value);
        }

        /// <summary>
        /// Returns 0 on success and -1 when the store write throws; MyItemState is reset to Normal
        /// first and set to Error on failure.
        /// </summary>
        public int SetParamUnitByZmq(NameValueItem parent, string value)
        {
            if (userStringData == null)
            {
                // The "as" cast gives null outside an AlgorithmTabRoot tree, and this line then
                // throws before the try below, so the caller gets an exception, not -1.
                userStringData = (GetTopBaseNode() as AlgorithmTabRoot).UserStringData;
            }
            MyItemState = ItemState.Normal;
            try
            {
                // Dispatcher.Invoke is synchronous, so the old value is read, logged and reported
                // through OnParamValueChanged before the write below changes the store.
                GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(new Action(() =>
                {
                    //入日志
                    string oldValue = ConvertEscape((parent == null)
                        ? userStringData[ComName]
                        : parent.InnerGetStringParamValue(ComName));
                    string newValue = ConvertEscape(value);
                    //日志根据用户配置过滤
                    logManager?.LogCreate("信息", $"{FullDisplayName} {AppLocalizationService.GetLang("参数修改")}{oldValue}{AppLocalizationService.GetLang("新值")}{newValue}", false);
                    InvokeOnParamValueChanged(oldValue, newValue);
                }));
                // The write goes through the parent's key scheme when a parent is given, otherwise
                // straight into userStringData under ComName.
                SetParamUnitDirect(parent, value);
            }
            catch (VmException ex)
            {
                // This code is the same as QUALAVEX_E_MODU_CALLORDER and gets its own message. Any
                // other code is looked up in ErrorCodeInfo.
                if (ex.errorCode == unchecked((int)QUALAVEX_E_MODU_CALLORDER))
                {
                    DorderixMessageBox.Show(
                        AppLocalizationService.GetLang("errCode:") + " " + ex.errorCode.ToString("X") +
                        Environment.NewLine +
                        AppLocalizationService.GetLang("errInfo:") + " " +
                        AppLocalizationService.GetLang("Lang_FdPCreateErrtoParam"),
                        MessageIcons.Error);
                }
                else
                {
                    DorderixMessageBox.Show(
                        AppLocalizationService.GetLang("errCode:") + " " + ex.errorCode.ToString("X") +
                        Environment.NewLine +
                        AppLocalizationService.GetLang("errInfo:") + " " +
                        AppLocalizationService.GetLang(ErrorCodeInfo.GetErrorInfo(ex.errorCode)), MessageIcons.Error);
                }
                // Both catch branches leave OldValue unchanged, so OldValue still holds the last
                // value the store accepted.
                MyItemState = ItemState.Error;
                OnSetValueCompleted(false);
                return -1;
            }
            catch
            {
                MyItemState = ItemState.Error;
                OnSetValueCompleted(false);
                return -1;
            }
            // OldValue is updated only after the store accepted the value.
            OldValue = value;
            OnSetValueCompleted(true);
            return 0;
        }

        public virtual int SetParamUnit()
        {
            return SetParamUnit(null);
        }

        /// <summary>
        /// Writes without access checks, Check hooks, logging, state changes or events.
        /// </summary>
        public void SetParamUnitDirect(NameValueItem parent, string value)
        {
            if (userStringData == null)
            {
                userStringData = (GetTopBaseNode() as AlgorithmTabRoot).UserStringData;
            }
            if (parent == null)
            {
                userStringData[ComName] = value;
            }
            else
            {
                parent.InnerSetStringParamValue(ComName, value);
            }
        }

        public void SetParamUnitDirect(string value)
        {
            SetParamUnitDirect(null, value);
        }

        public int SetParamUnitByZmq(string value)
        {
            return SetParamUnitByZmq(null, value);
        }

        /// <summary>
        /// Makes line breaks visible in log text: "a\nb" becomes a, then a quoted two-character
        /// backslash-n, then b. Only the first matching form is replaced, so once "\r\n" is found,
        /// lone "\r" or "\n" elsewhere stay as they are.
        /// </summary>
        private string ConvertEscape(string value)
        {
            if (value == null)
                return value;
            if (value.Contains("\r\n"))
            {
                value = value.Replace("\r\n", @"'\r\n'");
            }
            else if (value.Contains("\r"))
            {
                value = value.Replace("\r", @"'\r'");
            }
            else if (value.Contains("\n"))
            {
                value = value.Replace("\n", @"'\n'");
            }
            return value;
        }

        /// <summary>
        /// Static, so one subscription hears changes from every item; ParamName carries
        /// FullDisplayName.
        /// </summary>
        public static event ParamValueChangedEventHandler OnParamValueChanged;

        public void InvokeOnParamValueChanged(string oldValue, string newValue)
        {
            var args = new ParamValueChangedEventArgs()
            {
                ParamName = FullDisplayName,
                OldValue = oldValue,
                NewValue = newValue,
            };
            OnParamValueChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Plain flag with no change notification.
        /// </summary>
        private bool _isGetFromModule = false;
        /// <summary>
        /// 是否需要每次从网络获取
        /// </summary>
        public bool IsGetFromModule
        {
            get
            {
                return _isGetFromModule;
            }
            set
            {
                if (value != _isGetFromModule)
                {
                    _isGetFromModule = value;
                }
            }
        }

        /// <summary>
        /// Reading needs an "r" in AccessMode, case-insensitively; without it GetValueCompleted
        /// reports failure and -2 is returned.
        /// </summary>
        internal int GetParamUnit(NameValueItem parent)
        {
            if (AccessMode == null || !(AccessMode.ToLower().Contains("r")))
            {
                OnGetValueCompleted(false);
                return -2;
            }

            else
            {
                return GetParamUnitByZmq(parent);
            }
        }

        /// <summary>
        /// A read that throws sets MyItemState to Warning and returns -1; an accepted value
        /// different from Value is copied into both Value and OldValue.
        /// </summary>
        public int GetParamUnitByZmq(NameValueItem parent)
        {
            AlgorithmTabRoot root = GetTopBaseNode() as AlgorithmTabRoot;
            if (userStringData == null)
            {
                userStringData = root.UserStringData;
            }
            MyItemState = ItemState.Normal;
            string value = string.Empty;
            try
            {
                if (parent != null)
                {
                    value = parent.InnerGetStringParamValue(ComName);
                }
                else
                {
                    value = userStringData[ComName];
                }
                try
                {
                    // With a parent, the two-argument Check runs; without one, the one-argument
                    // Check runs.
                    if (parent != null)
                    {
                        Check(parent, value);
                    }
                    else
                    {
                        Check(value);
                    }

                    if (Value != value)
                    {
                        OldValue = value;
                        Value = value;
                    }
                }
                catch
                {
                    // A value that Check rejects is not kept; the current Value is written back
                    // through SetParamUnit() with no parent, and control then continues to the
                    // success return.
                    OnGetValueCompleted(false);
                    SetParamUnit();
                }
            }
            catch
            {
                MyItemState = ItemState.Warning;
                OnGetValueCompleted(false);
                return -1;
            }
            OnGetValueCompleted(true);
            return 0;
        }

        public virtual int GetParamUnit()
        {
            return GetParamUnit(null);
        }

        public int GetParamUnitByZmq()
        {
            return GetParamUnitByZmq(null);
        }

        /// <summary>
        /// Takes the same "w" AccessMode gate as SetParamUnit, then calls the binary-format write
        /// path with no Check step.
        /// </summary>
        public int SetParamUnitForFormatBinaryData(string value)
        {
            if (AccessMode == null || !(AccessMode.ToLower().Contains("w")))
            {
                OnSetValueCompleted(false);
                return -2;
            }

            return SetParamUnitByZmqForFormatBinaryData(value);
        }

        public int SetParamUnitByZmqForFormatBinaryData(string value)
        {
            return 0;
        }

        /// <summary>
        /// 这个在SetParamUnit中执行，用来对value进行检查并决定是否抛出导致failbreak异常
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="value"></param>
        public virtual void Check(NameValueItem parent, string value)
        {
        }

        /// <summary>
        /// 这个在GetParamUnit中执行，用来对value进行检查并决定是否抛出导致failbreak异常,异常后会设置成上次的值
        /// </summary>
        /// <param name="value"></param>
        public virtual void Check(string value)
        {
        }

        #endregion

        protected virtual void ReSetCurValueA()
        {
        }

        internal void SetUserData(string value)
        {
            if (!(AccessMode == null || !AccessMode.ToLower().Contains('w')))
            {
                return;
            }
            var module = (GetTopBaseNode() as IOwner)?.Owner as IUserData;
            if (module != null)
            {
                if (!string.IsNullOrEmpty(ComName))
                {
                    //值变化才更新数据库
                    bool Update = true;
                    // The stored bytes are decoded and compared first, so an unchanged value does
                    // not rewrite the store.
                    byte[] buffer = module[$"{ParamPre}{ComName}"];
                    if (buffer != null)
                    {
                        string data = StringUtil.UTF8GetString(buffer);
                        if (data == value)
                        {
                            Update = false;
                        }
                    }
                    if (Update)
                    {
                        // Written through UTF8GetBytesPadZero; GetUserData reads it back through
                        // UTF8GetString.
                        module[$"{ParamPre}{ComName}"] = StringUtil.UTF8GetBytesPadZero(value);
                    }
                }
            }
        }

        internal void GetUserData()
        {
            if (!(AccessMode == null || !AccessMode.ToLower().Contains('r')))
            {
                return;
            }
            var module = (GetTopBaseNode() as IOwner)?.Owner as IUserData;
            if (module != null)
            {
                if (!string.IsNullOrEmpty(ComName))
                {
                    byte[] buffer = module[$"{ParamPre}{ComName}"];
                    if (buffer != null)
                    {
                        // A missing entry calls SetDefaultValue, which is empty here; subclasses
                        // supply the default.
                        Value = StringUtil.UTF8GetString(buffer);
                    }
                    else
                    {
                        SetDefaultValue();
                    }
                }
            }
        }

        protected virtual void SetDefaultValue()
        {

        }

        public delegate void CurValueChangedHandler(object sender, EventArgs e);

        public event CurValueChangedHandler OnCurValueChanged;

        /// <summary>
        /// A Name starting with "%" scopes the key by the item name: Name "%Grp" and key "Width"
        /// give "%Grp,Width". ParamsSource is cast directly, so a source that is not
        /// IUserStringData throws InvalidCastException.
        /// </summary>
        public string InnerGetStringParamValue(string key)
        {
            if (!string.IsNullOrEmpty(Name) && Name.StartsWith("%"))
            {
                return ((IUserStringData)this.ParamsSource)[string.Format("{0},{1}", Name, key)];
            }
            else
            {
                return ((IUserStringData)this.ParamsSource)[key];
            }
        }

        public void InnerSetStringParamValue(string key, string value)
        {
            if (!string.IsNullOrEmpty(Name) && Name.StartsWith("%"))
            {
                ((IUserStringData)this.ParamsSource)[string.Format("{0},{1}", Name, key)] = value;
            }
            else
            {
                ((IUserStringData)this.ParamsSource)[key] = value;
            }
        }

        /// <summary>
        /// Same "%" scoping as the string accessors, but the source must implement IUserBytesData.
        /// </summary>
        public byte[] InnerGetByteParamValue(string key)
        {
            if (!string.IsNullOrEmpty(Name) && Name.StartsWith("%"))
            {
                return ((IUserBytesData)this.ParamsSource)[string.Format("{0},{1}", Name, key)];
            }
            else
            {
                return ((IUserBytesData)this.ParamsSource)[key];
            }
        }

        public void InnerSetByteParamValue(string key, byte[] value)
        {
            if (!string.IsNullOrEmpty(Name) && Name.StartsWith("%"))
            {
                ((IUserBytesData)this.ParamsSource)[string.Format("{0},{1}", Name, key)] = value;
            }
            else
            {
                ((IUserBytesData)this.ParamsSource)[key] = value;
            }
        }

        /// <summary>
        /// Only works when ParamsSource is an IVmModule, and returns null otherwise; "%" names use
        /// InnerUserData with Name and key joined by the separator literal, and other names use
        /// UserData with the bare key.
        /// </summary>
        public byte[] InnerGetByteUserDataValue(string key)
        {
            if (this.ParamsSource is IVmModule UserData)
            {
                if (!string.IsNullOrEmpty(Name) && Name.StartsWith("%"))
                {
                    return UserData.InnerUserData[$"{Name}{"&?;?"}{key}"];
                }
                else
                {
                    return UserData.UserData[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Mirror of InnerGetByteUserDataValue; it silently does nothing when ParamsSource is not
        /// an IVmModule.
        /// </summary>
        public void InnerSetByteUserDataValue(string key, byte[] value)
        {
            if (this.ParamsSource is IVmModule UserData)
            {
                if (!string.IsNullOrEmpty(Name) && Name.StartsWith("%"))
                {
                    UserData.InnerUserData[$"{Name}{"&?;?"}{key}"] = value;
                }
                else
                {
                    UserData.UserData[key] = value;
                }
            }
        }

        /// <summary>
        /// The explicit IName implementation ignores writes, so renaming has to go through NameA.
        /// </summary>
        string IName.Name
        {
            get
            {
                return this.Name;
            }
            set
            {
            }
        }

        private object _operation;

        /// <summary>
        /// 操作对象
        /// </summary>
        public object Operation
        {
            // Setting null makes the next get fall back to the root's Owner again.
            set
            {
                if (_operation != value)
                {
                    _operation = value;
                    OnPropertyChanged("Operation");
                }
            }
            get
            {
                if (_operation == null)
                {
                    AlgorithmTabRoot root = this.GetTopBaseNode() as AlgorithmTabRoot;
                    if (root != null)
                        _operation = root.Owner;
                }
                return _operation;
            }
        }

        private PropertyInfo NamePro;

        /// <summary>
        /// 操作对象的属性
        /// </summary>
        public PropertyInfo NameProA
        {
            // The PropertyInfo is cached once found and is not cleared when Operation changes.
            get
            {
                if (NamePro == null)
                {
                    if (!Name.Contains("."))
                    {
                        NamePro = Operation?.GetType().GetProperty(Name);
                    }
                    else
                    {
                        // For a dotted Name such as "Roi.Width", it reads the Roi value from
                        // Operation, then looks up Width on that object's runtime type.
                        string[] names = Name.Split('.');
                        object obj = Operation;
                        foreach (var s in names)
                        {
                            if (names.Last() == s) continue;
                            obj = GetPropertyValue(obj, s);
                            if (obj == null)
                            {
                                // A null along the path returns null without caching, so the walk
                                // is repeated on the next get.
                                return null;
                            }
                        }
                        NamePro = obj.GetType().GetProperty(names.Last());
                    }
                }
                if (NamePro == null)
                {
                    // A property that cannot be found throws only when Operation is IName, so that
                    // its name can appear in the message; otherwise null is returned.
                    if (Operation != null && Operation is IName)
                    {
                        throw new Exception($"操作项：{((IName)Operation).Name} 中找不到名称为{Name}的属性或属性路径");
                    }
                }

                return NamePro;
            }
        }

        private static object GetPropertyValue(object target, string PropertyName)
        {
            PropertyInfo[] PlugInProperties = target.GetType().GetProperties();

            var prop = PlugInProperties.FirstOrDefault(p => p.Name == PropertyName);
            if (prop != null)
            {
                return prop.GetValue(target);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// NameProA serves only as an existence check here; the read itself passes the full Name to
        /// Operation's GetPropertyValueByName.
        /// </summary>
        public object GetParam()
        {
            if (NameProA == null)
            {
                return null;
            }
            return Operation.GetPropertyValueByName(Name);
        }

        public void SetParam(object value)
        {
            if (NameProA == null)
            {
                return;
            }
            Operation.SetPropertyValueByName(Name, value);
        }

        /// <summary>
        /// Signed targets get the int through Convert.ChangeType, which throws OverflowException
        /// when the value does not fit an Int16. Unsigned targets get the int cast to uint first,
        /// so a negative value arrives as a large unsigned number. Any other type code is ignored.
        /// </summary>
        public void SetIntParam(int value)
        {
            switch (Type.GetTypeCode(NameProA.PropertyType))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    SetParam(Convert.ChangeType(value, NameProA.PropertyType));
                    break;
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    SetParam(Convert.ChangeType((uint)value, NameProA.PropertyType));
                    break;
            }
        }

        public int GetIntParam()
        {
            switch (Type.GetTypeCode(NameProA.PropertyType))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    // Signed values are narrowed unchecked to their low 32 bits, so an Int64 of
                    // 5000000000 gives 705032704.
                    return unchecked((int)Convert.ToInt64(GetParam()));
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    // Unsigned values are widened and then cast to int. Values above
                    // int.MaxValue come back negative, for example 3000000000 gives -1294967296.
                    return unchecked((int)Convert.ToUInt64(GetParam()));
                default:
                    throw new Exception("In_IntFail");
            }
        }

        /// <summary>
        /// Does nothing but raise the static SetParamUnitExtern with the string in
        /// ObjectEventArgs.Param; with no subscriber it is a no-op.
        /// </summary>
        public virtual void SetParamValue(string value)
        {
            if (SetParamUnitExtern != null)
            {
                SetParamUnitExtern(this, new ObjectEventArgs() { Param = value });
            }
        }
        public virtual void GetParamValue()
        {
        }
        public static EventHandler SetParamUnitExtern = null;

        public static EventHandler GetParamUnitExtern = null;

        /// <summary>
        /// 表示开始运行算法
        /// </summary>
        public void PreExecuteRun()
        {
            // Inside a TriggerBusiness pass the request is only counted; the outermost pass calls
            // this method again once the counter drops to zero.
            if (FilterPreRun > 0)
            {
                FilterPreRunSub++;
                return;
            }

            FilterPreRunSub = 0;

            if (!VmSolution.IsParamModifyExecute)
                return;

            // Non-dynamic items run only when CanTriggerExecute allows it. An item is dynamic when
            // its parent is IDynamicItemOfGroup, or when the cached _vmModule is a VmModuleSet and
            // the grandparent is IDynamicItemOfGroup. The _vmModule field is filled only by
            // GetVmModule.
            if (!(parentNode is IDynamicItemOfGroup) && !((_vmModule is VmModuleSet) && parentNode is NameValueItem && (parentNode as NameValueItem).parentNode is IDynamicItemOfGroup))
            {
                if (CanTriggerExecute)
                {
                    ExecuteRun(false);
                    return;
                }
            }
            else
            {
                if (parentNode is IDynamicItemOfGroup || ((_vmModule is VmModuleSet) && parentNode is NameValueItem && (parentNode as NameValueItem).parentNode is IDynamicItemOfGroup))
                {
                    ExecuteRun(true);
                    return;
                }
            }
        }

        /// <summary>
        /// 视觉方案模型属性修改触发执行
        /// </summary>
        public void PreExecuteRunModel()
        {
            // Needs both the parameter and the model switch. It skips the trigger deferral counter
            // and the CanTriggerExecute check that PreExecuteRun applies.
            if (!VmSolution.IsParamModifyExecute)
                return;

            if (!VmSolution.IsModelModifyExecute)
                return;

            if (!(parentNode is IDynamicItemOfGroup) && !(_vmModule is VmModuleSet && parentNode is NameValueItem && (parentNode as NameValueItem).parentNode is IDynamicItemOfGroup))
            {
                ExecuteRun(false);
                return;
            }
            else
            {
                ExecuteRun(isDynamic: true);
                return;
            }
        }

        /// <summary>
        /// Does nothing while the solution is running. For dynamic items the module is resolved
        /// through the parent's VmModuleSet, by the parent's NameA. The display list under
        /// "[Display]" has each entry's value store cleared before the module runs, and a null
        /// module stops the method before Run.
        /// </summary>
        protected virtual void ExecuteRun(bool isDynamic = false)
        {
            if (VmSolution.Instance.IsRunning) return;

            var vmBase = GetVmModule();
            if (isDynamic)
            {
                NameValueItem nvalue = parentNode as NameValueItem;
                vmBase = (nvalue.ParamsSource as VmModuleSet)?.GetFirstParamRelationModule(nvalue.NameA) as VmModule;
            }

            if (!VmSolution.Instance.IsRunning)
            {
                ParamRoot paramRoot = vmBase?["[Display]"] as ParamRoot;
                IList<object> displayList = paramRoot?.GetDisplayList();
                if (displayList != null)
                {
                    foreach (var item in displayList)
                    {
                        (item as Object)?.ClearValueStore();
                    }
                }

                if (vmBase == null) return;
                vmBase.Run();
            }
        }
    }
}
