using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace GateWay.Util
{
    /// <summary>Finds the windows of a process and lets the dispatcher catch up.</summary>
    public static class WindowHelper
    {
        /// <summary>The handle of the process's main window, or IntPtr.Zero when it shows none.</summary>
        public static IntPtr GetMainWindowHandle(int processId)
        {
            using (Process process = Process.GetProcessById(processId))
            {
                return process.MainWindowHandle;
            }
        }

        /// <summary>The WPF window of this process behind a window handle, or null.</summary>
        public static Window GetWindowFromHwnd(IntPtr hwnd)
        {
            return HwndSource.FromHwnd(hwnd)?.RootVisual as Window;
        }

        /// <summary>Runs the work queued on the dispatcher down to background priority.</summary>
        public static void DoEvents(Dispatcher dispatcher)
        {
            DispatcherFrame frame = new DispatcherFrame();
            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
