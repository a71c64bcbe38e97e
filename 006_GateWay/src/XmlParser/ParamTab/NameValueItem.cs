/*
 * Serves as the base for parameter items parsed from XML. It holds the name, access mode, triggers
 * and initializers, and it moves a parameter's text value between the item and a device module
 * through the GatewaySdkManager singleton. A change made through a property setter goes to
 * OnPropertyChanged, which raises PropertyChanged and then runs the matching triggers unless
 * SetPropertyValueByNameNotrigger has suppressed that name. Reads go from GetParamUnit to
 * GetParamUnitByZmq, which fetches the text, validates it with the overridable Check and stores it
 * in Value. Writes go from SetParamUnit through Check to SetParamUnitByZmq, and both directions
 * report through GetValueCompleted and SetValueCompleted. The module addressed is the
 * ModuleTagInfo owner of the top AlgorithmTabRoot node; when there is none, reads fall back to
 * GetParamValue, which subclasses override to read from Operation.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml;
using Dorderix.Xml;
using GateWay.Data;
using GateWay.Data.Common;
using Apps.Interface;
using GateWayServer;
using VeldeDor.Controls;
using Apps.Localization;

namespace GateWay.XmlParser.ParamTab
{
    public class NameValueItem : BaseNode, INotifyPropertyChanged, IParamItem, ISaveNode, IName
    {
        /// <summary>        
        /// 算法处理器索引，输入1表示第一个算法处理器。约束：当为多算法处理器时，此参数保留。  注：暂时采用整型方式，DebugOpView.xml中未填写，特此注明！       
       /// </summary>
        public string AlgorithmIndex;

        /// <summary>
        /// 节点名称，作为GetValue函数的Key值
        /// </summary>
        [XmlMark(true)]
        public string Name;

        /// <summary>
        /// 节点相对于根节点的根节点路径
        /// </summary>
        [XmlMark(true)]
        public string NameSpace;
        /// <summary>
        /// 外部访问接口的描述
        /// </summary>
        public string Description;
        /// <summary>
        /// 外部访问接口的显示名
        /// </summary>
        public string DisplayName;
        /// <summary>
        /// 可视度
        /// </summary>
        public string Visibility;
        /// <summary>
        /// 访问模式
        /// </summary>
        public string AccessMode;

        /// <summary>
        /// 触发器列表
        /// </summary>
        public ObservableCollection<object> Triggers;
        /// <summary>
        /// 初始化器
        /// </summary>
        public ObservableCollection<object> Initers;
        /// <summary>
        /// 是否支持使能
        /// </summary>
        public bool SupportChangeEnable;

        public delegate void CurValueChangedHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised from OnPropertyChanged after the triggers have run whenever CurValueA is reported
        /// changed, always with null event args.
        /// </summary>
        public event CurValueChangedHandler OnCurValueChanged;

        /// <summary>
        /// Static, so a single handler serves every item; SetParamValue forwards to it.
        /// </summary>
        public static EventHandler SetParamUnitExtern;
        public static EventHandler GetParamUnitExtern;

        /// <summary>
        /// When false, ItemWidthA ignores ItemWidth and chooses a width by UI language.
        /// </summary>
        public bool IsCustomWidth = false;
        private double CustomParamCHAllWidth = 310;
        private double CustomParamENAllWidth = 380;
        public double ItemWidth = 310;

        public bool Enable = true;
        public bool CustomVisible = true;

        #region 基本参数

        /// <summary>  
        /// 算法处理器索引，输入1表示第一个算法处理器。约束：当为多算法处理器时，此参数保留。  注：暂时采用整型方式，DebugOpView.xml中未填写，特此注明！  
        /// </summary> 
        public string AlgorithmIndexA
        {
            get
            {
                return AlgorithmIndex;
            }

            set
            {
                AlgorithmIndex = value;
                OnPropertyChanged("AlgorithmIndex");
            }
        }

       

        public double ItemWidthA
        {
            get
            {
                // For example, with IsCustomWidth false and the Language resource equal to
                // "English" the width is 380; any other language gives 310.
                return IsCustomWidth ? ItemWidth : (AppLocalizationService.GetLang("Language") == "English" ? CustomParamENAllWidth : CustomParamCHAllWidth);
            }

            set
            {
                ItemWidth = value;
                OnPropertyChanged("ItemWidthA");
            }
        }

        #endregion

        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Holds the name of a property whose change must not run triggers; an empty value means
        /// triggers always run. SetPropertyValueByNameNotrigger sets and clears it.
        /// </summary>
        string TriggerCondition = "";
        public event EventHandler SetValueCompleted;
        protected virtual void OnSetValueCompleted(bool success)
        {
            // Subscribers tell success from failure by the args: a new EventArgs means success and
            // null means failure.
            if (SetValueCompleted != null) SetValueCompleted(this, success ? new EventArgs() : null);
        }
        public event EventHandler GetValueCompleted;
        protected virtual void OnGetValueCompleted(bool success)
        {
            if (GetValueCompleted != null) GetValueCompleted(this, success ? new EventArgs() : null);
        }
        /// <summary>
        /// PropertyChanged is raised first, even when triggers are suppressed. Then, unless proName
        /// matches TriggerCondition, the matching triggers run, and a change to CurValueA also
        /// raises OnCurValueChanged.
        /// </summary>
        public virtual void OnPropertyChanged(string proName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(proName));
            }
            if (!string.IsNullOrEmpty(TriggerCondition)&&TriggerCondition.Equals(proName))
            {
                return;
            }
            // Any exception from a trigger or from an OnCurValueChanged handler is caught here, so
            // it never reaches the setter that reported the change.
            try
            {
                TriggerBusiness(proName);
                if ("CurValueA" == proName)
                {
                    if (OnCurValueChanged != null)
                    {
                        OnCurValueChanged(this, null);
                    }
                }
            }
            catch
            {

            }
        }

        private void SetTriggerDisable(string Condition)
        {
            TriggerCondition = Condition;
        }
        private void SetTriggerEnable()
        {
            TriggerCondition = "";
        }
        protected bool IsUnConnect()
        {
            return false;
        }
        #endregion

        #region IParamItem Members

        /// <summary>
        /// Each element of Triggers must implement ITrigger and each of its setters must be a
        /// Setter, or the casts throw; a trigger that returns no setters is skipped.
        /// </summary>
        public void XmlLoadedTask()
        {
            if (Triggers != null)
                foreach (var obj in Triggers)
                    if (((ITrigger)obj).GetSetters() != null)
                        foreach (Setter set in ((ITrigger)obj).GetSetters())
                        {
                            set.Init();
                        }
        }

        public void NotifyTrigger()
        {
            // IsInit is true only while CurValueA and CustomVisibleA are announced again, so
            // triggers, which receive this item, can check it to tell this start-up replay from a
            // real change.
            if (NeedInit)
            {
                IsInit = true;

                OnPropertyChanged("CurValueA");
                OnPropertyChanged("CustomVisibleA");
                IsInit = false;
            }
        }

        protected void TriggerBusiness(string proName)
        {
            if (Triggers != null)
            {
                // Runs two passes: every trigger watching the property is reset with ReOnTrigger
                // before any of them applies OnTrigger, so all resets happen before any effect is
                // applied.
                foreach (var n in Triggers)
                {
                    if (((ITrigger)n).CheckProperty(proName)) ((ITrigger)n).ReOnTrigger();
                }
                foreach (var n in Triggers)
                {
                    if (((ITrigger)n).CheckProperty(proName)) ((ITrigger)n).OnTrigger(this);
                }
            }
        }

        public override BaseNode Init(XmlNode node)
        {
            // The base initialization runs first, and then each initializer creates its operation
            // instance; every element of Initers must be a Setter or the foreach cast throws.
            base.Init(node);
            if (Initers != null && Initers.Count > 0)
            {
                foreach (Setter n in Initers)
                    n.CreatOperateInstance();
              
            }
            return this;
        }


        /// <summary>
        /// 初始化器业务
        /// </summary>
        public virtual void InniterBusiness()
        {
            // Runs each initializer's operation with null and false arguments; nothing happens
            // when Initers is null.
            if (Initers != null)
            {
                foreach (Setter n in Initers)
                    n.Operate(null, false);
            }
        }

        public virtual void OnInniterBusinessFinish()
        {

        }

        public virtual void OnShownFinish()
        {

        }
       
        /// <summary>
        /// 请求Item的完整名
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public string GetSaveString(NodePathType mode)
        {
            BaseNode thisnode = this;
            BaseNode parnode = thisnode.GetParentNode() as BaseNode;

            // Starts with this item's Name and prepends path parts while walking up through the
            // parents.
            StringBuilder sb = new StringBuilder(Name);

            while (parnode != null)
            {
                // For each parent, scans its public instance fields of list types for the one that
                // contains the current node, then prepends that field's name and, if the parent
                // implements IName, the parent's Name. For example, an item Gain held in list
                // field Items of an IName parent named Cat1 gives Cat1.Items.Gain before the walk
                // moves up.
                var fields = parnode.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
                var tfields = fields.Where(p => typeof(IList).IsAssignableFrom(p.FieldType));
                bool founded = false;
                foreach (var f in tfields)
                {
                    var o = f.GetValue(parnode) as IList;
                    if (o != null)
                    {
                        if (o.Contains(thisnode))
                        {
                            sb.Insert(0, '.').Insert(0, f.Name);
                            if (parnode is IName)
                            {
                                sb.Insert(0, '.').Insert(0, (parnode as IName).Name);
                            }
                            thisnode = parnode;
                            parnode = thisnode.GetParentNode() as BaseNode;
                            founded = true;
                            break;
                        }
                    }
                }
                // A parent that holds the node in none of its list fields ends the walk with an
                // empty result.
                if (!founded)
                    return "";
            }
            // The path counts only when the topmost node reached implements IOwner; otherwise the
            // result is empty.
            if (thisnode is IOwner)
            {
                return sb.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Load时不触发触发器
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="value"></param>
        public virtual void SetPropertyValueByName(string Name, object value)
        {
            // Takes the first public property, inherited ones included, whose name matches
            // exactly; an unknown name changes nothing.
            var proInfos = this.GetType().GetProperties();
            foreach (var pInfo in proInfos)
            {
                if (pInfo.Name == Name)
                {
                    string svalue = value as string;
                    if (svalue != null)
                    {
                        // String input goes through the TypeDescriptor converter for the property
                        // type with the invariant culture, so "1.5" becomes a double regardless of
                        // UI culture, and text the converter rejects throws. Types with no string
                        // conversion, and non-string input, receive the object as is.
                        var converter = TypeDescriptor.GetConverter(pInfo.PropertyType);
                        if (converter.CanConvertFrom(typeof(string)))
                        {
                            pInfo.SetValue(this, converter.ConvertFromInvariantString(svalue));
                        }
                        else
                        {
                            pInfo.SetValue(this, value);
                        }
                    }
                    else
                    {
                        pInfo.SetValue(this, value);
                    }
                   

                    break;
                }
            }
        }

        /// <summary>
        /// 不会触发触发器的设置参数
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="value"></param>
        public void SetPropertyValueByNameNotrigger(string Name, object value)
        {
            // Triggers are suppressed only for a change reported under exactly this name, so Name
            // must equal the name the setter passes to OnPropertyChanged, such as CurValueA.
            // Changes reported under other names still run triggers.
            SetTriggerDisable(Name);
            SetPropertyValueByName(Name, value);
            SetTriggerEnable();
        }

        public virtual object GetPropertyValueByName(string Name)
        {
            // Returns the value of the first public property with that exact name, or null when
            // there is none; a property that holds null gives the same result.
            var proInfos = this.GetType().GetProperties();
            foreach (var pInfo in proInfos)
            {
                if (pInfo.Name == Name)
                {
                    return pInfo.GetValue(this, null);
                }
            }
            return null;
        }


        #endregion

        #region 基本参数

        /// <summary>
        /// 节点名称，作为GetValue函数的Key值
        /// </summary>
        public string NameA
        {
            get
            {
                return Name;
            }

            set
            {
                Name = value;
                OnPropertyChanged("NameA");
            }
        }
        /// <summary>
        /// 节点相对于根节点的根节点路径
        /// </summary>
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
        /// 节点是否可见
        /// </summary>
        public virtual bool CustomVisibleA
        {
            get
            {
                return CustomVisible;
            }

            set
            {
                // Notifies, and therefore runs triggers, only on an actual change.
                if (CustomVisible != value)
                {
                    CustomVisible = value;
                    OnPropertyChanged("CustomVisibleA");
                }
            }
        }

        /// <summary>
        /// Subclasses return false to skip the start-up replay in NotifyTrigger.
        /// </summary>
        public virtual bool NeedInit
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 节点使能
        /// </summary>
        public bool EnableA
        {
            get
            {
                return Enable;
            }

            set
            {
                Enable = value;
                OnPropertyChanged("EnableA");
            }
        }
        /// <summary>
        /// 外部访问接口的描述
        /// </summary>
        public string DescriptionA
        {
            get
            {
                return Description;
            }

            set
            {
                Description = value;
                OnPropertyChanged("DescriptionA");
            }
        }
        /// <summary>
        /// 外部访问接口的显示名
        /// </summary>
        public virtual string DisplayNameA
        {
            get
            {
                return DisplayName;
            }

            set
            {
                DisplayName = value;
                OnPropertyChanged("DisplayNameA");
            }
        }
        /// <summary>
        /// 可视度
        /// </summary>
        public string VisibilityA
        {
            get
            {
                return Visibility;
            }

            set
            {
                Visibility = value;
                OnPropertyChanged("VisibilityA");
            }
        }
        /// <summary>
        /// 访问模式
        /// </summary>
        public string AccessModeA
        {
            get
            {
                return AccessMode;
            }

            set
            {
                AccessMode = value;
                OnPropertyChanged("AccessModeA");
            }
        }

        /// <summary>
        /// 是否支持使能
        /// </summary>
        public bool SupportChangeEnableA
        {
            get
            {
                return SupportChangeEnable;
            }

            set
            {
                SupportChangeEnable = value;
                OnPropertyChanged("SupportChangeEnableA");
            }
        }
        /// <summary>
        /// 触发器列表
        /// </summary>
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
        /// <summary>
        /// 初始化器
        /// </summary>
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
        /// Holds the last text known to match the device. It is set after a successful write and on
        /// a read that changes Value, and the change commands compare it with Value to decide
        /// whether to send.
        /// </summary>
        public string OldValue { get; set; }
        public bool IsInit = false;
        /// <summary>
        /// Text form of the parameter; subclasses map it onto their typed current value, and the
        /// SDK read and write path works through it.
        /// </summary>
        public virtual string Value
        {
            get;
            set;
        }
        public virtual string DisplayType
        {
            get
            {
                // Gives the runtime class name, such as String or EnumEntryAdr; the setter
                // discards its input.
                return this.GetType().Name;
            }
            set
            {

            }
        }
        private string groupName = null;
        public string GroupName
        {
            get
            {
                // Built on first use from the parent Category as its name, display type, line-part
                // visibility and visibility joined with semicolons, and then cached. It stays null
                // when the parent is not a Category and is rebuilt for as long as it is blank.
                if (string.IsNullOrWhiteSpace(groupName))
                {
                    var par = parentNode as Category;
                    if (par != null)
                        groupName = par.Name + ";" + par.DisplayType + ";" + par.LinePartVisible + ";" + par.IsVisible;
                }
                return groupName;
            }
            set
            {
                if (groupName != value)
                {
                    groupName = value;
                    OnPropertyChanged("GroupName");
                }
            }
        }

        public override string ToString()
        {
            // For example, a String item named Title with display name Caption gives "String Title
            // Caption".
            return DisplayType + " " + Name + " " + DisplayName;
        }

        string IName.Name
        {
            get
            {
                return Name;
            }
            // The explicit interface name maps to Name, and assignments made through IName are
            // ignored.
            set
            {

            }
        }

        private GateWay.Data.ItemState _MyItemState = GateWay.Data.ItemState.None;
        public virtual GateWay.Data.ItemState MyItemState
        {
            get
            {
                return (_MyItemState);
            }
            set
            {
                // Notifies only on a change, so repeated failures do not raise MyItemState again.
                if (_MyItemState != value)
                {
                    _MyItemState = value;
                    OnPropertyChanged("MyItemState");
                }
            }
        }
    #endregion

        /// <summary>
        /// Controls whether read failures show a message box and, for SDK reads, whether the item
        /// is marked Error.
        /// </summary>
        public bool IsGetShowError = true;

        /// <summary>
        /// 节点名称拼尾数
        /// </summary>
        public string ComTailName { get; set; }

        /// <summary>
        /// 命令名称
        /// </summary>
        public string ComName { get { return Name + (ComTailName == null ? "" : ComTailName); } }

        private const int maxWaitTime = 300;
        public const uint QUALAVEX_E_MODU_CALLORDER=0xA0000002; // 模块调用顺序错误 

        /// <summary>
        /// 设备获取数据
        /// </summary>
        /// <returns></returns>
        public virtual int SetParamUnit()
        {
            // Writing needs an AccessMode that contains w in either case, such as "rw"; otherwise
            // the completion event reports failure and -2 is returned.
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("w"))
            {
                OnSetValueCompleted(false);
                return -2;
            }
            // Captured before Check so that the text validated is the same text that is sent.
            var newValue = Value;
            try
            {
              
                {
                    Check(newValue);
                }
            }
            catch(System.Exception e)
            {
              
                // When Check throws, the Lang_ParamGet text plus the exception message is shown,
                // Value is reset to OldValue, and -2 is returned without contacting the device.
                var failedMessage = AppLocalizationService.GetLang("Lang_ParamGet") + e.Message;
                DorderixMessageBox.Show(failedMessage, MessageIcons.Error);

                Value = OldValue;
                OnSetValueCompleted(false);
                return -2;
            }
            return SetParamUnitByZmq(newValue);
            
        }

        public int SetParamUnitByZmq()
        {

            MyItemState = GateWay.Data.ItemState.None;
            var modinfo = GetModuleTagInfo();

            int ret = -1;

            if (ret != 0)
            {
                MyItemState = GateWay.Data.ItemState.Failed;

                OnSetValueCompleted(false);
                return ret;
            }
            OnSetValueCompleted(true);
            return 0;
        }

        private ModuleTagInfo _moduleTag = null;
        /// <summary>
        /// 获取模块信息
        /// </summary>
        /// <returns></returns>
        protected ModuleTagInfo GetModuleTagInfo()
        {
            // Cached after the first non-null lookup. The owner of the top AlgorithmTabRoot node
            // is used; null is returned when the top node is not one or its owner is not a
            // ModuleTagInfo, and the lookup is then repeated on the next call.
            if (_moduleTag != null)
                return _moduleTag;

            var alnode = GetTopBaseNode() as AlgorithmTabRoot;
            if (alnode != null)
                _moduleTag = alnode.Owner as ModuleTagInfo;
            return _moduleTag;
        }

        private object _operation;
        public object Operation
        {
            get
            {
                // Resolved lazily from the same top-node owner, which may be of any type; it stays
                // null and is retried while there is no AlgorithmTabRoot.
                if (_operation == null)
                {
                    var alnode = GetTopBaseNode() as AlgorithmTabRoot;
                    if (alnode != null)
                        _operation = alnode.Owner;
                }
                return _operation;
            }
            set
            {
                if (_operation != value)
                {
                    _operation = value;
                    OnPropertyChanged("Operation");
                }
            }
        }

        private PropertyInfo NamePro = null;
        public PropertyInfo NameProA
        {
            get
            {
                // Looked up once by Name on Operation's runtime type and then cached; GetParam and
                // SetParam treat a null result as nothing to do. Operation must be non-null here,
                // or the GetType call throws.
                if (NamePro == null)
                {
                    NamePro = Operation.GetType().GetProperty(Name);
                }
                return NamePro;
            }
        }
        public object GetParam()
        {
            if (NameProA == null)
            {
                return null;
            }
            return NameProA.GetValue(Operation);
        }

        public void SetParam(object value)
        {
            if (NameProA == null)
            {
                return;
            }
            NameProA.SetValue(Operation, value);
        }

        public void SetIntParam(int value)
        {
            // Converts the int to the property's own integral type. Unsigned types go through a
            // uint cast, so -1 becomes 4294967295 for UInt32; any other property type is left
            // unchanged.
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
            // Signed values are converted with range checking. Unsigned ones are read as uint and
            // cast back to int, so 4294967295 comes out as -1 in the default unchecked context.
            // Any other property type throws.
            switch (Type.GetTypeCode(NameProA.PropertyType))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return Convert.ToInt32(GetParam());
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return (int)Convert.ToUInt32(GetParam());
                default:

                    throw new Exception("In_IntFail");

            }

        }

        /// <summary>
        /// 设备获取数据
        /// </summary>
        /// <returns></returns>
        public int SetParamUnit(string value)
        {


            // Applies the same w check as the parameterless overload, but the text is sent without
            // Check and Value is left as it is.
            if (string.IsNullOrEmpty(AccessMode) || !AccessMode.ToLower().Contains("w"))
            {
                OnSetValueCompleted(false);
                return -2;
            }

            return SetParamUnitByZmq(value);
        }

        public int SetParamUnitByZmq(string value)
        {
            

            MyItemState = GateWay.Data.ItemState.None;
            var modinfo = GetModuleTagInfo();

            // With no module the call returns 0 at once: nothing is sent, no state is marked and
            // no completion event is raised.
            if (modinfo == null)
            {
                return 0;

            }

            int ret = -1;
            if(value==null)
            {
                return ret;
            }
            // A negative parent ID means the module is addressed directly by its own ID, with -1
            // for the sub-node; otherwise the parent ID is addressed and the module's own ID goes
            // last.
            if(modinfo.nParentNodeID < 0)
            {
                ret = GateWayServer.GatewaySdkManager.Instance.GW_SetModuleParam(modinfo.nNodeID, ComName, value , -1);
            }
            else
            {
                ret = GateWayServer.GatewaySdkManager.Instance.GW_SetModuleParam(modinfo.nParentNodeID, ComName, value, modinfo.nNodeID);
            }
            // Any non-zero SDK result marks the item Failed and is passed back to the caller
            // unchanged.
            if (ret != 0)
            {
                MyItemState = GateWay.Data.ItemState.Failed;

                OnSetValueCompleted(false);
                return ret;
            }
            // On success the sent text becomes the new baseline for the change commands.
            OldValue = value;
            OnSetValueCompleted(true);
            return 0;

           
        }

        public virtual void SetParamValue(string value)
        {
            // Does nothing when no handler is attached; the text travels in ObjectEventArgs.Param.
            if (SetParamUnitExtern != null)
            {
                SetParamUnitExtern(this, new ObjectEventArgs { Param = value });
            }
        }

       

        /// <summary>
        /// 获取设备的数据
        /// </summary>
        public virtual int GetParamUnit()
        {
            // Reading needs r in AccessMode, such as "r" or "rw", in either case.
            if (string.IsNullOrEmpty(AccessMode) ||  !AccessMode.ToLower().Contains("r"))
            {
                OnGetValueCompleted(false);
                return -2;
            }

            return GetParamUnitByZmq();

           
        }

        public int GetParamUnitByZmq()
        {


            MyItemState = GateWay.Data.ItemState.None;
            string tmpValue = string.Empty;
            var modinfo = GetModuleTagInfo();


            // Without a module, the value comes from Operation through the subclass's
            // GetParamValue, and the read is then reported as successful.
            if (modinfo == null)
                { 
                    GetParamValue();
                }
            else
           {
            int ret = -1;
            // Uses the same addressing rule as the write path.
            if(modinfo.nParentNodeID < 0)
            {
                ret = GateWayServer.GatewaySdkManager.Instance.GW_GetModuleParam(modinfo.nNodeID, ComName, ref tmpValue, -1);

            }
            else
            {
                ret = GateWayServer.GatewaySdkManager.Instance.GW_GetModuleParam(modinfo.nParentNodeID, ComName, ref tmpValue, modinfo.nNodeID);

            }

                // On an SDK error the item is marked Error only when IsGetShowError is set, and -1
                // is returned instead of the SDK code.
                if (ret != 0)
                {
                    OnGetValueCompleted(false);

                    if (IsGetShowError)
                    {
                        MyItemState = GateWay.Data.ItemState.Error;
                    }
                    return -1;
                }
                var value = tmpValue;
                try
                {
                    /* 将获取的数据发送到该值在的类中，进行验证 */
                    Check(value);
                    // OldValue is set before Value, so a change command that follows finds them
                    // equal and does not write the value just read back to the device.
                    if (Value != value)
                    {
                        OldValue = value;
                        Value = value;
                    }
                }
                catch (System.Exception e)
                {
                    OnGetValueCompleted(false);
                    var failedMessage = AppLocalizationService.GetLang("Lang_ParamGet") + e.Message;
                    if (IsGetShowError)
                    {
                        DorderixMessageBox.Show(failedMessage, MessageIcons.Error);
                    }
                    return -1;
                }
            }
            OnGetValueCompleted(true);
            return 0;

           

        }
        /// <summary>
        /// 通过ParamItem.Name 操作 Operation
        /// 比如ParamItem.Name="Name"，则当前Param对于Operation为Operation.Name，
        /// </summary>
        public virtual void GetParamValue()
        {

        }

        /// <summary>
        /// Overridden to validate text before it is written or after it is read; throwing rejects
        /// the text, and the exception message is shown to the user.
        /// </summary>
        public virtual void Check(string value)
        {

        }
    }
}
