using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 图像采集参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct QUALAVEX_IMAGE_CONFIG
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int nSerial;
        /// <summary>
        /// 曝光值
        /// </summary>
        public double nFloatExposure;
        /// <summary>
        /// 增益值
        /// </summary>
        public double nFloatGain;
        /// <summary>
        /// 光源触发时间
        /// </summary>
        public int nIntTriggerTime;
        /// <summary>
        /// 光源通道
        /// </summary>
        public int nIntChannel;
        /// <summary>
        /// 光源亮度
        /// </summary>
        public int nIntBright;
        /// <summary>
        /// 光源强度（照射角度）
        /// </summary>
        public double nFloatDistribution;
        /// <summary>
        /// 光源强度（照射强度）
        /// </summary>
        public double nFloatIrradiation;

        /// <summary>
        /// 设备序号
        /// </summary>
        public int nIndex;

        /// <summary>
        /// 相机编号
        /// </summary>
        public int nId;

        /// <summary>
        /// 设备类型
        /// </summary>
        public int nDeviceType;

        /// <summary>
        /// 设备生成标识,无默认值,加载界面前设置值,相同型号的设备此值可相同
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string nchDeviceGuid;

        /// <summary>
        /// 预留
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I4, SizeConst = 4)]
        public int[] nReserved;
    }
}
