/*
 * Ties a filter's force flag to the visibility of the executor's target. Operate records the
 * filter name from the first extra parameter and, when FrontFilter is set, copies the target's
 * CustomVisibleA into IsForceA. The undo and original value methods do nothing.
 */
using VM.Core;
using VMControls.Interface;
using Dorderix.Xml;

namespace Apps.XmlParser.ParamTab
{
    public class SetFilterForcePropertyOperation : IOperation
    {

            /// <summary>
        /// 执行者
        /// </summary>
        public Setter Executor { set; get; }

        /// <summary>
        /// Overwritten with the first extra parameter on every Operate call that has one.
        /// </summary>
        private string frontFilterName;
        private Filter frontFilter;

        /// <summary>
        /// 目标对象
        /// </summary>
        public Filter FrontFilter
        {
            // Read-only from outside; it returns the private frontFilter field as is.
            get { return frontFilter; }
           
        }

            
        /// <summary>
        /// 目标对象名称
        /// </summary>
        public string TargetName = "";

        /// <summary>
        /// 改对象共工作状态
        /// </summary>
        private bool _Working = false;

        /// <summary>
        /// 操作是否正在进行
        /// </summary>
        public bool Working
        {
            get
            {
                return _Working;
            }
            
        }
        /// <summary>
        /// 原始对象值
        /// </summary>
        public bool OriginalValue { get; set; }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="TName"></param>
        public SetFilterForcePropertyOperation(string TName)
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
            // A null or empty extra parameter array returns before the name is recorded or the
            // filter is touched.
            if (ExtraParams == null)
                return;
            if (ExtraParams.Length < 1)
                return;
           frontFilterName=ExtraParams[0];
            
                    if (FrontFilter != null)
                    {
                        // Executor and its target are dereferenced here without a null check, so
                        // they must be set whenever FrontFilter is present; a visible target gives
                        // IsForceA true.
                        FrontFilter.IsForceA = Executor.TargetObj.CustomVisibleA;
                    }
           
        }


        #region IOperation 成员

        /// <summary>
        /// 重新操作
        /// </summary>
        public void ReOperate()
        {
        }

       

        /// <summary>
        /// 取得原始值
        /// </summary>
        public void GetOriginalValue()
        {
        }


        #endregion
    }
}
