namespace GateWayFramework
{
    using GateWay.Data;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// 向事件参数添加新对象
    /// </summary>
    /// <param name="operateParams">新的对象</param>
    public delegate void UpdateEventParamDelegate(OperateParams operateParams);
}
