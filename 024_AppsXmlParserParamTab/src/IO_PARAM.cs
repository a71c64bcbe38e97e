using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// IO参数结构体
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IO_PARAM
    {
        /// <summary>
        /// 输出类型
        /// </summary>
        public uint nOutType;

        /// <summary>
        /// 输出极性
        /// </summary>
        public uint nOutputPolarity;

        /// <summary>
        /// 持续时间
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U4, SizeConst = 20)]
        public uint[] nDurationTime;

        /// <summary>
        /// 电平信号
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U4, SizeConst = 20)]
        public uint[] nElectricalLevel;

        /// <summary>
        /// 发信延迟
        /// </summary>
        public uint nSendInterval;

        /// <summary>
        /// 轮询触发使能
        /// </summary>
        public bool nPollingEnable;

        /// <summary>
        /// 轮询触发间隔
        /// </summary>
        public uint nPollingInterval;

        /// <summary>
        /// 回传延时
        /// </summary>
        public uint nDelayTime;

        /// <summary>
        /// 预留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U4, SizeConst = 4)]
        public int[] nReserved;
    }
}
