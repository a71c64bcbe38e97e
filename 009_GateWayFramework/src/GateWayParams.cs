namespace GateWayFramework
{
    /// <summary>
    /// 网关参数
    /// </summary>
    public struct GateWayParams
    {
        /// <summary>
        /// 网关IP
        /// </summary>
        public string SdkIP;

        /// <summary>
        /// 网关Port
        /// </summary>
        public int SdkPort;

        /// <summary>
        /// 第三方供应商编号
        /// </summary>
        public int ThirdOwnr;

        /// <summary>
        /// 模式
        /// </summary>
        public int RemoteMode;
    }
}
