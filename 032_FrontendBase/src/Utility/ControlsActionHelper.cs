using System;
using Frontend.Base.Interface;

namespace Frontend.Base.Utility
{
    /// <summary>The one channel screen controls pass actions on (a reset button clears the labels).</summary>
    public class ControlsActionHelper : IControlsActionHelper
    {
        public static ControlsActionHelper Instance { get; } = new ControlsActionHelper();

        public event EventHandler ControlsActionEvnetChangedCallBack;

        /// <summary>Tells the controls named controlName to do paramName with paramValue.</summary>
        public void OnControlsActionChanged(string controlName, string paramName, string paramValue)
        {
            ControlsActionEvnetChangedCallBack?.Invoke(this, new ControlActionEventArgs(controlName, paramName, paramValue));
        }
    }

    public class ControlActionEventArgs : EventArgs
    {
        public ControlActionEventArgs(string controlName, string paramName, string paramValue)
        {
            ControlName = controlName;
            ParamName = paramName;
            ParamValue = paramValue;
        }

        /// <summary>The kind of control the action is for ("Label").</summary>
        public string ControlName { get; }

        public string ParamName { get; }

        public string ParamValue { get; }
    }
}
