using Apps.Localization;
using System;
using System.Linq;
using System.Xml.Linq;
using VM.Utility;
using GateWay.Localization;

namespace VM.AppData
{
    public class AppData
    {
        public const string GroupInfoName = "ToolGroup.xml";     // 节点信息组信息XML
        public const string ToolInfoName = "ToolItemInfo.xml";   // 节点信息XML
        public const string ApplicationInfoName = "ApplicationItemInfo.xml";//应用程序信息XML

        //本地保存
        public const string SaveSol = "SaveSol";
        //远程保存
        public const string SaveSolRemote = "SaveSolRemote";

        //本地打开
        public const string OpenSol = "OpenSol";
        //远程打开
        public const string OpenSolRemote = "OpenSolRemote";
        //远程列表
        public const string OpenProcess = "OpenProcess";
        //远程AppList
        public const string OpenApp = "OpenApp";

        /// <summary>
        /// Evaluated once when the type is initialized, so a later change to the current path
        /// reported by CurrentPathHelper is not reflected here.
        /// </summary>
        public static string ModulesDir = CurrentPathHelper.Instance.GetCurrentPath() + "//Module(sp)//x64//";

        public static string ApplicationTemplateDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "//ApplicationTemplate//";
        /// <summary>
        /// Sets defaults for a fresh object; LoadAppData uses it when AppData.dat is missing or
        /// unreadable. IsUseCustomCopyright and CustomCopyright are not set, so they stay false and
        /// null.
        /// </summary>
        public AppData()
        {
            this.IsNeutral = false;

            this.IsUseCustomName = false;
            this.CustomName = ConfigurationHelper.GetConfig("ApplicationName");

            this.IsUseCustomVersion = false;
            // Drops the first character of the localized version string, so a value such as "V1.0"
            // becomes "1.0"; a null lookup leaves CustomVersion null.
            this.CustomVersion = AppLocalizationService.GetLang("Lang_version")?.Substring(1);

            //是否隐藏欢迎页面
            this.IsHideWelcomePage = false;
            //是否隐藏帮助页面
            this.IsHideGuidePage = false;
            //是否隐藏帮助菜单
            this.IsHideHelp = false;
            //是否隐藏软件界面左上角LOGO
            this.IsHideLogo = false;
            //是否隐藏登录页面LOGO
            this.IsHideLoginLogo = false;
            //是否隐藏登录页面版权所有
            this.IsHideCopyright = false;
            //是否隐藏多语言切换
            this.IsHideMultiLanguage = false;
            //是否隐藏指引页的工具示例
            this.IsHideGuideLine = false;
            //是否隐藏远程窗口的OSLog
            this.IsHideServerAppLOGO = false;
            //是否显示右侧菜单
            this.IsRightLayout = false;
        }

        /// <summary>
        /// 中立版
        /// </summary>
        public bool IsNeutral { get; set; }

        /// <summary>
        /// 是否使用自定义名字
        /// </summary>
        public bool IsUseCustomName { get; set; }

        /// <summary>
        /// 自定义名字
        /// </summary>
        public string CustomName { get; set; }

        /// <summary>
        /// 是否使用自定义版本
        /// </summary>
        public bool IsUseCustomVersion { get; set; }

        /// <summary>
        /// 自定义版本
        /// </summary>
        public string CustomVersion { get; set; }

        /// <summary>
        /// 是否使用自定义版权
        /// </summary>
        public bool IsUseCustomCopyright { get; set; }

        /// <summary>
        /// 自定义版权
        /// </summary>
        public string CustomCopyright { get; set; }

        /// <summary>
        /// 是否隐藏欢迎页面
        /// </summary>
        public bool IsHideWelcomePage { get; set; }

        /// <summary>
        /// 是否隐藏帮助页面
        /// </summary>
        public bool IsHideGuidePage { get; set; }

        /// <summary>
        /// 是否隐藏帮助菜单
        /// </summary>
        public bool IsHideHelp { get; set; }

        /// <summary>
        /// 是否隐藏LOGO
        /// </summary>
        public bool IsHideLogo { get; set; }

        /// <summary>
        /// 是否隐藏登录页面的LOGO
        /// </summary>
        public bool IsHideLoginLogo { get; set; }

        /// <summary>
        /// 是否隐藏版权所有
        /// </summary>
        public bool IsHideCopyright { get; set; }

        /// <summary>
        /// 是否隐藏多语言
        /// </summary>
        public bool IsHideMultiLanguage { get; set; }

        /// <summary>
        /// 是否隐藏指引页的工具指南按钮
        /// </summary>
        public bool IsHideGuideLine { get; set; }

        /// <summary>
        /// 是否隐藏远程窗口OS与LOGO
        /// </summary>
        public bool IsHideServerAppLOGO { get; set; }
        /// <summary>
        /// 是否显示右侧菜单视图
        /// </summary>
        public bool IsRightLayout { get; set; }

