using System;
using System.Threading.Tasks;

namespace GateWayCommonLib
{
    /// <summary>Runs work off the UI thread and then a follow-up on it.</summary>
    public static class TaskAsyncHelper
    {
        /// <summary>
        /// Runs function on a pool thread; when it has ended, callback (may be null) runs on the
        /// application's dispatcher, so it may touch controls and bound collections.
        /// </summary>
        public static void RunAsync(Action function, Action callback)
        {
            Task.Run(function).ContinueWith(task =>
            {
                if (callback != null)
                    CurrentUIHelper.Instance.GetDispatcher.BeginInvoke(callback);
            });
        }
    }
}
