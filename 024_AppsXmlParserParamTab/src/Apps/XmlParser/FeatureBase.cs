/*
 * Binds one XML-loaded parameter feature to one or more IO outputs of its owning module and turns
 * what they output into the feature's value. InitVmIOs resolves the mapping text into registered
 * IOs in one of three modes: a placeholder template for Content and Tips, one cell per entry for
 * Colume, or a single IO otherwise. It then subscribes to their ValueChanged events through weak
 * handlers. IO_ValueChanged collects one array per registered IO for the current execute count,
 * and once every IO has reported it builds per-row values with the array overload of GetValue and
 * hands them to the parent Object. The other GetValue overload pulls values on demand, and the
 * mapping and value text are persisted into the owner module's UserData under keys built from the
 * parent and feature names.
 */
namespace Apps.XmlParser
{
    using Apps.BaseData;
    using Apps.Interface;
    using Apps.Localization;
    using Apps.Log;
    using Dorderix.Xml;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Xml;
    using VM.Core;
    using VM.PlatformSDKCS;
    using Dorderix.Util;
    using VMControls.Interface;

    /// <summary>
    /// 功能属性基类
    /// </summary>
    public abstract class FeatureBase : BaseParamNode, IOwner, IReset, IGetResultValue, IFeature, IUpdateBridgeBase
    {
        [XmlMarkAttribute(true)]
        public string Mapping;  //映射源IO，可以是多个
        [XmlMarkAttribute(true)]
        public string Value;    //设置值
        [XmlMarkAttribute(true)]
        public bool ArrayMatch; //矩阵匹配
        public float _Value_Float;
        public int _Value_Int;

        public float Value_Float { get { return _Value_Float; } }
        public int Value_Int { get { return _Value_Int; } }

        public string Type;         //类型
        public string DefualtValue; //默认值

        /// <summary>
        /// Number of distinct IOs registered by the last InitVmIOs; IO_ValueChanged emits a result
        /// only when this many store slots are filled.
        /// </summary>
        private int VmIO_Notnull_Count;
        public bool IsMultiMappingFlag; //多个映射源
        public bool IsColumeMappingFlag;    //Colume参数 "A!1,B!2,C!3"
        protected Nullable<bool> needUpdateMapValue = null; //点击确定或奔得的时候更新MappingA
        private int valueStoreSumNum = 0;  //当前存储的Value数量(VMIO中有变化，需要计算IO总数，等于IO个数即更新Value)
        /// <summary>
        /// Longest array length seen among the stored IO values of the current frame; it becomes
        /// the row count when the combined value is built.
        /// </summary>
        private int maxValueLenth = 0;
        public List<VmIO> vmIOs = new List<VmIO>();
        /// <summary>
        /// Maps an IO's hash code to its slot in ValueStore, with slots numbered 0, 1, 2 in the
        /// order the IOs were first registered.
        /// </summary>
        public Dictionary<int, int> vmIOKs = new Dictionary<int, int>();
        protected bool isMappingValid;  //映射源是否有效

        //用于使映射源和值在多个IO状态下，保持对应Mapping顺序的为例
        public string[] MappingArray;
        /// <summary>
        /// May stay null when Value is null, whereas MappingArray falls back to an empty array.
        /// </summary>
        public string[] ValueArray;

        /// <summary>
        /// Execute count of the frame ValueStore currently belongs to; null until the first event
        /// arrives, so the first comparison always starts a new store.
        /// </summary>
        protected Nullable<uint> ExecuteCount;
        private bool needRebuidValueStore = false;  //当前的OutputFilter已有编辑，Value状态不再用于评估当前帧输出的状态
        /// <summary>
        /// One slot per registered IO, holding that IO's latest array output for the current frame.
        /// </summary>
        private object[] ValueStore;
        public bool isFixedValue;   //固定值
        /// <summary>
        /// Marker inside ParsedValue that ParseValue replaces with the row index.
        /// </summary>
        protected const string NEED_NOT_REPLACE_STTRING = "NEED_NOT_REPLACE_STTRING";
        protected const string MODULE_DISPLAY_NAME = "{ModuleDisplayName}";
        /// <summary>
        /// Template built by RefreshParseValue; ParseValue reads it after a language switch or
        /// whenever the index is substituted.
        /// </summary>
        protected string ParsedValue;
        /// <summary>
        /// Language type seen on the last ParseValue call; a mismatch triggers a rebuild of
        /// ParsedValue.
        /// </summary>
        private string oldLanguageType;

