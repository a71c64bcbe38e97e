/*
 * One input line's settings in native layout: index, invert and status flags, and reserved text.
 */
using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Sequential layout is the C# struct default; each bool marshals as a single byte.
    /// </summary>
    public struct SVC2500_IO_PARAM_SINGLE_INPUT
    {
        //输入线序ID
        public int nIndex;
        //线序反相
        [MarshalAs(UnmanagedType.I1)]
        public bool          bInvert;
        //线序状态
        [MarshalAs(UnmanagedType.I1)]
        public bool          bStatus;
        //预留
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string       chReserved;
    }
}
