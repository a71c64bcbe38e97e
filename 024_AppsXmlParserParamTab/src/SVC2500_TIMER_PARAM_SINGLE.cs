using System.Runtime.InteropServices;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// One timer setting. nBurstCount applies only in pulse mode, nMode 1.
    /// </summary>
    public struct SVC2500_TIMER_PARAM_SINGLE
    {
        //输出管脚
        public int nIndex;
        //设置输入管脚时，表示持续时间
        public int nDuration;
        //设置输入管脚时，表示延时时间
        public int nDelay;
        //模式0 单次输出 1 脉冲输出 脉冲个数
        public int nMode;
        //脉冲个数
        public int nBurstCount;           
        //触发源 输入管脚值
        public int nTriggerSource;
        //上下升沿触发
        public int nTriggerActivation;
        //预留
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string chReserved;
    }
}
