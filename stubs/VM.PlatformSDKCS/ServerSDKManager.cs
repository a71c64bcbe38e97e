// Stand-in for the vision platform's VM.PlatformSDKCS.ServerSDKManager: the managers of the SDK
// connection to the vision server. No server is connected here.
namespace VM.PlatformSDKCS
{
    public class ServerSDKManager
    {
        public static ServerSDKManager serverSDKManager = new ServerSDKManager();

        public ModuleManager mModuleManager = new ModuleManager();
        public GlobalModuleManager mGlobalModuleManager = new GlobalModuleManager();
        public SolutionManager mSolutionManager = new SolutionManager();
        public ProcessManager mProcessManager = new ProcessManager();
    }
}
