/*
 * Gathers the values each feature reports during one execution and, once every slot for that
 * execute count is filled, builds a display value: an image for image types, otherwise a list of
 * shapes filled by SetBaseProperty and SetShapeProperty. InitVmIOs must run first, because it
 * builds the value store and the lookup tables the rest reads. Built values go into a static
 * receive buffer shared by all instances. A background thread swaps it with a send buffer and
 * raises OnValueChanged, while per-slot counters let GetDataSendFinishState report unsent data.
 * The output filter methods raise and lower SubscribeCount on the modules behind the mapped IOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VM.Core;
using VM.PlatformSDKCS;
using Apps.BaseData;
using Apps.Interface;
using VMControls.Interface;
using VMControls.RenderInterface;
using System.Windows;
using System.ComponentModel;
using System.Windows.Interop;
using Apps.Log;
using System.IO;
using Apps.Localization;
using Apps.Data;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Media;
using Apps.Data.ShapeDefine;
using System.Reflection;

namespace Apps.XmlParser
{
    /// <summary>
    /// 对象类，用于保存对象
    /// </summary>
    public class Object : ObjectBase, IVmFullPath, IVmDisplayObject
    {

        /// <summary>
        /// Hash of the feature name "Image", used as the FeaturesDic key that FillImageValue looks
        /// up. InitVmIOs keys FeaturesDic with the same string hashing of feature names, so the two
        /// must stay computed the same way.
        /// </summary>
        private static int ImageStrCode;
        /// <summary>
        /// Same key scheme for "PixelInfoValue", the optional feature whose array drives the extra
        /// per-pixel entries in FillImageValue.
        /// </summary>
        private static int PixelInfoValueStrCode;

        //设置描边宽度的类型
        private string[] StrokeThicknessConfigEnableTypes =new string[] { "circle", "point", "rect", "line", "LineAngle", "coordinate", "polygon","annularsector","ellipse" };

        //数据维护线程
        private static Thread refreshParamthread = null;

        //需接收或待发送数据个索引
        private static int dataNumForReceiveStore = 0;
        /// <summary>
        /// Number of entries the background thread is delivering from forSendStore in the current
        /// pass; it is reset to 0 after each pass.
        /// </summary>
        private static int dataNumForSendStore = 0;

        //缓存区最大长度+1
        private static int maxStoreLen = 1000;

        //用于接收数据的缓存区
        private static object[] forReceiveStore = null;
        //用于发送数据的缓存区
        private static object[] forSendStore = null;
        //数据缓存区1
        private static object[] dataStore = new object[maxStoreLen];
        //数据缓存区2
        private static object[] dataStore2 = new object[maxStoreLen];

        //已经被接收和发送到模块端的数据量
        private static int[] numStoreForReceived = new int[maxStoreLen];
        /// <summary>
        /// Paired with numStoreForReceived. Both count values per slot, where the slot is the
        /// execute count modulo maxStoreLen. NotifyValueChanged raises the received count, the
        /// background thread raises the sent count, and GetDataSendFinishState compares and resets
        /// both.
        /// </summary>
        private static int[] numStoreForSent = new int[maxStoreLen];

        //存储每一个流程最新的执行次数，避免已完成任务但未被刷新
        private static ConcurrentDictionary<uint,uint> procedureSendExecuteCount = new ConcurrentDictionary<uint, uint>();

        /// <summary>
        /// 每个对象的静态构造函数
        /// </summary>
        static Object()
        {
            // The string hash codes are computed once here and reused as dictionary keys for the
            // lifetime of the process.
            ImageStrCode = "Image".GetHashCode();
            PixelInfoValueStrCode = "PixelInfoValue".GetHashCode();
            ImageData imageData = new Apps.Data.ImageData();
            //赋值缓存区
            forReceiveStore = dataStore;
            // The two fixed arrays start out as the receive and send buffers. The swap below only
            // exchanges references, so entries are never copied between them.
            forSendStore = dataStore2;
            // A single thread serves every instance. It polls the receive count, swaps the buffers
            // under the lock, and then delivers outside the lock, so NotifyValueChanged can keep
            // filling the new receive buffer meanwhile.
            refreshParamthread = new Thread(
                () =>
                {
                    // The loop has no exit. The thread ends with the process because it is marked
                    // as a background thread below.
                    while (true)
                    {
                        // Read without the lock. A value queued just after this read is picked up
                        // on the next poll.
                        if (dataNumForReceiveStore > 0)
                        {
                            //交换缓存区
                            object[] temp = forSendStore;
                            // The thread object itself is the lock shared with NotifyValueChanged.
                            // It is assigned before Start and not replaced afterwards.
                            lock (refreshParamthread)
                            {
                                // After the swap, producers write into the former send buffer,
                                // whose entries were set to null during the previous delivery
                                // pass. Example: with 5 queued items, dataNumForSendStore becomes
                                // 5 and the receive count restarts at 0.
                                forSendStore = forReceiveStore;
                                dataNumForSendStore = dataNumForReceiveStore;
                                dataNumForReceiveStore = 0;
                                forReceiveStore = temp;
                            }

                            //发送数据
                            for (int index = 0; index < dataNumForSendStore; ++index)
                            {
                                // Entries are the tuples queued by NotifyValueChanged: the source
                                // object and the event arguments to raise for it.
                                Tuple<Object, RenderDataEventArgs> item = forSendStore[index] as Tuple<Object, RenderDataEventArgs>;
                                // Called from this background thread, not from the thread that
                                // queued the value.
                                item.Item1.OnValueChanged(item.Item2);
                                //统计发送数量
                                int sendNumStoreIndex = 0;
                                // Maps the execute count to its counter slot. For example,
                                // ExecuteCount 2345 gives slot 345, the same slot where
                                // NotifyValueChanged incremented numStoreForReceived.
                                Math.DivRem((int)item.Item2.ExecuteCount, maxStoreLen, out sendNumStoreIndex);
                                // Incremented here after delivery, so the slot shows the value as
                                // pending until OnValueChanged has returned.
                                ++numStoreForSent[sendNumStoreIndex];
                                //设置空，用于判断接收完成
                                forSendStore[index] = null;

                                //更新发送结果统计
                                uint currentCount = 0;
                                // Only updates an entry already registered by InitVmIOs, moving it
                                // to this value's execute count. Procedures that were never
                                // registered are not added here.
                                if (procedureSendExecuteCount.TryGetValue(item.Item1.ownerProID,out currentCount) && currentCount!= item.Item2.ExecuteCount)
                                {
                                    procedureSendExecuteCount[item.Item1.ownerProID] = item.Item2.ExecuteCount;
                                }
                            }
                            // Reset so the next swap starts from an empty send count.
                            dataNumForSendStore = 0;
                        }

                        // Polling interval. A value queued just after a swap waits up to about 3
                        // ms for the next delivery pass.
                        System.Threading.Thread.Sleep(3);
                    }
                }
                );
            // Background so the endless loop does not keep the process alive. Below-normal
            // priority keeps delivery behind other work.
            refreshParamthread.IsBackground = true;
            refreshParamthread.Priority = ThreadPriority.BelowNormal;
            // Started once in the static constructor, before any instance exists.
            refreshParamthread.Start();
        }

        /// <summary>
        /// 检查该proId和executeCount对应数据发送给UI的状态
        /// </summary>
        /// <param name="proID">模块在xml中的ID</param>
        /// <param name="executeCount">模块的计数</param>
        /// <returns></returns>
        public static bool GetDataSendFinishState(uint proID,uint executeCount)
        {
            int numStoreIndex = 0;

            // Uses the same slot mapping as the sender. Execute counts 1005 and 5 share slot 5, so
            // counts that are 1000 apart share their counters.
            Math.DivRem((int)executeCount, maxStoreLen, out numStoreIndex);

            //已经接收到的元素数
            uint value;
            // If the procedure was never registered, value stays 0, and only the counter
            // comparison decides.
            procedureSendExecuteCount.TryGetValue(proID, out value);

            // Finished when every queued value for the slot has been delivered, or when the
            // procedure has already delivered a later execute count. Example: 3 queued, 2 sent,
            // latest sent count 7. Asking for 7 is not finished, so the method returns true.
            // Asking for 6 gives 6 < 7, which is finished, so it returns false.
            bool isFinish = (numStoreForSent[numStoreIndex] == numStoreForReceived[numStoreIndex]) || executeCount < value;

            if (isFinish)
            {
                // Both counters are reset once finished, so a query that reports completion also
                // clears the slot for the next execute count mapped to it.
                numStoreForReceived[numStoreIndex] = 0;
                numStoreForSent[numStoreIndex] = 0;
            }

            //返回true表示没接收完
            return !isFinish;
        }

        /// <summary>
        /// 已经保存的值的总个数
        /// </summary>
        private int valueStoreSumNum = 0;

        /// <summary>
        /// 已保存的值中，数组的最大长度
        /// </summary>
        private int maxValueLenth = 0;

        /// <summary>
        /// True only for outlined shapes whose Type appears in StrokeThicknessConfigEnableTypes.
        /// The match is case-sensitive, so "LineAngle" must be spelled that way while the other
        /// entries are lower case.
        /// </summary>
        public bool StrokeThicknessConfigEnable
        {
            get
            {
                // Filled shapes never offer the stroke thickness setting.
                if (IsFill)
                {
                    return false;
                }
                return StrokeThicknessConfigEnableTypes.Contains(Type);
            }
        }

        /// <summary>
        /// 是否需要刷新value
        /// </summary>
        private bool OutputEnable = false;

        /// <summary>
        /// ④过滤器
        /// 视图控件ui交互
        /// 此属性作为 VM.Core.VmIOLai 类型的输出， 如果为空， 则 VM.Core.VmIOLai 对应的 IO 的状态为非输出
        /// </summary>
        public object value = new List<object>();
       
        /// <summary>
        /// 经过过滤器后的输出
        /// </summary>
        uint valueExecuteCount = 0;

        /// <summary>
        /// 该对象对应的features,第一个为键值
        /// </summary>
        private Dictionary<int, Feature> FeaturesDic = new Dictionary<int, Feature>();

        /// <summary>
        /// Maps a feature's own hash code to its slot in ValueStore. It is built together with
        /// FeaturesDic in InitVmIOs and emptied in DeinitVmIOs.
        /// </summary>
        private Dictionary<int,int> FeaturesStoreIndexDic = new Dictionary<int, int>();

        /// <summary>
        /// 当前缓存值对应的执行次数
        /// </summary>
        internal uint? ExecuteCount;

        /// <summary>
        /// 每个Object初始化的值
        /// </summary>
        private object[] ValueStore = null;

        /// <summary>
        /// 固定数据类的feature个数
        /// </summary>
        private int fixedNum = 0;

        /// <summary>
        /// 执行一次之后所属proID
        /// </summary>
        uint ownerProID = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Object()
        {
            // With a null feature, FeatureNotifyValueChanged returns at its first check.
            FeatureNotifyValueChanged(null, null,null);
            //测试
            NotifyValueChanged(0);
            // FillImageValue returns null here, because FeaturesDic is still empty.
            FillImageValue();
            // A null feature name makes GetValueByType return null at once.
            GetValueByType(null, 1, null);
            ImageData.GetPixelFormatByProtocol(1);
            GetShapeValue("circle", 0, null);
            // With no features loaded yet, the Content lookup falls back to
            // ObjectBase.GetDefaultValue for string.
            SetShapeProperty(0, new Apps.Data.ShapeDefine.DataRecord(), "datarecord", GetValueByType);
        }

        /// <summary>
        /// 获取对象的全名
        /// %{objectOwner}%.{objectName}
        /// </summary>
        public string FullName
        {
            get
            {
                // For an Owner "Module1" and NameA "Circle", this gives "%Module1%.Circle". A null
                // Owner leaves "%%.Circle".
                return "%" + this.Owner?.ToString() + "%." + this.NameA;
            }
        }

        string IVmFullPath.FullPath
        {
            get
            {
                // Unlike FullName, this expects an Owner that implements IVmFullPath. The owner's
                // path is joined with ".[Display]." and NameA.
                return (Owner as IVmFullPath).FullPath + ".[Display]." + this.NameA;
            }
        }

        #region 事件

        /// <summary>
        /// 注册输出过滤器
        /// </summary>
        public void SubscribeVmIOValueChangedEvent()
        {
            // Each feature in FeaturesB installs its own output filter. The object-level
            // SetOutputFilter below is a separate step.
            foreach (Feature feature in this.FeaturesB)
            {
                feature.SetOutputFilter();
            }
        }

        /// <summary>
        /// 取消注册输出过滤器
        /// </summary>
        public void UnSubscribeVmIOValueChangedEvent()
        {
            // Mirror of SubscribeVmIOValueChangedEvent, removing each feature's filter.
            foreach (Feature feature in FeaturesB)
            {
                feature.RemoveOutputFilter();
            }
        }

        /// <summary>
        /// Stores one feature's value for an execute count. Once every slot is filled, it builds
        /// and queues the display value. maxLenth is the largest array length reported in the round
        /// and becomes the shape count.
        /// </summary>
        internal void FeatureNotifyValueChanged(FeatureBase vmFeature, uint? executeCount, object value, int maxLenth = 0)
        {
            // The constructor passes null and stops here.
            if (vmFeature == null)
            {
                return;
            }
            // Nothing is stored while there are no value-changed listeners and the output filter
            // is off.
            if (IsValueChangedNull() && !OutputEnable)
            {
                return;
            }
            // A new execute count, or an emptied store, starts a fresh round. Non-fixed slots are
            // cleared, and the count restarts at the number of fixed slots, which InitVmIOs
            // already filled.
            if (ExecuteCount != executeCount || !ExecuteCount.HasValue || valueStoreSumNum == 0)
            {
                // A null incoming count is stored as is. Because of the HasValue test, every later
                // call with a null count starts a new round again.
                ExecuteCount = executeCount;
                int index = 0;
                //清除非固定值缓存
                foreach (Feature fea in this.Features)
                {
                    if (!fea.isFixedValue)
                    {
                        this.ValueStore[index] = null;
                    }
                    ++index;
                }
                // Example: 4 features with 1 fixed gives valueStoreSumNum 1. The three non-fixed
                // values then raise it to 4, which equals ValueStore.Length and triggers
                // NotifyValueChanged.
                valueStoreSumNum = fixedNum;
                maxValueLenth = 0;
            }
            //计算索引
            int currentIndex = FeaturesStoreIndexDic[vmFeature.GetHashCode()];
            //计数增加
            if (this.ValueStore[currentIndex] == null)
            {
                // Only an empty slot raises the count. A second value for the same feature in one
                // round replaces the first without counting twice.
                ++valueStoreSumNum;
            }
            //保存值
            this.ValueStore[currentIndex] = value;
            //记录最大长度
            this.maxValueLenth = Math.Max(maxValueLenth, maxLenth);

            //计数判断，达到要求后统一发送
            if (valueStoreSumNum == this.ValueStore.Length)
            {
                // Fires only when the count reaches the store length exactly. A round in which
                // some feature never reports is not sent.
                NotifyValueChanged(maxValueLenth);
            }
        }

        /// <summary>
        /// Besides installing the base filter, this raises SubscribeCount on each module feeding
        /// this object, except the owner. It then rebuilds the value store and enables output.
        /// </summary>
        public override void SetOutputFilter()
        {
            base.SetOutputFilter();
            // "Show Text" objects count every module behind any of their IOs. Other objects count
            // only the root module of the IO returned by GetMappingIO.
            if (this.NameA == "Show Text")
            {
                List<IVmModule> modules = GetMappingModules();
                if (modules != null)
                {
                    foreach (var module in modules)
                    {
                        if (module == this.Owner)
                        {
                            continue;
                        }
                        ++module.SubscribeCount;
                    }
                }
            }
            else
            {
                VmIO io = GetMappingIO() as VmIO;
                if (io?.Root is IVmModule module)
                {
                    if (module != this.Owner)
                    {
                        ++module.SubscribeCount;
                    }
                }
            }
            // InitVmIOs runs after subscribing, so ValueStore and the lookup tables exist before
            // values arrive. OutputEnable is set last.
            InitVmIOs();
            OutputEnable = true;
        }

        /// <summary>
        /// Reverses SetOutputFilter using the same choice of modules. Counts are not lowered below
        /// zero.
        /// </summary>
        public override void RemoveOutputFilter()
        {
            base.RemoveOutputFilter();
            if (this.NameA == "Show Text")
            {
                List<IVmModule> modules = GetMappingModules();
                if (modules != null)
                {
                    foreach (var module in modules)
                    {
                        if (module != this.Owner && module.SubscribeCount > 0)
                        {
                            --module.SubscribeCount;
                        }
                    }
                }
            }
            else
            {
                VmIO io = GetMappingIO() as VmIO;
                if (io?.Root is IVmModule module)
                {
                    if (module != this.Owner && module.SubscribeCount > 0)
                    {
                        --module.SubscribeCount;
                    }
                }
            }
            // With output off and no listeners, FeatureNotifyValueChanged stops storing values.
            OutputEnable = false;
        }

        /// <summary>
        /// Builds the value from the stored slots, records its execute count, and queues it for the
        /// background thread. The store counters are reset whether or not the value was queued.
        /// </summary>
        internal void NotifyValueChanged(int maxlenth)
        {
            // The value is rebuilt even without listeners, so GetValue and the cached path in
            // GetValueList see the latest round.
            value = FillValue(maxlenth);
            // A null ExecuteCount becomes 0, which GetValueList treats as having no cached value.
            this.valueExecuteCount = this.ExecuteCount??0;

            //无注册项则返回
            if (IsValueChangedNull())
            {
                return ;
            }

            // The event args carry the value, its type name, the execute count and the quality
            // flag. The background thread later raises OnValueChanged with them.
            Tuple<Object, RenderDataEventArgs> dataTuple = new Tuple<Object, RenderDataEventArgs>(this,
                                            new RenderDataEventArgs() { Value = value, ValueType = this.TypeA ,ExecuteCount = this.ExecuteCount??0,
                                                IsLowQuality = IsLowQuality});
            //发送数据个数未满，保存至发送集合，否则，数据扔掉。
            if (dataNumForReceiveStore < maxStoreLen)
            {
                // The capacity check is done before taking the lock. With maxStoreLen 1000, up to
                // 1000 entries fit between two swaps, and a value that finds the buffer full is
                // not counted in numStoreForReceived either.
                lock (refreshParamthread)
                {
                    forReceiveStore[dataNumForReceiveStore] = dataTuple;
                    ++dataNumForReceiveStore;
                    //发送数据获取计数
                    int receiveNumStoreIndex = 0;
                    // Counted in the same slot the thread uses for numStoreForSent, so
                    // GetDataSendFinishState sees this value as pending until it has been
                    // delivered.
                    Math.DivRem((int)(ExecuteCount ?? 0), maxStoreLen, out receiveNumStoreIndex);
                    ++numStoreForReceived[receiveNumStoreIndex];
                }
            }
            //清零内部缓存
            valueStoreSumNum = 0;
            maxValueLenth = 0;
        }

        /// <summary>
        /// Drops the last built value. Resetting valueExecuteCount to 0 forces GetValueList to
        /// rebuild on its next call.
        /// </summary>
        internal override void ClearTempValue()
        {
            value = new List<object>();
            valueExecuteCount = 0;
        }

        /// <summary>The value last built from the features (the shapes of the last run).</summary>
        public object GetValue()
        {
            // Returns the last built value without rebuilding it. After ClearTempValue, this is an
            // empty list.
            return value;
        }

        /// <summary>
        /// 清除缓存数据,暂时仅清除结果数据类型
        /// </summary>
        public void ClearValueStore()
        {
            // Fixed feature values set by InitVmIOs stay in ValueStore. Only non-fixed slots and
            // those features' own stores are cleared.
            ClearTempValue();
            valueStoreSumNum = 0;
            maxValueLenth = 0;
            if (ValueStore != null)
            {
                int index = 0;
                foreach (Feature fea in this.Features)
                {

                    //清除非固定值缓存
                    if (!fea.isFixedValue)
                    {
                        ValueStore[index] = null;
                        fea.ClearValueStore();
                    }
                    ++index;
                }
            }
        }

        /// <summary>
        /// 根据名称，获取输出值
        /// 将各个feature的值组合成string[]，并作为value属性的值
        /// </summary>
        /// <param name="maxLenth">结果中返回数据的最大长度</param>
        /// <param name="customConfig"></param>
        /// <returns></returns>
        public object FillValue(int maxLenth,Dictionary<string,string> customConfig = null)
        {
            // Image types go through FillImageValue and ignore maxLenth and customConfig. Every
            // other type becomes a list of shapes.
            switch (this.TypeA)
            {
                case "image":
                case "sampleimage":
                case "pixelinfoimage":
                    return FillImageValue();
                default:
                    return FillValueList(this.TypeA, maxLenth,customConfig);
            }
        }

        /// <summary>
        /// Builds an ImageData from the first element of the "Image" feature's stored array, plus
        /// the Height, Width and PixelFormat features. It returns null when no features are loaded,
        /// when the first element is neither a chunk value nor an ImageData, or when size or pixel
        /// data is missing.
        /// </summary>
        private object FillImageValue()
        {
            byte[] imageData = null;
            string memoryAddress = null;
            int height = 0;
            int width = 0;
            int pixelFormatNum = 0;
            // FeaturesDic is empty until InitVmIOs has run.
            if (this.FeaturesDic.Count == 0)
            {
                //返回空
                return null;
            }
            //查找图像类型
            Feature image = FeaturesDic[ImageStrCode];

            object firstValue = null;

            // Only the first array element is used. An empty or non-array slot leaves firstValue
            // null, which leads to the null return below.
            System.Array valueTest = this.ValueStore[this.FeaturesStoreIndexDic[image.GetHashCode()]] as System.Array;
            if (valueTest != null && valueTest.Length >0)
            {
                firstValue = valueTest.GetValue(0);
            }

            // A chunk value supplies the pixels either as a memory address or as a byte array. An
            // ImageData that arrives already built is returned unchanged, skipping the size
            // lookups.
            if (firstValue is QualavexSdkDefine.QUALAVEX_MODULE_CHUNK_VALUE_EX_Data chunkValue)
            {
                if (chunkValue.IsMemory)
                {
                    memoryAddress = chunkValue.GetRealMemoryAddress();
                }
                else
                {
                    imageData = chunkValue.GetData();
                }
            }
            else
            {
                if (firstValue is ImageData data)
                {
                    return data;
                }
                else
                {
                    return null;
                }
            }
            //查找图像的高度
            height = (int)this.GetValueByType("Height", 0, typeof(int));
            //查找图像的宽度
            width = (int)this.GetValueByType("Width", 0, typeof(int));
            //查找图像的PixelFormat
            pixelFormatNum = (int)this.GetValueByType("PixelFormat", 0, typeof(int));
            //返回构造的ImageData类型
            if (height == 0 || width == 0 || (imageData == null && memoryAddress == null))
            {
                // Zero width or zero height counts as no image.
                return null;
            }
            ImageData imageValue = new ImageData();
            // Any exception while reading the extra pixel information is caught and dropped. The
            // image itself is still filled in and returned below.
            try
            {
                //查找扩展信息
                //是否需要转换色彩
                imageValue.NeedConvertColor = (int)this.GetValueByType("NeedConvertColor", 0, typeof(int)) == 1 ? true : false;
                //查找扩展信息的Label
                imageValue.PixelInfoLabel = (string)this.GetValueByType("PixelInfoLabel", 0, typeof(string));
                //查找扩展信息
                FeaturesDic.TryGetValue(PixelInfoValueStrCode, out image);
                // The image variable is reused for the optional PixelInfoValue feature.
                // TryGetValue sets it to null when that feature is absent.
                if (image != null)
                {
                    int valueIndex = FeaturesStoreIndexDic[image.GetHashCode()];
                    // One entry is added per element of the PixelInfoValue array. The key is read
                    // from PixelInfoValue and the paired value from PixelInfo, both at the same
                    // index.
                    int pixelInfoValueLength = (ValueStore[valueIndex] as System.Array)?.Length ?? 0;
                    for (int index = 0; index < pixelInfoValueLength; ++index)
                    {
                        imageValue.PixelExtraInfo.Add((string)this.GetValueByType("PixelInfoValue", index, typeof(string)), 
                            (string)this.GetValueByType("PixelInfo", index, typeof(string)));
                    }
                }
            }
            catch 
            {

            }
            imageValue.ImageBuffer = imageData;
            imageValue.MemoryAddress = memoryAddress;
            imageValue.Width = width;
            imageValue.Height = height;
            // The protocol number is translated by ImageData.GetPixelFormatByProtocol. A missing
            // PixelFormat feature gives the default int from ObjectBase.GetDefaultValue.
            imageValue.PixelFormat = ImageData.GetPixelFormatByProtocol((uint)pixelFormatNum);
            return imageValue;
        }

        /// <summary>
        /// 当功能开始执行时初始化模型值
        /// </summary>
        public void InitVmIOs()
        {
            //先把上一次执行时的数据清除
            DeinitVmIOs();

            //初始化二级功能中的VMIO控件
            this.Features.ToList().ForEach((FeatureBase p) => p.InitVmIOs());
            //初始化本功能的VMValue
            //Reset Datas
            FeaturesDic.Clear();
            // ValueStore gets one slot per feature, in Features order. The index maps below use
            // the same order.
            ValueStore = new object[Features.Count];
            ClearTempValue();
            fixedNum = 0;

            int index = 0;
            fixedNum = 0;
            foreach (Feature vmFeature in this.Features)
            {
                // Keys are hashes of the feature names, so two features with equal names make
                // Dictionary.Add throw.
                FeaturesDic.Add(vmFeature.Name.GetHashCode(), vmFeature);
                // The slot index is the map's current count, which equals index because
                // DeinitVmIOs emptied the map at the start.
                FeaturesStoreIndexDic.Add(vmFeature.GetHashCode(), FeaturesStoreIndexDic.Count);
                if (vmFeature.isFixedValue)
                {
                    // A fixed feature holds its configured ValueA as a one-element string array,
                    // so GetValueByType reads it like any other stored array.
                    ValueStore[index] = new string[] { vmFeature.ValueA };
                    ++fixedNum;
                }
                ++index;
            }

            //加入对应模块参数的对应索引
            if (this.Owner is VmModule module)
            {
                // Uses the owner itself when it is a procedure, otherwise the owner's root
                // procedure.
                VmProcedure procedure = module is VmProcedure ? module as VmProcedure : module.Root as VmProcedure;
                if (procedure != null)
                {
                    ownerProID = procedure.ID;
                    if (!procedureSendExecuteCount.ContainsKey(procedure.ID))
                    {
                        procedureSendExecuteCount.TryAdd(procedure.ID, 0);
                    }
                    // Seeds the procedure's latest count with its current ExecuteCount, so
                    // GetDataSendFinishState treats any lower execute count as finished.
                    procedureSendExecuteCount[procedure.ID] = procedure.ExecuteCount;
                }
            }

            // Raised with null after the reset and before any new value is queued.
            OnValueChanged(null);
        }

        /// <summary>
        /// 当功能执行结束时清除model中的数据
        /// </summary>
        private void DeinitVmIOs()
        {
            // Both lookup tables are emptied, so InitVmIOs can rebuild them with Add without
            // hitting duplicate keys.
            FeaturesDic.Clear();
            FeaturesStoreIndexDic.Clear();
        }

        /// <summary>
        /// 填充value</para>
        /// 常规类型的value，用string储存各个Feature的值
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="maxLenth">用于存储输入元素数组的最大长度</param>
        /// <returns></returns>
        private object FillValueList(string typeName,int maxLenth, Dictionary<string,string> customConfig = null,
            bool isGetValueFromCallBack = true)
        {
            // A null type name yields an empty list. "text" objects take their shape count from
            // the Content feature instead of maxLenth: from its stored array when reading from the
            // store, or from the feature itself otherwise.
            if (typeName == null)
            {
                return new List<object>();
            }
            //计算长度
            if (typeName == "text" && this.ValueStore!= null)
            {
                //get the feature value number from features
                if (isGetValueFromCallBack)
                {
                    //根据索引计算
                    int index =  this.Features.IndexOf(this.Features.FirstOrDefault(p => p.Name == "Content"));
                    // IndexOf gives -1 when there is no Content feature, which leaves maxLenth
                    // unchanged.
                    if (index >= 0 && index<this.ValueStore.Length)
                    {
                        // A Content slot that is not an array gives a count of 0, so no text
                        // shapes are built.
                        maxLenth = (this.ValueStore.GetValue(index) as System.Array)?.Length ?? 0;
                    }
                }
                else
                {
                   //根据feature计算
                   var feature= this.Features.FirstOrDefault(p => p.Name == "Content");
                   // This path counts through the feature itself, matching GetValueByTypeDir,
                   // which also bypasses ValueStore.
                   maxLenth = feature.GetValueCount();
                }
            }
            // Example: maxLenth 3 builds shapes for indices 0, 1 and 2, each reading element i of
            // every feature. A maxLenth of 0 yields an empty list.
            List<object> shapeList = new List<object>(maxLenth);
            for (int i = 0; i < maxLenth; i++)
            {
                shapeList.Add(GetShapeValue(typeName, i, customConfig,isGetValueFromCallBack));
            }
            //text特别处理，给变量指定索引
            if (this.Name == "Unfixtured Point" && shapeList.Count > 1)
            {
                // Numbers the shapes 1, 2, 3 and so on through IIndex. A single shape keeps
                // whatever index it already had.
                for (int index = 0; index < shapeList.Count; ++index)
                {
                    if (shapeList[index] is IIndex index1)
                    {
                        //递增1开始
                        index1.Index = index + 1;
                    }
                }
            }

            return shapeList;
        }

        /// <summary>
        /// 重载父类获取Object类不同形状图像的方法
        /// 父类中目标非空时，先遍历获取所有部分，然后再获取各部分
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="excuteCount"></param>
        /// <param name="customConfig"></param>
        /// <returns></returns>
        protected override object GetValueList(string typeName, uint excuteCount, Dictionary<string, string> customConfig = null)
        {
            // Serves the cached value when the owner is not empty and the cache belongs to the
            // latest execute count. Otherwise it rebuilds the list by reading the features
            // directly.
            if (typeName == null || this.Owner == null)
            {
                return new List<object>();
            }
            bool bNeedBreak = (Owner as VmModule).IsEmpty;
            
            VmProcedure vmProcedure = Owner as VmProcedure;
            vmProcedure = vmProcedure == null ? (Owner as IVmModule).Root as VmProcedure : vmProcedure;
            // Takes the newer of the module's and its procedure's execute counts. Example: module
            // 12 and procedure 15 give 15, so a cache stamped 12 is rebuilt.
            uint executeCount = vmProcedure == null ? (Owner as IVmModule).ExecuteCount : (Owner as IVmModule).ExecuteCount > vmProcedure.ExecuteCount ? (Owner as IVmModule).ExecuteCount : vmProcedure.ExecuteCount;
            // A valueExecuteCount of 0 means there is no cache, as set by ClearTempValue or by a
            // null ExecuteCount in NotifyValueChanged.
            if (!bNeedBreak && valueExecuteCount != 0 && executeCount == valueExecuteCount)
            {
                return this.value;
            }

            //take the node not fixed to get count, avoid null value
            string firstDataName = this.FeaturesB?.FirstOrDefault(p => !p.isFixedValue)?.Name;

            // The shape count is taken from the first non-fixed feature in FeaturesB. When every
            // feature is fixed, the name passed on is null.
            int maxLenth = this.GetValueCount(firstDataName);

            // Passing false selects GetValueByTypeDir, so values come from the features themselves
            // rather than from ValueStore.
            return FillValueList(typeName,maxLenth,customConfig,false);
        }

        /// <summary>
        /// 根据不同的形状构造不同图形的Value
        /// </summary>
        /// <param name="shapeType"></param>
        /// <param name="index"></param>
        /// <param name="customConfig"></param>
        /// <returns></returns>
        private object GetShapeValue(string shapeType, int index,Dictionary<string,string> customConfig = null,bool isGetValueFromCallBack = true)
        {
            // Creates the shape for the type, then fills the shared and the type-specific
            // properties with the same index. A null shape from GetShape is returned as null,
            // since both setters return at once.
            Apps.Data.ShapeDefine.Shape shape = ObjectBase.GetShape(shapeType);
            Func<string, int, Type, object> getValueByType = null;
            // The store-based getter serves the queued-value path. The direct getter serves
            // GetValueList.
            if (isGetValueFromCallBack)
            {
                getValueByType = GetValueByType;
            }
            else
            {
                getValueByType = GetValueByTypeDir;
            }

            SetBaseProperty(index, shape, getValueByType, customConfig);
            SetShapeProperty(index, shape, shapeType, getValueByType);
            return shape;
        }

        /// <summary>
        /// 设置和具体图像相关的属性
        /// </summary>
        /// <param name="index"></param>
        /// <param name="shape"></param>
        /// <param name="getValueByType"></param>
        private void SetShapeProperty(int index,Apps.Data.ShapeDefine.Shape shape,string shapeType, Func<string,int,Type,object> getValueByType)
        {
            if (shape == null)
            {
                return;
            }
            // Lower-cased, so "LineAngle" and "lineangle" both reach the lineangle case.
            shapeType = shapeType.ToLower();
            switch (shapeType)
            {
                case "circle":
                    {
                        Circle circle = shape as Circle;
                        // Each case casts with as, so the shape from GetShape must be the class
                        // matching its case for these assignments to work.
                        circle.MajorRadius = (float)getValueByType("MajorRadius", index, typeof(float));
                        circle.MinorRadius = (float)getValueByType("MinorRadius", index, typeof(float));
                        return;
                    }
                case "annularsector":
                    {
                        AnnularSector circle = shape as AnnularSector;
                        circle.OuterRadius = (float)getValueByType("OuterRadius", index, typeof(float));
                        circle.InnerRadius = (float)getValueByType("InnerRadius", index, typeof(float));
                        circle.StartAngle = (float)getValueByType("StartAngle", index, typeof(float));
                        circle.AngleRange = (float)getValueByType("AngleRange", index, typeof(float));
                        return;
                    }
                case "text":
                    {
                        Apps.Data.ShapeDefine.Text circle = shape as Apps.Data.ShapeDefine.Text;
                        circle.Content = (string)getValueByType("Content", index, typeof(string));
                        circle.PositionX = (float)getValueByType("PositionX", index,typeof(float));
                        circle.PositionY = (float)getValueByType("PositionY", index,typeof(float));
                        circle.FontSize = (int)getValueByType("FontSize", index,typeof(int));
                        circle.Width = (float)getValueByType("Width", index,typeof(float));
                        circle.Height = (float)getValueByType("Height", index, typeof(float));
                        return;
                    }
                case "datarecord":
                    {
                        DataRecord textDR = shape as DataRecord;
                        textDR.Content = (string)getValueByType("Content", index, typeof(string));
                        return;
                    }
                case "datalist":
                    {
                        DataList dataList = shape as DataList;
                        dataList.Colume = (object[])getValueByType("Colume", index, typeof(object[]));
                        return;
                    }
                case "rect":
                    {
                        Apps.Data.ShapeDefine.Rect rect = shape as Apps.Data.ShapeDefine.Rect;
                        rect.Width = (float)getValueByType("Width", index, typeof(float));
                        rect.Height = (float)getValueByType("Height", index, typeof(float));
                        rect.Angle = (float)getValueByType("Angle", index, typeof(float));
                        rect.SkewAngleX = (float)getValueByType("SkewAngleX", index, typeof(float));
                        return;
                    }
                case "simplerect":
                    {
                        SimpleRect rect = shape as SimpleRect;
                        rect.Width = (float)getValueByType("Width", index, typeof(float));
                        rect.Height = (float)getValueByType("Height", index, typeof(float));
                        rect.Angle = (float)getValueByType("Angle", index, typeof(float));
                        return;
                    }
                case "line":
                    {
                        Apps.Data.ShapeDefine.Line line = shape as Apps.Data.ShapeDefine.Line;
                        line.StartLineX = (float)getValueByType("StartLineX", index, typeof(float));
                        line.StartLineY = (float)getValueByType("StartLineY", index, typeof(float));
                        line.EndLineX = (float)getValueByType("EndLineX", index, typeof(float));
                        line.EndLineY = (float)getValueByType("EndLineY", index, typeof(float));
                        line.IsThroughLine = (bool)getValueByType("IsThroughLine", index, typeof(bool));
                        return;
                    }
                // Point, micropoint, pointset, path and polyline rely only on the properties set
                // by SetBaseProperty.
                case "point":
                    {
                        Apps.Data.ShapeDefine.Point point = shape as Apps.Data.ShapeDefine.Point;
                        return;
                    }
                case "outlinepoint":
                    {
                        Outlinepoint point = shape as Outlinepoint;
                        point.OutLineInfo = (QualavexSdkDefine.QUALAVEX_MODULE_CHUNK_VALUE_EX_Data)getValueByType("OutLineInfo", index,typeof(QualavexSdkDefine.QUALAVEX_MODULE_CHUNK_VALUE_EX_Data));
                        return;
                    }
                case "coordinate":
                    {
                        Apps.Data.ShapeDefine.Coordinate point = shape as Apps.Data.ShapeDefine.Coordinate;
                        point.CoorDXVecX = (float)getValueByType("CoorDXVecX", index, typeof(float));
                        point.CoorDXVecY = (float)getValueByType("CoorDXVecY", index, typeof(float));
                        point.CoorDYVecX = (float)getValueByType("CoorDYVecX", index, typeof(float));
                        point.CoorDYVecY = (float)getValueByType("CoorDYVecY", index, typeof(float));
                        return;
                    }
                case "micropoint":
                    {
                        Apps.Data.ShapeDefine.Micropoint point = shape as Apps.Data.ShapeDefine.Micropoint;
                        return;
                    }
                case "pointset":
                    {
                        PointSet point = shape as PointSet;
                        return;
                    }
                case "polygon":
                    {
                        Polygon polygon = shape as Polygon;
                        // The points of all polygons are stored in two flat arrays. PointNum at
                        // each index says how many of those points belong to that polygon.
                        polygon.PointNum = (int)getValueByType("PointNum", index, typeof(int));
                        polygon.PointXArray = (System.Array)getValueByType("PointXArray", index, typeof(System.Array));
                        polygon.PointYArray = (System.Array)getValueByType("PointYArray", index, typeof(System.Array));

                        int iNeedAdd = 0;
                        // The offset of this polygon's first point is the sum of PointNum over all
                        // earlier polygons. Example: with PointNum 3 then 4, index 1 starts at
                        // offset 3 and reads array elements 3 to 6.
                        for (int i = 0; i < index; i++)
                        {
                            iNeedAdd += (int)getValueByType("PointNum", i, typeof(int));
                        }

                        // A polygon with two points or fewer gets no PolygonPoints.
                        if (polygon.PointNum > 2 && polygon.PointXArray != null && polygon.PointYArray != null)
                        {
                            for (int j = 0; j < polygon.PointNum; j++)
                            {
                                // Positions past the end of either array are skipped without
                                // adding a point.
                                if (iNeedAdd >= polygon.PointXArray.Length || iNeedAdd >= polygon.PointYArray.Length)
                                {
                                    continue;
                                }
                                else
                                {
                                    // Elements are parsed from their string form, so any numeric
                                    // element type is accepted. double.Parse uses the current
                                    // culture.
                                    var x = double.Parse(polygon.PointXArray.GetValue(iNeedAdd).ToString());
                                    var y = double.Parse(polygon.PointYArray.GetValue(iNeedAdd).ToString());
                                    polygon.PolygonPoints.Add(new System.Windows.Point(x, y));
                                    iNeedAdd++;
                                }
                            }
                        }
                        return;
                    }
                case "polyline":
                    {
                        return;
                    }
                case "datachart":
                    {
                        Datachart datachart = shape as Datachart;
                        datachart.VerticalAxis = (float)getValueByType("VerticalAxis", index, typeof(float));
                        return;
                    }
                case "hsilist":
                    {
                        HsiList hsi = shape as HsiList;
                        hsi.ModelHData = (float)getValueByType("ModelHData", index, typeof(float));
                        hsi.ModelSData = (float)getValueByType("ModelSData", index, typeof(float));
                        hsi.ModelIData = (float)getValueByType("ModelIData", index, typeof(float));
                        hsi.SampleHData = (float)getValueByType("SampleHData", index, typeof(float));
                        hsi.SampleSData = (float)getValueByType("SampleSData", index, typeof(float));
                        hsi.SampleIData = (float)getValueByType("SampleIData", index, typeof(float));
                        return;
                    }
                case "path":
                    {
                        Apps.Data.ShapeDefine.Path path = shape as Apps.Data.ShapeDefine.Path;
                        return;
                    }
                case "arc":
                    {
                        Apps.Data.ShapeDefine.Arc arc = shape as Apps.Data.ShapeDefine.Arc;
                        arc.MajorRadius = (float)getValueByType("MajorRadius", index, typeof(float));
                        arc.MinorRadius = (float)getValueByType("MinorRadius", index, typeof(float));
                        arc.Angle = (float)getValueByType("Angle", index, typeof(float));
                        arc.StartAngle = (float)getValueByType("StartAngle", index, typeof(float));
                        arc.EndAngle = (float)getValueByType("EndAngle", index, typeof(float));
                        return;
                    }
                case "imagetitle":
                    {
                        Apps.Data.ShapeDefine.ImageTitle imageTitle = shape as Apps.Data.ShapeDefine.ImageTitle;
                        imageTitle.Content = (string)getValueByType("Content", index, typeof(string));
                        return;
                    }
                case "lineangle":
                    {
                        Apps.Data.ShapeDefine.LineAngle angle = shape as Apps.Data.ShapeDefine.LineAngle;
                        angle.StartLine1X = (float)getValueByType("StartLine1X", index, typeof(float));
                        angle.StartLine1Y = (float)getValueByType("StartLine1Y", index, typeof(float));
                        angle.EndLine1X = (float)getValueByType("EndLine1X", index, typeof(float));
                        angle.EndLine1Y = (float)getValueByType("EndLine1Y", index, typeof(float));
                        angle.IntersectionX = (float)getValueByType("IntersectionX", index, typeof(float));
                        angle.IntersectionY = (float)getValueByType("IntersectionY", index, typeof(float));
                        angle.StartLine2X = (float)getValueByType("StartLine2X", index, typeof(float));
                        angle.StartLine2Y = (float)getValueByType("StartLine2Y", index, typeof(float));
                        angle.EndLine2X = (float)getValueByType("EndLine2X", index, typeof(float));
                        angle.EndLine2Y = (float)getValueByType("EndLine2Y", index, typeof(float));
                        angle.Angle = (float)getValueByType("Angle", index, typeof(float));
                        return;
                    }
                case "ellipse":
                    {
                        Apps.Data.ShapeDefine.Ellipse ellipse = shape as Apps.Data.ShapeDefine.Ellipse;
                        ellipse.MajorRadius = (float)getValueByType("MajorRadius", index, typeof(float));
                        ellipse.MinorRadius = (float)getValueByType("MinorRadius", index, typeof(float));
                        ellipse.Angle = (float)getValueByType("Angle", index, typeof(float));
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// 设置基本属性
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="getValueByType"></param>
        private void SetBaseProperty(int index, Apps.Data.ShapeDefine.Shape shape, Func<string, int, Type, object> getValueByType,
                Dictionary<string, string> customConfig = null)
        {
            if (shape == null)
            {
                return;
            }
            // Fills the properties common to all shapes. Opacity and StrokeThickness come from
            // this object; the rest are read per index through the given getter.
            shape.Tips = (string)getValueByType("Tips", index, typeof(string));
            shape.CenterX = (float)getValueByType("CenterX", index, typeof(float));
            shape.CenterY = (float)getValueByType("CenterY", index, typeof(float));
            // The raw value is passed through GetStringFromStruct rather than cast to string.
            shape.HighLightIndex = GetStringFromStruct(getValueByType("HighLightIndex", index, typeof(string)));
            shape.Opacity = this.opacityA;
            shape.FillColor = (string)getValueByType("FillColor", index, typeof(string));
            shape.StrokeThickness = this.StrokeThickness;


            // Outline points carry both colours and keep okcolor as Color. Other shapes pick a
            // single colour from Status.
            if (shape is Outlinepoint)
            {
                shape.Color = this.okcolor;
                (shape as Outlinepoint).NgColorA = ngcolor;
            }
            else
            {
                // Status 0 selects ngcolor, and any other value selects okcolor. A missing Status
                // feature falls back to the default int.
                shape.Color = (int)getValueByType("Status", index, typeof(int)) == 0 ? this.ngcolor : this.okcolor;
                // Filled shapes overwrite the FillColor read above with the status colour.
                if (this.IsFill)
                {
                    shape.FillColor = shape.Color;
                }
            }
        }

        /// <summary>
        /// 传入属性名称，返回属性值
        /// </summary>
        /// <param name="customConfig"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private object GetCustomPropertyValueByName(Dictionary<string, string> customConfig, string propertyName)
        {
            // Looks up a public property of this object by name. A matching customConfig entry is
            // converted from its invariant string form; otherwise the property's current value is
            // returned. Example: an entry "X" with text "2" for an int property X returns 2.
            System.Reflection.PropertyInfo propertyInfo = this.GetType().GetProperties().FirstOrDefault((System.Reflection.PropertyInfo p) => p.Name == propertyName);
            if (propertyInfo != null)
            {
                if (customConfig != null && customConfig.Keys.Contains(propertyName))
                {
                    TypeConverter valueType = TypeDescriptor.GetConverter(propertyInfo.PropertyType);
                    if (valueType != null && valueType.CanConvertFrom(typeof(string)))
                    {
                        return valueType.ConvertFromInvariantString(customConfig[propertyName]);
                    }
                }

                // Also reached when a config entry exists but the property type cannot convert
                // from string.
                return propertyInfo.GetValue(this);
            }
            else
            {
                // An unknown property name throws instead of returning null.
                throw new ArgumentException("GetCustomPropertyValueByName");
            }
        }

        /// <summary>
        /// 获取Feature类型的值
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private object GetValueByTypeDir(string featureName, int index,Type type)
        {
            // Reads the value straight from the feature rather than ValueStore, converting it to
            // the requested type when it differs. A null name gives null; a missing feature, a
            // null value or a failed read gives the type's default.
            if (featureName == null)
            {
                return null;
            }
            try
            {
                if (FeaturesDic.TryGetValue(featureName.GetHashCode(), out Feature feature))
                {
                    object retValue = feature.GetValue(uint.MaxValue, index, null);
                    if (retValue != null)
                    {
                        //不是同一类型，需要强制转换
                        if (retValue.GetType() != type)
                        {
                            // Array features are returned unconverted, whatever type was
                            // requested.
                            if (feature.Type == "Array")
                            {
                                //返回数组类型的
                                return retValue;
                            }
                            return ObjectBase.ConvertValue(retValue,type);
                        }
                        return retValue;
                    }
                    //如果获得的值为空，则获取此类型的默认值
                }
                return ObjectBase.GetDefaultValue(type);
            }
            catch (Exception ex)
            {
                //捕获异常，返回默认值
                LogHelper.Error("异常信息：" + ex.Message);
                // The exception is logged with its message and stack trace, then the type's
                // default value is returned.
                LogHelper.Error("堆栈信息：" + ex.StackTrace);
                return ObjectBase.GetDefaultValue(type);
            }
        }

        /// <summary>
        /// 获取Feature类型的值
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private object GetValueByType(string featureName, int index,Type type)
        {
            // Reads the named feature's slot in ValueStore. Array features return the whole stored
            // array; other features return one element, converted to the requested type.
            if (featureName == null)
            {
                return null;
            }
            try
            {
                if (FeaturesDic.TryGetValue(featureName.GetHashCode(), out Feature feature))
                {
                        //根据索引获取值
                        int valueIndex = FeaturesStoreIndexDic[feature.GetHashCode()];
                        //array类型，array返回即可，不用考虑index
                        //保存的值类型转换
                        Array retValue = ValueStore[valueIndex] as System.Array;
                        if (feature.Type == "Array")
                        {
                            //返回数组类型的
                            return retValue;
                        }
                        else
                        {
                            // An index past the end falls back to element 0. Example: a stored
                            // array of length 1 read at index 2 returns element 0, so one value is
                            // shared by all shapes.
                            int valueLength = retValue?.Length ?? 0;
                            //立体相机，越界的时候，就取第一个值
                            index = index < valueLength ? index : 0;
                            //取值
                            object values = retValue?.GetValue(index);
                            // A null element, an empty or missing array, or a missing feature all
                            // fall through to the default value below.
                            if (values!= null)
                            {
                                QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX valueEx = default;
                                // String value structs are unwrapped to their strValue before the
                                // type check.
                                if (values is QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX)
                                {
                                    valueEx = (QualavexSdkDefine.QUALAVEX_MODULE_STRING_VALUE_EX)values;
                                    //兼容device：00d8F1AA
                                    values = valueEx.strValue;
                                }
                                //不是同一类型，需要强制转换
                                if (values.GetType() != type)
                                {
                                    // Conversion is done by ObjectBase.ConvertValue. An exception
                                    // there lands in the catch below and yields the default.
                                    return ObjectBase.ConvertValue(values, type);
                                }
                                return values;
                            }
                        }
                }
                return ObjectBase.GetDefaultValue(type);
            }
            catch (Exception ex)
            {
                //捕获异常，返回默认值
                LogHelper.Error("异常信息：" + ex.Message);
                LogHelper.Error("堆栈信息：" + ex.StackTrace);
                return ObjectBase.GetDefaultValue(type);
            }
        }

        /// <summary>
        /// 获取 recordcollection 中的 content 内容
        /// </summary>
        public object GetRecordContent(QualavexSdkDefine.QUALAVEX_MODULE_RESULT_INFO_LIST_EX_Data result)
        {
            // With status 1 or 5, the result's parameters are matched to the Content feature's
            // MappingArray and formatted by that feature. Any other status returns a localized
            // status and error text.
            if (result.nStatus == 1 || result.nStatus == 5)
            {
                //调用对应的控件中的转换算法
                Feature o = FeaturesB.FirstOrDefault((FeatureBase p) => p.NameA == "Content") as Feature;
                if (o != null && o.MappingArray != null)
                {
                    int arrayLenth = o.MappingArray.Length;
                    object[] mappingStrings = new object[arrayLenth];
                    for (int i = 0; i < arrayLenth; ++i)
                    {
                        QualavexSdkDefine.QUALAVEX_MODULE_RESULT_INFO_EX_Data p = result.pInfo.FirstOrDefault(param => param.strParamName == o.MappingArray[i]);
                        // Only parameters whose name equals the mapping entry are read. Unmatched
                        // slots stay null.
                        if (p.strParamName == (o.MappingArray[i]))
                        {
                            mappingStrings[i] = (ModuleManager.GetValueFromServer(p));
                        }
                    }
                    // When no parameter matched, nothing is formatted, and the method ends with a
                    // one-element array holding an empty string.
                    if (mappingStrings.Count(p => p != null) > 0)
                    {
                        return o.GetValue(mappingStrings, 0, false, null);
                    }
                }
            }
            else
            {
                // The status part is always written as 0. The error code is shown in hexadecimal,
                // followed by its text from ErrorCodeInfo.
                string tipsContent = string.Format("{0}:0 ", AppLocalizationService.GetLang("Status"))//状态
                    + string.Format("{0}:{1:X000} ", AppLocalizationService.GetLang("ErrorCode"), result.nErrorCode)//错误码
                    + string.Format("{0}:{1}", AppLocalizationService.GetLang("ErrorInfo"), ErrorCode.ErrorCodeInfo.GetErrorInfo((int)result.nErrorCode));//错误信息
                return tipsContent;
            }
            return new string[1] { "" };
        }

        /// <summary>
        /// 返回该Object直接映射的IO
        /// </summary>
        /// <returns></returns>
        public List<VM.Core.VmIO> GetAllTopMappingIO()
        {
            //如果是某些枚举类型的属性输出，那么这些IO需要“合并”
            List<VM.Core.VmIO> allIO = new List<VM.Core.VmIO>();
            //展开原IO
            foreach (FeatureBase vmfeature in FeaturesB)
            {
                allIO.AddRange(vmfeature.vmIOs);
            }
            // Duplicates from features that share IOs are removed before walking up the parents.
            allIO = allIO.Distinct().ToList();
            // Each pass replaces at most one IO by its parent and then restarts the scan. The loop
            // ends once no IO's parent is in the list. Example: {A, A.x} becomes {A, A}, and after
            // Distinct, {A}.
            bool isReplaced = true;
            while (isReplaced)
            {
                isReplaced = false;
                for (int index = 0; index < allIO.Count; index++)
                {
                    if (allIO.Any(p => allIO[index].Parent == p))
                    {
                        allIO[index] = allIO[index].Parent as VM.Core.VmIO;
                        isReplaced = true;
                        break;
                    }
                }
            }
            allIO = allIO.Distinct().ToList();
            // Second stage: when every child of a parent is in the list, those children are
            // replaced by the parent. This repeats until a round changes nothing. Example: a
            // parent P with children a and b turns {a, b} into {P}.
            while (true)
            {
                bool isDone = false;
                allIO = allIO.Distinct().ToList();
                var oneParentList = allIO.GroupBy(p => p.Parent);
                oneParentList.ToList().ForEach((p) =>
                {

                    if ((p.Key as VM.Core.VmIO) is VM.Core.VmIO io)
                    {
                        // The group size is compared with Children.Count, so the parent is used
                        // only when none of its children is missing.
                        if (io.Children.Count == p.Count())
                        {
                            foreach (var io1 in p)
                            {
                                allIO[allIO.IndexOf(io1)] = io;
                                isDone = true;
                            }
                        }
                    }
                });
                if (!isDone)
                {
                    break;
                }
            }
            allIO = allIO.Distinct().ToList();
            return allIO;
        }

        /// <summary>
        /// 获得直接映射的IO
        /// </summary>
        /// <returns></returns>
        public IVmIO GetDirectMappingIO()
        {
            // Only features mapped to exactly one source are considered. Each mapped IO is walked
            // up to the nearest IMAGE or PIXELIMAGE ancestor for image types, or to the top of its
            // tree for other types.
            List<IVmIO> allIO = new List<IVmIO>();
            //展开原IO
            foreach (var p in FeaturesB)
            {
                if (p.MappingArray == null)
                {
                    continue;
                }
                if (p.MappingArray.Length == 1)
                {
                    VM.Core.VmIO io = p.GetOutputFilter(this.Owner,p.MappingArray[0]);

                    string typeName = null;
                    switch (Type)
                    {
                        case "pixelinfoimage":
                            typeName = "PIXELIMAGE";
                            break;
                        case "image":
                            typeName = "IMAGE";
                            break;
                        default:
                            break;
                    }
                    if (io != null  && GetParentIOByType(io, typeName) is IVmIO tempIO && !allIO.Contains(tempIO))
                    {
                        allIO.Add(tempIO);
                    }
                }
            }
            // Returns null when no feature yields an IO. Otherwise GetTopItem picks one of them.
            return allIO.Count > 0 ? GetTopItem(allIO) : null;
        }

        private IVmIO GetParentIOByType(IVmIO io, string type = null)
        {
            // Climbs the Parent chain from io. With a type, it stops at the first ancestor of that
            // TypeName; without one, or when none matches, it returns the topmost IVmIO. The
            // starting io itself is never checked against the type.
            if (io == null)
            {
                return null;
            }
            while (io.Parent is IVmIO)
            {
                io = io.Parent as IVmIO;
                if (type != null && io.TypeName == type)
                {
                    break;
                }
            }
            return io;
        }

        private IVmIO GetTopItem(List<IVmIO> ios)
        {
            // Makes one pass from the first item: whenever the current item's parent is the item
            // at i, that parent becomes current. Example: [child, parent, grandparent] yields
            // grandparent, while [child, grandparent, parent] yields parent, because the
            // grandparent was passed before.
            IVmIO now = ios[0];
            if (ios.Count > 1)
            {
                for (int i = 1; i < ios.Count; ++i)
                {
                    if (now.Parent == ios[i])
                    {
                        now = ios[i];
                    }
                }
            }
            return now;
        }

        /// <summary>
        ///获取直接映射的IO，即目标IO
        /// </summary>
        /// <returns></returns>
        public IVmIO GetMappingIO()
        {
            // For single-mapped features, takes the immediate parent of the mapped IO. An input IO
            // is first redirected to its related IO, unless its root is a module set.
            List<IVmIO> ios = new List<IVmIO>();
            foreach (var p in FeaturesB)
            {
                if (p.MappingArray == null)
                {
                    continue;
                }
                if (p.MappingArray.Length == 1)
                {
                    VM.Core.VmIO io = p.GetOutputFilter(this.Owner,p.MappingArray[0]);
                    if (io?.IsOutput == false && io?.RelateIO != null  && !(io.Root is IVmModuleSet))
                    {
                        io = io.RelateIO;
                    }
                    if (io!= null  && io.Parent is IVmIO tempIO && !ios.Contains(tempIO))
                    {
                        ios.Add(tempIO);
                    }
                }
            }
            // Parents already in the list are skipped above, and GetTopItem reduces the rest to
            // one.
            return ios.Count > 0 ? GetTopItem(ios) : null;
        }

        /// <summary>
        /// 获取依赖的依赖
        /// </summary>
        /// <returns></returns>
        private List<IVmModule> GetMappingModules()
        {
            // Collects the distinct root modules of all IOs of all features. SetOutputFilter and
            // RemoveOutputFilter use this list for "Show Text" objects.
            List<VM.Core.VmIO> allIO = new List<VM.Core.VmIO>();
            //展开原IO
            foreach (var p in FeaturesB)
            {
                allIO.AddRange(p.vmIOs);
            }
            allIO = allIO.Distinct().ToList();
            return allIO.Select<VM.Core.VmIO, IVmModule>(p => p.Root).Distinct().ToList();
        }

        /// <summary>
        /// 根据名字获取功能
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Feature GetFeatureByName(string name)
        {
            // Matches on the exact, case-sensitive Name. An exception during the lookup gives
            // null, as does a null or empty feature list.
            if (this.Features != null && this.Features.Count > 0)
            {
                try
                {
                    return this.Features.FirstOrDefault((FeatureBase P) => P.Name.Equals(name)) as Feature;
                }
                catch
                {

                }
            }
            return null;
        }

        /// <summary>
        /// Returns the same text as FullName.
        /// </summary>
        public override string ToString()
        {
            return this.FullName;
        }

        #endregion


    }

}
