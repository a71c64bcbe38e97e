/*
 * Hosts the frontend's parsed WPF root inside a WinForms ElementHost, sizing the host from the
 * root's WPF size scaled by the screen DPI. Genarate builds the main host, and SubGenarate resets
 * the static SubHosts list and RenderDic map that all hosts share. A static DispatcherTimer runs
 * every action in SaveImageQue on the thread that created it, twice a second. WndProc reacts to
 * window message 1024 according to its LParam code: it disposes the host, registers its handle
 * with FrontendWindowInstanceHelper, or hides it and unregisters the handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Apps;
using FrontendUI.WPF.Controls;
using VMControls.Interface;
using VM.Core;
using VM.PlatformSDKCS;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Apps.Localization;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// 前台VM窗体元素对象。
    /// </summary>
    public class ExternalHost : System.Windows.Forms.Integration.ElementHost
    {
        /// <summary>
        /// 保存图片队列
        /// </summary>
        public static Queue<Action> SaveImageQue;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, which is
        /// the thread that first touched this type, so queued actions run there and not on the
        /// thread that queued them.
        /// </summary>
        private static DispatcherTimer timer;

        /// <summary>
        /// 渲染字典
        /// </summary>
        public static Dictionary<ExternalHost, RenderTargetBitmap> RenderDic = new Dictionary<ExternalHost, RenderTargetBitmap>();

        /// <summary>
        /// Runs once, before the type is first used, so the timer is already ticking before any
        /// host exists.
        /// </summary>
        static ExternalHost()
        {
            SaveImageQue = new Queue<Action>();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timer1_Tick;
            timer.Start();
        }

        private static void timer1_Tick(object sender, EventArgs e)
        {
            // Drains the queue completely each tick, so an action queued by another action in the
            // same tick also runs now; if an action throws, the remaining actions stay queued for
            // a later tick.
            while (SaveImageQue.Count > 0)
            {
                var action = SaveImageQue.Dequeue();
                action();
            }
        }

        // 运行界面的模块关联，因为在create里面就可以捕获信号了（捕获不到控件），所以静态列表先放在这里。
        private static List<ExternalHost> _subHosts = new List<ExternalHost>();
        /// <summary>
        /// 控件外壳（子）
        /// </summary>
        public static List<ExternalHost> SubHosts
        {
            get { return _subHosts; }
        }

        /// <summary>
        /// 生成前端界面
        /// </summary>
        /// <returns></returns>
        public static ExternalHost Genarate()
        {
            // Root.Genarate parses the frontend XAML and yields null when the result is not a
            // Root.
            Root wpf = Root.Genarate();
            ExternalHost childHost = new ExternalHost()
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Location = new System.Drawing.Point(0, 0),
                TabIndex = 0,
            };

            // A Graphics object for handle zero reports the desktop DPI; WPF sizes are in
            // 1/96-inch units, so at 144 DPI rx is 1.5 and a root 800 wide gives a host 1200
            // pixels wide.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpix = g.DpiX;
                float dpiy = g.DpiY;
                float rx = dpix / 96.0f;
                float ry = dpiy / 96.0f;
                // With no root, the host is returned with no child and its default size.
                if (wpf == null)
                {
                    return childHost;
                }
                childHost.Size = new System.Drawing.Size((int)((wpf.Width) * rx), (int)((wpf.Height) * ry));
            }
            childHost.Child = wpf;
            return childHost;
        }

        /// <summary>
        /// 生成子界面
        /// </summary>
        /// <returns></returns>
        public static List<ExternalHost> SubGenarate()
        {
            List<ExternalHost> subHosts = new List<ExternalHost>();
            // Parses the XAML only to check that a root exists; nothing is cleared when it does
            // not.
            if (Root.Genarate() == null)
            {
                return subHosts;
            }
            // These collections are static and shared by every host, so clearing them drops
            // entries registered by earlier hosts.
            SubHosts.Clear();
            //渲染字典
            RenderDic.Clear();
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                float dpix = g.DpiX;
                float dpiy = g.DpiY;
                float rx = dpix / 96.0f;
                float ry = dpiy / 96.0f;
            }
            // No host is added to subHosts here, so the caller receives an empty list.
            return subHosts;
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // 1024 is WM_USER; the base handler has already processed the message before the
            // LParam code is checked.
            if (m.Msg == 1024)
            {
                switch ((int)m.LParam)
                {
                    case 2:
                        //关闭界面
                        this.Dispose();
                        // Forces a garbage collection right after disposal so that resources
                        // released by the host are reclaimed immediately.
                        GC.Collect();
                        break;
                    case 255:
                        // The window handle is narrowed to int before it is registered with the
                        // helper.
                        FrontendWindowInstanceHelper.AddHwnd((int)this.Handle);
                        break;
                    case 772:
                        // Hides the host before removing its handle, so the window stays alive and
                        // can be shown again.
                        this.Visible = false;
                        FrontendWindowInstanceHelper.RemoveHwnd((int)this.Handle);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
