/*
 * A C# editor control on AvalonEdit that offers code completion over a list of loaded assemblies
 * and helps fill in Setbranch(...) arguments. The constructor calls GetAssemblies, which loads the
 * default assemblies and records their names. SetListAssembly uses those names to tell whether a
 * new reference list differs before rebuilding the completion, and hands custom-folder files to a
 * background task. Each caret move runs VerifyBranchSet, which stores an argument span and sets
 * IsBranchSet. A menu item click then writes its header, quoted, into that span through
 * ReplaceLine.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Indentation.CSharp;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using VM.CodeCompletion;
using VM.Controls;
using GateWay.Localization;
using VM.PlatformSDKCS;

using Apps.Localization;
using ICSharpCode.AvalonEdit.Document;

namespace GlobalScriptUI
{
    public class ShellCodeEditor : CodeTextEditor
    {

        /// <summary>
        /// True only while the last caret check found the caret inside a Setbranch( argument;
        /// ReplaceLine does nothing otherwise.
        /// </summary>
        private bool _branchSet = false;
        private delegate void AsyncTask();
        /// <summary>
        /// Raised by the IsBranchSet setter on every assignment, even when the value is unchanged,
        /// so listeners also see the reset done on each caret move.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Index in the line text just past "Setbranch(", which is the length of the prefix
        /// ReplaceLine keeps.
        /// </summary>
        private int ReplaceLeft { get; set; }
        /// <summary>
        /// Text index of the last ")" right of the caret, plus one; ReplaceLine keeps the text from
        /// that ")" on.
        /// </summary>
        private int ReplaceRight { get; set; }

        public bool IsBranchSet
        {
            get => _branchSet;
            set
            {
                _branchSet = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsBranchSet"));
            }
        }

        /// <summary>
        /// Removing before adding keeps a single subscription, so repeated calls do not stack
        /// handlers.
        /// </summary>
        public void UnEnable()
        {
            this.TextArea.IsEnabled = false;
            this.MouseMove -= ShellCodeEditor_MouseMove;
            this.MouseMove += ShellCodeEditor_MouseMove;
        }

        public void Enable()
        {
            this.TextArea.IsEnabled = true;
            this.MouseMove -= ShellCodeEditor_MouseMove;
        }

        /// <summary>
        /// Shows the "no" cursor on mouse moves while UnEnable has the handler attached.
        /// </summary>
        private void ShellCodeEditor_MouseMove(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.No;
        }

        /// <summary>
        /// 当前程序运行路径
        /// </summary>
        private string curAssemblyPath = "";

        /// <summary>
        /// Computed once and cached: the executing assembly's location up to and including the last
        /// backslash, so "dir\x.dll" gives "dir\". Callers append file names directly.
        /// </summary>
        public string CurAssemblyPath
        {
            get
            {
                if (string.IsNullOrEmpty(curAssemblyPath))
                {
                    //用于加载自定义程序集
                    var path = Assembly.GetExecutingAssembly().Location;
                    curAssemblyPath = path.Substring(0, path.LastIndexOf('\\') + 1);
                }

                return this.curAssemblyPath;
            }
        }

        /// <summary>
        /// 代码编辑控件的构造
        /// </summary>
        public ShellCodeEditor() : base()
        {
            TextArea.Caret.PositionChanged += Caret_PositionChanged;

            //加载需要用到的程序集
            var assemblies = GetAssemblies();
            // GetAssemblies also fills the name list that SetListAssembly compares against, so it
            // has to run first; a default file that fails to load makes the constructor throw.
            Completion = new CSharpCompletion(assemblies);

            // Standard edit commands plus a localized entry bound to cmdCtrlSpace.
            var conMenu = new ContextMenu
            {
                StaysOpen = true,
                Items =
                {
                    new MenuItem {Command = ApplicationCommands.Copy},
                    new MenuItem {Command = ApplicationCommands.Cut},
                    new MenuItem {Command = ApplicationCommands.Paste},
                    new MenuItem {Command = ApplicationCommands.Undo},
                    new MenuItem {Command = ApplicationCommands.Redo},
                    new MenuItem {Command = cmdCtrlSpace,Header = AppLocalizationService.GetLang("智能感知")}
                }
            };
            this.TextArea.ContextMenu = conMenu;

            TextArea.IndentationStrategy = new CSharpIndentationStrategy(Options);
        }

        /// <summary>
        /// 更新程序输出程序集
        /// </summary>
        public bool UpdateAssembile(ShellRefrences[] assembilesName)
        {
            // Returns false only for a null or empty array. Entries with an empty Name are
            // skipped. Any load failure is swallowed, so the previous completion stays and true is
            // still returned. The shared assembly and name lists are not updated here.
            try
            {
                if (assembilesName == null || assembilesName.Length < 1)
                {
                    return false;
                }
                List<Assembly> objListAssembly = new List<Assembly>();
                for (int i = 0; i < assembilesName.Length; i++)
                {
                    if (!String.IsNullOrEmpty(assembilesName[i].Name))
                    {
                        objListAssembly.Add(System.Reflection.Assembly.LoadFrom(assembilesName[i].FullName()));
                    }
                }

                Completion = new CSharpCompletion(objListAssembly);
            }
            catch(Exception)
            { }

            return true;
        }

        /// <summary>
        /// Assemblies fed to the completion; GetAssemblies, SetListAssembly and LoadAssembly all
        /// reset or append to this shared list.
        /// </summary>
        List<Assembly> objListAssembly = null;
        /// <summary>
        /// File names ("Name.dll") of the current references, which SetListAssembly uses to detect
        /// an unchanged list.
        /// </summary>
        List<string> objListAssmblyName = null;

        /// <summary>
        /// Returns the names of GlobalScriptCustom references whose files are missing, each
        /// followed by "\r\n". It returns an empty string when the input is empty or unchanged.
        /// Other reference types are loaded at once; custom ones are only collected for
        /// AddAssemblyTask.
        /// </summary>
        public string SetListAssembly(List<ShellRefrences> assembilesName, bool isCompare = true)
        {
            string strErrAssemblyName = string.Empty;
            if (assembilesName == null || assembilesName.Count < 1)
            {
                return strErrAssemblyName;
            }

            if (objListAssembly == null)
            {
                objListAssembly = new List<Assembly>();
            }

            if (isCompare)
            {
                // The join yields one entry per recorded name that equals an incoming Name.
                // Example: recorded ["A.dll","B.dll"] and incoming ["B.dll","A.dll"] give 2
                // matches and equal counts, so nothing is reloaded.
                var objJoin = objListAssmblyName.Join(assembilesName, a => a, b => b.Name, (a, b) => a);
                var objLinq = objJoin as string[] ?? objJoin.ToArray();
                if ((objListAssmblyName.Count == assembilesName.Count) && (objLinq.Count() == objListAssmblyName.Count))
                {
                    return strErrAssemblyName;
                }
            }
            // From here both lists are rebuilt; objListAssmblyName must already exist, which the
            // constructor's GetAssemblies call ensures.
            objListAssembly.Clear();
            objListAssmblyName.Clear();
            List<string> assemblyName = new List<string>();
            for (int i = 0; i < assembilesName.Count; i++)
            {
                if (!String.IsNullOrEmpty(assembilesName[i].Name))
                {
                    bool bAdd = false;
                    string strFullName = assembilesName[i].FullName();
                    if (assembilesName[i].refrencesType == RefrencesType.GlobalScriptCustom)
                    {
                        // A missing custom file is reported but not loaded, yet its name is still
                        // recorded below, so a later identical list counts as unchanged.
                        if (File.Exists(strFullName))
                        {
                            assemblyName.Add(strFullName);
                        }
                        else
                        {
                            strErrAssemblyName = strErrAssemblyName + assembilesName[i].Name + "\r\n";
                        }
                    }
                    else
                    {
                        bAdd = true;
                    }
                    if(bAdd)
                    {
                        // An assembly already loaded under that name is taken as it is: on .NET the
                        // runtime folder lacks System.Windows.Forms.dll, which this editor has loaded.
                        LoadAssembly(strFullName, System.IO.Path.GetFileNameWithoutExtension(assembilesName[i].Name));
                    }
                    objListAssmblyName.Add(assembilesName[i].Name);
                }
            }

            // The completion is rebuilt before the custom files are added, so the background task
            // adds them to this new instance.
            Completion = new CSharpCompletion(objListAssembly);

            AddAssemblyTask(assemblyName);
            return strErrAssemblyName;
        }

        private void AddAssemblyTask(List<string> assemblyName)
        {
            // This runs on a thread pool thread and returns at once, so the caller does not wait
            // (.NET has no delegate BeginInvoke). AddAssembly may then be called concurrently from
            // several threads.
            Task.Run(new AsyncTask(() => {
                // assemblyName is a fresh list from this call and is only read by index;
                // Completion is read again as each add runs.
                Parallel.For(0, assemblyName.Count,
                    i =>
                    {
                        Completion.AddAssembly(assemblyName[i]);
                    });

            }).Invoke);
        }

        /// <summary>
        /// 获取需要用到的程序集
        /// </summary>
        /// <returns></returns>
        public List<Assembly> GetAssemblies()
        {
            // A non-empty list is returned as it stands; the defaults are built only on first use
            // or after the list was emptied.
            if(objListAssembly != null && objListAssembly.Count > 0)
            {
                return objListAssembly;
            }
            //引用调用的程序集，避免编辑调用引用的对象时卡住
            if(objListAssembly == null)
            {
                objListAssembly = new List<Assembly>();
            }
            objListAssembly.Clear();
            //需要用到的程序集
            objListAssembly = new List<Assembly>
            {
                typeof(System.Object).Assembly,
                typeof(System.Uri).Assembly,
                typeof(System.Linq.Enumerable).Assembly,
                typeof(System.Windows.Forms.MessageBox).Assembly,
            };

            //加载完整路径的文件，不然会发生找不到依赖文件的问题
            LoadAssembly(CurrentPathHelper.Instance.GetCurrentPath() + "\\\\GlobalScript\\VM.GlobalScript.Methods.dll");

            // No name is passed for these, so they are always loaded from the file and never
            // matched to an already loaded assembly.
            LoadAssembly(CurrentPathHelper.Instance.GetCurrentPath() + "\\\\GlobalScript\\qualaVex-6000PlatformSDKCS.dll");
            LoadAssembly(CurrentPathHelper.Instance.GetCurrentPath() + "\\\\GlobalScript\\Newtonsoft.Json.dll");

            // With a name, an assembly already in the AppDomain is reused instead of loading the
            // file from the editor's own folder.
            LoadAssembly(CurAssemblyPath + "VM.Core.dll", "VM.Core");       //加载VM.Core
            // Taken from a type reference, so it is the assembly this code is already linked
            // against.
            objListAssembly.Add(typeof(VmInterfaceManager).Assembly);       //手动加载VmInterface
            LoadAssembly(CurAssemblyPath + "VMControls.BaseInterface.dll", "VMControls.BaseInterface");       //加载VMControls.BaseInterface
            LoadAssembly(CurAssemblyPath + "VMControls.Interface.dll", "VMControls.Interface");       //加载VMControls.Interface

            if(objListAssmblyName == null)
            {
                objListAssmblyName = new List<string>();
            }
            objListAssmblyName.Clear();
            // Records each simple name plus ".dll": a FullName such as "Newtonsoft.Json,
            // Version=..., Culture=..." becomes "Newtonsoft.Json.dll", the form SetListAssembly
            // compares with ShellRefrences.Name.
            objListAssembly.ForEach(x => objListAssmblyName.Add(x.FullName.Substring(0, x.FullName.IndexOf(",")) + ".dll"));
            return objListAssembly;
        }

        /// <summary>
        /// Appends to objListAssembly, which must already exist. With a name, the first AppDomain
        /// assembly whose simple name matches is used. Otherwise, or when none matches, the file is
        /// loaded with Assembly.LoadFrom, and a failure propagates to the caller.
        /// </summary>
        private void LoadAssembly(string assemblyPath, string assemblyName = null)
        {
            Assembly objAssembly = null;
            if (!string.IsNullOrEmpty(assemblyName))
            {
                objAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == assemblyName);
            }

            if (objAssembly != null)
            {
                objListAssembly.Add(objAssembly);
                return;
            }
            objListAssembly.Add(Assembly.LoadFrom(assemblyPath));
        }

        /// <summary>
        /// 光标位置改变检测
        /// </summary>
        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            // Cleared first, so any early return below leaves no stale span from a previous
            // position.
            IsBranchSet = false;

            var caret = TextArea.Caret;
            if (caret.Position.IsAtEndOfLine)
            {
                return;
            }
            if (caret.Position.Location.IsEmpty)
            {
                return;
            }

            var column = caret.Column;
            // Columns are one-based; at column 1 there is no text left of the caret that could
            // hold "Setbranch(".
            if (column <= 1)
            {
                return;
            }

            var line = TextArea.TextView.Document.GetLineByNumber(caret.Line);
            var text = TextArea.TextView.Document.GetText(line);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            try
            {
                // Splits the line at the caret into the text before it and the rest; an exception
                // is shown in a message box instead of propagating.
                var leftorg = text.Substring(0, column - 1);
                var rightorg = text.Substring(column - 1, text.Length - column + 1);
                VerifyBranchSet(leftorg, rightorg, column);

            }
            catch (Exception ex)
            {
                DorderixMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// "Setbranch(" must start the last space-free word before the caret, or follow that word's
        /// last ";", and a ")" must lie right of the caret. Example: line "a;Setbranch(1);" with
        /// the caret at column 13, before "1". The word is "a;Setbranch(" with ";" at 1, so
        /// ReplaceLeft = 2 + 10 = 12. rightorg "1);" has ")" at 1, so ReplaceRight = 13 + 1 = 14.
        /// </summary>
        private void VerifyBranchSet(string leftorg, string rightorg, int column)
        {
            this.ReplaceLeft = 0;
            this.ReplaceRight = 0;
            var left = leftorg;
            var curInLefLen = 0;
            if (left.Contains(" "))
            {
                curInLefLen = left.LastIndexOf(" ", StringComparison.Ordinal) + 1;
            }
            left = left.Substring(curInLefLen, left.Length - curInLefLen);
            var index = left.IndexOf("Setbranch(", StringComparison.Ordinal);
            if (index < 0)
            {
                return;
            }

            // A "Setbranch(" that is not at the start of the word is accepted only when it comes
            // right after the word's last ";".
            if (index > 0)
            {
                index = left.LastIndexOf(";", StringComparison.Ordinal);
                if (index < 0)
                {
                    return;
                }

                curInLefLen = curInLefLen + index + 1;
                left = leftorg.Substring(curInLefLen, leftorg.Length - curInLefLen);
                index = left.IndexOf("Setbranch(", StringComparison.Ordinal);
                if (index != 0)
                {
                    return;
                }
            }

            curInLefLen = curInLefLen + "Setbranch(".Length;

            // The last ")" on the rest of the line is taken, so a nested call inside the argument
            // is replaced as a whole.
            var indexRight = rightorg.LastIndexOf(")", StringComparison.Ordinal);
            if (indexRight < 0)
            {
                return;
            }


            this.ReplaceRight = column + indexRight;
            this.ReplaceLeft = curInLefLen;
            IsBranchSet = true;
        }

        /// <summary>
        /// Menu items wired to this handler supply the replacement text through their Header.
        /// </summary>
        public void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).Header != null)
            {
                ReplaceLine((sender as MenuItem).Header.ToString());
            }
        }
        /// <summary>
        /// Relies on ReplaceLeft and ReplaceRight from the caret check on the current line.
        /// Continuing the example with header "B": it keeps "a;Setbranch(" and ");", writes
        /// a;Setbranch("B"); and moves the caret back by 2, the length of the kept tail.
        /// </summary>
        private void ReplaceLine(string param)
        {
            if (!IsBranchSet)
            {
                return;
            }

            var line = TextArea.TextView.Document.GetLineByNumber(TextArea.Caret.Line);
            var text = TextArea.TextView.Document.GetText(line);


            var str1 = text.Substring(0, this.ReplaceLeft);
            var str2 = text.Substring(this.ReplaceRight - 1, text.Length - this.ReplaceRight + 1);
            var str = $"{str1}\"{param}\"{str2}";
            TextArea.Document.Replace(line, str);
            TextArea.Caret.Offset -= str2.Length;
        }
    }
}
