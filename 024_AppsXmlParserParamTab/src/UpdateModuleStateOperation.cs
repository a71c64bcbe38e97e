using Dorderix.Xml;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using VM.Core;
using VM.Controls;
using VM.PlatformSDKCS;
using Dorderix.Util;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 刷新工具节点状态操作
    /// </summary>
    public class UpdateModuleStateOperation : IOperation
    {
        /// <summary>
        /// 执行者
        /// </summary>
        public Setter Executor { set; get; }

        /// <summary>
        /// 目标对象名称
        /// </summary>
        public string TargetName = "";

        /// <summary>
        /// 该对象工作状态
        /// </summary>
        private bool _Working = false;

        /// <summary>
        /// 操作是否正在进行
        /// </summary>
        public bool Working
        {
            get { return _Working; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="TName"></param>
        public UpdateModuleStateOperation(string TName)
        {
            TargetName = TName;
        }

        /// <summary>
        /// 执行操作
        /// </summary>
        /// <param name="Params"></param>
        /// <param name="ExtraParams"></param>
        public void Operate(object[] Params, string[] ExtraParams)
        {
            try
            {
                // The parent item is taken on the calling thread. The rest runs in the background.
                var parentItem = Executor.GetParentNode<NameValueItem>();  // 当前操作
                // 工具刷新状态
                Task.Run(() =>
                {
                    // The half-second delay comes before scanning, per the comment that follows.
                    Thread.Sleep(500);
                    // 线程延时一下  因为重复打开存在纠错 导致扫描两遍带来的问题
                    var algo = parentItem.GetTopBaseNode() as AlgorithmTabRoot;
                    // algo is dereferenced before the later null-conditional, so a top node that
                    // is not an AlgorithmTabRoot throws inside the task.
                    var vmModule = algo.Owner as VmModule;
                    if (vmModule != null)
                    {
                         string imageSourceType = vmModule.Params["ImageSourceType"];

                        // The flag is stored as UTF-8 text "true" or "false" in module user data.
                        // A missing entry leaves paramReadyText null.
                        var paramReadyBytes = vmModule.UserData["CheckItemParamReady"];
                        string paramReadyText = null;
                        if (paramReadyBytes != null)
                        {
                            paramReadyText = StringUtil.UTF8GetString(paramReadyBytes);
                        }

                        IEnumerable<NameValueItem> selectors = algo?.GetModuleSelector();
                        if (selectors != null)
                        {
                            bool notReady = false;
                            foreach (var selector in selectors)
                            {
                                selector.GetParamUnit();
                                // A visible selector with value "-1" marks the module not ready,
                                // but only when the image source type is "2". Later selectors
                                // do not clear that mark.
                                if (selector.Value == "-1" && selector.CustomVisibleA == true && imageSourceType == "2")
                                {
                                    notReady = true;
                                    vmModule.UserData["CheckItemParamReady"] = StringUtil.UTF8GetBytes("false");
                                }
                                else if (!notReady && ((selector.Value != "-1" && paramReadyText != "true") || (!selector.CustomVisibleA && paramReadyText != "true")))
                                {
                                    vmModule.UserData["CheckItemParamReady"] = StringUtil.UTF8GetBytes("true");
                                }                                                             
                            }
                        }
                        // The ready state is recomputed after all selectors are processed, even
                        // when none exist.
                        vmModule.ReFlashReadyState();
                    }
                });
            }
            catch (Exception ec)
            {
                throw new Exception(ec.Message);
            }
        }
        /// <summary>
        /// 改选链路 暂弃用
        /// </summary>
        private void ChangeLink()
        {

        }

        /// <summary>
        /// 重新操作
        /// </summary>
        public void ReOperate()
        {
        }

        #region IOperation 成员

        /// <summary>
        /// 取得原始值
        /// </summary>
        public void GetOriginalValue()
        {
        }
        #endregion
    }
}
