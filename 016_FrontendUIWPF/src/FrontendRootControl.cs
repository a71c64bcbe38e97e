/*
 * Hosts a designed frontend in a WPF UserControl by rebuilding Content from a XAML buffer stored
 * in the solution's user data under DESIGNERBUFFER. The rebuild runs whenever the solution reports
 * that loading has ended, and the handler queues it on this control's dispatcher. The parsed
 * object is kept only if it is a Controls.Root, and that Root's IsParamsEditState is bound to this
 * control's property of the same name. The Root is sized to the control's actual size when it is
 * loaded, and again once the control has been both loaded and rendered; two flags track those
 * events and Unloaded resets them. Dispose detaches the static solution event and disposes the
 * current content.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using FrontendUI.WPF.Helper;
using VM.PlatformSDKCS;
using VM.Core;
using Apps.Log;
using System.Windows.Data;

namespace FrontendUI.WPF
{
    public partial class FrontendRootControl : UserControl, IDisposable
    {
        /// <summary>
        /// Set by OnRender and cleared on Unloaded; together with bLoad it lets the resize run only
        /// after both Loaded and a render have happened since the last unload.
        /// </summary>
        bool bRender;
        bool bLoad;

        /// <summary>
        /// Defaults to true; LoadFrontendSource binds the loaded Root's property of the same name
        /// to this one, so a value set here reaches the hosted frontend.
        /// </summary>
        public static readonly DependencyProperty IsParamsEditStateProperty=
            DependencyProperty.Register(
             nameof(IsParamsEditState),
             typeof(bool),
             typeof(FrontendRootControl),
             new PropertyMetadata(true)
             );
        public bool IsParamsEditState
        {
            get { return (bool)GetValue(IsParamsEditStateProperty); }
            set { SetValue(IsParamsEditStateProperty, value); }
        }

        public FrontendRootControl()
        {
            InitializeComponent();
            // The event is static, so removing before adding keeps this instance from being
            // subscribed twice; Dispose removes it again because a static event keeps a reference
            // to each subscriber.
            VmSolution.OnSolutionLoadEndCallBack -= VmSolution_OnSolutionLoadEndCallBack;
            VmSolution.OnSolutionLoadEndCallBack += VmSolution_OnSolutionLoadEndCallBack;
            // Whichever of Loaded and OnRender comes second triggers the resize, because each sets
            // its own flag and then checks both.
            Loaded += (s,e)=> {
                bLoad = true;
                if (bRender && bLoad)
                {
                    AutoChangeSizeForSDKMode();
                }
            };

            Unloaded +=(s, e)=> {
                bLoad = false;
                bRender = false;
            };
        }

        /// <summary>
        /// OnRender runs on every render pass, so once the control is loaded each re-render resets
        /// the Root's Size to ActualWidth by ActualHeight.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            bRender = true;

            if (bRender && bLoad)
            {
                AutoChangeSizeForSDKMode();
            }
        }

        private void VmSolution_OnSolutionLoadEndCallBack(object sender, Apps.UIHelper.Extern.EndEventArgs args)
        {
            // BeginInvoke queues the rebuild on this control's dispatcher without blocking the
            // caller, so Content is only replaced on the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadFrontendSource();
            }));
        }
        public void LoadFrontendSource()
        {
            // The old content is disposed and cleared first, so if the buffer is missing or does
            // not parse to a Root, the control stays empty.
            CloseContent();

            byte[] solutionBuffer = VmSolution.Instance.UserData["DESIGNERBUFFER"];
            if (null != solutionBuffer)
            {
                // The stream spans every byte of the buffer except the last one; a 100-byte buffer
                // is read from index 0 to 98.
                using (MemoryStream memoryData = new MemoryStream(solutionBuffer, 0, solutionBuffer.Length - 1, true, true))
                {
                    if (memoryData != null)
                    {
                        memoryData.Seek(0, System.IO.SeekOrigin.Begin);
                    }

                    if (null == memoryData)
                    {
                        LogHelper.frontedLog.Info("No Find FrontedData.");
                        return;
                    }

                    object reslut = new object();
                    using (XmlReader r = XmlReader.Create(memoryData))
                    {
                        // XamlReader builds the object tree from the XML; a parse error throws out
                        // of this method because nothing here catches it.
                        reslut = XamlReader.Load(r);
                    }
                    memoryData.Dispose();
                    memoryData.Close();
                    var root = reslut as FrontendUI.WPF.Controls.Root;
                    if (null == root)
                    {
                        return;
                    }

                    root.SetBinding(Controls.Root.IsParamsEditStateProperty, new Binding(nameof(IsParamsEditState))
                    {
                        Source=this
                    });

                    // Before layout, ActualWidth and ActualHeight are 0, so scaling is skipped
                    // here and left to the Loaded and OnRender path.
                    if (0 != this.ActualWidth && 0 != this.ActualHeight)
                    {
                        Size size = root.Size;
                        Size newsize = new Size(this.ActualWidth, this.ActualHeight);
                        root.AutoChangeSizeForSDKMode(size, newsize);
                        root.Size = newsize;
                    }

                    this.Content = root;
                }
            }
        }

        /// <summary>
        /// 当SDK界面加载渲染完成时就调用
        /// </summary>
        public void AutoChangeSizeForSDKMode(FrontendUI.WPF.Controls.Root ctrl =null , bool isWhetherToActivelyChangeTheSize= false)
        {
            // Without an explicit ctrl, the current Content is used. With the flag false (the
            // default), the Root's Size is simply set to the control's size: an 800x600 Root in a
            // 1024x768 control gets Size 1024x768. With the flag true, the Root's own
            // AutoChangeSizeForSDKMode receives the old and new sizes and Size is not set here.
            if (0 == this.ActualWidth || 0 == this.ActualHeight)
            {
                return;
            }

            if (null == ctrl && null != this.Content)
            {
                ctrl = this.Content as FrontendUI.WPF.Controls.Root;
            }

            if (null == ctrl)
            {
                return;
            }

            Size size = ctrl.Size;
            Size newsize = new Size(this.ActualWidth, this.ActualHeight);
            if (isWhetherToActivelyChangeTheSize)
            {
                ctrl.AutoChangeSizeForSDKMode(size, newsize);
            }
            else
            {
                ctrl.Size = newsize;
            }
            this.Content = ctrl;
        }

        /// <summary>
        /// 或者主窗体句柄
        /// </summary>
        /// <returns>主窗体句柄</returns>
        public long GetBaseHandle()
        {
            // The solution's base handle is widened to long for callers.
            return (long)VmSolution.Instance.BaseHandle;
        }

        /// <summary>
        /// 加载解决方案
        /// </summary>
        /// <param name="strPath">解决方案路径</param>
        /// <param name="strPassword">解决方案密码</param>
        public void LoadSol(string strPath, string strPassword)
        {
            try
            {
                // Load failures do not propagate: a VmException shows its errorMessage, and any
                // other exception shows its message followed by its stack trace.
                VM.Core.VmSolution.Load(strPath, strPassword, false);
            }
            catch (VmException exp)
            {
                System.Windows.MessageBox.Show(exp.errorMessage);
            }
            catch(Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message + exp.StackTrace);
            }
        }

        /// <summary>
        /// Content that implements IDisposable is disposed before it is detached; other content is
        /// just dropped.
        /// </summary>
        void CloseContent()
        {
            if (null == this.Content)
            {
                return;
            }

            var temp = this.Content as IDisposable;
            if (null != temp)
            {
                temp.Dispose();
            }

            this.Content = null;
        }

        public void Dispose()
        {
            VmSolution.OnSolutionLoadEndCallBack -= VmSolution_OnSolutionLoadEndCallBack;

            CloseContent();
        }
    }
}
