using System;

namespace Frontend.Base.Interface
{
    /// <summary>Hands an action from one screen control to the controls of a kind.</summary>
    public interface IControlsActionHelper
    {
        /// <summary>Raised with a ControlActionEventArgs for each action.</summary>
        event EventHandler ControlsActionEvnetChangedCallBack;

        void OnControlsActionChanged(string controlName, string paramName, string paramValue);
    }
}
