/*
 * Exports the designed frontend page as a generated code solution. The user first picks export
 * settings, the current solution is saved into a Public_Release folder next to the copied module
 * folders, and CodeCreateManager placeholders are then filled with generated XAML and C# text so
 * it can create, and for some export types compile, the solution. FrontCreateCode starts the
 * export. DoCreateCode shows a progress mask and runs BeginCreateCode on a worker task.
 * BeginCreateCode copies modules and then takes either the WPF path (CreateCode, InsertWindowData,
 * AddControlCode) or the WinForms path (CreateCodeWinform, InsertWindowDataWin,
 * AddControlCodeWin). The export settings, the naming maps dic_Control and spDic, and the WinForms
 * string builders are instance state that is reset at the start of each export, so one builder
 * runs one export at a time.
 */
using Apps.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml;
using Apps.Data;
using Apps.Log;
using Frontend.Base.Interface;
using Frontend.Base.Utility;
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Helper;
using Dorderix.Util;
using GateWay.Data;
using VM.CodeBuild;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;

namespace FrontendUI.WPF.Coding
{
    /// <summary>
    /// Derives from NotifyPropertyChangedBase so the window can bind to IsShowProgressMask and
    /// ProgressMessage. All other state is plain fields that FrontCreateCode fills for the duration
    /// of one export.
    /// </summary>
    internal class CodeCreateBuilder : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Export settings copied from the dialog. FrontCreateCode clears them first, so a blank
        /// value in the dialog cannot be filled in by an earlier export.
        /// </summary>
        string solutionPath = string.Empty;
        string solutionName = string.Empty;
        string projectName = string.Empty;
        string iconPath = string.Empty;
        /// <summary>
        /// Compared later with "1" (compile, then delete sources and intermediates), "2" (leave
        /// generated sources only) and any other value (compile and keep everything).
        /// </summary>
        string solutionType = string.Empty;
        /// <summary>
        /// File name of the exported solution file, "release." plus the solution extension. It is
        /// shared by the temporary copy and the release copy and is separate from the user-entered
        /// solutionName.
        /// </summary>
        private string SolutionName = "release." + AppFileExtension.Solution;
        /// <summary>
        /// tPath is the absolute path of the temporary export under tempSFolder; sPath is its
        /// destination inside the release Solution folder.
        /// </summary>
        private string tPath;
        private string sPath;
        /// <summary>
        /// Relative path, so the folder is resolved against the process's current directory rather
        /// than the application base.
        /// </summary>
        private const string tempSFolder = @".\TempSolution";
        /// <summary>
        /// Per-name counter used to build unique identifiers: the first use of a name stores 0 and
        /// each later use increments it. For example, three Label nodes become Label_0, Label_1 and
        /// Label_2. Both AddControlCode overloads share it, so control names and binding variable
        /// names draw on the same counters.
        /// </summary>
        Dictionary<string, int> dic_Control = new Dictionary<string, int>();
        Dictionary<string, int> dic_Source = new Dictionary<string, int>();
        /// <summary>
        /// Maps a binding path to the variable name generated for it, so several controls bound to
        /// the same path reuse one variable, and its binding and property code is emitted only
        /// once.
        /// </summary>
        Dictionary<string, string> spDic = new Dictionary<string, string>();

        /// <summary>
        /// Backing field exposed publicly; the property below raises a change notification only
        /// when the value really changes, so repeated sets from DoCreateCode and ClearMask do not
        /// re-trigger bindings.
        /// </summary>
        public bool _IsShowProgressMask;
        public bool IsShowProgressMask
        {
            get
            {
                return _IsShowProgressMask;
            }
            set
            {
                if (_IsShowProgressMask != value)
                {
                    _IsShowProgressMask = value;
                    OnPropertyChanged("IsShowProgressMask");
                }
            }
        }

        /// <summary>
        /// Text shown on the progress mask; DoCreateCode sets it and ClearMask returns it to null.
        /// </summary>
        public string _ProgressMessage;
        public string ProgressMessage
        {
            get
            {
                return _ProgressMessage;
            }
            set
            {
                if (_ProgressMessage != value)
                {
                    _ProgressMessage = value;
                    OnPropertyChanged("ProgressMessage");
                }
            }
        }
        
        /// <summary>
        /// Window passed to FrontCreateCode. Its Dispatcher is used to build WPF controls from XAML
        /// on the UI thread, and its IsCodeCreating flag marks an export in progress. It must be
        /// set before DoCreateCode or either window generator runs, because they dereference it.
        /// </summary>
        FrontendWindow fWindow;

        /// <summary>
        /// 当前解决方案
        /// </summary>
        public VMControls.Interface.IVmSolution Solution
        {
            get;
            // Must be assigned before FrontCreateCode, which reads its modified flag and path and
            // may call ExportAs on it; CopyModulesFolder also reads its module path list.
            internal set;
        }

