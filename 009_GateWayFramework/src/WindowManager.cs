namespace GateWayFramework
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// 窗口管理: the view models open their dialogs by key ("AddEventDlg", ...), and the views
    /// assembly registers the window class for each key (MainArea.InitSource), so this assembly
    /// needs no reference to the views. Each show makes a new window of the registered class with
    /// the given view model as its DataContext, owned by the window that is active.
    /// </summary>
    public static class WindowManager
    {
        private static readonly Dictionary<string, Type> windowTypes = new Dictionary<string, Type>();

        public static void Regiter(string key, Type windowType)
        {
            windowTypes[key] = windowType;
        }

        public static void Regiter<T>(string key)
        {
            Regiter(key, typeof(T));
        }

        /// <summary>Shows the window registered under the key modally; null for an unknown key.</summary>
        public static bool? ShowDialog(string key, object dataContext)
        {
            Window window = CreateWindow(key, dataContext);
            return window?.ShowDialog();
        }

        /// <summary>Shows the window registered under the key and returns it; null for an unknown key.</summary>
        public static Window Show(string key, object dataContext)
        {
            Window window = CreateWindow(key, dataContext);
            window?.Show();
            return window;
        }

        private static Window CreateWindow(string key, object dataContext)
        {
            Type windowType;
            if (!windowTypes.TryGetValue(key, out windowType))
            {
                return null;
            }
            Window window = (Window)Activator.CreateInstance(windowType);
            window.DataContext = dataContext;
            window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            return window;
        }
    }
}