        /// <summary>
        /// Each call returns at its null guard right away: IO_ValueChanged returns for a null
        /// sender, the null argument binds to the array overload of GetValue, which returns null,
        /// and ParseValue returns null for null text.
        /// </summary>
        public FeatureBase()
        {
            //预执行一下IO_ValueChanged,GetValue,ParseValue 规避winform启动时间长的问题
            IO_ValueChanged(null, null);
            GetValue(null, 0, false);
            ParseValue(null, 0);
        }

        public override BaseNode Init(XmlNode node)
        {
            base.Init(node);

            // A failed parse leaves the field at 0. For example, "abc" gives 0 and 0, while "2.5"
            // gives 2.5f and 0, because int.TryParse rejects the decimal point.
            float.TryParse(Value, out _Value_Float);
            int.TryParse(Value, out _Value_Int);

            // Reset restores this value, so an absent default falls back to the value loaded from
            // XML.
            if (string.IsNullOrEmpty(DefualtValue))
            {
                DefualtValue = Value;
            }
            var param = base.GetParentNode<ParamRoot>();
            if (param != null)
            {
                // A weak handler on the ParamRoot "Owner" property; each change reruns InitVmIOs
                // so the mappings are resolved against the new owner.
                PropertyChangedEventManager.AddHandler(param, OwnerChanged, "Owner");
            }

            // Only the validity flag is set here; IOs are not resolved until InitVmIOs runs.
            InitMappingValid();

            return this;
        }

        internal virtual void Initializer()
        {
        }

        /// <summary>
        /// 映射源是否有效
        /// </summary>
        private void InitMappingValid()
        {
            // "NULL" counts as no mapping in exact case only; GetValueByMapping compares
            // case-insensitively.
            isMappingValid = Mapping != null &&
                             Mapping != "NULL" &&
                             Mapping != "";
        }

        /// <summary>
        /// 初始化映射IO
        /// </summary>
        public virtual void InitVmIOs()
        {
            // Handlers come off the old IOs before the lists are cleared; in the other order they
            // would stay attached to IOs the feature no longer tracks.
            DeInitVmIOs();

            IsMultiMappingFlag = Name == "Content" || Name == "Tips";
            IsColumeMappingFlag = (Name == "Colume");
            // The comma-separated mapping keeps its order, because placeholder {i} in the value
            // template refers to entry i.
            this.MappingArray = this.MappingA?.Split(',') ?? new string[0];
            this.ValueArray = this.Value?.Split(',');
            
            //初始化有效映射
            InitMappingValid();

            //多IO
            if (IsMultiMappingFlag)
            {
                foreach (var map in MappingArray)
                {
                    VmIO vmIO = GetMapIO(map);
                    if (vmIO != null)
                    {
                        // Duplicates are registered once. For example, "1 A.Out,2 B.Out,1 A.Out"
                        // registers two IOs in slots 0 and 1, so the frame completes after two
                        // reports, not three.
                        if (!vmIOKs.ContainsKey(vmIO.GetHashCode()))
                        {
                            vmIOs.Add(vmIO);
                            vmIOKs.Add(vmIO.GetHashCode(), vmIOKs.Count);
                        }
                    }
                    else
                    {
                        //移动过程中的状态切换为nothing，不再更新MappingA
                        if (needUpdateMapValue == null)
                        {
                            //IO输出不存在的话，名称有更新，用A.B解析IO
                            if (!string.IsNullOrEmpty(map) && map.Contains('.'))
                            {
                                // Only the null state is switched to true, by the first unresolved
                                // dotted name; once UpdateMapValue sets false, it stays false
                                // here.
                                needUpdateMapValue = true;
                            }
                        }
                    }
                }
            }
            else if (IsColumeMappingFlag)
            {
                // In Colume mode the IOs come from the comma-separated Value, not from Mapping.
                foreach (var map in ValueArray ?? new string[0])
                {
                    VmIO vmIO = GetMapIO(map);
                    if (vmIO != null)
                    {
                        // As in the multi-mapping branch, duplicate IOs are registered once.
                        if (!vmIOKs.ContainsKey(vmIO.GetHashCode()))
                        {
                            vmIOs.Add(vmIO);
                            vmIOKs.Add(vmIO.GetHashCode(), vmIOKs.Count);
                        }
                    }
                }
            }
            else
            {
                // Mapping takes priority, and Value is tried as an IO name only if Mapping does
                // not resolve.
                VmIO vmIO = GetMapIO(Mapping) ?? GetMapIO(Value);
                if (vmIO != null)
                {
                    vmIOs.Add(vmIO);
                    vmIOKs.Add(vmIO.GetHashCode(), vmIOKs.Count);
                }
            }

            VmIO_Notnull_Count = vmIOs.Count;
            // With no resolved IO, no handler is attached and GetValue falls through to the raw
            // Value.
            isFixedValue = VmIO_Notnull_Count == 0;
            SetOutputFilter();
        }

