/*
 * Keeps an integer parameter in step with the server. GetParamUnit reads
 * "current$min$max$increment" text and updates the range and value. ValueChangedCommand writes a
 * changed value through SetParamUnit and then runs PreExecuteRun, without rereading as FloatBx
 * does.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Mvvm.Commands;
using System.Windows.Input;

namespace Apps.XmlParser.ParamTab
{
    public class IntegerBx : Integer
    {
        public override string DisplayType
        {
            get { return "Integer"; }
        }

        public override bool NeedInit
        {
            get { return true; }
        }

        private DelegateCommand _ValueChangedCommand = null;
        public ICommand ValueChangedCommand
        {
            get
            {
                if (_ValueChangedCommand == null)
                    _ValueChangedCommand = new DelegateCommand(ValueChangedCmdExecute);
                return _ValueChangedCommand;
            }
        }

        private DispatcherTimer m_Timer = new DispatcherTimer();

        /// <summary>
        /// Nothing is sent while disconnected or when Value still equals OldValue. OldValue
        /// advances only after a write that returns zero or more.
        /// </summary>
        private void ValueChangedCmdExecute()
        {
            if (IsUnConnect())
            {
                return;
            }
            if (OldValue != Value)
            {
                int nResult = SetParamUnit();
                if (nResult >= 0)
                {
                    OldValue = Value;
                    PreExecuteRun();
                }
            }
        }

        /// <summary>
        /// Only stops m_Timer.
        /// </summary>
        private void RefreshParam(object sender, EventArgs e)
        {
            m_Timer.Stop();
        }

        /// <summary>
        /// For example, "5$0$100$1" gives min 0, max 100, current 5 and increment 1. Fewer than
        /// four fields returns 0 unchanged; a failed read returns -1 and sets Error.
        /// </summary>
        public override int GetParamUnit()
        {
            MyItemState = Apps.Data.ItemState.Normal;
            VM.Core.VmModule vmObj = GetVmModule();
            if (vmObj == null)
            {
                return -1;
            }
            StringBuilder strEnum = new StringBuilder();
            string tempStr = string.Empty;
            try
            {
                VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(vmObj.ID, Name, ref tempStr);
                strEnum.Append(tempStr);
            }
            catch
            {
                MyItemState = Apps.Data.ItemState.Error;
                return -1;
            }

            string[] strInfoList = strEnum.ToString().Split('$');
            if (strInfoList.Length < (4))
            {
                return 0;
            }
            try
            {
                // "NULL" reads as a current value of 0.
                if (strInfoList[0] == "NULL")
                {
                    strInfoList[0] = "0";
                }
                // Convert.ToInt32 rejects decimal text. The outer catch swallows that, keeping any
                // values already assigned.
                MaxValueA = Convert.ToInt32(strInfoList[2]);
                MinValueA = Convert.ToInt32(strInfoList[1]);
                int tempVal = Convert.ToInt32(strInfoList[0]);
                // Both OldValue and CurValueA are written only when the server value differs, with
                // OldValue recorded first.
                if (CurValueA != tempVal)
                {
                    OldValue = tempVal.ToString();
                    CurValueA = tempVal;
                }
 
                try
                {
                    // A bad increment falls back to 1, keeping the range and value already read.
                    IncValueA = Convert.ToInt32(strInfoList[3]);
                }
                catch (Exception)
                {
                    IncValueA = 1;
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }
    }
}
