/*
 * Shows the executor's target and can undo that. Operate records an original visibility, sets
 * CustomVisibleA to true and marks the operation as working, and ReOperate puts the recorded value
 * back and clears the working flag. The first Operate after construction, and any GetOriginalValue
 * call, record false rather than the target's state, so undoing after those hides the target.
 */
using VM.Core;
using VMControls.Interface;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 显示隐藏操作类
    /// </summary>
    public class VisibleOperation : IOperation
    {
        /// <summary>
        /// 原始对象值
        /// </summary>
        public bool OriginalValue { get; set; }

        /// <summary>
        /// 执行者
        /// </summary>
        public Setter Executor { set; get; }

        /// <summary>
        /// 目标对象名称
        /// </summary>
        public string TargetName = "";

        /// <summary>
        /// 目标对象
        /// </summary>
        private object TargetObj = null;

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
        /// Stays true until the first Operate that finds an executor target; a call without one
        /// leaves it set.
        /// </summary>
        bool isFirstFlag = true;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="TName"></param>
        public VisibleOperation(string TName)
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
            if (Executor != null && Executor.TargetObj != null)
            {
                if (isFirstFlag)
                {
                    isFirstFlag = false;
                    // init true makes SetOriginalValue store false without reading the target.
                    SetOriginalValue(true);
                }
                else
                {
                    isFirstFlag = false;
                    // Later calls store the target's visibility as it was before being shown.
                    SetOriginalValue(false);
                }
                // Showing happens after recording, so the recorded value is the state before this
                // call.
                Executor.TargetObj.CustomVisibleA = true;
                _Working = true;
            }
        }


        /// <summary>
        /// 获取目标对象
        /// </summary>
        private void GetTargetObj()
        {
            if (!string.IsNullOrEmpty(TargetName))
            {
                // Executor must be set; it is dereferenced without a check whenever TargetName is
                // not empty.
                var parentItem = Executor.GetParentNode<NameValueItem>();  // 当前操作
                var rootNode = parentItem.GetTopBaseNode();
                if (rootNode is AlgorithmTabRoot rootItem)
                {
                    // Only an AlgorithmTabRoot top node is searched; otherwise TargetObj keeps its
                    // old value.
                    TargetObj = rootItem.FindBaseNodeByName(TargetName);
                }
            }
        }

        #region IOperation 成员

        /// <summary>
        /// 重新操作
        /// </summary>
        public void ReOperate()
        {
            // Executor and its target are used without a check, so ReOperate must only follow an
            // Operate that had them.
            Executor.TargetObj.CustomVisibleA = OriginalValue;
            _Working = false;
        }

        /// <summary>
        /// 取得原始值
        /// </summary>
        public void GetOriginalValue()
        {
            SetOriginalValue(true);
        }

        /// <summary>
        /// 设置原始值
        /// </summary>
        private void SetOriginalValue(bool init = false)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                // For example, init false with a hidden target stores false and with a visible one
                // stores true; init true always stores false.
                OriginalValue = !init && Executor.TargetObj.CustomVisibleA;
            }
            else
            {
                // Without an executor target, the recorded value falls back to false.
                OriginalValue = false;
            }
        }
        #endregion
    }
}
