/*
 * One output line's native settings: index, signal source, invert and status flags, and reserved
 * text.
 */
using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Matches the input-line struct except for nSource after nIndex, which shifts later offsets by
    /// four bytes.
    /// </summary>
    public struct SVC2500_IO_PARAM_SINGLE_OUTPUT
    {
        //输出线序ID
        public int nIndex;
        //信号类型input pin: 0, output1: 1,output2: 2, output3: 3
        public int nSource;
        //线序反相
        [MarshalAs(UnmanagedType.I1)]
        public bool bInvert;
        //线序状态
        [MarshalAs(UnmanagedType.I1)]
        public bool bStatus;
        //预留
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string chReserved;
    }
}
