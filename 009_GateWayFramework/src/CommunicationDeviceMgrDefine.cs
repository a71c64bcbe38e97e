namespace GateWayFramework
{
    using GateWay.Data;
    using System.Runtime.CompilerServices;


    /// <summary>
    /// 通信设备、判断设备是否存在、地址是否存在、删除地址
    /// </summary>
    public enum CommDeviceOperate
    {
        /// <summary>
        /// Tells an UpdateCommDeviceDelegate handler which change happened to the device or
        /// address.
        /// </summary>
        AddDevice,
        AddAddress,
        DeleteDevice,
        DeleteAddress,
        Modify
    }

    /// <summary>
    /// 更新设备委托
    /// </summary>
    /// <param name="commId">设备ID号</param>
    /// <param name="deviceOperate">例行</param>
    /// <param name="addressId">地址ID号</param>
    public delegate void UpdateCommDeviceDelegate(int commId, int addressId, CommDeviceOperate deviceOperate);
}
