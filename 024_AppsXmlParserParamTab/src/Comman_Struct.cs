using System;
using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 直线坐标
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FloatPoint
    {
        /// <summary>
        /// Sequential layout of two 4-byte floats, 8 bytes in all, with X first as native code
        /// reads it.
        /// </summary>
        public float X;
        public float Y;
    }
    /// <summary>
    /// 采集通讯串口参数定义
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct COM_PARAM
    {
        /// <summary>
        /// 串口号
        /// </summary>
        public uint nComNum;

        /// <summary>
        /// 波特率 bps
        /// </summary>
        public uint nBaudRate;

        /// <summary>
        /// 奇偶校验    0为无校验，1为奇校验，2为偶校验，3为1校验，4为0校验
        /// </summary>
        public uint nParity;

        /// <summary>
        /// 数据位长度
        /// </summary>
        public uint nDataBits;

        /// <summary>
        /// 停止位长度  0为 1位(none) 1为 2位(none) 2为 1.5位(奇偶采用) 3为 0位
        /// </summary>
        public uint nStopBits;

        /// <summary>
        /// 字段保留    
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.U4)]
        public Int32[] nReserved;
    }

    /// <summary>
    /// 队列列表
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct QUALAVEX_DATAQUEUE_LIST
    {
        /// <summary>
        /// 队列数量
        /// </summary>
        public Int32 nCount;

        /// <summary>
        /// 队列数据
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
        public QUALAVEX_DATAQUEUE[] stDataQueue;

        /// <summary>
        /// 保留字段
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I4)]
        public Int32[] nReserved;
    }

    /// <summary>
    /// 数据队列
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct QUALAVEX_DATAQUEUE
    {
        /// <summary>
        /// 队列名称
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I1)]
        public Byte[] chszQueueName;

        /// <summary>
        /// 数值类型
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string chszDataType;

        /// <summary>
        /// 数据个数
        /// </summary>
        public int nCount;

        /// <summary>
        /// 数据内容
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512*128, ArraySubType = UnmanagedType.I1)]
        public Byte[] chszValue;

        /// <summary>
        /// 保留字段
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.I4)]
        public Int32[] nReserved;

    }
}
