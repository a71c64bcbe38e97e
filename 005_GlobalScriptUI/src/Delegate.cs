/*
 * Declares handler signatures and the enums for script scope, script language and where a
 * referenced assembly lives.
 */
namespace GlobalScriptUI
{
    public delegate void ExcuteHandle();
    public delegate void PreCompileHandler(string jsonCommand, out string result);
    public delegate int SetParameterHandle(string jsonCommand);

    public enum ScriptType
    {
        GlobalScript,
        ModuleScript
    }

    /// <summary>
    /// 脚本类型
    /// </summary>
    public enum ShellType
    {
        Charp,
        Python
    }

    public enum RefrencesType
    {
        System,
        GlobalScript,
        GlobalScriptCustom,
        ShellScript,
        ShellScriptCustom,
        /// <summary>
        /// Unknow has no folder in ShellRefrences.FullName, which then yields only a backslash plus
        /// the name.
        /// </summary>
        Unknow,
        VM,
        VmPlatfrom
    }
}
