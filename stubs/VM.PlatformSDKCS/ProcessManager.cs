// Stand-in for the vision platform's VM.PlatformSDKCS.ProcessManager: the processes' work status
// callbacks. With no server connected no status is ever sent.
namespace VM.PlatformSDKCS
{
    public delegate void WorkStatusCallBack(QualavexSdkDefine.QUALAVEX_MODULE_WORK_STAUS workStatusInfo);

    public class ProcessManager
    {
        public event WorkStatusCallBack OnWorkStatusCallBack;
    }
}
