using System.IO;
using GateWay.Localization;

namespace GlobalScriptUI
{
    /// <summary>
    /// The folder each kind of script reference lies in (ShellRefrences.FullName adds "\" and the
    /// file name), as ShellCodeEditor.GetAssemblies loads them.
    /// </summary>
    public static class RefrencesAssemblyManager
    {
        /// <summary>The runtime's own folder (mscorlib.dll, System.dll, System.Core.dll, ...).</summary>
        public static readonly string SyetemPath = Path.GetDirectoryName(typeof(object).Assembly.Location);

        /// <summary>The program's GlobalScript folder.</summary>
        public static readonly string GlobalScriptPath = CurrentPathHelper.Instance.GetCurrentPath() + "GlobalScript";

        /// <summary>The user's own assemblies for global scripts, the folder Open Folder shows.</summary>
        public static readonly string GlobalScriptCustomPath = GlobalScriptPath + @"\GlobalUserScript";

        /// <summary>The program's ShellScript folder, for module scripts.</summary>
        public static readonly string ShellScriptPath = CurrentPathHelper.Instance.GetCurrentPath() + "ShellScript";

        /// <summary>The user's own assemblies for module scripts.</summary>
        public static readonly string ShellScriptCusotmPath = ShellScriptPath + @"\ShellUserScript";

        /// <summary>The folder of this assembly, where the platform's VM.Core.dll and VMControls.*.dll lie.</summary>
        public static readonly string VMPath = Path.GetDirectoryName(typeof(RefrencesAssemblyManager).Assembly.Location);

        /// <summary>The folder of this assembly, where VM.PlatformSDKCS.dll lies.</summary>
        public static readonly string VMPlatformPath = VMPath;
    }
}
