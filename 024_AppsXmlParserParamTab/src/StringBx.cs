/*
 * A read-only text item: GetParamUnit asks the server SDK for the module parameter named Name and
 * stores it in CurValueA, whose change notice updates the view; Value is an alias for CurValueA.
 */
using System;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Text parameter that reads its value from the SDK (a camera's read-only values).
    /// </summary>
    public class StringBx : NameValueItem
    {
        public string CurValue;

        public string CurValueA
        {
            get => CurValue;
            set
            {
                if (CurValue != value)
                {
                    CurValue = value;
                    OnPropertyChanged("CurValueA");
                }
            }
        }

        public override string Value
        {
            get => CurValueA;
            set => CurValueA = value;
        }

        public override int GetParamUnit()
        {
            // The state is reset to Normal first, so an earlier error clears once a read succeeds.
            MyItemState = Apps.Data.ItemState.Normal;
            VM.Core.VmModule module = GetVmModule();
            if (module == null)
            {
                return -1;
            }
            string paramValue = string.Empty;
            // Returns -1 without a module or on an SDK exception, which also marks the item Error;
            // returns 0 after storing the read value.
            try
            {
                VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(module.ID, Name, ref paramValue, false);
            }
            catch (Exception)
            {
                MyItemState = Apps.Data.ItemState.Error;
                return -1;
            }
            CurValueA = paramValue;
            return 0;
        }
    }
}
