using System.Configuration;

// Stand-in for the vision platform's program settings (VM.Utility.ConfigurationHelper): the
// appSettings of the running program's .config file, such as ApplicationName and ToolBoxType.
namespace VM.Utility
{
    public static class ConfigurationHelper
    {
        /// <summary>The value saved under the key, or null.</summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
