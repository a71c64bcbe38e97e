// Stand-in for the vision platform's VM.Utility.ConfigurationHelper: the appSettings of the running
// program's .config file (such as ApplicationName and ToolBoxType), the program's settings document
// (<ApplicationName>.cfg), and the folder last opened for a
// module's files (local and on the remote host), kept per module folder for the session.
using System.Collections.Generic;
using System.Configuration;
using System.Xml.Linq;

namespace VM.Utility
{
    public static class ConfigurationHelper
    {
        private static readonly Dictionary<string, string> openPaths = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> openRemotePaths = new Dictionary<string, string>();

        /// <summary>The value saved under the key, or null.</summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>Writes the program's settings document back to its file, the ApplicationName setting's .cfg.</summary>
        public static void SaveConfig(XDocument config)
        {
            config.Save(GetConfig("ApplicationName") + ".cfg");
        }

        public static string INIGetDefaultOpenPath(string moduleDir)
        {
            return Get(openPaths, moduleDir);
        }

        public static void INISetDefaultOpenPath(string path, string moduleDir)
        {
            openPaths[moduleDir ?? ""] = path;
        }

        public static string INIGetDefaultOpenRemotePath(string moduleDir)
        {
            return Get(openRemotePaths, moduleDir);
        }

        public static void INISetDefaultOpenRemotePath(string path, string moduleDir)
        {
            openRemotePaths[moduleDir ?? ""] = path;
        }

        private static string Get(Dictionary<string, string> paths, string moduleDir)
        {
            string path;
            return paths.TryGetValue(moduleDir ?? "", out path) ? path : null;
        }
    }
}
