// Stand-in for the vision platform's VM.PlatformSDKCS.SolutionManager: the loaded solution on the
// vision server. With no server no solution is loaded.
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace VM.PlatformSDKCS
{
    public class SolutionManager
    {
        public QUALAVEX_MODULE_INFO_LIST? GetAllModuleList()
        {
            return null;
        }
    }
}
