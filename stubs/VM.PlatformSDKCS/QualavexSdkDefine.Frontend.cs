// Stand-in for the vision platform's VM.PlatformSDKCS.QualavexSdkDefine: the status structures the
// operator-screen designer (016) reads from the platform's callbacks. No platform sends them here.
namespace VM.PlatformSDKCS
{
    public static partial class QualavexSdkDefine
    {
        /// <summary>The work status of a process (nWorkStatus), its ID and its run count.</summary>
        public struct QUALAVEX_MODULE_WORK_STAUS
        {
            public uint nWorkStatus;
            public uint nProcessID;
            public uint nExecuteCount;
        }

        /// <summary>Sent when a process stops running.</summary>
        public struct QUALAVEX_STATUS_PROCESS_STOP_INFO
        {
            public uint nProcessID;
        }
    }
}
