using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// One light channel of ST_LIGHT_CONFIG; nothing reads its fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LIGHT_CHANNEL_PARAM
    {
    }
}