        /// <summary>
        /// Drives one export from the UI thread. It shows the dialog, checks the required settings,
        /// creates the release and temporary folders, makes sure the release folder holds a current
        /// copy of the solution file, and then starts generation. Exceptions raised before
        /// generation starts are logged and shown; generation reports its own errors.
        /// </summary>
        public void FrontCreateCode(FrontendWindow frontendWindow)
        {
            fWindow = frontendWindow;

            try
            {
                // Reset first so that a dialog returning blank fields stops the export at the
                // check below instead of reusing the previous export's values.
                solutionPath = string.Empty;
                solutionName = string.Empty;
                projectName = string.Empty;
                iconPath = string.Empty;
                solutionType = string.Empty;

                var winExport = new GetExportInfoView();
                // ShowDialog returns a nullable bool and only true continues; cancelling or
                // closing the dialog (false or null) ends the export with nothing written.
                if (winExport.ShowDialog() == true)
                {
                    solutionName = winExport.solutionName;
                    iconPath = winExport.iconPath;
                    solutionType = winExport.solutionType;
                    solutionPath = winExport.solutionPath;
                    projectType = winExport.projectType;
                    // The generated project takes the solution's name.
                    projectName = solutionName;
                }
                else
                {
                    return;
                }

                // All four settings are required. projectType is not checked, so an empty value
                // later falls through to the WPF generator, because only "2" selects WinForms.
                if (string.IsNullOrWhiteSpace(solutionName) || string.IsNullOrWhiteSpace(iconPath) || string.IsNullOrWhiteSpace(solutionType) || string.IsNullOrWhiteSpace(solutionPath))
                {
                    return;
                }

                // Example: solutionPath "C:\Out" and solutionName "Demo" give
                // "C:\Out\Demo\Public_Release\Solution". CreateDirectory also creates the missing
                // parent folders.
                string releasePath = Path.Combine(solutionPath, solutionName, "Public_Release" + @"\Solution");
                if (!Directory.Exists(releasePath))
                {
                    Directory.CreateDirectory(releasePath);
                }
                if (!Directory.Exists(tempSFolder))
                {
                    Directory.CreateDirectory(tempSFolder);
                }
                // GetFullPath turns the relative temp folder into an absolute path based on the
                // current directory, so tPath stays valid if the export call runs elsewhere.
                tPath = Path.GetFullPath(Path.Combine(tempSFolder, SolutionName));
                sPath = Path.Combine(releasePath, SolutionName);
                // Fast path: when the solution is unchanged, the document manager has nothing to
                // save and the solution already has a file on disk, that file is reused as is and
                // generation starts synchronously on this thread. Otherwise the in-memory state
                // has to be exported first.
                if (!Solution.IsSolutionModified && !DocumentManager.Instance().NeedSave() && !string.IsNullOrWhiteSpace(Solution.SolutionPath))
                {
                    // The copy is skipped when the saved file already is the release file, since
                    // copying a file onto itself fails, or when the saved file no longer exists.
                    // Overwrite is on so a previous export's file is replaced.
                    if (Solution.SolutionPath != sPath && File.Exists(Solution.SolutionPath))
                    {
                        File.Copy(Solution.SolutionPath, sPath, true);
                    }
                    try
                    {
                        // This path does not raise fWindow.IsCodeCreating, but ClearMask still
                        // resets it to false when generation finishes.
                        DoCreateCode();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);
                        DorderixMessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    // Slow path: the export runs on a thread-pool task, so the UI thread is not
                    // blocked. IsCodeCreating is raised for the whole run and lowered here only if
                    // the export or copy fails; on success ClearMask lowers it after generation.
                    Task.Run(() =>
                    {
                        try
                        {
                            fWindow.IsCodeCreating = true;
                            // The export goes to the temporary path first, and only the copy below
                            // places it in the release folder, overwriting any older file there.
                            Solution.ExportAs(tPath, null, true);
                            File.Copy(tPath, sPath, true);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.frontedLog.Error(ex);
                            DorderixMessageBox.Show(ex.Message);
                            fWindow.IsCodeCreating = false;
                            return;
                        }

                        // Called from the pool thread, so DoCreateCode sets the mask properties
                        // off the UI thread before handing generation to another worker task.
                        DoCreateCode();
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
                DorderixMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns as soon as generation has been started; it does not wait. The optional fun runs
        /// on the worker thread after BeginCreateCode returns and before the mask is cleared, so a
        /// caller can chain work onto a finished export.
        /// </summary>
        public void DoCreateCode(Action fun = null)
        {
            IsShowProgressMask = true;
            ProgressMessage = "Generating";

            AsyncCreateCode(fun);
        }

        /// <summary>
        /// The await resumes only after the worker has run BeginCreateCode and fun, so ClearMask
        /// follows them. Because it is async void, callers cannot await it and see completion only
        /// through the mask properties and IsCodeCreating.
        /// </summary>
        private async void AsyncCreateCode(Action fun)
        {
            await Task.Factory.StartNew(() =>
            {
                BeginCreateCode();

                if (fun != null)
                {
                    fun.Invoke();
                }
            });
            // Reached even when BeginCreateCode returned early after a failed module copy, so the
            // mask and the creating flag do not stay on.
            ClearMask();
        }

        /// <summary>
        /// Resets all three in-progress indicators together; IsCodeCreating is lowered here even on
        /// the fast path, where it was never raised.
        /// </summary>
        private void ClearMask()
        {
            fWindow.IsCodeCreating = false;
            IsShowProgressMask = false;
            ProgressMessage = null;
        }

        /// <summary>
        /// Module folders must be copied successfully before any code is generated. A copy failure
        /// shows a localized message plus the exception text and stops the export without
        /// generating anything.
        /// </summary>
        void BeginCreateCode()
        {
            try
            {
                CopyModulesFolder();
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_CopyFolderFail") + Environment.NewLine + ex.Message);
                return;
            }

            // "2" selects the WinForms generator; any other value, including an empty one, selects
            // the WPF generator.
            if (projectType == "2")
            {
                CreateCodeWinform();
            }
            else
            {
                CreateCode();
            }
        }

        /// <summary>
        /// Copies runtime folders found on the PATH into Public_Release\PublicFile, one subfolder
        /// per PATH entry, named after the entry's last path segment. When no module name starts
        /// with "DL", files whose names start with "cu" are left out. An entry ending in a
        /// backslash yields an empty name, so its files go directly into PublicFile.
        /// </summary>
        void CopySDKReferenceFolder()
        {
            bool isHasDLModule = Solution.GetAllModule().Any(x => x.Name.StartsWith("DL"));
            // A missing PATH variable becomes an empty string, which splits into one empty entry
            // that matches nothing, so nothing is copied.
            var sdkPaths = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(';').Where(x => x.Contains(@"MVDAlgorithmSDK\Runtime\")).ToList();
            sdkPaths.ForEach(x =>
            {
                string sdkName = Path.GetFileNameWithoutExtension(x);
                string toSdkDic = Path.Combine(solutionPath, solutionName, @"Public_Release\PublicFile", sdkName);

                CopyFolderWithFilter(x, toSdkDic, isHasDLModule ? null : "cu");
            });
        }

        /// <summary>
        /// Asks the server SDK manager for the module list, converts each module name from UTF-8,
        /// and resolves it to a folder with GetPathByName. Modules that cannot be resolved are
        /// dropped, and duplicates are removed because several modules can live in the same folder.
        /// With no list returned, the result is empty.
        /// </summary>
        List<string> GetAllModulePath()
        {
            VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_MODULE_INFO_LIST? moduleList = ServerSDKManager.serverSDKManager.mSolutionManager.GetAllModuleList();
            List<string> pathList = new List<string>();

            if (moduleList.HasValue && moduleList.HasValue)
            {
                // nNum is the count of valid entries in astModuleInfo, so the loop reads only the
                // filled slots of the array.
                for (int i = 0; i < moduleList.Value.nNum; ++i)
                {
                    string in_out_moduleName = StringUtil.UTF8GetString(moduleList.Value.astModuleInfo[i].strModuleName);

                    string path = "";
                    path = GetPathByName(in_out_moduleName);

                    if (!String.IsNullOrEmpty(path))
                        pathList.Add(path);
                }
            }
            // Distinct compares paths as exact, case-sensitive strings, so the same folder spelled
            // with different case stays twice.
            return pathList.Distinct().ToList();
        }

        /// <summary>
        /// Looks the name up in VmSolution.ModulePathList first. On a miss it scans each category
        /// folder under the install's Module(sp)\x64 for a subfolder named exactly like the module;
        /// the first hit is returned and cached with TryAdd. Example: "Blob" found under
        /// "...\x64\Location" gives "...\x64\Location\Blob". An empty name or no hit gives "".
        /// </summary>
        private string GetPathByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            string path = "";
            if (VmSolution.ModulePathList.ContainsKey(name))
                path = VmSolution.ModulePathList[name];
            else
            {
                // If this folder does not exist, GetDirectories throws. The exception leaves
                // through CopyModulesFolder and is shown by BeginCreateCode's catch.
                DirectoryInfo di = new DirectoryInfo(GateWay.Localization.CurrentPathHelper.Instance.GetCurrentPath() + "\\Module(sp)\\x64");
                foreach (DirectoryInfo fi in di.GetDirectories())
                {
                    // Contains on the folder names is an ordinal, case-sensitive match, so a
                    // module folder differing only in case is not found.
                    if (fi.GetDirectories().Select(p => p.Name).Contains(name))
                    {
                        path = fi.FullName + "\\" + name;
                        VmSolution.ModulePathList.TryAdd(name, path);
                        break;
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Copies every module folder the export needs into Public_Release\Module(sp)\x64,
        /// combining the SDK's list with the solution's own list. Union also removes exact
        /// duplicates. The target tree is deleted first, so modules dropped since the last export
        /// do not remain; if deleting fails, the error is logged and the copy proceeds over what is
        /// left.
        /// </summary>
        void CopyModulesFolder()
        {
            List<string> modulePaths = GetAllModulePath().Union(Solution.GetAllModulePathList()).ToList();

            if (modulePaths != null)
            {
                string toModuleDic = Path.Combine(solutionPath, solutionName, @"Public_Release\Module(sp)\x64");
                if (Directory.Exists(toModuleDic))
                {
                    try
                    {
                        Directory.Delete(toModuleDic, true);
                    }
                    catch(Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);
                    }
                }
                for (int i = 0; i < modulePaths.Count; i++)
                {
                    string modulePath = modulePaths[i];
                    // The target keeps the last two path segments, category and module. For
                    // example "...\x64\Location\Blob" is copied to "<toModuleDic>\Location\Blob".
                    // This needs paths without a trailing separator, which GetPathByName produces.
                    string[] moduleFolder = modulePath.Split(Path.DirectorySeparatorChar);
                    string toModulePath = Path.Combine(toModuleDic, moduleFolder[moduleFolder.Length - 2], Path.GetFileName(modulePath));
                    CopyFolder(modulePath, toModulePath);
                }
            }
        }

        /// <summary>
        /// Recursive copy that creates the target as needed and overwrites existing files. Files
        /// whose full path contains ".svn" are skipped, and with a filter, files whose names start
        /// with it are skipped too. The filter applies to file names only, so subfolders are
        /// entered even when their names match it. A missing source throws with a localized
        /// message.
        /// </summary>
        internal static void CopyFolderWithFilter(string from, string to, string filter = null)
        {
            if (!Directory.Exists(from))
            {
                throw new Exception(AppLocalizationService.GetLang("Lang_Path") + AppLocalizationService.GetLang("不存在") + ":" + from);
            }
            if (!Directory.Exists(to))
            {
                Directory.CreateDirectory(to);
            }
            foreach (string subdir in Directory.GetDirectories(from))
            {
                CopyFolderWithFilter(subdir + "\\", to + "\\" + Path.GetFileName(subdir) + "\\", filter);
            }
            foreach (string file in Directory.GetFiles(from))
            {
                if (!file.Contains(".svn"))
                {
                    // StartsWith here is culture-sensitive and case-sensitive, so a "cu" filter
                    // does not skip a file named "CuFoo.dll".
                    if (filter == null || !Path.GetFileName(file).StartsWith(filter))
                        File.Copy(file, to + "\\" + Path.GetFileName(file), true);
                }
            }
        }

        /// <summary>
        /// Same recursive copy without a filter. For every file it also calls the library helper,
        /// which acts only when that file is the folder's Librarys.Config. That call sits outside
        /// the .svn check, so it runs for skipped files as well.
        /// </summary>
        internal static void CopyFolder(string from, string to)
        {
            if (!Directory.Exists(from))
                throw new Exception(AppLocalizationService.GetLang("Lang_Path") + AppLocalizationService.GetLang("不存在") + ":" + from);
            if (!Directory.Exists(to))
            {
                Directory.CreateDirectory(to);
            }
            foreach (string subdir in Directory.GetDirectories(from))
            {
                CopyFolder(subdir + "\\", to + "\\" + Path.GetFileName(subdir) + "\\");
            }
            foreach (string file in Directory.GetFiles(from))
            {
                if (!file.Contains(".svn"))
                {
                    File.Copy(file, to + "\\" + Path.GetFileName(file), true);
                }

                //拷贝Librarys.Config中配置的依赖库
                CopyModulesLibrarysConfigFolder(@from, to, file);
            }
        }

        /// <summary>
        /// Copies the dependency libraries listed in a folder's Librarys.Config. The curFile
        /// comparison turns the call into a no-op for every other file, so the list is processed
        /// once per folder. Each line is a path relative to from; a library is copied only when the
        /// target does not exist yet, and the helper then recurses into the library's own folder to
        /// copy its own dependencies.
        /// </summary>
        private static void CopyModulesLibrarysConfigFolder(string from, string to, string curFile)
        {
            string LibsFile = from + "\\Librarys.Config";

            //不存在配置文件返回
            if (curFile != LibsFile || !File.Exists(LibsFile))
                return;

            //读取文件 将底层未包含的文件拷贝 
            List<string> libList = GetLibs(LibsFile)?.ToList();
            //没有依赖库返回
            if (libList == null || libList.Count() == 0)
                return;

            // Example: from "M" and to "T" with the line "lib\a.dll" copy "M\lib\a.dll" to
            // "T\lib\a.dll" and then read "M\lib\Librarys.Config" with target "T\lib". Because
            // libraries already present at the target are skipped, two configs that list each
            // other stop after one round.
            foreach (var lib in libList)
            {
                string toFile = to + "\\" + lib;
                if (!File.Exists(toFile))
                {
                    // An empty line gives a path ending in a separator, which File.Exists rejects,
                    // so blank entries in the config are skipped here.
                    string fromFile = from + "\\" + lib;

                    if (File.Exists(fromFile))
                    {
                        string toPath = Path.GetDirectoryName(toFile);
                        if (!Directory.Exists(toPath))
                        {
                            Directory.CreateDirectory(toPath);
                        }
                        File.Copy(fromFile, toFile, true);

                        //依赖库递归
                        string NextPath = Path.GetDirectoryName(fromFile);
                        // Example of the recursive call: here NextPath + "\Librarys.Config" is
                        // built the same way as LibsFile, so the no-op check passes and only the
                        // file's existence decides whether recursion continues.
                        CopyModulesLibrarysConfigFolder(NextPath, toPath, NextPath + "\\Librarys.Config");
                    }
                }           
            }
        }

        /// <summary>
        /// Reads the config as one line per entry. A read failure is logged and null is returned,
        /// and callers treat null like an empty list. The reader is closed in finally, whether or
        /// not the read succeeded.
        /// </summary>
        internal static string[] GetLibs(string libPath)
        {
            TextReader reader = null;
            string text = null;
            try
            {
                reader = File.OpenText(libPath);
                text = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.frontedLog.Error("加载动态库配置文件异常:" + ex.ToString());
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            if (text == null)
                return null;
            // Line feeds are removed and the text is split on carriage returns:
            // "a.dll\r\nb.dll\r\n" trims to "a.dll\r\nb.dll", becomes "a.dll\rb.dll" and splits
            // into two entries. A file with line feeds only collapses into a single entry.
            text = text.Trim().Replace("\n", "");
            return text.Split('\r');
        }

        /// <summary>
        /// Localization key for the message thrown when compiling the generated solution fails;
        /// both generators use it.
        /// </summary>
        private const string _CompileDefeatedTipsKey = "Compile Defeated";
        /// <summary>
        /// WPF generator, run on the worker task. It loads the designer XML from the document
        /// manager's buffer, copies the optional icon, fills the language, main-window XAML, code
        /// and app-config placeholders, and creates the solution. It then compiles and cleans up
        /// according to solutionType. Any failure, including a failed compile, is logged and shown,
        /// and no success message appears.
        /// </summary>
        void CreateCode()
        {
            try
            {
                DocumentManager.Instance().isSolutionDesignerBuffer_Loaded = false;
                var stream = DocumentManager.Instance().SolutionDesignerBuffer;

                // The buffer is a shared stream that may have been read before, so it is rewound
                // before parsing.
                stream.Position = 0;
                XmlDocument doc = new XmlDocument();
                doc.Load(stream);
                using (CodeCreateManager codeCreateManager = new CodeCreateManager())
                {
                    // The icon is optional: without a file at iconPath, IcoName is not set and
                    // nothing is copied.
                    if (File.Exists(iconPath))
                    {
                        codeCreateManager.IcoName = Path.GetFileName(iconPath);
                        codeCreateManager.AddContentInfo(codeCreateManager.IcoName);
                        // The icon goes into the project folder
                        // solutionPath\solutionName\solutionName. If creating that folder fails,
                        // only a log entry is written; the File.Copy below then throws into the
                        // outer catch.
                        string solutionPath2 = Path.Combine(solutionPath, solutionName, solutionName);
                        if (!Directory.Exists(solutionPath2))
                            try
                            {
                                Directory.CreateDirectory(solutionPath2);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.frontedLog.Error(ex);

                            }
                        File.Copy(iconPath, Path.Combine(solutionPath2, codeCreateManager.IcoName), true);
                    }

                    var CsContent = new System.Text.StringBuilder();
                    var DesignerContent = new System.Text.StringBuilder();

                    // The generated code uses "Chinese" only when the current language key is
                    // "DefaultCH"; every other language gives "English".
                    codeCreateManager.AddFileStringParser("LanguageDefine", AppLocalizationService.GetLang("Language") == "DefaultCH" ? "Chinese" : "English");
                    // These two placeholders are registered empty before window generation and
                    // receive their content after it, from the builders the generation fills.
                    codeCreateManager.AddFileStringParser("MainWindow_CS_Part1", "");
                    codeCreateManager.AddFileStringParser("AppDataCenter_CS_Part1", "");
                    // ApplicationBase ends with a separator, so the appended ".\myLibs" resolves
                    // inside the application folder whatever the current directory is.
                    using (var fileStream = new System.IO.FileStream(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @".\myLibs\FrontendUI.WPF\Config\MainWindow.xaml", System.IO.FileMode.Open))
                    {
                        XmlDocument windowTemplate = new XmlDocument();
                        windowTemplate.Load(fileStream);
                        // Cleared so every export numbers controls and bindings from _0 again
                        // instead of carrying on from the last export.
                        dic_Control.Clear();
                        dic_Source.Clear();
                        spDic.Clear();
                        // The main window is generated at level 0; CsContent receives the binding
                        // setup lines and DesignerContent the property declarations.
                        InsertWindowData(codeCreateManager, "MainWindow", 0, windowTemplate, doc, CsContent, DesignerContent, "");
                    }

                    using (var fileStream = new System.IO.FileStream(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @".\myLibs\FrontendUI.WPF\Config\App.Config.xaml", System.IO.FileMode.Open))
                    {
                        string appXaml = (new StreamReader(fileStream)).ReadToEnd();
                        codeCreateManager.AddFileStringParser("App_Config", appXaml);
                        codeCreateManager.AddFileStringParser("MainWindow_CS_Part1", CsContent.ToString());
                        codeCreateManager.AddFileStringParser("AppDataCenter_CS_Part1", DesignerContent.ToString());

                        // When CreateVsSolution returns false, nothing is compiled, no message is
                        // shown and Explorer is not opened.
                        if (codeCreateManager.CreateVsSolution(solutionPath, solutionName, projectName, false))
                        {
                            
                            // 获取解决方案文件路径
                            var path = Path.Combine(solutionPath, solutionName, solutionName + ".sln");

                            // 如果是可执行文件
                            if (solutionType.Equals("1"))
                            {
                                // 编译解决方案
                                if (!codeCreateManager.CompileCode(path))
                                {
                                    // A failed compile throws into the outer catch, which shows
                                    // the localized failure text and skips the cleanup and the
                                    // success message.
                                    throw new Exception(AppLocalizationService.GetLang(_CompileDefeatedTipsKey));
                                }

                                try
                                {
                                    // 删除编译生成的解决方案文件
                                    if (File.Exists(path))
                                    {
                                        // Only after a successful compile are the solution file,
                                        // the project source folder, the .vs folder and tempObj
                                        // removed, leaving just the built output. A cleanup
                                        // failure is only logged, because the build itself
                                        // succeeded.
                                        File.Delete(path);
                                    }
                                    var filePath = Path.Combine(solutionPath, solutionName, solutionName);
                                    if (Directory.Exists(filePath))
                                    {
                                        Directory.Delete(filePath, true);
                                    }
                                    // 删除编译生成文件
                                    var vsFilePath = Path.Combine(solutionPath, solutionName, ".vs");
                                    if (Directory.Exists(vsFilePath))
                                    {
                                        Directory.Delete(vsFilePath, true);
                                    }
                                    var tempObjPath = Path.Combine(solutionPath, solutionName, @"Public_Release\tempObj");
                                    if (Directory.Exists(tempObjPath))
                                    {
                                        Directory.Delete(tempObjPath, true);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    LogHelper.frontedLog.Error(ex);
                                }
                            }
                            // 如果是源码
                            else if (solutionType.Equals("2"))
                            {
                            }
                            // 如果是工程
                            else
                            {
                                // Any solutionType other than "1" or "2" is compiled too, but
                                // every generated file is kept.
                                if (!codeCreateManager.CompileCode(path))
                                {
                                    throw new Exception(AppLocalizationService.GetLang(_CompileDefeatedTipsKey));
                                }
                            }

                            // Shown for all three export types; Explorer then opens the export
                            // root solutionPath\solutionName.
                            DorderixMessageBox.Show(AppLocalizationService.GetLang("导出") + AppLocalizationService.GetLang("成功"));
                            // 唤起文件管理器打开生成的解决方案
                            System.Diagnostics.Process.Start("explorer.exe", Path.Combine(solutionPath, solutionName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
                DorderixMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Code-behind template for a sub window. [WinName] is replaced by the window class name,
        /// and ${MainWindow_CS_Part0} is redirected to that window's own part placeholder.
        /// ${StandardHeader.C#} and ${StandardNamespace} are left for CodeCreateManager to fill.
        /// </summary>
        private static string SubWindowCon = "${StandardHeader.C#}\r\nusing System;\r\nusing System.Windows;\r\n\r\nnamespace ${StandardNamespace}\r\n{\r\n    /// <summary>\r\n    /// [WinName].xaml\r\n    /// </summary>\r\n    public partial class [WinName]\r\n    {\r\n        public [WinName]()\r\n        {\r\n            InitializeComponent();\r\n            this.DataContext = AppDataCenter.CreateInstance();\r\n        }\r\n${MainWindow_CS_Part0}\r\n    }\r\n}";
        
        /// <summary>
        /// Builds the XAML of one window. The designer XML is parsed into a RootControl on the UI
        /// thread to read its real size, title and header brush, and the design root is imported
        /// into a copy of the window template. Design-surface attributes are stripped,
        /// AddControlCode names and wires the controls, and the window attributes come from the
        /// parsed control. Finally the XAML, and at level above 0 a separate window class, are
        /// registered with the manager.
        /// </summary>
        void InsertWindowData(CodeCreateManager codeCreateManager, string winName, int level, XmlDocument windowTemplate, XmlDocument doc, StringBuilder bindingContent, StringBuilder bindingPropertyContent, string subWindowTitle)
        {

            // For example, "MainWindow" gives "MainWindow_CS_Part0". It is registered empty first
            // so the placeholder resolves even if nothing is added, and it is overwritten with
            // winContent0 at the end.
            var winPartName = winName + "_CS_Part0";
            codeCreateManager.AddFileStringParser(winPartName, "");
            var winContent0 = new System.Text.StringBuilder();

            // The designer document's first child must be the root control element; an XML
            // declaration or comment before it would be imported instead.
            var book = doc.FirstChild;
            //真实大小
            FrontendUI.WPF.Controls.RootControl ctrl = null;
            // XamlReader.Parse creates WPF objects, so it must run on the UI thread;
            // Dispatcher.Invoke blocks this worker until parsing finishes. The root must parse to
            // a RootControl, because the size reads further down dereference ctrl.
            this.fWindow.Dispatcher.Invoke(() =>
            {
                ctrl = System.Windows.Markup.XamlReader.Parse(doc.InnerXml) as FrontendUI.WPF.Controls.RootControl;
            });

            // The template is cloned so it stays unchanged. ImportNode deep-copies the design root
            // into the clone's document so it can be appended to the clone's last node, the window
            // element.
            var windoc = windowTemplate.Clone() as System.Xml.XmlDocument;
            var newBook = windoc.ImportNode(book, true);
            var windowElement = windoc.LastChild;
            windowElement.AppendChild(newBook);

            //如果不是Root类控件 移除Loaded和Closing事件
            ArrayList attArray;
            // Loaded and Closing handlers stay on the window only when the parsed root is a Root;
            // other RootControl roots lose them.
            if (!(ctrl is Root))
            {
                // Attributes are copied into an ArrayList before any are removed, because removing
                // from an XmlAttributeCollection while enumerating it would break the enumeration.
                attArray = new ArrayList();
                if (windowElement.Attributes != null)
                    attArray.AddRange(windowElement.Attributes);
                foreach (System.Xml.XmlAttribute att in attArray)
                {
                    if (att.Name == "Loaded" || att.Name == "Closing")
                    {
                        windowElement.Attributes?.Remove(att);
                    }
                }
            }

            attArray = new ArrayList();
            if (newBook.Attributes != null)
                attArray.AddRange(newBook.Attributes);
            foreach (System.Xml.XmlAttribute att in attArray)
            {
                // Namespace declarations, mc: attributes and the title, size and header-brush
                // attributes are removed from the design root. The window element receives title,
                // size and brush instead, computed from the parsed control, so they are not
                // duplicated on the inner element.
                if (att.Name.StartsWith("xmlns") || att.Name.StartsWith("mc:") || att.Name == "Title" || att.Name == "Size" || att.Name == "Width" || att.Name == "Height" || att.Name == "HeaderBrush")
                {
                    newBook.Attributes.Remove(att);
                }
            }

            var contentNodes = newBook.ChildNodes.OfType<System.Xml.XmlNode>().ToList();

            // Only the first child whose name contains ".Resource" is removed, for example a
            // Root.Resources element; a second resources element would stay.
            var subdocument = contentNodes.FirstOrDefault(x => x.Name.Contains(@".Resource"));
            if (subdocument != null)
            {
                newBook.RemoveChild(subdocument);
            }

            //对象全部添加
            AddControlCode(codeCreateManager, level, windowTemplate, windoc, bindingContent, bindingPropertyContent, newBook, winContent0);

            // The parsed control's properties belong to the UI thread, so they are read inside a
            // second Invoke.
            this.fWindow.Dispatcher.Invoke(() =>
            {
                // The Root's title wins when it is non-empty; otherwise subWindowTitle is used,
                // which the main window receives as "".
                if ((ctrl is Root) && !string.IsNullOrEmpty((ctrl as FrontendUI.WPF.Controls.Root).Title))
                {

                    CodingHelper.AddAttributeWidthValue(windoc, windowElement, "Title", (ctrl as FrontendUI.WPF.Controls.Root).Title);

                }
                else
                {
                    CodingHelper.AddAttributeWidthValue(windoc, windowElement, "Title", subWindowTitle);
                }
                // SolidColorBrush.ToString gives the color as an ARGB hex string: 33 is 0x21, so
                // this writes "#FF212121".
                CodingHelper.AddAttributeWidthValue(windoc, windowElement, "BorderBrush", new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(33, 33, 33)).ToString());
                CodingHelper.AddAttributeWidthValue(windoc, windowElement, "SizeAble", "False");
                // The window is made larger than the designed content: a design of 800 by 600
                // gives Height "634" and Width "804".
                CodingHelper.AddAttributeWidthValue(windoc, windowElement, "Height", (ctrl.Height + 34).ToString());
                CodingHelper.AddAttributeWidthValue(windoc, windowElement, "Width", (ctrl.Width + 4).ToString());
                if (ctrl.HeaderBrush != null)
                {
                    // A solid brush prints as a color string that works as an attribute value.
                    // Gradient brushes print their type name instead, so for them the designer's
                    // own Root.HeaderBrush element is copied over as a property element.
                    string name = ctrl.HeaderBrush.ToString();
                    if (name != "System.Windows.Media.LinearGradientBrush" && name != "System.Windows.Media.RadialGradientBrush")
                        CodingHelper.AddAttributeWidthValue(windoc, windowElement, "HeaderBrush", ctrl.HeaderBrush.ToString());
                    else
                    {
                        var headerBrushNode = contentNodes.FirstOrDefault(x => x.Name.Contains(@"Root.HeaderBrush"));
                        if (headerBrushNode != null)
                        {
                            // The element is built in a throwaway document under the namespace of
                            // the window's first child and named after the window, for example
                            // "<WindowName>.HeaderBrush". It is then imported into windoc and
                            // placed first inside the window element.
                            var headerBrushElement = new XmlDocument().CreateNode(XmlNodeType.Element, windowElement.Name + ".HeaderBrush", windowElement.FirstChild.NamespaceURI);
                            headerBrushElement.InnerXml = headerBrushNode.InnerXml;
                            var importedHeaderBrush = windowElement.OwnerDocument.ImportNode(headerBrushElement, true);

                            windowElement.InsertBefore(importedHeaderBrush, windowElement.FirstChild);

                            // The source node is removed from the content after copying.
                            // AddControlCode skipped it earlier, so it never received a name.
                            newBook.RemoveChild(headerBrushNode);
                        }
                    }

                }

                // Stretch makes the design root fill the window regardless of the size the
                // designer gave it.
                CodingHelper.AddAttributeWidthValue(windoc, newBook, "HorizontalAlignment", HorizontalAlignment.Stretch.ToString());
                CodingHelper.AddAttributeWidthValue(windoc, newBook, "VerticalAlignment", VerticalAlignment.Stretch.ToString());

            });

            using (var stream = new System.IO.MemoryStream())
            {
                windoc.Save(stream);
                var sr = new StreamReader(stream);
                stream.Position = 0;
                var xaml = sr.ReadToEnd();
                // The XML is reformatted so each namespace declaration and the Title start on
                // their own line, and the controls namespace declaration with that exact assembly
                // text is dropped from the output.
                xaml = xaml.Replace(" xmlns", "\r\n    xmlns").Replace(" Title", "\r\n    Title").Replace(@"xmlns:controls=""clr-namespace:FrontendUI.WPF.Controls;assembly=FrontendUI.WPF""", "");

                // For a root that is not a Root, the class name ending in ".MainWindow" is renamed
                // to winName plus level. For example, winName "MainWindow" at level 0 gives
                // ".MainWindow0".
                if (!(ctrl is Root))
                {

                    xaml = xaml.Replace(".MainWindow\"", "." + winName + level.ToString() + "\"");
                }

                // The XAML part name includes the level, for example "MainWindow0_Xaml_Part0",
                // while the code part name above does not.
                var winPartXamlName = winName + level.ToString() + "_Xaml_Part0";
                codeCreateManager.AddFileStringParser(winPartXamlName, xaml);

                // Only sub windows get their own code-behind from SubWindowCon; the main window's
                // code-behind comes from the manager's template.
                if (level > 0)
                {
                    string subWindowCode = SubWindowCon.Replace("[WinName]", winName + level.ToString());
                    subWindowCode = subWindowCode.Replace("${MainWindow_CS_Part0}", "${" + winPartName + "}");

                    codeCreateManager.AddOtherWindowCode(winName + level.ToString(), "${" + winPartXamlName + "}", subWindowCode);
                }

                codeCreateManager.AddFileStringParser(winPartName, winContent0.ToString());
            }
        }
        /// <summary>
        /// Attribute value that GetAttributeByPropertyName treats the same as a missing attribute.
        /// </summary>
        const string _XamlNullKey = "{x:Null}";

        /// <summary>
        /// Walks the direct children of a container node. Each child gets an x:Name from
        /// dic_Control, and for known control types C# lines that assign the design-time settings
        /// are appended to bindingContent. Tab and GroupBox containers are walked recursively.
        /// Finally a fixed list of attributes is stripped from the child, and every attribute read
        /// in the switch is on that list.
        /// </summary>
        void AddControlCode(CodeCreateManager codeCreateManager, int level, XmlDocument windowTemplate, XmlDocument windoc, StringBuilder bindingContent, StringBuilder bindingPropertyContent, XmlNode newBook, StringBuilder mainCodeContent)
        {
            // The count is read once. The loop changes attributes and grandchildren but never adds
            // or removes direct children of newBook, so indexing stays valid.
            var count = newBook.ChildNodes.Count;

            for (var i = 0; i < count; i++)
            {
                var child = newBook.ChildNodes[i];
                var child_localName = child.LocalName;

                //跳过旧版本导出的Root属性节点
                if (child_localName == @"Root.Background" || child_localName == @"Root.HeaderBrush")
                {
                    continue;
                }

                string controlName;

                // Counters are not reset between containers, so numbering runs on through nested
                // content. A Label in the main grid becomes Label_0, and a later Label inside a
                // GroupBox becomes Label_1.
                if (!dic_Control.Keys.Contains(child_localName))
                {
                    dic_Control.Add(child_localName, 0);
                }
                else
                {
                    dic_Control[child_localName]++;
                }

                controlName = child_localName + "_" + dic_Control[child_localName];
                // The name goes into the XAML language namespace, so it becomes x:Name, and the
                // generated code can refer to the control by that identifier.
                CodingHelper.AddAttributeWidthValue(windoc, child, "Name", controlName, "http://schemas.microsoft.com/winfx/2006/xaml");

                ArrayList attArray;

                // Two emitters share the work. AddControlSourceSetCode writes a runtime lookup,
                // name.Prop = VmSolution.Instance["value"]. AddControlSourceSetCode2 writes the
                // value as literal text, name.Prop = new StringBuilder("value"). The choice per
                // property decides whether the value is resolved against the solution at runtime
                // or kept as text.
                switch (child_localName)
                {
                    case "ImageControl":
                         
                        var source = GetSourceByBindingPath(child, "image");

                        var imageSourceInfo = GetAttributeByPropertyName(child, "ImageSourceInfo");//非绑定

                        if (imageSourceInfo != null)
                        {
                            AddControlSourceSetCode(bindingContent, controlName, "ImageSource", imageSourceInfo);

                        }

                        var ShapeObjectPathInfo = GetAttributeByPropertyName(child, "ShapeObjectPath");//非绑定

                        if (ShapeObjectPathInfo != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ShapeObjectPathSource", ShapeObjectPathInfo);

                        }


                        var layerOverlayInfo1 = GetAttributeByPropertyName(child, "LayerOverlayInfo1");//非绑定

                        if (layerOverlayInfo1 != null)
                        {
                            AddControlSourceSetCode(bindingContent, controlName, "LayerOverlayInfo1Source", layerOverlayInfo1);
                        }


                        var layerOverlayInfo2 = GetAttributeByPropertyName(child, "LayerOverlayInfo2");//非绑定

                        if (layerOverlayInfo2 != null)
                        {
                            AddControlSourceSetCode(bindingContent, controlName, "LayerOverlayInfo2Source", layerOverlayInfo2);
                        }


                        var layerOverlayInfo3 = GetAttributeByPropertyName(child, "LayerOverlayInfo3");//非绑定

                        if (layerOverlayInfo3 != null)
                        {
                            AddControlSourceSetCode(bindingContent, controlName, "LayerOverlayInfo3Source", layerOverlayInfo3);
                        }


                       
                        break;
                    case "MultiImageControl":

                        var NumberOfScreens = GetAttributeByPropertyName(child, "NumberOfScreens");

                        if (NumberOfScreens != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "NumberOfScreensSource", NumberOfScreens);
                        }

                        var MultiImageData = GetAttributeByPropertyName(child, "MultiImageData");//非绑定

                        if (MultiImageData != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "MultiImageDataSource", MultiImageData);
                        }

                        break;
                    case "Controller":

                        var dataSourceInfo = GetAttributeByPropertyName(child, "DataSourceInfo");//非绑定

                        if(dataSourceInfo != null)
                        {
                            // "AllProcess" is turned into an empty lookup path, so the generated
                            // line is the same as when the attribute is absent.
                            if(dataSourceInfo == "AllProcess")
                            {
                                dataSourceInfo = "";
                            }
                            AddControlSourceSetCode(bindingContent, controlName, "DataSource", dataSourceInfo);
                        }
                        else
                        {
                            //默认当前所有流程
                            AddControlSourceSetCode(bindingContent, controlName, "DataSource", "");
                        }

                        var ControlType = GetAttributeByPropertyName(child, "ControlType");//非绑定
                        if (ControlType != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ControlTypeSource", ControlType);
                        }
                        else
                        {
                            // Without a ControlType attribute the generated code receives the
                            // literal "Both".
                            AddControlSourceSetCode2(bindingContent, controlName, "ControlTypeSource", "Both");
                        }
                        break;
                    case "OKNGControl":
                            
                        var bindingPath = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath != null)
                        {
                            AddControlSourceSetCode(bindingContent, controlName, "DataSource", bindingPath);
                        }

                        var OKContent = GetAttributeByPropertyName(child, "OKContent");//非绑定

                        if (OKContent != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "OKContentSource", OKContent);

                        }

                        var NGContent = GetAttributeByPropertyName(child, "NGContent");//非绑定

                        if (NGContent != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "NGContentSource", NGContent);

                        }


                        break;
                    case "WorkStatusControl":

                        var dataSourceInfo1 = GetAttributeByPropertyName(child, "DataSourceInfo");//非绑定

                        if (dataSourceInfo1 != null)
                        {
                            if (dataSourceInfo1 == "AllProcess")
                            {
                                dataSourceInfo1 = "";
                            }

                            AddControlSourceSetCode(bindingContent, controlName, "DataSource", dataSourceInfo1);

                        }

                        
                       

                        break;
                    case "Label":

                        CodingHelper.AddAttributeWidthValue(windoc, child, "Width", "Auto");

              
                        var LabelValueType = GetAttributeByPropertyName(child, "LabelValueType");//非绑定

                        if (LabelValueType != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ValueTypeSource", LabelValueType);

                        }

                        var format = GetAttributeByPropertyName(child, "Format");//非绑定

                        if (format != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "FormatSource", format);

                        }


                        var bindingPath2 = GetAttributeByPropertyName(child, "BindingPath");

                        if (bindingPath2 != null)
                        {
                            // A Label bound to "SolutionPath" gets that name as literal text;
                            // every other binding path becomes a runtime lookup.
                            if(bindingPath2== "SolutionPath")
                            {
                                AddControlSourceSetCode2(bindingContent, controlName, "TextSource", bindingPath2);
                            }
                            else
                            {
                                AddControlSourceSetCode(bindingContent, controlName, "TextSource", bindingPath2);
                            }
                           
                        }

                        var text0 = GetAttributeByPropertyName(child, "Text");//非绑定

                        if (text0 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "TextDataSource", text0);

                        }

                     

                        break;
                    case "TableControl":
                        var RowCount = GetAttributeByPropertyName(child, "RowCount");//非绑定

                        if (RowCount != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "RowCountSource", RowCount);

                        }
                        var ColumnCout = GetAttributeByPropertyName(child, "ColumnCout");//非绑定

                        if (ColumnCout != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ColumnCountSource", ColumnCout);
                        }

                        var ColumnsData = GetAttributeByPropertyName(child, "ColumnsData");//非绑定

                        if (ColumnsData != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ColumnsDataSource", ColumnsData);
                        }

                        break;
                    case "BooleanParamControl":
                        
                        var bindingPath1 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath1 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "DataSource", bindingPath1);
                        }
                        break;
                    case "NumbericParamControl":

                        var paramType = GetAttributeByPropertyName(child, "ParamType");//非绑定

                        if (paramType != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ParamTypeSource", paramType);
                        }

                        var bindingPath3 = GetAttributeByPropertyName(child, "BindingPath");

                        if (bindingPath3 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "NumbericParamSource", bindingPath3);
                        }

                        var bindingPath5 = GetAttributeByPropertyName(child, "TheNumberOfDecimalPlaces");

                        if (bindingPath5 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "TheNumberOfDecimalPlacesSource", bindingPath5);
                        }

                       
                        break;
                    case "StringParamControl":
                        var bindingPath4 = GetAttributeByPropertyName(child, "BindingPath");

                        if (bindingPath4 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "TextSource", bindingPath4);
                        }

                        break;
                    case "CalculatorParamControl":
                        var bindingPath0 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath0 != null)
                        {
                            AddControlSourceSetCode(bindingContent, controlName, "DataSource", bindingPath0);
                        }

                        break;
                    case "CommandButton":
                        var bindingPath6 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath6 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "DataSource", bindingPath6);
                        }

                        var valuetype =  GetAttributeByPropertyName(child, "ValueType");//非绑定

                        if(valuetype != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ValueTypeSource", valuetype);
                        }

                        break;
                    case "PicBox":

                        var ImageData = GetAttributeByPropertyName(child, "ImageData");//非绑定

                        if (ImageData != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "DataSource", ImageData);
                        }

                        break;
                    case "SubWindow":

                        var Document = GetAttributeByPropertyName(child, "Document");//非绑定

                        if (Document != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "DocumentDataSource", Document);
                        }

                        var text2 = GetAttributeByPropertyName(child, "Text");//非绑定

                        if (text2 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "TextDataSource", text2);
                        }

                        var winPassword = GetAttributeByPropertyName(child, "SubWindowPassword");//非绑定

                        if (winPassword != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "SubWindowPasswordSource", winPassword);
                        }

