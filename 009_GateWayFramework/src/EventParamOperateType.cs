namespace GateWayFramework
{
    /// <summary>
    /// Operations reported on an event parameter, from one parameter up to the whole event.
    /// </summary>
    public enum EventParamOperate
    {
        DeleteParam,
        ChangeParamType,
        ChangeParamName,
        DeleteEvent
    }

    /// <summary>
    /// 处理方式
    /// </summary>
    public enum ProcessMethod
    {
        /// <summary>
        /// 协议解析
        /// </summary>
        ProtocolPrase,
        /// <summary>
        /// 协议组帧
        /// </summary>
        ProtocolAssembly,
        /// <summary>
        /// 直接输出
        /// </summary>
        DirectOutput,
        /// <summary>
        /// 组帧输出
        /// </summary>
        AssemblyOutput
    }

    /// <summary>
    /// 处理类型
    /// </summary>
    public enum ProcessType
    {
        /// <summary>
        /// 字符串类型
        /// </summary>
        String,
        /// <summary>
        /// 字节类型
        /// </summary>
        Byte,

        /// <summary>
        /// 脚本类型
        /// </summary>
        Script
    }
}
