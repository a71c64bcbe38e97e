namespace GateWayFramework
{
    /// <summary>
    /// 地址显示类型: how an address shows in the address grid, the index of its colour in
    /// AddressDataSetBase.gridColorArray (the address control shows 1 until told otherwise).
    /// SUCCESS: polled; REQUEST: not polled, linked to another address; RECEIVE: not polled.
    /// </summary>
    public enum AddressDoneType
    {
        ADDRESS_REQUEST = 0,
        ADDRESS_SUCCESS = 1,
        ADDRESS_RECEIVE = 2
    }
}
