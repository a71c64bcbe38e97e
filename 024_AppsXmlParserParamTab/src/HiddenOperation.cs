/*
 * Hides a target field while its setter is active and restores the field's visibility when undone.
 * Operate records the visibility to restore in OriginalValue, sets the target's CustomVisibleA to
 * false and marks the operation as working. ReOperate writes OriginalValue back and clears the
 * working flag. SetOriginalValue stores true when init is requested and the field's current
 * CustomVisibleA otherwise.
 */
using System.Xml.Serialization;


using Apps.Interface;


namespace Apps.XmlParser.ParamTab
{
    public class HiddenOperation : IOperation
    {
        /// <summary>
        /// Visibility that ReOperate writes back to the target.
        /// </summary>
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor { get; set; }

        public string TargetName = "";

        bool _Working = false;
  
        bool isFirstFlag = true;
        public HiddenOperation(string TName)
        {
            TargetName = TName;
        }

        #region IOperation 成员

        public void ReOperate()
        {
            // Restores whatever OriginalValue holds; Operate and GetOriginalValue are the calls
            // that set it.
            Executor.TargetObj.CustomVisibleA = OriginalValue;
            _Working = false;
        }
        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                // isFirstFlag is cleared on the first call, so later calls save the field's
                // current visibility.
                if (isFirstFlag)
                {
                    isFirstFlag = false;
                    // The first call records true as the value to restore, whatever the field
                    // showed at that time.
                    SetOriginalValue(true);
                }
                else
                {
                    //此处处理，有裁剪操作的显示。因为设定向导和裁剪配置的隐藏显示未分开处理
                    isFirstFlag = false;
                    SetOriginalValue(false);
                }
                Executor.TargetObj.CustomVisibleA = false;
                _Working = true;
            }
        }

        public void GetOriginalValue()
        {
            SetOriginalValue(true);
        }

        private void SetOriginalValue(bool init = false)
        {
            if (Executor != null && Executor.TargetObj != null)
            {
                // init true always gives true; otherwise the target's live visibility is copied.
                OriginalValue = init ? true : Executor.TargetObj.CustomVisibleA;
            }
            else
            {
                // Without a target, init true gives true and any other call gives false.
                OriginalValue = init ? true : false;
            }
        }
        #endregion
    }
}
