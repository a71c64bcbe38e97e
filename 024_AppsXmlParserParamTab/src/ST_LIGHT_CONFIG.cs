using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 光源配置
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ST_LIGHT_CONFIG
    {
        /// <summary>
        /// 光源通道1配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel1;

        /// <summary>
        /// 光源通道2配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel2;

        /// <summary>
        /// 光源通道3配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel3;

        /// <summary>
        /// 光源通道4配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel4;

        /// <summary>
        /// 光源通道5配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel5;

        /// <summary>
        /// 光源通道6配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel6;

        /// <summary>
        /// 光源通道7配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel7;

        /// <summary>
        /// 光源通道8配置
        /// </summary>
        public LIGHT_CHANNEL_PARAM channel8;

    }
}
