namespace GateWayFramework
{
    /// <summary>
    /// Pairs an operation kind with its argument. The runtime type of ObjectParam depends on
    /// ParamOperate, so readers must cast according to the operation.
    /// </summary>
    public class OperateParams
    {
        /// <summary>
        /// 操作类型
        /// </summary>
        public EventParamOperate ParamOperate { get; set; }

        /// <summary>
        /// 参数，根据操作类型传入对应参数
        /// </summary>
        public object ObjectParam { get; set; }
    }
}