                        break;
                    case "Tab":
                        // Each tab item loses its Header attribute, and its first child is walked
                        // as the content container. The tab items themselves are not counted or
                        // named.
                        foreach (System.Xml.XmlNode node in child.ChildNodes)
                        {
                            var nodeHeader = node.Attributes?.OfType<XmlAttribute>().FirstOrDefault(p => p.Name == @"Header");
                            if (nodeHeader != null)
                            {
                                node.Attributes?.Remove(nodeHeader);
                            }

                            var fc = node.FirstChild;

                            AddControlCode(codeCreateManager, level, windowTemplate, windoc, bindingContent, bindingPropertyContent, fc, mainCodeContent);
                        }

                        break;
                    case "SignalStatusLightControl":
                        var bindingPath7 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath7 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "DataSource", bindingPath7);
                        }

                        var SignalLightContent = GetAttributeByPropertyName(child, "SignalLightContent");//非绑定

                        if (SignalLightContent != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "SignalLightContentDataSource", SignalLightContent);
                        }

                        break;
                    case "GroupBox":

                        // Only children whose qualified name is exactly "Grid" are walked; a
                        // prefixed or differently typed content element is skipped.
                        foreach (System.Xml.XmlNode child1 in child.ChildNodes)
                        {
                            if (child1.Name == @"Grid")
                            {
                                AddControlCode(codeCreateManager, level, windowTemplate, windoc, bindingContent, bindingPropertyContent, child1, mainCodeContent);
                            }
                        }
                        break;
                    case "ConditionalLightControl":
                        var bindingPath8 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath8 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "DataSource", bindingPath8);
                        }

                        var paramType1 = GetAttributeByPropertyName(child, "ParamType");//非绑定

                        if (paramType1 != null)
                        {
                            AddControlSourceSetCode2(bindingContent, controlName, "ParamTypeSource", paramType1);
                        }

                        break;
                    default:
                        break;
                }

                attArray = new ArrayList();
                if (child.Attributes != null)
                    attArray.AddRange(child.Attributes);
                // The attributes removed here are the settings that were turned into code above,
                // plus a few more. Values turned into code do not stay in the XAML as well.
                foreach (System.Xml.XmlAttribute att in attArray)
                {
                    switch (att.Name)
                    {
                        case "BindingPath":
                        case "ImageData":
                        case "ShapeObjectPath":
                        case "ValueType":
                        case "Document":
                        case "TheNumberOfDecimalPlaces":
                        case "ImageSourceInfo":
                        case "Text":
                        case "Format":
                        case "LabelValueType":
                        case "RowCount":
                        case "ColumnCout":
                        case "ColumnsData":
                        case "DataSourceInfo":
                        case "MultiImageData":
                        case "NumberOfScreens":
                        case "LayerOverlayInfo1":
                        case "LayerOverlayInfo2":
                        case "LayerOverlayInfo3":
                        case "ItemCount":
                        case "Graphics":
                        case "SignalLightContent":
                        case "ControlType":
                        case "SubWindowPassword":
                        case "ParamType":
                        case "CommandType":
                        case "NGContent":
                        case "OKContent":
                        case "OverRideWidth":
                        case "Width":
                            child.Attributes.Remove(att);
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Emits one 16-space-indented line that assigns a runtime lookup. Example: "Label_0",
        /// "TextSource", "Flow1.Out" gives Label_0.TextSource = VmSolution.Instance["Flow1.Out"];.
        /// The value is placed between quotes as it stands, so a value containing a quote or a
        /// backslash sequence changes the generated literal.
        /// </summary>
        private void AddControlSourceSetCode(StringBuilder sb, string controlName, string propertyName, string imageSourcePath)
        {
            sb.Append(@"                " + controlName + "." + propertyName + " = VmSolution.Instance[\"" + imageSourcePath + "\"];").Append(Environment.NewLine);
        }

        /// <summary>
        /// Same line shape, but the value becomes literal text. Example: "OKNGControl_0",
        /// "OKContentSource", "OK" gives OKNGControl_0.OKContentSource = new StringBuilder("OK");.
        /// </summary>
        private void AddControlSourceSetCode2(StringBuilder sb, string controlName, string propertyName, string imageSourcePath)
        {
            sb.Append(@"                " + controlName + "." + propertyName + " = new StringBuilder(\"" + imageSourcePath + "\");").Append(Environment.NewLine);
        }

        /// <summary>
        /// Emits a boolean assignment parsed at runtime: value "True" gives name.Prop =
        /// Convert.ToBoolean("True");.
        /// </summary>
        void AddControlSourceSetCode2Bool(StringBuilder sb, string controlName, string propertyName, string imageSourcePath)
        {
            sb.Append(@"                " + controlName + "." + propertyName + " = Convert.ToBoolean(\"" + imageSourcePath + "\");").Append(Environment.NewLine);
        }

        /// <summary>
        /// Emits a brush assignment converted at runtime by BrushConverter, for example from
        /// "#FF0000".
        /// </summary>
        void AddControlSourceSetCode2Brush(StringBuilder sb, string controlName, string propertyName, string imageSourcePath)
        {
            sb.Append(@"                " + controlName + "." + propertyName + " = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter().ConvertFromString(\"" + imageSourcePath + "\"));").Append(Environment.NewLine);
        }

        void AddControlSourceSetCode2Double(StringBuilder sb, string controlName, string propertyName, string imageSourcePath)
        {
            sb.Append(@"                " + controlName + "." + propertyName + " = Convert.ToDouble(\"" + imageSourcePath + "\");").Append(Environment.NewLine);
        }




        /// <summary>
        /// Returns the variable name for a binding path, creating it on first use. A new name comes
        /// from the propertyType counter: "image" first gives ImageSource_0, then ImageSource_1.
        /// The binding setup and the property declaration are written only when the name is
        /// created, so repeated paths produce no duplicate members. A XAML binding is added
        /// whenever controlPropertyName is non-empty.
        /// </summary>
        string AddControlCode(XmlDocument windoc, XmlNode child, StringBuilder bindingContent, StringBuilder bindingPropertyContent, string bindingPath, string propertyType, string controlPropertyName, System.Windows.Data.BindingMode mode = System.Windows.Data.BindingMode.Default, bool isArray = false)
        {
            string name = "";

            //属性变量导入
            if (spDic.Keys.Contains(bindingPath))
            {
                name = spDic[bindingPath];
            }
            else
            {
                if (!dic_Control.Keys.Contains(propertyType))
                {
                    dic_Control.Add(propertyType, 0);
                }
                else
                {
                    dic_Control[propertyType]++;
                }
                string sourceName = GetSourseNameByType(propertyType);
                name = sourceName + "_" + dic_Control[propertyType];
                spDic.Add(bindingPath, name);
                CodingHelper.SetPropertyBindingCode(bindingContent, name, bindingPath, isArray);
                CodingHelper.SetPropertyCode(bindingPropertyContent, name);
            }

            //Xaml绑定
            if (!String.IsNullOrEmpty(controlPropertyName))
            {
                CodingHelper.SetXamlBindingCode(windoc, child, controlPropertyName, name, mode);
            }

            return name;
        }

        /// <summary>
        /// Capitalizes the first character and appends "Source": "image" gives "ImageSource". An
        /// empty name is returned unchanged. char.ToUpper uses the current culture.
        /// </summary>
        private string GetSourseNameByType(string name)
        {
            if (name.Length > 0)
                return char.ToUpper(name.First()).ToString() + name.Substring(1, name.Length - 1) + "Source";
            return name;
        }

        /// <summary>
        /// Matches the attribute by its qualified name, prefix included, and returns the first
        /// match. The result is null when the node has no attribute collection (text and comment
        /// nodes have none), when the attribute is missing, or when its value is "{x:Null}". An
        /// empty value comes back as "".
        /// </summary>
        private string GetAttributeByPropertyName(XmlNode child, string name)
        {
            var att = child.Attributes?.OfType<XmlAttribute>().FirstOrDefault(p => p.Name == name)?.Value;

            if (att == _XamlNullKey)
            {
                att = null;
            }
            return att;
        }

        /// <summary>
        /// Unlike GetAttributeByPropertyName, this does not map "{x:Null}". With a BindingPath
        /// attribute, the data source is looked up by its value; without one, a default source for
        /// valueType is returned, or null when NeedDefault is false.
        /// </summary>
        private IDataSource GetSourceByBindingPath(XmlNode child, string valueType, bool NeedDefault = true)
        {
            var att = child.Attributes?.OfType<XmlAttribute>().FirstOrDefault(p => p.Name == "BindingPath");

            if (att != null)
            {
                return DataSourceHelper.FindDataSource(att.Value, valueType);
            }

            if (!NeedDefault)
            {
                return null;
            }

            return CodingHelper.GetDefaultSourceByValueType(valueType);
        }

        #region "WinForm"
        /// <summary>
        /// Set from the export dialog; BeginCreateCode sends "2" to the WinForms generator and
        /// every other value to WPF.
        /// </summary>
        private string projectType = string.Empty;
        /// <summary>
        /// Generated WinForms text. CsContent0 holds the data-source setup lines, DesignerContent0
        /// the control field declarations, and DesignerContent1 the statements that create, place
        /// and configure controls. CreateCodeWinform replaces all three at the start of each
        /// export.
        /// </summary>
        System.Text.StringBuilder CsContent0 = new System.Text.StringBuilder();
        System.Text.StringBuilder DesignerContent0 = new System.Text.StringBuilder();
        System.Text.StringBuilder DesignerContent1 = new System.Text.StringBuilder();

        /// <summary>
        /// WinForms generator. It follows CreateCode's flow, but produces designer statements
        /// instead of XAML, fills the Form1_CS_Part0, Designer_Part0 and Designer_Part1
        /// placeholders, and passes true as the last argument to CreateVsSolution. The solutionType
        /// handling after creation is the same as in CreateCode.
        /// </summary>
        void CreateCodeWinform()
        {
            try
            {
                var doc = GetDesignerPageXml();
                using (CodeCreateManager codeCreateManager = new CodeCreateManager())
                {
                    SetIconFun(codeCreateManager);

                    CsContent0 = new System.Text.StringBuilder();
                    DesignerContent0 = new StringBuilder();
                    DesignerContent1 = new StringBuilder();

                    codeCreateManager.AddFileStringParser("LanguageDefine", AppLocalizationService.GetLang("Language") == "DefaultCH" ? "Chinese" : "English");
                    // These placeholders are registered empty first and overwritten once
                    // InsertWindowDataWin has filled the three builders.
                    codeCreateManager.AddFileStringParser("Form1_CS_Part0", "");
                    codeCreateManager.AddFileStringParser("Designer_Part0", "");
                    codeCreateManager.AddFileStringParser("Designer_Part1", "");

                    // Cleared so control names restart at _0 for this export.
                    dic_Control.Clear();
                    dic_Source.Clear();
                    spDic.Clear();
                    InsertWindowDataWin(codeCreateManager, "Form1", 0, doc, "");


                    using (var fileStream = new System.IO.FileStream(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @".\myLibs\FrontendUI.WPF\Config\App.Config.xaml", System.IO.FileMode.Open))
                    {
                        string appXaml = (new StreamReader(fileStream)).ReadToEnd();
                        codeCreateManager.AddFileStringParser("App_Config", appXaml);
                        codeCreateManager.AddFileStringParser("Form1_CS_Part0", CsContent0.ToString());
                        codeCreateManager.AddFileStringParser("Designer_Part0", DesignerContent0.ToString());
                        codeCreateManager.AddFileStringParser("Designer_Part1", DesignerContent1.ToString());

                        if (codeCreateManager.CreateVsSolution(solutionPath, solutionName, projectName, true))
                        {
                            // 获取解决方案文件路径
                            var path = Path.Combine(solutionPath, solutionName, solutionName + ".sln");

                            // 如果是可执行文件
                            if (solutionType.Equals("1"))
                            {
                                // 编译解决方案
                                if (!codeCreateManager.CompileCode(path))
                                {
                                    throw new Exception(AppLocalizationService.GetLang(_CompileDefeatedTipsKey));
                                }

                                try
                                {
                                    // 删除编译生成的解决方案文件
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                    }
                                    var filePath = Path.Combine(solutionPath, solutionName, solutionName);
                                    if (Directory.Exists(filePath))
                                    {
                                        Directory.Delete(filePath, true);
                                    }
                                    // 删除编译生成文件
                                    var vsFilePath = Path.Combine(solutionPath, solutionName, ".vs");
                                    if (Directory.Exists(vsFilePath))
                                    {
                                        Directory.Delete(vsFilePath, true);
                                    }
                                    var tempObjPath = Path.Combine(solutionPath, solutionName, @"Public_Release\tempObj");
                                    if (Directory.Exists(tempObjPath))
                                    {
                                        Directory.Delete(tempObjPath, true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.frontedLog.Error(ex);
                                }
                            }
                            // 如果是源码
                            else if (solutionType.Equals("2"))
                            {
                            }
                            // 如果是工程
                            else
                            {
                                if (!codeCreateManager.CompileCode(path))
                                {
                                    throw new Exception(AppLocalizationService.GetLang(_CompileDefeatedTipsKey));
                                }
                            }

                            DorderixMessageBox.Show(AppLocalizationService.GetLang("导出") + AppLocalizationService.GetLang("成功"));
                            // 唤起文件管理器打开生成的解决方案
                            System.Diagnostics.Process.Start("explorer.exe", Path.Combine(solutionPath, solutionName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.frontedLog.Error(ex);
                DorderixMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns the design root into WinForms designer statements. The root's size is read on the
        /// UI thread, design attributes and resources are stripped, and the root is declared,
        /// sized, created, docked to fill, placed at 0,0, named and added to the form. Its children
        /// are then emitted under it. The root must carry an x:Name attribute, because .Value is
        /// read from the lookup result directly.
        /// </summary>
        void InsertWindowDataWin(CodeCreateManager codeCreateManager, string winName, int level, XmlDocument doc, string subWindowTitle)
        {
            var newBook = doc.FirstChild.Clone();
            FrontendUI.WPF.Controls.RootControl ctrl = null;
            int width = 0, height = 0;
            this.fWindow.Dispatcher.Invoke(() =>
            {
                ctrl = System.Windows.Markup.XamlReader.Parse(doc.InnerXml) as FrontendUI.WPF.Controls.RootControl;
                // The width passes only when its text parses as an integer. Example: 800 gives a
                // ClientSize width of 804, while a fractional or unset width ("NaN") falls back to
                // 726. Height works the same way: 600 gives 634, otherwise 568.
                width = int.TryParse(ctrl.Width.ToString(), out width) ? int.Parse(ctrl.Width.ToString()) + 4 : 726;
                height = int.TryParse(ctrl.Height.ToString(), out height) ? int.Parse(ctrl.Height.ToString()) + 34 : 568;
            });
            ArrayList attArray = new ArrayList();
            if (newBook.Attributes != null)
                attArray.AddRange(newBook.Attributes);
            foreach (System.Xml.XmlAttribute att in attArray)
            {
                // Same stripping as the WPF path, except that HeaderBrush stays on the root.
                if (att.Name.StartsWith("xmlns") || att.Name.StartsWith("mc:") || att.Name == "Title" || att.Name == "Size" || att.Name == "Width" || att.Name == "Height")
                {
                    newBook.Attributes.Remove(att);
                }
            }

            var contentNodes = newBook.ChildNodes.OfType<System.Xml.XmlNode>().ToList();

            var subdocument = contentNodes.FirstOrDefault(x => x.Name.Contains(@".Resource"));
            if (subdocument != null)
            {
                newBook.RemoveChild(subdocument);
            }

            string controlName = newBook.Attributes?.GetNamedItem("x:Name").Value;
            string controlLocalName = newBook.LocalName;
            // Statement order in DesignerContent1: ClientSize first, then the root's creation,
            // dock, location, name and its addition to the form's own Controls, before any child
            // statement.
            AddControlToDesigner(DesignerContent0, controlName, controlLocalName);
            SetClientSize(DesignerContent1, width, height);
            AddInitControl(DesignerContent1, controlName, controlLocalName);
            AddDockControl(DesignerContent1, controlName);
            AddLocationControl(DesignerContent1, controlName, 0, 0, 0, 0);
            AddNameControl(DesignerContent1, controlName);
            AddControlToChild(DesignerContent1, controlName);
            AddControlCodeWin(codeCreateManager, level, newBook, controlName);

        }

        /// <summary>
        /// Emits declaration, creation, optional FitSize, location, name, optional size, the parent
        /// Controls.Add and the type-specific settings for each child, recursing into Tab and
        /// GroupBox content with offsets that center it. Children are visited last to first, so
        /// names are numbered in reverse: the last Label becomes Label_0. The last XAML child is
        /// also added to Controls first, and in WinForms the first-added control is frontmost, just
        /// as later WPF children draw on top.
        /// </summary>
        void AddControlCodeWin(CodeCreateManager codeCreateManager, int level, XmlNode newBook, string parentName, double leftOffset = 0, double topOffset = 0)
        {
            var count = newBook.ChildNodes.Count;

            for (var i = count - 1; i >= 0; i--)
            {
                var child = newBook.ChildNodes[i];
                var child_localName = child.LocalName;

                string controlName;
                if (!dic_Control.Keys.Contains(child_localName))
                {
                    dic_Control.Add(child_localName, 0);
                }
                else
                {
                    dic_Control[child_localName]++;
                }

                controlName = child_localName + "_" + dic_Control[child_localName];

                AddControlToDesigner(DesignerContent0, controlName, child_localName);
                AddInitControl(DesignerContent1, controlName, child_localName);


                bool value;
                // Emitted only when the attribute parses as a boolean. Parsing ignores case, so
                // "True" and "false" both work, and a missing or "{x:Null}" value emits nothing.
                if (bool.TryParse(GetAttributeByPropertyName(child, "FitSize"), out value))
                {
                    AddFitResult(DesignerContent1, controlName, value);
                }

                string margin = GetAttributeByPropertyName(child, "Margin");
                if (margin != null)
                {
                    // The first two Margin parts become the location, plus the parent's offsets.
                    // "10,20,0,0" with offsets 6 and 28 gives Point(16,48). Casting to int
                    // truncates, so 10.7 becomes 10.
                    var result = ConvertMarginToLocation(margin);
                    AddLocationControl(DesignerContent1, controlName, (int)result.Item1, (int)result.Item2, (int)leftOffset, (int)topOffset);
                }

                AddNameControl(DesignerContent1, controlName);

                string size = GetAttributeByPropertyName(child, "Size");
                if (size != null)
                {
                    // Size is parsed like Margin: "200,100" gives Size(200,100), and text with a
                    // number of parts other than two or four gives Size(0,0).
                    var result = ConvertMarginToLocation(size);
                    AddSizeControl(DesignerContent1, controlName, (int)result.Item1, (int)result.Item2);
                }

                // parentName is null only for the root, so every child here is added to its
                // container's Controls rather than to the form.
                AddControlToChild(DesignerContent1, controlName, parentName);

                switch (child_localName)
                {
                    case "ImageControl":

                        var source = GetSourceByBindingPath(child, "image");

                        var imageSourceInfo = GetAttributeByPropertyName(child, "ImageSourceInfo");//非绑定

                        if (imageSourceInfo != null)
                        {
                            AddControlSourceSetCode(CsContent0, controlName, "ImageSource", imageSourceInfo);

                        }

                        var ShapeObjectPathInfo = GetAttributeByPropertyName(child, "ShapeObjectPath");//非绑定

                        if (ShapeObjectPathInfo != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ShapeObjectPathSource", ShapeObjectPathInfo);

                        }


                        var layerOverlayInfo1 = GetAttributeByPropertyName(child, "LayerOverlayInfo1");//非绑定

                        if (layerOverlayInfo1 != null)
                        {
                            AddControlSourceSetCode(CsContent0, controlName, "LayerOverlayInfo1Source", layerOverlayInfo1);
                        }


                        var layerOverlayInfo2 = GetAttributeByPropertyName(child, "LayerOverlayInfo2");//非绑定

                        if (layerOverlayInfo2 != null)
                        {
                            AddControlSourceSetCode(CsContent0, controlName, "LayerOverlayInfo2Source", layerOverlayInfo2);
                        }


                        var layerOverlayInfo3 = GetAttributeByPropertyName(child, "LayerOverlayInfo3");//非绑定

                        if (layerOverlayInfo3 != null)
                        {
                            AddControlSourceSetCode(CsContent0, controlName, "LayerOverlayInfo3Source", layerOverlayInfo3);
                        }

                        // Style attributes are copied as quoted string assignments in the designer
                        // code, and only those that are present and not "{x:Null}".
                        new List<string>() { "HorizontalOffset", "CrossThickness", "ShowCross", "VerticalOffset", "CrossBrush", "Background", "BorderBrush" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });

                        break;
                    case "MultiImageControl":

                        var NumberOfScreens = GetAttributeByPropertyName(child, "NumberOfScreens");

                        if (NumberOfScreens != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "NumberOfScreensSource", NumberOfScreens);
                        }

                        var MultiImageData = GetAttributeByPropertyName(child, "MultiImageData");//非绑定

                        if (MultiImageData != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "MultiImageDataSource", MultiImageData);
                        }
                        new List<string>() { "CrossBrush", "Background", "BorderBrush" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "Controller":

                        var dataSourceInfo = GetAttributeByPropertyName(child, "DataSourceInfo");//非绑定

                        if (dataSourceInfo != null)
                        {
                            if (dataSourceInfo == "AllProcess")
                            {
                                dataSourceInfo = "";
                            }
                            AddControlSourceSetCode(CsContent0, controlName, "DataSource", dataSourceInfo);
                        }
                        else
                        {
                            //默认当前所有流程
                            AddControlSourceSetCode(CsContent0, controlName, "DataSource", "");
                        }

                        var ControlType = GetAttributeByPropertyName(child, "ControlType");//非绑定
                        if (ControlType != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ControlTypeSource", ControlType);
                        }
                        else
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ControlTypeSource", "Both");
                        }
                        new List<string>() { "ButtonColor", "IconColor", "BorderBrush" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "OKNGControl":

                        var bindingPath = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath != null)
                        {
                            AddControlSourceSetCode(CsContent0, controlName, "DataSource", bindingPath);
                        }

                        var OKContent = GetAttributeByPropertyName(child, "OKContent");//非绑定

                        if (OKContent != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "OKContentSource", OKContent);

                        }

                        var NGContent = GetAttributeByPropertyName(child, "NGContent");//非绑定

                        if (NGContent != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "NGContentSource", NGContent);

                        }

                        new List<string>() { "CornerRadius", "NGBackColor", "NGBorderColor", "NGBorderThickness", "NGFont", "NGForeColor", "OKBackColor", "OKBorderColor", "OKBorderThickness", "OKForeColor", "OKFont" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });

                        break;
                    case "WorkStatusControl":

                        var dataSourceInfo1 = GetAttributeByPropertyName(child, "DataSourceInfo");//非绑定

                        if (dataSourceInfo1 != null)
                        {
                            if (dataSourceInfo1 == "AllProcess")
                            {
                                dataSourceInfo1 = "";
                            }

                            AddControlSourceSetCode(CsContent0, controlName, "DataSource", dataSourceInfo1);

                        }

                        new List<string>() { "BusyBackColor", "BusyForeColor", "CornerRadius", "FreeBackColor", "FreeForeColor" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });

                        break;
                    case "Label":

                        var LabelValueType = GetAttributeByPropertyName(child, "LabelValueType");//非绑定

                        if (LabelValueType != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ValueTypeSource", LabelValueType);

                        }

                        var format = GetAttributeByPropertyName(child, "Format");//非绑定

                        if (format != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "FormatSource", format);

                        }


                        var bindingPath2 = GetAttributeByPropertyName(child, "BindingPath");

                        if (bindingPath2 != null)
                        {
                            if (bindingPath2 == "SolutionPath")
                            {
                                AddControlSourceSetCode2(CsContent0, controlName, "TextSource", bindingPath2);
                            }
                            else
                            {
                                AddControlSourceSetCode(CsContent0, controlName, "TextSource", bindingPath2);
                            }

                        }

                        var text0 = GetAttributeByPropertyName(child, "Text");//非绑定

                        if (text0 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "TextDataSource", text0);

                        }
                        new List<string>() { "Font", "Foregrond" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });

                        break;
                    case "TableControl":
                        var RowCount = GetAttributeByPropertyName(child, "RowCount");//非绑定

                        if (RowCount != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "RowCountSource", RowCount);

                        }
                        var ColumnCout = GetAttributeByPropertyName(child, "ColumnCout");//非绑定

                        if (ColumnCout != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ColumnCountSource", ColumnCout);
                        }

                        var ColumnsData = GetAttributeByPropertyName(child, "ColumnsData");//非绑定

                        if (ColumnsData != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ColumnsDataSource", ColumnsData);
                        }
                        new List<string>() { "Font", "RowTitleName", "Background", "BorderBrush", "Foreground" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });

                        break;
                    case "BooleanParamControl":

                        var bindingPath1 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath1 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "DataSource", bindingPath1);
                        }
                        break;
                    case "NumbericParamControl":

                        var paramType = GetAttributeByPropertyName(child, "ParamType");//非绑定

                        if (paramType != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ParamTypeSource", paramType);
                        }

                        var bindingPath3 = GetAttributeByPropertyName(child, "BindingPath");

                        if (bindingPath3 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "NumbericParamSource", bindingPath3);
                        }

                        var bindingPath5 = GetAttributeByPropertyName(child, "TheNumberOfDecimalPlaces");

                        if (bindingPath5 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "TheNumberOfDecimalPlacesSource", bindingPath5);
                        }

                        new List<string>() { "Font", "Background", "Foreground" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "StringParamControl":
                        var bindingPath4 = GetAttributeByPropertyName(child, "BindingPath");

                        if (bindingPath4 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "TextSource", bindingPath4);
                        }
                        new List<string>() { "Font", "Background", "Foreground" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "CalculatorParamControl":
                        var bindingPath0 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath0 != null)
                        {
                            AddControlSourceSetCode(CsContent0, controlName, "DataSource", bindingPath0);
                        }
                        new List<string>() { "Font", "Background", "Foreground" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "CommandButton":

                        // A literal default caption is written only when CommandButtonContent is
                        // missing; when present, the list below writes it, so exactly one
                        // assignment is emitted either way.
                        if (GetAttributeByPropertyName(child, "CommandButtonContent") == null)
                        {
                            AddPropertySetControl(DesignerContent1, controlName, "CommandButtonContent", "按钮");
                        }

                        var bindingPath6 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath6 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "DataSource", bindingPath6);
                        }

                        var valuetype = GetAttributeByPropertyName(child, "ValueType");//非绑定

                        if (valuetype != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ValueTypeSource", valuetype);
                        }
                        new List<string>() { "CommandButtonContent", "CornerRadius", "Font", "Background", "BorderBrush", "Foreground" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "PicBox":
                        var ImageData = GetAttributeByPropertyName(child, "ImageData");//非绑定

                        if (ImageData != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "DataSource", ImageData);
                        }
                        new List<string>() { "Stretch", "Background", "BorderBrush", "BorderThickness" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "SubWindow":

                        var Document = GetAttributeByPropertyName(child, "Document");//非绑定

                        if (Document != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "DocumentDataSource", Document);
                        }

                        var text2 = GetAttributeByPropertyName(child, "Text");//非绑定

                        if (text2 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "TextDataSource", text2);
                        }

                        var winPassword = GetAttributeByPropertyName(child, "SubWindowPassword");//非绑定

                        if (winPassword != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "SubWindowPasswordSource", winPassword);
                        }
                        new List<string>() { "CornerRadius", "Font", "ShowIcon", "Background", "BorderBrush", "Foreground" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "Tab":
                        foreach (System.Xml.XmlNode node in child.ChildNodes)
                        {
                            var nodeHeader = node.Attributes?.OfType<XmlAttribute>().FirstOrDefault(p => p.Name == @"Header");
                            if (nodeHeader != null)
                            {
                                node.Attributes?.Remove(nodeHeader);
                            }

                            var TabItemName = node.Attributes?.OfType<XmlAttribute>().FirstOrDefault(p => p.Name == @"TabItemName");
                            var nodelLocalName = node.LocalName;
                            // Every tab item must have a TabItemName attribute, because its value
                            // is read without a null check.
                            var tabItemNameS = TabItemName.Value;
                            if (!dic_Control.Keys.Contains(nodelLocalName))
                            {
                                dic_Control.Add(nodelLocalName, 0);
                            }
                            else
                            {
                                dic_Control[nodelLocalName]++;
                            }
                            string controlNodel = nodelLocalName + "_" + dic_Control[nodelLocalName];
                            AddControlToDesigner(DesignerContent0, controlNodel, nodelLocalName);
                            AddInitControl(DesignerContent1, controlNodel, nodelLocalName);
                            AddTabItemNameControl(DesignerContent1, controlNodel, tabItemNameS);

                            AddControlToChild(DesignerContent1, controlNodel, controlName);

                            var fc = node.FirstChild;

                            double childLeftOffset = 0;
                            double childTopOffset = 0;

                            // Content is centered inside the tab item. Tab 400 by 300 with content
                            // 380 by 220 gives left (400-380)/2 = 10 and top (300-40-220)/2 = 20.
                            // When the content sets Width or Height, the Tab must set it too,
                            // since double.Parse receives the Tab's value.
                            var width = GetAttributeByPropertyName(fc, "Width");
                            if (width != null)
                            {
                                childLeftOffset = (double.Parse(GetAttributeByPropertyName(child, "Width")) - double.Parse(width)) / 2;
                            }
                            var height = GetAttributeByPropertyName(fc, "Height");
                            if (height != null)
                            {
                                childTopOffset = (double.Parse(GetAttributeByPropertyName(child, "Height")) - 40 - double.Parse(height)) / 2;
                            }

                            AddControlCodeWin(codeCreateManager, level, fc, controlNodel, childLeftOffset, childTopOffset);
                        }

                        break;
                    case "SignalStatusLightControl":
                        var bindingPath7 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath7 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "DataSource", bindingPath7);
                        }

                        var SignalLightContent = GetAttributeByPropertyName(child, "SignalLightContent");//非绑定

                        if (SignalLightContent != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "SignalLightContentDataSource", SignalLightContent);
                        }

                        break;
                    case "GroupBox":

                        foreach (System.Xml.XmlNode child1 in child.ChildNodes)
                        {
                            if (child1.Name == @"Grid")
                            {
                                double childLeftOffset = 0;
                                double childTopOffset = 0;

                                var width = GetAttributeByPropertyName(child1, "Width");
                                if (width != null)
                                {
                                    // Without a Grid width the left offset is 6, and without a
                                    // height the top offset is 28. Group 300 by 200 with grid 280
                                    // by 160 gives left (300-280)/2 = 10 and top (200-28-160)/2 +
                                    // 28 = 34.
                                    childLeftOffset = (double.Parse(GetAttributeByPropertyName(child, "Width")) - double.Parse(width)) / 2;
                                }
                                else
                                {
                                    childLeftOffset = 6;
                                }
                                var height = GetAttributeByPropertyName(child1, "Height");
                                if (height != null)
                                {
                                    childTopOffset = (double.Parse(GetAttributeByPropertyName(child, "Height")) - 28 - double.Parse(height)) / 2 + 28;
                                }
                                else
                                {
                                    childTopOffset = 28;
                                }

                                AddControlCodeWin(codeCreateManager, level, child1, controlName, childLeftOffset, childTopOffset);
                            }
                        }
                        new List<string>() { "Header" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    case "ConditionalLightControl":
                        var bindingPath8 = GetAttributeByPropertyName(child, "BindingPath");//非绑定

                        if (bindingPath8 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "DataSource", bindingPath8);
                        }

                        var paramType1 = GetAttributeByPropertyName(child, "ParamType");//非绑定

                        if (paramType1 != null)
                        {
                            AddControlSourceSetCode2(CsContent0, controlName, "ParamTypeSource", paramType1);
                        }
                        new List<string>() { "GreaterThanTheValueColor", "LessThanTheValueColor", "DefaultValueColor", "GreaterThanTheValueBorderColor", "LessThanTheValueBorderColor", "DefaultValueBorderColor", "GreaterThanTheValueThreshold", "LessThanTheValueThreshold" }.ForEach(x =>
                        {
                            var value1 = GetAttributeByPropertyName(child, x);
                            if (value1 != null)
                            {
                                AddPropertySetControl(DesignerContent1, controlName, x, value1);
                            }
                        });
                        break;
                    default:
                        break;
                }
            }
        }

        XmlDocument GetDesignerPageXml()
        {
            // Rewinds the shared designer buffer before parsing so an earlier read does not leave
            // it at the end.
            var stream = DocumentManager.Instance().SolutionDesignerBuffer;
            stream.Position = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            return doc;
        }

        /// <summary>
        /// Same icon handling as CreateCode: optional icon, project folder created if missing, and
        /// a failure to create it only logged before the copy is tried.
        /// </summary>
        void SetIconFun(CodeCreateManager codeCreateManager)
        {
            if (File.Exists(iconPath))
            {
                codeCreateManager.IcoName = Path.GetFileName(iconPath);
                codeCreateManager.AddContentInfo(codeCreateManager.IcoName);
                string solutionPath2 = Path.Combine(solutionPath, solutionName, solutionName);
                if (!Directory.Exists(solutionPath2))
                    try
                    {
                        Directory.CreateDirectory(solutionPath2);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Error(ex);

                    }
                File.Copy(iconPath, Path.Combine(solutionPath2, codeCreateManager.IcoName), true);
            }
        }

        /// <summary>
        /// Takes the first two comma-separated numbers from a two- or four-part value: "10,20" and
        /// "10,20,30,40" both give (10,20). Any other count gives (0,0). A non-numeric part throws,
        /// and CreateCodeWinform's catch reports the error.
        /// </summary>
        Tuple<double, double> ConvertMarginToLocation(string margin)
        {
            string[] str = margin.Split(',');
            if (str.Count() != 2 && str.Count() != 4)
            {
                return new Tuple<double, double>(0, 0);
            }
            return new Tuple<double, double>(double.Parse(str[0]), double.Parse(str[1]));
        }

        /// <summary>
        /// Declares a field whose type is the XAML local name, for example private Label Label_0;.
        /// Each such local name must therefore also be a type available to the generated project.
        /// </summary>
        void AddControlToDesigner(StringBuilder sb, string controlName, string localName)
        {
            sb.Append(@"                private " + localName + " " + controlName + ";").Append(System.Environment.NewLine);
        }

        /// <summary>
        /// With no parent the line is this.Controls.Add(X);. With parent "GroupBox_0" it is
        /// this.GroupBox_0.Controls.Add(X);.
        /// </summary>
        void AddControlToChild(StringBuilder sb, string controlName, string parentName = null)
        {
            var parentPostfix = string.IsNullOrEmpty(parentName) ? "" : ".";
            sb.Append(@"               this." + parentName + parentPostfix + @"Controls.Add(" + controlName + ");").Append(System.Environment.NewLine);
        }

        void AddDockControl(StringBuilder sb, string controlName)
        {
            sb.Append(@"                this." + controlName + ".Dock = System.Windows.Forms.DockStyle.Fill;").Append(System.Environment.NewLine);
        }
        /// <summary>
        /// Emits the form's ClientSize from the padded width and height computed in
        /// InsertWindowDataWin.
        /// </summary>
        void SetClientSize(StringBuilder sb, int x, int y)
        {
            sb.Append(@"                 this.ClientSize = new System.Drawing.Size(" + x + "," + y + ");").Append(System.Environment.NewLine);
        }
        void AddInitControl(StringBuilder sb, string controlName, string localName)
        {
            sb.Append(@"                 this." + controlName + " = new " + localName + "();").Append(System.Environment.NewLine);
        }
        /// <summary>
        /// Offsets are added before emitting: x 10, y 20 with offsets 6 and 28 give new
        /// System.Drawing.Point(16,48).
        /// </summary>
        void AddLocationControl(StringBuilder sb, string controlName, int x, int y, int leftOffset = 0, int topOffset = 0)
        {
            sb.Append(@"                 this." + controlName + ".Location = new System.Drawing.Point(" + (x + leftOffset) + "," + (y + topOffset) + ");").Append(System.Environment.NewLine);
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", so it is lowered to match C# literals.
        /// </summary>
        void AddFitResult(StringBuilder sb, string controlName, bool value)
        {
            sb.Append(@"                 this." + controlName + ".FitSize = " + value.ToString().ToLower() + ";").Append(System.Environment.NewLine);
        }

        void AddNameControl(StringBuilder sb, string controlName)
        {
            sb.Append(@"                 this." + controlName + ".Name = " + "\"" + controlName + "\"" + ";").Append(System.Environment.NewLine);
        }

        void AddTabItemNameControl(StringBuilder sb, string controlName, string realName)
        {
            sb.Append(@"                 this." + controlName + ".TabItemName = " + "\"" + realName + "\"" + ";").Append(System.Environment.NewLine);
        }

        void AddSizeControl(StringBuilder sb, string controlName, int x, int y)
        {
            sb.Append(@"                 this." + controlName + ".Size = new System.Drawing.Size(" + x + "," + y + ")" + ";").Append(System.Environment.NewLine);
        }

        /// <summary>
        /// Writes every value as a quoted string, so the generated assignment compiles only where
        /// the target property accepts a string.
        /// </summary>
        void AddPropertySetControl(StringBuilder sb, string controlName, string propertyName, string value)
        {
            sb.Append(@"                 this." + controlName + "." + propertyName + " = " + "\"" + value + "\"" + ";").Append(System.Environment.NewLine);
        }

        #endregion
    }
}
