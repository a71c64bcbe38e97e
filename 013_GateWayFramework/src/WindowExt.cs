/*
 * Extension methods that pass a key and a type on to WindowManager.Regiter; the window or control
 * they extend adds at most its own type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GateWayFramework
{
    public static class WindowExt
    {
        public static void Register(this Window win, string key)
        {
            // Uses the runtime type, so a derived window registers as itself.
            WindowManager.Regiter(key, win.GetType());               
        }
        public static void Register(this Window win, string key, Type t)
        {
            WindowManager.Regiter(key, t);
        }
        public static void Register<T>(this Window win, string key)
        {
            WindowManager.Regiter<T>(key);
        }
        /// <summary>
        /// The control itself goes unused; only T is registered.
        /// </summary>
        public static void Register<T>(this UserControl control, string key)
        {
            WindowManager.Regiter<T>(key);
        }
    }
}
