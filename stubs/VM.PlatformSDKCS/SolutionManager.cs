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

        /// <summary>Whether a password opens the solution file: no server checks it, so it is refused (isCorrect stays 0).</summary>
        public void CheckPassword(string solutionPath, string password, ref int isCorrect)
        {
        }
    }
}