        /// <summary>
        /// 获取软件名字
        /// </summary>
        public string AppName
        {
            // When the custom name is off, the configured name is read again on every access
            // instead of being cached; when it is on, CustomName is returned even if it is null.
            get
            {
                if (IsUseCustomName == false)
                {
                    return ConfigurationHelper.GetConfig("ApplicationName");
                }
                return this.CustomName;
            }
        }
        /// <summary>
        /// 重启时作为程序初始化cfg
        /// </summary>
        public string AppCfgName
        {
            get
            {
                // The ".cfg" suffix goes on whichever name is active, so an active name "App"
                // gives "App.cfg".
                return (IsUseCustomName ? CustomName : ConfigurationHelper.GetConfig("ApplicationName")) + ".cfg";
            }
        }

        /// <summary>
        /// 重启时作为程序初始化cfg
        /// </summary>
        public string AppCfgTempName
        {
            get
            {
                // Same name choice as AppCfgName with "Temp.cfg" appended, so "App" gives
                // "AppTemp.cfg".
                return (IsUseCustomName ? CustomName : ConfigurationHelper.GetConfig("ApplicationName")) + "Temp.cfg";
            }
        }

        /// <summary>
        /// 版本号文件
        /// </summary>
        public string VersionCfg
        {
            // GetVersionInfo reads this name through AppDataFactory.Instance() rather than from
            // this object.
            get { return "VersionInfo.config"; }
        }
        public string VersionInfo
        {
            get
            {
                // GetVersionInfo returns a non-empty default when the file or entry is missing, so
                // the fallback below runs only when the matching entry's Value ends up empty after
                // processing, for example an empty value or one that starts with "@".
                string version = GetVersionInfo("VM");
                if (string.IsNullOrEmpty(version))
                {
                    // The custom version is used only in this fallback path, never in place of a
                    // non-empty entry from VersionInfo.config.
                    if (IsUseCustomVersion)
                    {
                        return CustomVersion;
                    }

                    // Builds the localized version text, then " Build", then a yyyyMMdd stamp
                    // taken from the main executable's last write time.
                    version = AppLocalizationService.GetLang("Lang_version") + " Build";
                    string appPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationHelper.GetConfig("ApplicationName") + ".exe");
                    if (System.IO.File.Exists(appPath))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(appPath);
                        version += fileInfo.LastWriteTime.ToString("yyyyMMdd");
                    }
                    else
                    {
                        // When the executable named by the ApplicationName setting is absent, the
                        // stamp comes from the myLibs directory's last write time instead.
                        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "myLibs");
                        version += dir.LastWriteTime.ToString("yyyyMMdd");
                    }
                }
                return version;
            }
        }

        /// <summary>
        /// 读取版本号
        /// </summary>
        /// <param name="key">VersionInfo的KEY</param>
        /// <returns>返回KEY对应的版本号</returns>
        public string GetVersionInfo(string key)
        {
            // Returned unchanged when VersionInfo.config does not exist or has no VersionInfo
            // element for the key.
            string versionInfo = "1111111";
            // Calling AppDataFactory.Instance() here loads AppData.dat if the shared instance has
            // not been created yet.
            string cfgPath = System.IO.Path.Combine(GetCurrentVMPath(), AppDataFactory.Instance().VersionCfg);
            if (System.IO.File.Exists(cfgPath))
            {
                // Takes the first direct child of the root that is named VersionInfo and whose Key
                // attribute equals the key.
                XElement element = XDocument.Load(cfgPath).Root.Elements().
                    Where(x => x.Name == "VersionInfo").
                    Where(x => x.Attribute("Key").Value == key).FirstOrDefault();
                if (element != null)
                {
                    // Dashes are removed first and then everything from the first "@" is cut, so
                    // "1.2-3@abc" becomes "1.23@abc" and then "1.23".
                    versionInfo = element.Attribute("Value").Value.ToString().Replace("-", "");
                    if (versionInfo.IndexOf("@") > -1)
                    {
                        versionInfo = versionInfo.Substring(0, versionInfo.IndexOf("@"));
                    }
                }
            }
            return versionInfo;
        }

        /// <summary>
        /// 获取当前视觉工具路径
        /// </summary>
        /// <returns>当前软件应用路径</returns>
        public string GetCurrentVMPath()
        {
            // If the current path equals the application base directory, it is returned as is; the
            // comparison is an exact string match.
            string path = CurrentPathHelper.Instance.GetCurrentPath();
            if (path != AppDomain.CurrentDomain.BaseDirectory)
            {
                if (System.IO.Directory.Exists(path))
                {
                    // Goes up four directory levels and appends Applications. For example,
                    // C:\a\b\c\d\e becomes C:\a\Applications\, and that path is used only if the
                    // directory exists.
                    string parentPath = new System.IO.DirectoryInfo(path).Parent?.Parent?.Parent?.Parent?.FullName
                        + "\\Applications\\";
                    if (System.IO.Directory.Exists(parentPath))
                    {
                        path = parentPath;
                    }
                }
            }
            return path;
        }
    }

    /// <summary>
    /// Owns the single shared AppData and the file paths for its data file and the backup copies
    /// under Resources\RevertSource.
    /// </summary>
    public static class AppDataFactory
    {
        /// <summary>
        /// 配置实体
        /// </summary>
        private static AppData _appData = null;

        /// <summary>
        /// 配置文件
        /// </summary>
        public static string AppDataFilePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\AppData.dat";
        /// <summary>
        /// 保存的配置文件
        /// </summary>
        public static string AppSavedDataFilePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\Resources\RevertSource\AppData.dat";
        /// <summary>
        /// 动态图配置文件
        /// </summary>
        public static string AppDataGifPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\WelcomePage.GIF";
        /// <summary>
        /// 保存的动态图配置文件
        /// </summary>
        public static string AppSavedDataGifPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\Resources\RevertSource\WelcomePage.GIF";
        /// <summary>
        /// 变换界面相关动态库配置文件
        /// </summary>
        public static string AppLibConfigPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\myLibs\Librarys.Config";
        /// <summary>
        /// 保存的变换界面相关动态库配置文件
        /// </summary>
        public static string AppSaveLibConfigPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\Resources\RevertSource\Librarys.Config";

        /// <summary>
        /// 主软件程序
        /// </summary>
        public static string AppDataExePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\VisionMaster.exe";
        /// <summary>
        /// 保存的主软件程序
        /// </summary>
        public static string AppDataBackupExePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"\Resources\RevertSource\VisionMaster.exe";
        #region 保存实体，以及加载实体
        /// <summary>
        /// 获取配置实体
        /// </summary>
        /// <param name="isLoadData">是否重新加载App.dat内容  true 是 false 否，则是读取静态中的app.dat的内容</param>
        /// <returns></returns>
        public static AppData Instance(bool isLoadData = true)
        {
            // Only the first call creates the object, so isLoadData matters only then; later calls
            // return the cached instance whatever argument they pass.
            if (_appData == null)
            {
                _appData = new AppData();
                if (isLoadData)
                {
                    LoadAppData();
                }

            }
            return _appData;
        }

        /// <summary>
        /// 检查文件是否损坏
        /// </summary>
        /// <param name="appDataFilePath">文件路径</param>
        /// <returns></returns>
        private static bool IsDocumentIntegrity(string appDataFilePath)
        {
            // A file counts as usable only if it exists, is not empty and deserializes to a
            // non-null AppData.
            if (!System.IO.File.Exists(appDataFilePath))
            {
                return false;
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(appDataFilePath);
            if (fileInfo.Length == 0)
            {
                return false;
            }
            var data = SerializationHelper.DeSerialization<AppData>(appDataFilePath);
            if (data == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 从配置文件中获取AppData的值
        /// </summary>
        public static void LoadAppData()
        {
            try
            {
                // Creates the RevertSource directory first, because every backup copy below writes
                // into it.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AppSavedDataFilePath));
                // A missing or unreadable AppData.dat is overwritten with defaults. The backup is
                // written only if none exists, so an earlier backup is kept, while the welcome GIF
                // backup is overwritten.
                if (!IsDocumentIntegrity(AppDataFilePath))
                {
                    AppData app = new AppData();
                    SerializationHelper.Serialization<AppData>(app, AppDataFilePath);
                    if (!System.IO.File.Exists(AppSavedDataFilePath))
                    {
                        SerializationHelper.Serialization<AppData>(app, AppSavedDataFilePath);
                    }
                    if (System.IO.File.Exists(AppDataGifPath))
                    {
                        System.IO.File.Copy(AppDataGifPath, AppSavedDataGifPath, true);
                    }
                }
                // Takes a backup of an existing data file the first time no backup is present;
                // later edits to AppData.dat do not refresh it.
                if (System.IO.File.Exists(AppDataFilePath) && !System.IO.File.Exists(AppSavedDataFilePath))
                {
                    System.IO.File.Copy(AppDataFilePath, AppSavedDataFilePath, true);
                    if (System.IO.File.Exists(AppDataGifPath))
                    {
                        System.IO.File.Copy(AppDataGifPath, AppSavedDataGifPath, true);
                    }
                }
                // The library config and executable backups are also made only once, when their
                // backup files are missing.
                if (System.IO.File.Exists(AppLibConfigPath) && !System.IO.File.Exists(AppSaveLibConfigPath))
                {
                    System.IO.File.Copy(AppLibConfigPath, AppSaveLibConfigPath, true);
                }
                if (System.IO.File.Exists(AppDataExePath) && !System.IO.File.Exists(AppDataBackupExePath))
                {
                    System.IO.File.Copy(AppDataExePath, AppDataBackupExePath);
                }
                // Replaces the default object that Instance created. If any step above throws, the
                // error is traced and the shared instance is left as it was.
                _appData = SerializationHelper.DeSerialization<AppData>(AppDataFilePath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        public static void SaveAppData()
        {
            // If the data file has been deleted, the in-memory settings are reset to defaults
            // before saving, so unsaved changes are discarded.
            if (!System.IO.File.Exists(AppDataFilePath))
            {
                _appData = new AppData();
            }
            SerializationHelper.Serialization<AppData>(_appData, AppDataFilePath);
        }
        #endregion
    }

}