        internal void DeInitVmIOs()
        {
            RemoveOutputFilter();
            vmIOs.Clear();
            vmIOKs.Clear();
        }

        protected void UpdateMapValue()
        {
            // Cleared before MappingA may be reassigned below, because that setter reruns
            // InitVmIOs, which only sets the flag while it is null.
            needUpdateMapValue = false;
            var replaceString = MappingA;
            foreach (var map in MappingArray)
            {
                if (!string.IsNullOrEmpty(map) && map.Contains('.'))
                {
                    // A registered IO matches when the map text equals "ID ModuleName.IOName"
                    // built from its root module.
                    var modulePropertyIO = vmIOs.FirstOrDefault(p => map == $"{p.Root?.ID} {p.Root?.Name}.{p.Name}");

                    if (modulePropertyIO == null)
                    {
                        //兼容xml中保存的名称与实际不符,未手动编辑过属性
                        var currentModule = this.Owner as VmModule;
                        if (currentModule != null)
                        {
                            // The module name stored in the map is used only when the path does
                            // not resolve around the owner module as written.
                            if (ParamTab.VmModuleExtern.GetModuleByPathFromAround(currentModule, map) == null)
                            {
                                var path = map.Split('.');
                                var index = map.IndexOf(' ', 0);//ID后的空格
                                // Example: for "12 Blob.Out", path is ["12 Blob", "Out"] and the
                                // first space is at index 2, so head is "Blob". If Root["Blob"] is
                                // a module with ID 15, "12 Blob" is replaced by "15 Blob" across
                                // the whole mapping string.
                                if (path.Length == 2 && index > 0 && path[0].Length > index + 1)
                                {
                                    string head = path[0].Substring(index + 1);
                                    var targetModule = currentModule.Root?[head] as VmModule;
                                    if (targetModule != null)
                                    {
                                        //UI是取模块显示名称，分析器读的映射IO名称
                                        replaceString = replaceString?.Replace(path[0], string.Format("{0} {1}", targetModule.ID, targetModule.Name));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (replaceString != MappingA)
            {
                // Assigning goes through the setter, which saves the mapping, rebuilds the IOs and
                // raises MappingA.
                MappingA = replaceString;
            }
        }

        private void OwnerChanged(object sender, PropertyChangedEventArgs e)
        {
            InitVmIOs();
        }

        public void Reset()
        {
            // Goes through the virtual ValueA, so subclasses see a reset as an ordinary value
            // change.
            ValueA = DefualtValue;
        }

        public bool IsMultiMapping()
        {
            // Computed from Name on each call, so the answer is correct even before InitVmIOs has
            // set IsMultiMappingFlag.
            return Name == "Content" || Name == "Tips";
        }

        public bool IsColumeMapping()
        {
            return Name == "Colume";
        }

        /// <summary>
        /// 映射源
        /// </summary>
        private FilterBase MapFilterSource { get; set; }

        #region 获取值

        public virtual event EventHandler MatchContentChanged;

        /// <summary>
        /// 兼容切割功能中的ModuleProperty的ValueValue
        /// 兼容旋转功能中的ModuleProperty的角度
        /// </summary>
        /// <param name="excuteCount"></param>
        /// <param name="index"></param>
        /// <param name="customConfig">地图引用传内部值</param>
        /// <returns></returns>
        public object GetValue(uint excuteCount, int index, Dictionary<string, string> customConfig = null)
        {
            // Pull path: unlike IO_ValueChanged it reads each IO directly for the given execute
            // count and index, and resolves every mapping again with GetMapIO instead of using
            // vmIOs.
            if (IsMultiMappingFlag)
            {
                if (!string.IsNullOrEmpty(ValueA))
                {
                    // The template has the marker replaced by the index; placeholders {0}, {1}, …
                    // are then filled from the IOs in mapping order.
                    var replacedValue = ParseValue(ValueA, index);
                    if (MappingArray == null)
                    {
                        return null;
                    }

                    var isValidValueFlag = false;
                    foreach (var map in MappingArray)
                    {
                        VmIO vmIO = GetMapIO(map);
                        // An IO that cannot be resolved or that returns null gives an empty
                        // string, which still removes its placeholder.
                        string singleValue = vmIO?.GetValue(excuteCount, index, customConfig)?.ToString();
                        if (singleValue == null)
                            singleValue = "";
                        else
                            isValidValueFlag = true;

                        //这里是为了兼容解析不成功，回退解析成功的条件赋值(配置文件末尾)
                        replacedValue = replacedValue?.Replace($"{{{Array.IndexOf(MappingArray, map)}}}", singleValue);
                        // An empty entry, as in "A.Out,,B.Out", also fills a literal "{}"
                        // placeholder.
                        if (map == "")
                        {
                            replacedValue = replacedValue?.Replace($"{{{map}}}", singleValue);
                        }
                    }

                    //无IO的STA值为null，有IO无输出STA值为"",MapValue显示Unk
                    if (!isValidValueFlag && !string.IsNullOrEmpty(this.MappingA))
                        return "";
                    // Example: mappings "1 A.Out,2 B.Out", template "X={0},Y={1}", outputs 5 and 7
                    // give "X=5,Y=7". If neither IO outputs anything, the method returns ""
                    // instead.
                    return replacedValue;
                }
                else
                {
                    VmIO vmIO = GetMapIO(Mapping) ?? GetMapIO(Value);
                    if (vmIO != null)
                    {
                        // For Type "Array" the IO is read at index -1, which is where it outputs
                        // its whole value; the row index is ignored.
                        if (this.Type == "Array")
                        {
                            //Content的矩阵输出时，IO仅在index=-1输出值
                            return vmIO.GetValue(excuteCount, -1);
                        }

                        return vmIO.GetValue(excuteCount, index);
                    }
                }
            }
            else if (IsColumeMappingFlag)
            {
                if (this.ValueArray == null)
                {
                    return null;
                }
                
                // One cell per Value entry in the same order; an entry that resolves to no IO
                // leaves its cell null.
                var value = new object[this.ValueArray.Length];
                foreach (var map in this.ValueArray)
                {
                    VmIO vmIO = GetMapIO(map);
                    if (vmIO != null)
                    {
                        value[Array.IndexOf(this.ValueArray, map)] = vmIO.GetValue(excuteCount, index);
                    }
                }
                return value;
            }
            else
            {
                VmIO vmIO = GetMapIO(Mapping) ?? GetMapIO(Value);
                if (vmIO != null)
                {
                    if (this.Type == "Array")
                    {
                        //Content的矩阵输出时，IO仅在index=-1输出值
                        return vmIO.GetValue(excuteCount, -1);
                    }
                    return vmIO.GetValue(excuteCount, index);
                }
            }

            // Fixed-value case: the raw Value text is returned unparsed.
            return this.Value;
        }

        internal void ReNameInfo(string oldName, string newName)
        {
            // Writing null first removes the UserData entries stored under the old parent name, so
            // a rename leaves no stale keys behind.
            SaveValue(null, oldName);  //清空之前的条目
            SaveValue(Value, newName);
            SaveMapping(null, oldName);  //清空之前的条目
            SaveMapping(Mapping, newName);
        }

        protected void SaveValue(string data, string parentName)
        {
            // Any exception, such as a top node that is not a ParamRoot, is caught and dropped, so
            // persisting never interrupts the caller.
            try
            {
                var vr = this.GetTopBaseNode() as ParamRoot;
                var vm = vr.Owner as VmModule;
                if (vm != null)
                {
                    // Example key: parent "Obj1" and NameA "Color" give
                    // "[ParamRoot]_Obj1.Color.Value"; null data stores null, otherwise zero-padded
                    // UTF-8 bytes.
                    vm.UserData[$"{"[ParamRoot]_"}{parentName}.{this.NameA}.{"Value"}"] = data == null ? null : StringUtil.UTF8GetBytesPadZero(data);
                }
            }
            catch
            {
            }
        }

        protected void SaveMapping(string data, string parentName)
        {
            try
            {
                var vr = this.GetTopBaseNode() as ParamRoot;
                var vm = vr.Owner as VmModule;
                if (vm != null)
                {
                    // The Mapping key follows the same pattern as SaveValue, with a "Mapping"
                    // suffix.
                    vm.UserData[$"{"[ParamRoot]_"}{parentName}.{this.NameA}.{"Mapping"}"] = data == null ? null : StringUtil.UTF8GetBytesPadZero(this.Mapping);
                }
            }
            catch
            {
            }
        }

        internal void ClearPropertyInfo()
        {
            // Clears both persisted entries under the current parent's name; the parent must be an
            // Object.
            SaveValue(null, (this.GetParentNode() as Object).NameA);
            SaveMapping(null, (this.GetParentNode() as Object).NameA);
        }

        /// <summary>
        /// 输出结果与源断开连接或连接到新源
        /// </summary>
        public void SetOutputFilter()
        {
            // Weak handlers let the IOs raise events without holding this feature alive; the same
            // IO list must be passed to RemoveOutputFilter to detach them.
            this.vmIOs.ForEach(p => WeakEventManager<VmIO, ValueEventArgs>.AddHandler(p, "ValueChanged", IO_ValueChanged));
        }

        /// <summary>
        /// 清除输出过滤器
        /// </summary>
        public void RemoveOutputFilter()
        {
            this.vmIOs.ForEach(p => WeakEventManager<VmIO, ValueEventArgs>.RemoveHandler(p, "ValueChanged", IO_ValueChanged));
        }

        /// <summary>
        /// 监听输出值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="valueEventArgs"></param>
        private void IO_ValueChanged(object sender, ValueEventArgs valueEventArgs)
        {
            // The only null sender is the warm-up call from the constructor.
            if (sender == null)
                return;

            try
            {
                // A new execute count, a store not yet allocated, or a rebuild flag starts a fresh
                // store sized to the current IO count, so values from different frames are never
                // mixed.
                if ((ExecuteCount != valueEventArgs.ExecuteCount || ValueStore == null) || needRebuidValueStore)
                {
                    ExecuteCount = valueEventArgs.ExecuteCount;
                    this.ValueStore = new object[this.vmIOs.Count];
                    valueStoreSumNum = 0;
                    maxValueLenth = 0;
                    needRebuidValueStore = false;
                }
                // Non-array outputs are neither stored nor counted, so such an IO cannot complete
                // a frame.
                if (valueEventArgs.Value is Array values)
                {
                    // Throws if the sender is not registered; the catch below logs it.
                    var key = this.vmIOKs[sender.GetHashCode()];

                    //已存储的个数增加
                    if (this.ValueStore[key] == null)
                    {
                        // Counted only on the first fill of a slot, so a second event from the
                        // same IO in one frame overwrites the value without completing the frame
                        // early.
                        valueStoreSumNum++;
                    }
                    this.ValueStore[key] = values;
                    var maxLenth = values.Length;
                    if (Type == "Array")
                    {
                        // An Array-typed feature counts as one row whatever the IO's array length.
                        maxLenth = 1;
                    }
                    this.maxValueLenth = Math.Max(maxValueLenth, maxLenth);
                }

                // Example with two IOs in frame 7: A sends 3 items (sum 1, max 3), then B sends 1
                // item (sum 2), so 3 combined rows are built and sent to the parent.
                if (VmIO_Notnull_Count == valueStoreSumNum)
                {
                    var value = GetValue(ValueStore, maxValueLenth, true);

                    (this.parentNode as Object)?.FeatureNotifyValueChanged(this, ExecuteCount, value, maxValueLenth);
                    // Sets the rebuild flag only; the store is reallocated by the next event, even
                    // one in the same frame.
                    ClearValueStore();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so one bad event does not break the IO's event
                // dispatch.
                LogHelper.Error("异常信息：" + ex.Message);
                LogHelper.Error("堆栈信息：" + ex.StackTrace);
            }
        }

        internal void ClearValueStore()
        {
            // The store is kept until the next event arrives, then replaced because of this flag.
            needRebuidValueStore = true;
        }

        /// <summary>
        /// 获取值
        /// 只在多IO情况下使用
        /// maxLenth和haveMaxLenth用于兼容Unk
        /// 如果IO输出到最大长度没有赋值2;ValueStore也没有对应的值的话
        /// 需要用整Wafer的值来解释
        /// 如果没有Wafer级别的IO输出时，MaxLenth=ValueStore.Max就足够
        /// 如果有Wafer级别的IO输出时，而Maplot最大长度比Unit的小、比Wafer的大
        /// 而ValueStore.Max的长度又不一定等于MaxLenth
        /// 那么就无法解析出{Maplot|Block},因为Unit用的Maplot的值
        /// </summary>
        /// <param name="values">IO输出值</param>
        /// <param name="maxLenth">数组最大长度</param>
        /// <param name="haveMaxLenth">需要用MaxLenth解释还是values.Max解释</param>
        /// <returns></returns>
        public object GetValue(object[] values, int maxLenth = 0, bool haveMaxLenth = false, Dictionary<string, string> customConfig = null)
        {
            // Null or empty input gives null in every mode, which also keeps the constructor's
            // warm-up call harmless.
            if (values == null || values.Length == 0)
            {
                return null;
            }
            if (this.IsMultiMappingFlag)
            {
                var isValidValueFlag = false;
                // The row count comes from the caller when haveMaxLenth is set; otherwise it is
                // the longest array in values, and non-array entries count as 0.
                var maxValueLength = haveMaxLenth ? maxLenth : values.Max(p => (p as Array)?.Length ?? 0);
                var value = new string[maxValueLength];

                for (int k = 0; k < maxValueLength; k++)
                {
                    string replacedValue = this.ParseValue(ValueA, k, true);

                    var isValidSingleValue = false;
                    for (int j = 0; j < values.Length; j++)
                    {
                        var v = values[j];
                        var singleValue = null as string;
                        if (v is Array array)
                        {
                            // An array shorter than the row count repeats its element 0. For
                            // example, template "{0}-{1}" with [["a","b"],["x"]] gives rows "a-x"
                            // and "b-x".
                            var index = k < array.Length ? k : 0;
                            var o = array.GetValue(index);
                            switch (o)
                            {
                                // SDK string and byte-data structs contribute their strValue; any
                                // other non-null item contributes its ToString().
                                case QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX fa:
                                    singleValue = fa.strValue;
                                    isValidValueFlag = true;
                                    break;
                                case QualavexSdkDefine.QUALAVEX_MODULE_BYTEDATA_VALUE_EX_Data fa:
                                    singleValue = fa.strValue;
                                    isValidValueFlag = true;
                                    break;
                                default:
                                    if (o != null)
                                    {
                                        singleValue = o.ToString();
                                        isValidValueFlag = true;
                                    }
                                    break;
                            }
                        }

                        if (singleValue != null)
                        {
                            isValidSingleValue = true;
                        }

                        //兼容Alg中IO会按消息中心消息先后顺序输出，IO是否需要都成功输出优化为按IO个数输出
                        //Unk是按IO个数输出的
                        //文本和Value都是按配置文件末尾参数输出的
                        //取Value的参数是用到哪个IO取哪个
                        //文本输出是所有IO都成功输出，才会输出非Unk
                        var mapIndex = j;
                        // When the counts differ, slot j is matched to its placeholder by looking
                        // up the IO's Name in MappingArray.
                        if (this.vmIOs.Count != values.Length)
                        {
                            mapIndex = Array.IndexOf(this.MappingArray, ((VmFrameTreeBase)this.vmIOs[j]).Name);
                        }
                        // A null singleValue makes String.Replace remove the placeholder instead
                        // of filling it.
                        replacedValue = replacedValue?.Replace($"{{{mapIndex}}}", singleValue);
                        // A template that becomes empty takes the raw value, so a mapping with no
                        // template text still outputs that value.
                        if (string.IsNullOrEmpty(replacedValue) && !string.IsNullOrEmpty(singleValue))
                        {
                            replacedValue = singleValue;
                        }
                    }

                    // A row where no IO gave a value becomes "" when a mapping exists, and the row
                    // is not left as a partly filled template.
                    if (!isValidSingleValue)
                    {
                        if (!string.IsNullOrEmpty(this.MappingA))
                            replacedValue = "";
                    }

                    value[k] = replacedValue;
                }
                // If no IO supplied a value in any row, the result collapses to a single empty
                // string.
                if (!isValidValueFlag)
                {
                    if (!string.IsNullOrEmpty(this.MappingA))
                        return new string[] { "" };
                }
                return value;
            }
            else if (IsColumeMappingFlag)
            {
                // Without haveMaxLenth, the row count is the length of the first array, not the
                // longest one.
                var maxValueLength = haveMaxLenth ? maxLenth : (values.FirstOrDefault(p => p is Array) as Array)?.Length ?? 0;
                var value = new object[maxValueLength];
                for (int k = 0; k < maxValueLength; k++)
                {
                    var singleSubValue = new object[values.Length];
                    foreach (var v in values)
                    {
                        if (v is Array array)
                        {
                            var index = k < array.Length ? k : 0;
                            // Guards empty arrays: index 0 of a zero-length array is skipped and
                            // the cell stays null.
                            if ((v as Array).Length > index)
                            {
                                var o = array.GetValue(index);
                                switch (o)
                                {
                                    case QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX fa:
                                        singleSubValue[Array.IndexOf(values, v)] = fa.strValue;
                                        break;
                                    case QualavexSdkDefine.QUALAVEX_MODULE_BYTEDATA_VALUE_EX_Data fa:
                                        singleSubValue[Array.IndexOf(values, v)] = fa.strValue;
                                        break;
                                    default:
                                        singleSubValue[Array.IndexOf(values, v)] = o;
                                        break;
                                }
                            }
                        }
                    }
                    // Each row is an object array with one cell per IO slot, in slot order.
                    value[k] = singleSubValue;
                }

                return value;
            }
            else
            {
                // Single mode uses only the first slot; string structs are unwrapped to their
                // text.
                switch (values[0])
                {
                    case QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX fa:
                        return fa.strValue;
                    default:
                        return values[0];
                }
            }
        }

        public int GetValueCount()
        {
            // Multi mapping reports at least 1, so a template with no resolvable IO still yields
            // one row.
            if (IsMultiMappingFlag)
            {
                int count = 1;
                if (MappingArray != null)
                {
                    foreach (var map in MappingArray)
                    {
                        VmIO vmIO = GetMapIO(map);
                        if (vmIO != null)
                        {
                            count = Math.Max(count, vmIO.GetValueCount());
                        }
                    }
                }
                return count;
            }
            else if (IsColumeMappingFlag)
            {
                // Colume starts at 0, so without resolvable IOs it reports no rows.
                int count = 0;
                foreach (var map in ValueArray ?? new string[0])
                {
                    VmIO vmIO = GetMapIO(map);
                    if (vmIO != null)
                    {
                        count = Math.Max(count, vmIO.GetValueCount());
                    }
                }
                return count;
            }
            else
            {
                VmIO vmIO = GetMapIO(Mapping) ?? GetMapIO(Value);
                if (vmIO != null)
                {
                    // Array-typed features always report 1, matching GetValue's read at index -1.
                    if (this.Type == "Array")
                    {
                        //IO输出的矩阵，GetValueCount都是1
                        //不是矩阵，是1赋值给多个矩阵，其他矩阵值的长度全是1
                        return 1;
                    }
                    return vmIO.GetValueCount();
                }
            }

            return 0;
        }
        #endregion

        #region 矩阵赋值

        /// <summary>
        ///
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index">
        ///如果该Value不是矩阵输出,输出是单个值,传-1
        /// 部分功能在矩阵索引为-1的时候，Value参数的逻辑和索引不为-1的情况不同
        ///如果属性值非矩阵，值相同
        /// 索引为-1时，Value中未使用的映射IO的输出值赋值为第一个值的转换值
        /// 索引不为-1时，Value中未使用的映射IO的输出值赋值为本索引的转换值
        /// </param>
        /// <param name="isCallBackByVmIO">在GetValue回调中执行，索引值始终不变</param>
        /// <returns></returns>
        private string ParseValue(string value, int index, bool isCallBackByVmIO = false)
        {
            if (value == null)
            {
                return null;
            }
            // 切换多语言
            if (this.oldLanguageType != AppLocalizationService.GetLangType())
            {
                // After a language switch, the virtual hooks rebuild ParsedValue before it is
                // used, and the new language is cached so the rebuild runs once per switch.
                this.Initializer();
                this.RefreshParseValue();
                this.oldLanguageType = AppLocalizationService.GetLangType();
            }

            // Every marker becomes the decimal index, so index -1 inserts "-1".
            return this.ParsedValue.Replace(NEED_NOT_REPLACE_STTRING, index.ToString());
            
        }

        /// <summary>
        /// Subclasses override this to rebuild ParsedValue; here it does nothing.
        /// </summary>
        protected virtual void RefreshParseValue() { }

        /// <summary>
        /// 获取包含index占位符的映射值
        /// 避免用1替代{1}中的1，导致后续 string.Replace(index.ToString(), value) 替换失败
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected string[] GetIndexMap(string value)
        {
            // Splits on '{' and rejoins fragments that have no '}' with their following piece. For
            // example, "x{y{0}" gives ["x","y{0}",null]. The result keeps the split's length, so
            // unused trailing slots stay null.
            string[] array = value.Split('{');
            string[] array2 = new string[array.Length];
            if (array.Length == 0) return array2;

            // 处理例{}1{
            array2[0] = array[0];
            for (int index = 1, targetIndex = 1; index < array.Length; index++)
            {
                if (array[index].Contains('}'))
                {
                    array2[targetIndex] += array[index];
                }
                else
                {
                    array2[targetIndex] += array[index];
                    array2[targetIndex] += "{";
                    continue;
                }

                targetIndex++;
            }
            return array2;
        }

        /// <summary>
        /// 根据映射名称获取vmIO
        /// </summary>
        /// <returns></returns>
        public VmIO GetMapIO(string mapValue)
        {
            if (mapValue == null)
                return null;

            // The literal "NULL" marks an unmapped feature.
            if (mapValue == "NULL")
                return null;
            //"C68 Maplot!Grid_Sum",DLL使用
            var strs = mapValue.Split('.');
            var currentModule = Owner as VmModule;
            if (strs.Length > 1)
            {
                // A dotted name is a path of the form "module.IO", looked up around the owner
                // module.
                return ParamTab.VmModuleExtern.GetIoByPathFromAround(currentModule, mapValue);
            }
            else
            {
                // An undotted name is passed to the subclass's GetOutputFilter with the owner
                // module.
                return GetOutputFilter(currentModule, mapValue);
            }
        }

        #endregion

        public override string ToString()
        {
            return NameA;
        }

        public void UpdateAllUserData()
        {
        }

        public abstract VmModule GetModuleByNodeID(int nodeID);

        public abstract VmIO GetOutputFilter(object node, string mapValue);

        public object Owner
        {
            get
            {
                // Cached on first read from the top node, which must implement IOwner; later
                // changes to the top node's owner are not picked up here.
                if (_Owner == null)
                {
                    var obj = this.GetTopBaseNode() as IOwner;
                    _Owner = obj.Owner;
                }
                return _Owner;
            }

            // Assignments are ignored; the owner always comes from the node tree.
            set { }
        }

        public string MappingA
        {
            get { return Mapping; }
            set
            {
                // On a change the mapping is persisted, the IOs are re-resolved and subscribed
                // again, and only then is the change announced.
                if (Mapping != value)
                {
                    Mapping = value;
                    SaveMapping(value, (this.GetParentNode() as Object).NameA);
                    InitVmIOs();
                    this.OnPropertyChanged("MappingA");
                }
            }
        }

        public bool ArrayMatchA
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return this.ArrayMatch;
            }
            [System.Diagnostics.DebuggerHidden]
            set
            {
                this.ArrayMatch = value;
                this.OnPropertyChanged("ArrayMatchA");
            }
        }

        public bool GetValueByMapping
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                // Unlike InitMappingValid, "null" in any letter case counts as no mapping here.
                return !string.IsNullOrEmpty(this.Mapping) && this.Mapping.ToUpper() != "NULL";
            }
        }

        /// <summary>
        /// Virtual so subclasses can decide how value edits are stored and announced; GetValue and
        /// Reset both go through it.
        /// </summary>
        public virtual string ValueA { get; set; }

        public virtual string MapValueA { get;set; }

        public void UpdateSignleBase(string key, IRefreshBridgeObject brigeBase)
        { }

        public const string PrefixKeyName = "FeatureProperty_";

        private object _Owner;
    }
}
