using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// LE200相机IO控制结构体
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LE200_IO_CONTROL_PARAM
    {
        /// <summary>
        /// 设备索引
        /// </summary>
        public int nDeviceIndex;

        /// <summary>
        /// Passed to native code as a fixed 16-character inline string, so longer values are cut to
        /// fit. ByValTStr keeps room for a terminating null, so at most 15 characters arrive.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string chszUuid;

        /// <summary>
        /// 设置io参数列别,1输入1、2输入2、--3输出0、4输出1 
        /// </summary>
        public int nSelector;

        /// <summary>
        /// IO参数:输入0、输入1、输入2、输入3、输出0、输出1、输出2、输出3所需的参数
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 24)]
        public LE200_IO_CONTROL_SINGLE_PARAM[] stIoParam;
                         //stIoParam[i]参数说明
                         //  输入0： 
                         //t_nSetType:输入[1 5]; t_nLineSelector:输入[0];  t_nLineMode:输入[0];  t_bInvert:输入[0 1];
                         // t_bStatus:预留;t_nDebouncerTime:输入[0 10000]ms;t_nDelayTime:预留;t_nLineSource:预留;
                         // t_nTriggerTime:预留;t_pnReserved:预留;
                         //  输入1：
                         //nSetType:输入[1 5]; nLineSelector:输入[2];  nLineMode:输入[0];  bInvert:输入[0 1];
                         // bStatus:预留;nDebouncerTime:输入[0 10000]ms;nDelayTime:预留;nLineSource:预留;
                         // nTriggerTime:预留;pnReserved:预留;
                         //  输入2：
                         //nSetType:输入[1 5]; nLineSelector:输入[3];  nLineMode:输入[0];  bInvert:输入[0 1];
                         // bStatus:预留;nDebouncerTime:输入[0 10000]ms;nDelayTime:预留;nLineSource:预留;
                         // nTriggerTime:预留;pnReserved:预留;
                         //  输入3：
                         //nSetType:输入[1 5]; nLineSelector:输入[4];  nLineMode:输入[0];  bInvert:输入[0 1];
                         // bStatus:预留;nDebouncerTime:输入[0 10000]ms;nDelayTime:输入[0 100:ms];nLineSource:预留;
                         // nTriggerTime:预留;pnReserved:预留;
                         //	输出0：
                         //nSetType:输入[0: IO输入; 1 3]; nLineSelector:输入[5];  nLineMode:输入[1: 输出模式];
                         // bInvert:输入[0 1];  bStatus:依次需要输出状态[false true false](预留);
                         // nDebouncerTime:预留;nDelayTime:预留;nLineSource:频闪时输入[0: 曝光;1: 用户输出0;2: 用户输出1;
                         //3: 用户输出2;4: 用户输出3; 5: 计时器0; 10: 编码器0递增; 11: 编码器0递减; 12: 编码器1递增; 13: 编码器1递减],其它略;
                         // nTriggerTime:输入[0 65535]us;pnReserved:预留;
                         //	输出1：
                         // nSetType:输入[0: IO输入; 1 3]; nLineSelector:输入[6];  nLineMode:输入[1: 输出模式];
                         // bInvert:输入[0 1];  bStatus:依次需要输出状态[false true false](预留);
                         // nDebouncerTime:预留;nDelayTime:预留;nLineSource:频闪时输入[0: 曝光;1: 用户输出0;2: 用户输出1;
                         //3: 用户输出2;4: 用户输出3; 5: 计时器0; 10: 编码器0递增; 11: 编码器0递减; 12: 编码器1递增; 13: 编码器1递减],其它略;
                         // nTriggerTime:输入[0 65535]us;pnReserved:预留;
                         //	输出2：
                         // nSetType:输入[0: IO输入; 1 3]; nLineSelector: 输入[7];  nLineMode: [1: 输出模式];
                         // bInvert:输入[0 1];  bStatus:依次需要输出状态[false true false](预留);
                         // nDebouncerTime:预留;nDelayTime:预留;nLineSource:频闪时输入[0: 曝光;1: 用户输出0;2: 用户输出1;
                         //3: 用户输出2;4: 用户输出3; 5: 计时器0; 10: 编码器0递增; 11: 编码器0递减; 12: 编码器1递增; 13: 编码器1递减],其它略;
                         // nTriggerTime:输入[0 65535]us;pnReserved:预留;
                         //	输出3：
                         // nSetType:输入[0: IO输入; 1 3]; nLineSelector: 输入[8];  nLineMode: [1: 输出模式];
                         // bInvert:输入[0 1];  bStatus:依次需要输出状态[false true false](预留);
                         // nDebouncerTime:预留;nDelayTime:预留;nLineSource:频闪时输入[0: 曝光;1: 用户输出0;2: 用户输出1;
                         // 3: 用户输出2;4: 用户输出3; 5: 计时器0; 10: 编码器0递增; 11: 编码器0递减; 12: 编码器1递增; 13: 编码器1递减],其它略;
                         // nTriggerTime:输入[0 65535]us;pnReserved:预留;

        /// <summary>
        /// 预留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I4, SizeConst = 4)]
        public int[] nReserved;
    }
    /// <summary>
    /// One IO line's settings inside LE200_IO_CONTROL_PARAM.stIoParam, which holds 24 of these
    /// inline. Field order and types must stay as they are, because native code reads this layout
    /// by position. The two bool fields are marshalled as one byte each, not the default four-byte
    /// BOOL. Changing that would shift every field after them and break the layout the device code
    /// expects. Ranges are listed in the field comments and by line in the parent struct. Input
    /// lines use the debounce and delay fields. Output lines use the line source and the pulse
    /// width of 0 to 65535 us. Fields marked reserved for a direction should be left at zero for
    /// that direction. nReserved must hold exactly 4 elements when marshalled. Any other length
    /// makes marshalling fail, and a null array is not the same as four zeros.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LE200_IO_CONTROL_SINGLE_PARAM
    {
        /// <summary>
        /// 设置类型 
        /// 输入：1软触发或者输出控制，2环境光,3频闪,4采集卡，5连续采集，6运动
        /// </summary>
        public int nSetType;

        /// <summary>
        /// 线路选择
        /// 输入：0：输入1 1：输入2 2：输入3 3：输入4
        /// 输出：4：输出1 5：输出2 6：输出3 7：输出4 8：保持电平 9：保存触发计数
        /// </summary>
        public int nLineSelector;

        /// <summary>
        /// 线路模式
        /// 输入：0：输入模式 1：输出模式
        /// 输出：预留
        /// </summary>
        public int nLineMode;

        /// <summary>
        /// 线路反相
        /// 输入：0：非反相 1：反相
        /// 输出：0：非反相 1：反相
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool bInvert;

        /// <summary>
        /// 线路状态 
        /// 输入：预留
        /// 输出：0：低; 1：高; 2：Hi-Z 
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool bStatus;

        /// <summary>
        /// 去抖动周期
        /// 输入：范围(0us[0] - 10000us[10000])
        /// 输出：预留
        /// </summary>
        public int nDebouncerTime;

        /// <summary>
        /// 延时时间 
        /// 输入：范围（0us[0] - 100000us[100000]）
        /// 输出：预留
        /// </summary>
        public int nDelayTime;

        /// <summary>
        /// 输出模拟源
        /// 输入：预留
        /// 输出：0：曝光有效 1：视为期输出有效 2：计数器输出有效 3：FlashReadout输出有效
        ///       4：Readout-sensor输出有效 5：控制器忙输出有效 6：用户输出0，7：用户输出1，8：用户输出2，9：用户输出3 
        ///       10：计时器0，16：编码器0输出有效，17：编码器1输出有效 32：正极性脉冲，33：负极性脉冲 
        /// </summary>
        public int nLineSource;

        /// <summary>
        /// 脉冲宽度时间
        /// 输入：预留
        /// 输出：范围(0us[0] - 65535us[65535])
        /// </summary>
        public int nTriggerTime;

        /// <summary>
        /// 预留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I4, SizeConst = 4)]
        public int[] nReserved;
    }
}
