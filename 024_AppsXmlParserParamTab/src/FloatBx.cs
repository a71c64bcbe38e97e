/*
 * Keeps a floating-point parameter in step with the server. GetParamUnit reads
 * "current$min$max$increment" text and sets the range and current value. ValueChangedCmdExecute
 * writes a changed value through SetParamUnit, rereads it and runs PreExecuteRun. RefreshRange
 * rereads only the minimum and maximum.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.ComponentModel.DataAnnotations;

namespace Apps.XmlParser.ParamTab
{
    public class FloatBx : Float
    {
        public override string DisplayType
        {
            get { return "Float"; }
        }

        public override bool NeedInit
        {
            get { return true; }
        }


        public int DecimalDigits = 2;


        /// <summary>
        /// After a successful write the value is reread, so a value the server adjusted is shown
        /// and stored as OldValue before PreExecuteRun.
        /// </summary>
        protected override void ValueChangedCmdExecute()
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
                    GetParamUnit();
                    PreExecuteRun();
                }
            }
        }


        /// <summary>
        /// For example, "1.5$0$10$0.5" gives min 0, max 10, current 1.5 and increment 0.5. Fewer
        /// than four fields returns 0 with nothing changed; a failed read returns -1 with Error.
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
                // "NULL" is treated as a current value of 0.
                if (strInfoList[0] == "NULL")
                {
                    strInfoList[0] = "0";
                }
                MaxValueA = Convert.ToDouble(strInfoList[2]);
                MinValueA = Convert.ToDouble(strInfoList[1]);
                CurValueA = Convert.ToDouble(strInfoList[0]);
                // OldValue is set on every successful parse, so the next edit is compared against
                // the server's value.
                OldValue = CurValueA.ToString();
                try
                {
                    // A bad increment falls back to 0.1 without discarding the range and value
                    // just read.
                    IncValueA = Convert.ToDouble(strInfoList[3]);
                }
                catch (Exception)
                {
                    IncValueA = 0.1;
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Updates only MaxValueA and MinValueA and leaves the current value alone. Any failure,
        /// including text with fewer than three fields, is swallowed.
        /// </summary>
        public void RefreshRange()
        {

            try
            {
                VM.Core.VmModule vmObj = GetVmModule();
                if (vmObj == null)
                {
                    return;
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
                    return;
                }

                string[] strInfoList = strEnum.ToString().Split('$');
                MaxValueA = Convert.ToDouble(strInfoList[2]);
                MinValueA = Convert.ToDouble(strInfoList[1]);
            }
            catch
            {
            }
        }
    }
}
