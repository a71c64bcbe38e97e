namespace GateWayFramework
{
    /// <summary>
    /// 参数比较方式
    /// </summary>
    public enum CompareType
    {
        /// <summary>
        /// 不参与比较
        /// </summary>
        NotCompare = 0,
        /// <summary>
        /// 等于
        /// </summary>
        Equal = 1,
        /// <summary>
        /// 不等于
        /// </summary>
        NotEqual,
        /// <summary>
        /// 由0变为非0
        /// </summary>
        UpTrigger,
        /// <summary>
        /// 由非0变为0
        /// </summary>
        DownTrigger,
        /// <summary>
        /// 变到
        /// </summary>
        ChangeTo
    }
}
