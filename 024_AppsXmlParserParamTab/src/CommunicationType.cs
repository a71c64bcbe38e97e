/*
 * Communication kinds; each non-zero member is its own power of two, so kinds can be OR-ed
 * together, with None as zero.
 */
namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 通讯类型
    /// </summary>
    public enum CommunicationType
    {
        None = 0,
        TCPClient = 1,
        TCPServer = 2,
        UDP = 4,
        Serial = 8,
        IO = 16,
        PLC = 32,
        Modbus = 64,
    }
}
