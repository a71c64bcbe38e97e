using System.Collections.Generic;
using System.ComponentModel;

namespace GlobalScriptUI
{
    /// <summary>
    /// The state of the script window, its DataContext: which editor shows, the password, the
    /// script file and references the engine answered with, and the editor's text.
    /// </summary>
    public class ShellRun : INotifyPropertyChanged
    {
        private bool isCsharp = true;
        private bool isPasswordEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True shows the C# editor, false the Python one.</summary>
        public bool IsCsharp
        {
            get { return isCsharp; }
            set
            {
                isCsharp = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCsharp)));
            }
        }

        /// <summary>True while the script is protected by Password (shows Remove Password, hides Set Password).</summary>
        public bool IsPasswordEnabled
        {
            get { return isPasswordEnabled; }
            set
            {
                isPasswordEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPasswordEnabled)));
            }
        }

        public string Password { get; set; }

        /// <summary>The script file the engine handed over, or the one last compiled.</summary>
        public string CodeFileName { get; set; }

        /// <summary>The editor's text, which the window shows again after each load.</summary>
        public string TargetValue { get; set; }

        public List<ShellRefrences> RefrencesList { get; set; }

        /// <summary>Forgets what a load from the engine sets: file, password and references; TargetValue stays.</summary>
        public void Clear()
        {
            CodeFileName = null;
            Password = null;
            IsPasswordEnabled = false;
            RefrencesList = null;
        }
    }
}
