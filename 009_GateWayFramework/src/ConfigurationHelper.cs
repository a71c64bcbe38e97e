namespace GateWayFramework
{
    using System.Configuration;

    /// <summary>
    /// 配置帮助: the program's settings, the appSettings of its .config file beside the program
    /// (for example LangSet, the language last chosen in the menu).
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>The value saved under the key, or null.</summary>
        public static string GetConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>Saves the value under the key in the program's .config file.</summary>
        public static void SaveConfig(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
