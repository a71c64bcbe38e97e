/*
 * Flags enum: Ok and Cancel are separate bits, so both combined is 3.
 */
using System;

namespace GateWay.XmlUI.ParamTabControl
{
    [Flags]
    public enum DialogResult
    {
        Ok = 1,       
        Cancel = 2    
    }
}
