/*
 * Asks a named node in the same algorithm tab to refresh its parameter unit. Operate skips null
 * parameters and tabs that are still initializing, and acts only when more than one parameter is
 * passed. It resolves the target node by TargetName through GetTargetObj and caches it in
 * TargetObj. It then calls GetParamUnit on that node from a background thread that waits 500 ms
 * and marshals the call to the UI dispatcher.
 */
using System;
using Apps.Interface;
using Apps.Data;

using VM.Core;

using Dorderix.Xml;
using System.Windows.Threading;

using System.Threading;
using Apps.BaseData;
using Apps.Localization;
namespace Apps.XmlParser.ParamTab
{
    public class GetParamOperation : IOperation
    {
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";
        //设定向导针对目标对象不能用字符串来，不利于后期的修改
        object TargetObj = null; 
        bool _Working = false;

        public GetParamOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Params == null)
            {
                return;
            }
            NameValueItem node = Executor.GetParentNode<NameValueItem>();
            AlgorithmTabRoot tabRoot = node.GetTopBaseNode() as AlgorithmTabRoot;
            // The tab's IsOnInit flag suppresses refreshes while the tab is being built.
            if (tabRoot.IsOnInit)
            {
                return;
            }
            if (Params.Length > 1)
            {
                // The lookup runs only while TargetObj is null, so a failed lookup is retried on
                // the next call and a found node is reused.
                if (TargetObj == null)
                {
                    GetTargetObj();
                }
                if (TargetObj is NameValueItem)
                {
                    // The delay and the dispatch run off the calling thread, so Operate returns at
                    // once; IsBackground keeps this thread from holding the process open.
                    Thread nextThread = new Thread(() =>
                    {
                        Thread.Sleep(500);
                        GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(new Action(() =>
                        {
                            (TargetObj as NameValueItem).GetParamUnit();
                        }));
                    }) { IsBackground = true };

                    nextThread.Start();
                }
            }
        }

        /// <summary>
        /// Searches from the executor's top node, which must be an AlgorithmTabRoot; otherwise
        /// TargetObj stays null.
        /// </summary>
        void GetTargetObj()
        {
            if (!String.IsNullOrEmpty(TargetName))
            {
                AlgorithmTabRoot root = Executor.GetTopBaseNode() as AlgorithmTabRoot;
                if (root != null)
                {
                    TargetObj = root.FindBaseNodeByName(TargetName);
                }
            }

        }

        public void ReOperate()
        {

        }

        public void GetOriginalValue()
        {
        }

    }
}
