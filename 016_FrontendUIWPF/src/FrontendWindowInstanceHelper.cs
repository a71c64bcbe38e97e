using System;
using System.Collections.Generic;
using System.Windows;
using Apps.XmlUI.ParamTab;

namespace FrontendUI.WPF
{
    /// <summary>
    /// The one designer window of the process (FrontendWindow opened for editing; a preview window
    /// is not kept here), the module parameter window a command button opened, the run screens hosted
    /// in the platform's windows, and the global variable dialog.
    /// </summary>
    public static class FrontendWindowInstanceHelper
    {
        private static FrontendWindow _window;
        private static readonly List<int> _hwnds = new List<int>();

        /// <summary>The module parameter window last opened by a command button.</summary>
        public static Window _paramsTabControl;

        /// <summary>Picks a global variable of a value type and gives its name (set when the designer is made).</summary>
        public static Func<string, string> _globalvariableselectdlgFunction;

        /// <summary>Set while a preview window is shown.</summary>
        public static bool StartPreview { get; set; }

        public static bool Existing
        {
            get { return _window != null; }
        }

        public static void AddWindow(FrontendWindow window)
        {
            _window = window;
        }

        public static void Clear()
        {
            _window = null;
        }

        public static FrontendWindow GetWindow()
        {
            return _window;
        }

        public static FrontendWindow GetInstance()
        {
            return _window;
        }

        public static FrontendWindow GetFrontendWindow()
        {
            return _window;
        }

        /// <summary>A run screen (ExternalHost) shown in a platform window, by its handle.</summary>
        public static void AddHwnd(int hwnd)
        {
            lock (_hwnds)
            {
                if (!_hwnds.Contains(hwnd))
                    _hwnds.Add(hwnd);
            }
        }

        public static void RemoveHwnd(int hwnd)
        {
            lock (_hwnds)
                _hwnds.Remove(hwnd);
        }

        /// <summary>
        /// The global variable dialog (012's GlobalVarDlgHelper, as the parameter items open it): from a
        /// value type to the name of the variable chosen, or null.
        /// </summary>
        public static Func<string, string> GetFuncGlobalVariableSelectDlg()
        {
            return type => new GlobalVarDlgHelper().ShowGlobalVarSelectDlg(true, new[] { type });
        }
    }
}
