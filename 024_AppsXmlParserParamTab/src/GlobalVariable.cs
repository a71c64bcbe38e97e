/*
 * Builds the parameter-tab models for global variables and integer fields. GlobalVarHelper reads
 * the platform's global-variable module list and a module's GlobalValueList byte blob. It turns
 * the blob into a dropdown entry, a list of bound names, or dynamic outputs on the module.
 * GetSlectGlobalVar stores the first listed module in static properties that CommunicationAddress
 * reads later. GroupsRoot loads a shared group file once and indexes its named groups, and
 * GroupLinkItem expands a group in place when it is added to a list. Integer snaps values to its
 * step and checks them against its range, narrowing that range against its sibling when it sits in
 * a two-field IntegerBettween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Xml;
using Apps.Localization;
using Apps.Log;
using Dorderix.Util;
using Dorderix.Xml;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using GateWay.Localization;
using VMControls.BaseInterface;
using VMControls.Interface;
using static VM.PlatformSDKCS.QualavexSdkDefine;

//全局变量中的项
namespace Apps.XmlParser.ParamTab
{
    public class GlobalVarHelper
    {
        internal const int MaxNameLen = 256;    //变量名称长度
        internal const int MaxRunParamsCount = 32;  //模块配置运行参数
        internal const int MaxNameLenEx = 128;      //UI显示名称长度
        internal const int MaxContentLen = 256;   //字符串长度
        internal const int MaxVariableLen = 4096;   //变量最大值
        internal const int SizeCount = 2048; //计算
        internal const int RunParamsCount = 32;   //运行参数中配置参数个数

        static string strChoice = AppLocalizationService.GetLang("Lang_PlzChoose");


       
        /// <summary>
        /// Shared static state for the whole process. Only GetSlectGlobalVar writes these three
        /// values, so CommunicationAddress stays empty until that method has found a module. When
        /// its checks fail, the earlier values are kept.
        /// </summary>
        public static int ModuNodeID { get; set; }
        public static string ModuDisplayName { get; set; }
        public static string ModuName { get; set; }

        /// <summary>
        /// Joins the module ID and name with a plus sign. For example, ID 7 and name "Var" give
        /// "7+Var". A blank name or an ID of 0 gives an empty string.
        /// </summary>
        public static string CommunicationAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ModuName) || ModuNodeID == 0)
                    return "";
                else
                    return ModuNodeID + "+" + ModuName;
            }
        }

        public static System.Collections.IList GetAllGlobalVars(bool isAllVarType = true, params string[] varTypes)
        {
            System.Collections.IList list = new List<EnumEntry>();
            //构造下拉选项
            if (!isAllVarType && varTypes == null) return list;
            if (list.Count > 0)
            {
                EnumEntry e = new EnumEntry { DisplayName = AppLocalizationService.GetLang("Lang_PlzChoose"), Description = AppLocalizationService.GetLang("Lang_PlzChoose"), Value = 0 };
                list.Insert(0, e);
            }

            return list;
        }


        /// <summary>
        /// 获取当前选择全局变量
        /// </summary>
        /// <returns></returns>
        public static IList GetSlectGlobalVar()
        {
            IList list = new List<EnumEntry>();
            QualavexSdkDefine.QUALAVEX_MODULE_BASIC_INFO_LIST stModuleList;
            stModuleList = new QualavexSdkDefine.QUALAVEX_MODULE_BASIC_INFO_LIST();
            // The module list is fetched inside try, and any failure shows a localized error box
            // and returns the still-empty list.
            try
            {
                stModuleList = ServerSDKManager.serverSDKManager.mGlobalModuleManager.GetModuleListByType(5u).Value;
            }
            catch
            {
                DorderixMessageBox.Show("Lang_GlobalVariableGetModuleListERR", MessageIcons.Error, false);
 
                return list;
            }
           
            // The entry is offered only when the solution holds module 13000 with at least one
            // output and the SDK list is not empty. Otherwise the result is an empty list with no
            // placeholder.
            VM.Core.VmModule module = VM.Core.VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);
            if (module != null && module.Outputs.Count() > 0)
            {
                if (stModuleList.nNum != 0)
                {
                    // Only the first module in the SDK list is used, and its ID, display name and
                    // name are cached for CommunicationAddress.
                    ModuNodeID = (int)stModuleList.astModuleInfo[0].nModuleID;
                    ModuDisplayName = Dorderix.Util.StringUtil.UTF8GetString(stModuleList.astModuleInfo[0].strDisplayName);
                    ModuName = Dorderix.Util.StringUtil.UTF8GetString(stModuleList.astModuleInfo[0].strModuleName);
                    EnumEntry e = new EnumEntry { DisplayName = AppLocalizationService.GetLang("Lang_GlobalVariable"), Description = AppLocalizationService.GetLang("Lang_GlobalVariable"), Value = 1 };
                    list.Add(e);
                }
            }

            // A successful call therefore returns two entries: the "please choose" placeholder
            // with Value 0, then the global-variable entry with Value 1.
            if (list.Count > 0)
            {
                EnumEntry e = new EnumEntry { DisplayName = AppLocalizationService.GetLang("Lang_PlzChoose"), Description = AppLocalizationService.GetLang("Lang_PlzChoose"), Value = 0 };
                list.Insert(0, e);
            }

            return list;
        }

        /// <summary>
        /// 获取当前绑定目标全局变量
        /// </summary>
        /// <returns></returns>
        public static List<string> GetBindTargetVar()
        {
            // Stays empty when module 13000 is missing or its blob is null or empty. Errors
            // outside the marshalling are logged rather than thrown.
            List<string> list = new List<string>();
            try
            {
                VM.Core.VmModule module = VM.Core.VmSolution.Instance.Modules.FirstOrDefault(x => x.ID == 13000);
                if (module != null)
                {
                    // Reads the raw GlobalValueList blob of module 13000 and maps it onto
                    // QUALAVEX_GLOBALVALUE_LIST, so the blob has to follow that struct's layout.
                    byte[] bytes = ((IUserBytesData)module.Params)["GlobalValueList"];
                    if (bytes != null && bytes.Length > 0)
                    {
                        // The managed bytes are copied into unmanaged memory so that
                        // PtrToStructure can read them as a struct. The finally block frees that
                        // buffer whether or not the read succeeds.
                        IntPtr pData = Marshal.AllocHGlobal(bytes.Length);

                        try
                        {
                            Marshal.Copy(bytes, 0, pData, bytes.Length);
                            int unit = Marshal.SizeOf(typeof(QUALAVEX_GLOBALVALUE_LIST));
                            QUALAVEX_GLOBALVALUE_LIST valueList = (QUALAVEX_GLOBALVALUE_LIST)Marshal.PtrToStructure(pData, typeof(QUALAVEX_GLOBALVALUE_LIST));

                            // Only the first nCount slots of the fixed array are read. A slot
                            // whose own nCount is 0 is left out, so the result lists only entries
                            // that report a positive count.
                            for (int i = 0; i < valueList.nCount; i++)
                            {
                                if (valueList.stGlobalValue[i].nCount > 0)
                                {
                                    list.Add(Dorderix.Util.StringUtil.UTF8GetString(valueList.stGlobalValue[i].chszValueName));
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(pData);
                            pData = IntPtr.Zero;
                        }
                    }
                }


            }
            catch (Exception e)
            {
                LogHelper.Error("GetBindTargetVar is error,ex:" + e.Message);
            }
            return list;
        }

        /// <summary>
        /// 初始化全局变量
        /// </summary>
        public static void InitGlobalVarOutputIO(VM.Core.VmModule vmModule)
        {
            // Maps each variable name to its 1-based position in the blob. The final renumbering
            // pass reads it even when parsing failed, and in that case it may be partly filled or
            // empty.
            Dictionary<string, int> ioIndexDict = new Dictionary<string, int>();
            try
            {
                // Brings the module's outputs in line with the blob. Missing outputs are created,
                // outputs no longer listed are disposed, and then indexes are reassigned.
                byte[] bytes = ((IUserBytesData)vmModule.Params)["GlobalValueList"];
                List<string> newIOValue = new List<string>();
                if (bytes != null && bytes.Length > 0)
                {
                    IntPtr pData = Marshal.AllocHGlobal(bytes.Length);

                    try
                    {
                        Marshal.Copy(bytes, 0, pData, bytes.Length);
                        int unit = Marshal.SizeOf(typeof(QUALAVEX_GLOBALVALUE_LIST));
                        QUALAVEX_GLOBALVALUE_LIST list = (QUALAVEX_GLOBALVALUE_LIST)Marshal.PtrToStructure(pData, typeof(QUALAVEX_GLOBALVALUE_LIST));

                        for (int i = 0; i < list.nCount; i++)
                        {
                            QUALAVEX_GLOBALVALUE item = list.stGlobalValue[i];
                            string ioName = Dorderix.Util.StringUtil.UTF8GetString(list.stGlobalValue[i].chszValueName);
                            string ioType = list.stGlobalValue[i].chszValueType;
                            // An existing output with the same name is kept as it is. Only names
                            // that are not yet present get a new DynamicVmIO, indexed at position
                            // i + 1.
                            if (vmModule.Outputs.GetIO(ioName) == null)
                            {
                                DynamicVmIO dynamicIO = new DynamicVmIO()
                                {
                                    Name = ioName,
                                    TypeName = ioType,
                                    Root = vmModule,
                                    Index = i + 1
                                };
                                vmModule.Outputs.Add(dynamicIO);
                            }

                            newIOValue.Add(ioName);
                            // Dictionary.Add throws on a name that appears twice in the blob. The
                            // empty catch below absorbs that, which stops the loop and skips the
                            // disposal pass.
                            ioIndexDict.Add(ioName, i + 1);
                        }

                        // The names are copied to a list first, so the loop does not iterate
                        // Outputs directly while it disposes entries.
                        List<string> sAp = vmModule.Outputs.Select(p => p.Name).ToList();
                        foreach (var key in sAp)
                        {
                            // Names in VmModule.fTimeStamp are never disposed, even though the
                            // blob does not list them.
                            if (VM.Core.VmModule.fTimeStamp.Contains(key))
                            {
                                continue;
                            }

                            if (newIOValue.FindIndex(x => x == key) < 0)
                            {
                                vmModule.Outputs.GetIO(key)?.Dispose();
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(pData);
                        pData = IntPtr.Zero;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error("InitGlobalVarOutputIO is error,ex:" + e.Message);
            }

            // Renumbers every non-timestamp output. Outputs named in the blob take their blob
            // position, and any other output takes a running count of the non-timestamp outputs
            // seen so far. For example, with blob order [B, A] and outputs [A, B], A gets 2 and B
            // gets 1. With no blob, the outputs get 1, 2, 3 in list order.
            if (vmModule.Outputs != null)
            {
                int i = 0;
                foreach (var output in vmModule.Outputs)
                {
                    if (VM.Core.VmModule.fTimeStamp.Contains(output.Name))
                    {
                        continue;
                    }

                    i++;
                    output.Index = ioIndexDict.ContainsKey(output.Name) ? ioIndexDict[output.Name] : i;
                }
            }
        }
    }

    /// <summary>
    /// A named group whose Items are copied wherever a GroupLinkItem names it. Through the IName
    /// interface the name can be read but not set, and setting it throws NotSupportedException.
    /// </summary>
    public class GroupInfoItem : BaseNode, IName
    {
        [XmlMark(true)]
        public string Name;
        public ObservableCollection<object> Items;
        string IName.Name
        {
            get
            {
                return Name;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }

    public class GroupLinkItem : NameValueItem
    {
        public string LinkName;
        public ObservableCollection<object> Items;
        /// <summary>
        /// Replaces the link with a copy of the group's contents. When list is null the method
        /// returns before the base call.
        /// </summary>
        public override void AfterAddedToArray(System.Collections.IList list)
        {
            if (list == null)
                return;
            base.AfterAddedToArray(list);
            // The link removes itself from the list, so only the expanded items remain. When no
            // GroupInfoItem is registered under LinkName, the link simply vanishes from the list.
            list.Remove(this);//删除自己
            BaseNode node = GroupsRoot.GetInstance()[LinkName];
            if (node is GroupInfoItem)
            {
                // The group is cloned on every expansion, so each link gets its own item instances
                // rather than sharing the ones held by GroupsRoot.
                GroupInfoItem tem = (node as GroupInfoItem).Clone<GroupInfoItem>();
                if (tem != null && tem.Items != null)
                {
                    foreach (BaseNode subNode in tem.Items)
                    {
                        // Items are appended at the end of the list, not at the link's old
                        // position. Each item takes the link's parent as its own parent.
                        list.Add(subNode);
                        subNode.SetParentNode(GetParentNode());
                    }
                }
            }
        }
        /// <summary>
        /// Both overrides return 0 and do no further work, so links and headers take no part in
        /// parameter exchange.
        /// </summary>
        public override int GetParamUnit()
        {
            return 0;
        }
        public override int SetParamUnit()
        {
            return 0;
        }
    }


    /// <summary>
    /// Process-wide registry of groups loaded from Group.xml. GroupLinkItem reads it by name.
    /// </summary>
    public class GroupsRoot : BaseNode
    {
        public ObservableCollection<object> Items;
        /// <summary>
        /// The lock makes concurrent first calls build a single instance. The file is read only
        /// once, inside the constructor.
        /// </summary>
        public static GroupsRoot GetInstance()
        {
            lock (syncObj)
            {
                if (instance == null)
                {
                    instance = new GroupsRoot();
                }
                return instance;
            }
        }
        private Hashtable hashtable = new Hashtable();
        private GroupsRoot()
        {
            // This assignment changes a static field shared by every BaseNode, not just this root.
            BaseNode.defaultNameSpace = "Apps.XmlParser.ParamTab";
            // The file path is the current path plus "\Module(sp)\Group.xml".
            defaultFileName = CurrentPathHelper.Instance.GetCurrentPath()+"\\Module(sp)\\Group.xml";
            // A missing or unreadable file is ignored, which leaves a root that finds no groups.
            try { loadXml(); }
            catch { }
        }
        public override BaseNode Init(System.Xml.XmlNode node)
        {
            base.Init(node);
            InitItems();
            return this;
        }
        private void InitItems()
        {
            if (Items != null)
            {
                foreach (object item in Items)
                {
                    // Only items implementing IName with a non-null name are indexed. When two
                    // items share a name, the first one wins and later ones are skipped.
                    if (item is IName && (item as IName).Name != null && !hashtable.Contains((item as IName).Name))
                    {
                        hashtable.Add((item as IName).Name, item);
                    }
                }
            }
        }
        /// <summary>
        /// Returns null for an unknown name, and also when the stored item is not a BaseNode.
        /// </summary>
        public BaseNode this[string name]
        {
            get
            {
                return FindNode(name);
            }
        }
        private BaseNode FindNode(string name)
        {
            if (hashtable.ContainsKey(name))
            {
                return hashtable[name] as BaseNode;
            }
            return null;
        }
        #region 单例
        private static object syncObj = new object();
        public static GroupsRoot instance = null;
        #endregion
    }


    public class HeadBar : NameValueItem
    {
        public ObservableCollection<object> EnumEntrys;
        /// <summary>
        /// PropertyChanged is raised on every assignment, even when the same collection is assigned
        /// again.
        /// </summary>
        public ObservableCollection<object> EnumEntrysA
        {
            get { return EnumEntrys; }
            set
            {
                if (EnumEntrys != value)
                { EnumEntrys = value; }
                OnPropertyChanged("EnumEntrysA");
            }
        }
        public override int GetParamUnit()
        {
            return 0;
        }
        public override int SetParamUnit()
        {
            return 0;
        }
    }

    /// <summary>
    /// Integer parameter backed by public fields. The "A" properties raise PropertyChanged, while
    /// the plain fields do not.
    /// </summary>
    public class Integer : ValueBase
    {
        /// <summary>
        /// Set once any assignment changes CurValueA. Check uses it to tell a right-hand field the
        /// user has set from one that must still be read from stored data.
        /// </summary>
        private bool isInitValue = false;
        public int MinValue;
        public int MaxValue;
        public int IncValue = 1;
        public int CurValue;
        public int DefaultValue;
        public string Unit;


        public int CurValueA
        {
            get
            {
                // The first read also records the current value as OldValue whenever OldValue is
                // still empty.
                if (string.IsNullOrEmpty(OldValue))
                {
                    OldValue = CurValue.ToString();
                }
                return CurValue;
            }

            set
            {
                if (CurValue != value)
                {
                    // A value outside [MinValue, MaxValue] is stored unchanged here. Range errors
                    // are left to Check, or to the clamping in Integer_CircleFind.
                    if (value > MaxValue || value < MinValue)
                    {
                        CurValue = value;
                    }
                    else
                    {
                        // An in-range value is rounded down to the nearest step counted from
                        // MinValue. For example, Min 2, Inc 3 and value 10 give k = 2, so CurValue
                        // = 8. IncValue must be non-zero here, since it is the divisor.
                        int k = (value - MinValue) / IncValue;
                        CurValue = k * IncValue + MinValue;
                    }
                    isInitValue = true;
                    OnPropertyChanged("CurValueA");
                }
            }
        }
        public int DefaultValueA
        {
            get { return DefaultValue; }
            set
            {
                DefaultValue = value;
                OnPropertyChanged("DefaultValueA");
            }
        }
        public string UnitA
        {
            get { return Unit; }
            set
            {
                Unit = value;
                OnPropertyChanged("UnitA");
            }
        }
        public int MinValueA
        {
            get { return MinValue; }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }
        public int MaxValueA
        {
            get { return MaxValue; }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }
        public int IncValueA
        {
            get { return IncValue; }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }
        public override string Value
        {
            get { return CurValueA.ToString(); }
            set
            {
                // Int32.Parse throws on null or non-numeric text. A parsed value then goes through
                // the same stepping as CurValueA.
                int v = Int32.Parse(value);
                CurValueA = v;
            }
        }
     
        /// <summary>
        /// Validates value against [MinValue, MaxValue]. When this field is one of exactly two in
        /// an IntegerBettween, the range is narrowed by the other field.
        /// </summary>
        public override void Check(NameValueItem parent, string value)
        {
            RangeChecker checker = new RangeChecker();
            int min = MinValue;
            int max = MaxValue;
            IntegerBettween intr;
            if ((intr = parentNode as IntegerBettween) != null)
            {
                if (intr.IntegersA.Count == 2)
                {
                    // Index 1 is the right-hand field, and its lower bound becomes the left
                    // field's value when that value does not exceed MaxValue. Any other index,
                    // including -1, is handled as the left-hand field.
                    int index = intr.IntegersA.IndexOf(this);
                    if (index == 1)
                    {
                        Integer left = intr.IntegersA[0] as Integer;
                        if (left.CurValueA <= max)
                        {
                            min = left.CurValueA;
                        }
                    }
                    else
                    {
                        Integer right = intr.IntegersA[1] as Integer;
                        int nRight = 0;
                        // A right field that has been set since loading supplies its live value.
                        // Otherwise its stored value is used.
                        if (right.isInitValue)
                        {
                            nRight = right.CurValueA;
                        }
                        else
                        {
                            try
                            {
                                // Before the right field has been set, its saved value is read
                                // from the parent or from the algorithm root's string data. Text
                                // that does not parse, or an exception, gives MaxValue.
                                IUserStringData alData = (GetTopBaseNode() as AlgorithmTabRoot).UserStringData;
                                string value0 = null;
                                if (parent != null)
                                {
                                    value0 = parent.InnerGetStringParamValue(right.ComName);
                                }
                                else
                                {
                                    value0 = alData[right.ComName];
                                }
                                if (!Int32.TryParse(value0, out nRight))
                                {
                                    nRight = MaxValue;
                                }
                            }
                            catch (Exception ex)
                            {
                                nRight = MaxValue;
                                LogHelper.Error(ex.Message);
                            }

                        }
                        // The right value becomes the upper bound only if it is not below min. For
                        // example, with range 0..100, left 20 and right 50, the left field is
                        // checked against 0..50 and the right field against 20..100.
                        if (nRight >= min)
                        {
                            max = nRight;
                        }
                    }
                }
            }
            // RangeChecker receives the bounds as a two-element array, minimum first, together
            // with the display name.
            checker.Check(new object[] { min, max }, value, DisplayNameA);
        }
        public override void Check(string value)
        {
            Check(null, value);
        }
        /// <summary>
        /// Assigning DefaultValueA + 1 before DefaultValueA means at least one of the two
        /// assignments changes CurValueA. A change notification is therefore raised even when the
        /// value already equals the default.
        /// </summary>
        protected override void ReSetCurValueA()
        {
            CurValueA = DefaultValueA + 1;
            CurValueA = DefaultValueA;
        }
    }

    /// <summary>
    /// A range made of two Integer children, start then end, kept in Integers.
    /// </summary>
    public class IntegerBettween : ValueBettween
    {
        public int MinValue;
        public int MaxValue;
        public int IncValue = 1;
        public List<object> Integers;
        public List<object> IntegersA
        {
            get { return Integers; }
            set
            {
                if (Integers != value)
                { Integers = value; }
                OnPropertyChanged("IntegersA");
            }
        }
        public int MinValueA
        {
            get { return MinValue; }
            set
            {
                MinValue = value;
                OnPropertyChanged("MinValueA");
            }
        }
        public int MaxValueA
        {
            get { return MaxValue; }
            set
            {
                MaxValue = value;
                OnPropertyChanged("MaxValueA");
            }
        }
        public int IncValueA
        {
            get
            {
                return IncValue;
            }
            set
            {
                IncValue = value;
                OnPropertyChanged("IncValueA");
            }
        }

        public override IList<object> GetSubChildren()
        {
            return Integers;
        }
        /// <summary>
        /// Copies the plain CurValue fields of the first two SubChildren into the store's start and
        /// end. This skips stepping and notifications.
        /// </summary>
        internal override void SetValueToStore(ValueBettween.ValueBettweenStore dataStore)
        {
            dataStore.start = (SubChildren[0] as Integer).CurValue;
            dataStore.end = (SubChildren[1] as Integer).CurValue;
        }
        /// <summary>
        /// Writes the store back into the fields directly, so no PropertyChanged is raised and no
        /// stepping is applied.
        /// </summary>
        internal override void GetValueToStore(ValueBettween.ValueBettweenStore store)
        {
            (SubChildren[0] as Integer).CurValue = (int)store.start;
            (SubChildren[1] as Integer).CurValue = (int)store.end;
        }
    }
    public class IntegerBettween_CircleFind : IntegerBettween, INeedGroupRunParamSubstitute
    {
        private object _ROISourceData;
        /// <summary>
        /// Looked up lazily from the node named "RoiType" under the AlgorithmTabRoot ancestor. Once
        /// found, the result is cached, and while nothing is found the lookup is tried again on
        /// each read.
        /// </summary>
        public object ROISourceData
        {
            get
            {
                if (_ROISourceData == null)
                {
                    var temp = GetParentNode<AlgorithmTabRoot>();
                    if (temp != null)
                    {
                        _ROISourceData = temp.FindBaseNodeByName("RoiType");
                    }
                }
                return _ROISourceData;
            }
        }
        /// <summary>
        /// Assigning true calls GetParamUnit, and assigning false does nothing.
        /// </summary>
        public bool SourceTag
        {
            set
            {
                if (value)
                {
                    GetParamUnit();
                }
            }
        }
        #region INeedGroupRunParamSubstitute 成员
        /// <summary>
        /// Returns a plain IntegerBettween clone in which each child that provides its own
        /// substitute is swapped for that substitute.
        /// </summary>
        object INeedGroupRunParamSubstitute.GetGroupRunParamSubstitute(object tag)
        {
            IntegerBettween temp = CloneAsBase(typeof(IntegerBettween)) as IntegerBettween;
            // The loop walks a copy of SubChildren because the body removes and inserts entries in
            // the live list.
            foreach (object obj in temp.SubChildren.ToList())
            {
                INeedGroupRunParamSubstitute substitute;
                if ((substitute = obj as INeedGroupRunParamSubstitute) != null)
                {
                    object data = substitute.GetGroupRunParamSubstitute(tag);
                    // The substitute goes back at the same index, so start and end keep their
                    // order. It is then parented to the clone.
                    int index = temp.SubChildren.IndexOf(obj);
                    temp.SubChildren.Remove(obj);
                    temp.SubChildren.Insert(index, data);
                    (data as NameValueItem).SetParentNode(temp);
                }
            }
            return temp;
        }

        #endregion
    }
    public class Integer_CircleFind : Integer, INeedGroupRunParamSubstitute
    {
        public string ROIBindingPath;
        private object _ROISourceData;
        /// <summary>
        /// Binding path into the ROI data reached through ROISourceData. It is null when no
        /// ROIBindingPath is configured.
        /// </summary>
        public string BindingPathA
        {
            get
            {
                if (!string.IsNullOrEmpty(ROIBindingPath))
                {
                    return "ROISourceData.CurROIData." + ROIBindingPath;
                }
                else
                {
                    return null;
                }
            }
        }
        private Mvvm.Commands.DelegateCommand<object> _ExternValueChangedCommand = null;
        public ICommand ExternValueChangedCommand
        {
            get
            {
                if (_ExternValueChangedCommand == null) _ExternValueChangedCommand = new Mvvm.Commands.DelegateCommand<object>(ExternValueChangedCmdExecute);
                return _ExternValueChangedCommand;
            }
        }
        /// <summary>
        /// Takes a value pushed from outside, parses it through Value, then clamps it into
        /// [MinValue, MaxValue], because CurValueA stores out-of-range values as they are. For
        /// example, with range 0..100 an input of 130 ends as 100. The usual value-changed handling
        /// runs afterwards.
        /// </summary>
        private void ExternValueChangedCmdExecute(object value)
        {
           
            Value = value.ToString();
           
            if(CurValue < MinValue)
            {
                CurValueA = MinValue;
            }

            if(CurValue > MaxValue)
            {
                CurValueA = MaxValue;
            }
    
            ValueChangedCmdExecute();
        }

        public object ROISourceData
        {
            get
            {
                if (_ROISourceData == null)
                {
                    var temp = GetParentNode<AlgorithmTabRoot>();
                    if (temp != null)
                    {
                        _ROISourceData = temp.FindBaseNodeByName("RoiType");
                    }
                }
                return _ROISourceData;
            }
        }
        /// <summary>
        /// Checks only this field's own range, without the sibling narrowing done by Integer.Check.
        /// </summary>
        public override void Check(string value)
        {
            RangeChecker checker = new RangeChecker();
            int min = MinValue;
            int max = MaxValue;
            checker.Check(new object[] { min, max }, value, DisplayNameA);
        }
        public bool SourceTag
        {
            set
            {
                if (value)
                {
                    GetParamUnit();
                }
            }
        }
        /// <summary>
        /// Always returns true, so nothing blocks a set at this level.
        /// </summary>
        protected override bool CheckBeforSet()
        {
            return true;
        }
        #region INeedGroupRunParamSubstitute 成员
        /// <summary>
        /// The substitute is a clone typed as a plain Integer.
        /// </summary>
        object INeedGroupRunParamSubstitute.GetGroupRunParamSubstitute(object tag)
        {
            return this.CloneAsBase(typeof(Integer));
        }
        #endregion
    }
}
