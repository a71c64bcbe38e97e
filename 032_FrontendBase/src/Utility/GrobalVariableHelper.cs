using VM.PlatformSDKCS;

namespace Frontend.Base.Utility
{
    /// <summary>
    /// The platform's global variables by name, read and written as text through the parameters of
    /// its global variable module, where each is kept under "GlobalScipt-" and its name (the
    /// controls reach them the same way).
    /// </summary>
    public static class GrobalVariableHelper
    {
        /// <summary>The ID of the platform's global variable module.</summary>
        private const uint GlobalVariableModuleId = 13000;

        private const string GlobalScriptKey = "GlobalScipt-";

        public static string GetGlobalVar(string name)
        {
            string value = string.Empty;
            ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(GlobalVariableModuleId, GlobalScriptKey + name, ref value, false);
            return value;
        }

        /// <summary>Writes the variable, and the platform runs what it triggers.</summary>
        public static void SetGlobalVar(string name, string value)
        {
            ServerSDKManager.serverSDKManager.mModuleManager.SetParamValue(GlobalVariableModuleId, GlobalScriptKey + name, value, true);
        }
    }
}
