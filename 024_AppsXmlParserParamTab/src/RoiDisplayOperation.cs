/*
 * Asks the module result view registered in the Ioc container to show its ROI. If no view is
 * registered, Operate does nothing. _Working is never set to true here, ReOperate only resets it
 * to false, and GetOriginalValue always sets OriginalValue to true.
 */
using VMControls.RenderInterface;

namespace Apps.XmlParser.ParamTab
{
    public class RoiDisplayOperation : IOperation
    {
        public bool OriginalValue
        {
            get;
            set;
        }

        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor
        {
            get;
            set;
        }

        public string TargetName = "";

        private bool _Working = false;

        public RoiDisplayOperation(string TName)
        {
            TargetName = TName;
        }

        public void ReOperate()
        {
            _Working = false;
        }


        public void Operate(object[] Params, string[] ExtraParams)
        {
            IModuleResultView resultView = VMControls.Interface.Ioc.Get<IModuleResultView>();
            if(resultView == null)
                return;
            resultView.SetRoiVisible();
        }

        public void GetOriginalValue()
        {
            OriginalValue = true;
        }
    }
}
