/*
 * Shows a gain choice list read from a '$'-separated parameter string. Field 0 is the current
 * value and each later field is an option in thousandths, displayed as a multiplier. GetParamUnit
 * rebuilds the list on the UI dispatcher with isTriggerSelectChange cleared.
 * SelectedChangedCmdExecute writes the new value through SetParamUnit and may run PreExecuteRun.
 */
using System;
using System.Linq;
using System.Text;

namespace Apps.XmlParser.ParamTab
{
    public class EnumerationGain : Enumeration
    {
        public override string DisplayType
        {
            get { return "Enumeration"; }
        }

        /// <summary>
        /// False only while GetParamUnit is rebuilding, so selection events raised by the rebuild
        /// are not sent to the server.
        /// </summary>
        private bool isTriggerSelectChange = true;

        public override int GetParamUnit()
        {
            MyItemState = Apps.Data.ItemState.Normal;
            VM.Core.VmModule vmObj = GetVmModule();
            if(vmObj == null)
            {
                return -1;
            }
            StringBuilder strEnum = new StringBuilder();
            string vmAlgParam = string.Empty;
            try
            {
                VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(vmObj.ID, Name, ref vmAlgParam);
                strEnum.Append(vmAlgParam);
            }
            catch
            {
                MyItemState = Apps.Data.ItemState.Error;
                return -1;
            }

            string[] strInfoList = strEnum.ToString().Split('$');
            if (strInfoList.Length < 1)
            {
                return 0;
            }
            try
            {
                GateWayCommonLib.CurrentUIHelper.Instance.Dispatcher.Invoke(() =>
                {
                    int i, n;
                    try
                    {
                        isTriggerSelectChange = false;
                        // "NULL" means no current gain. The value becomes -1 and the existing list
                        // is kept.
                        if (strInfoList[0] == "NULL")
                        {
                            strInfoList[0] = "-1";
                        }
                        else
                        {
                            if (EnumEntrysA == null)
                                EnumEntrysA = new System.Collections.ObjectModel.ObservableCollection<object>();
                            EnumEntrysA.Clear();
                            for (i = 1; i < strInfoList.Length; i++)
                            {
                                // For example, "1500" becomes 1.5, displayed as "1.5x" with ValueA
                                // 1500. A field int.Parse rejects ends the loop in the swallowed
                                // catch, leaving later options out.
                                double fConvNum = Math.Round(float.Parse(strInfoList[i]) / 1000, 1);
                                EnumEntry item = new EnumEntry() { DisplayNameA = string.Format("{0:F1}", fConvNum) + "x", ValueA = int.Parse(strInfoList[i]) };
                                EnumEntrysA.Add(item);
                            }
                        }
                        // OldValue is recorded only when the current value changes, so it tracks
                        // the last value read from the server.
                        n = Convert.ToInt32(strInfoList[0]);
                        if (CurValueA != n)
                        {
                            CurValueA = n;
                            OldValue = strInfoList[0];
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        isTriggerSelectChange = true;
                    }
                });
            }
            catch (Exception)
            {
            }

            // Raised after the dispatcher block even if nothing changed, so bindings reread the
            // current value.
            OnPropertyChanged("CurValueA");

            return 0;
        }

        private System.Windows.Input.ICommand _SelectedChangedCommand = null;
        public System.Windows.Input.ICommand SelectedChangedCommand
        {
            get
            {
                if (_SelectedChangedCommand == null)
                    _SelectedChangedCommand = new Mvvm.Commands.DelegateCommand<object>(SelectedChangedCmdExecute);
                return _SelectedChangedCommand;
            }
            set
            {
                _SelectedChangedCommand = (Mvvm.Commands.DelegateCommand)value;
            }
        }
        /// <summary>
        /// data is the selected index. Negative indexes, such as during a cleared selection, are
        /// ignored.
        /// </summary>
        public void SelectedChangedCmdExecute(object data)
        {
            if (data == null)
                return;
            int value = (int)data;
            if (value < 0)
            {
                return;
            }

            if (IsUnConnect() || !isTriggerSelectChange)
            {
                return;
            }
            // A write happens only for a real change and not for "-1".
            if (OldValue != Value && Value != "-1")
            {
                // The value from before SetParamUnit is kept so the condition below checks it.
                string tmpOldValue = OldValue;
                int nResult = SetParamUnit();
                // PreExecuteRun follows a successful set only when a previous value existed or
                // IsSetValue is set.
                if (nResult >= 0 && ((tmpOldValue != null) || IsSetValue))
                    PreExecuteRun();
                OldValue = Value;
            }
        }

    }
}
