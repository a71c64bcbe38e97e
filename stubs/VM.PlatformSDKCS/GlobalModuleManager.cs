// Stand-in for the vision platform's VM.PlatformSDKCS.GlobalModuleManager: the global modules
// (global variables, data queues, lights) of the vision server. With no server there are none.
using static VM.PlatformSDKCS.QualavexSdkDefine;

namespace VM.PlatformSDKCS
{
    public class GlobalModuleManager
    {
        public QUALAVEX_MODULE_BASIC_INFO_LIST? GetModuleListByType(uint moduleType)
        {
            return new QUALAVEX_MODULE_BASIC_INFO_LIST { astModuleInfo = new QUALAVEX_MODULE_BASIC_INFO[0] };
        }

        public void BindGlobalVarParam(QUALAVEX_BIND_GLOBALVAR_PARAM_INFO_LIST bindings)
        {
            throw new VmException(ModuleManager.NotConnected);
        }
    }
}
