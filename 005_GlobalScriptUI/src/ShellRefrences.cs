/*
 * A serializable assembly reference: a file name plus a RefrencesType. FullName turns these into a
 * path by prefixing the matching folder from RefrencesAssemblyManager and a backslash.
 * ShellCodeEditor loads assemblies from these paths and, for GlobalScriptCustom entries, checks
 * that the file exists first.
 */
using System;

namespace GlobalScriptUI
{
    [Serializable]
    public class ShellRefrences
    {
        public string Name { get; set; }

        public string FullName()
        {
            string path = "";
            switch (refrencesType)
            {
                case RefrencesType.System:
                    path = RefrencesAssemblyManager.SyetemPath;
                    break;
                case RefrencesType.GlobalScript:
                    path = RefrencesAssemblyManager.GlobalScriptPath;
                    break;
                case RefrencesType.GlobalScriptCustom:
                    path = RefrencesAssemblyManager.GlobalScriptCustomPath;
                    break;
                case RefrencesType.ShellScript:
                    path = RefrencesAssemblyManager.ShellScriptPath;
                    break;
                case RefrencesType.ShellScriptCustom:
                    path = RefrencesAssemblyManager.ShellScriptCusotmPath;
                    break;
                case RefrencesType.VM:
                    path = RefrencesAssemblyManager.VMPath;
                    break;
                case RefrencesType.VmPlatfrom:
                    path = RefrencesAssemblyManager.VMPlatformPath;
                    break;
                // Unknow, like any value not listed, leaves the folder empty, so the result is "\"
                // followed by the name.
                default:
                    break;
            }

            // Name is not checked; a null Name concatenates as empty, leaving only the folder and
            // a backslash.
            return path + "\\" + Name;
        }

        public RefrencesType refrencesType { get; set; }
    }
}
