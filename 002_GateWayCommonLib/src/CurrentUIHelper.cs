/*
 * Gives one shared way to reach a WPF dispatcher for running work on the UI thread.
 */
using GateWay.Data;
using System.Windows.Threading;
using System.Windows;

namespace GateWayCommonLib
{
    /// <summary>CurrentUIHelper.cs的返回信息类，主要用于获取当前窗体类</summary>
    public class CurrentUIHelper : System.Windows.DependencyObject
    {
        static readonly CurrentUIHelper instance = new CurrentUIHelper();
        /// <summary>单例类对象</summary>
        public static CurrentUIHelper Instance
        {
            get { return instance; }
        }
        CurrentUIHelper() { }
        /// <summary>获取应用程序调度器</summary>
        public System.Windows.Threading.Dispatcher GetDispatcher
        {
            get
            {
                // With no WPF Application, this falls back to the dispatcher of the thread that
                // created this instance.
                if ((Application.Current != null))
                {
                    return Application.Current.Dispatcher;
                }
                return this.Dispatcher;
            }
        }
    }
}
