/*
 * Lists the communication protocol kinds, each with a distinct single-bit value and None as zero.
 */
namespace GateWayFramework
{
    /// <summary>
    /// 通信协议数据类型
    /// </summary>
    public enum CommunicationType
    {
        None = 0x00,
        TCPClient = 0x01,
        TCPServer = 0x02,
        UDP = 0x04,
        Serial = 0x08,
        IO = 0x10,
        PLC = 0x20,
        Modbus = 0x40
    }
}
