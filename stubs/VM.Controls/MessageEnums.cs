// Stand-in for the vision platform's message box enums (VM.Controls), with every name the callers
// use, misspelt ones included. DorderixMessageBox hands each on to GateWay.Control's enums by
// meaning.
namespace VM.Controls
{
    public enum MessageIcons
    {
        Error,
        ERROR,
        error,
        MSG_ICON_ERROR,
        MB_ICONERROR,
        Failure,
        Warning,
        Question,
        Questoin,
        Information,
        Info,
        Success,
        Right,
        Ok,
    }

    public enum MessageButtons
    {
        OK,
        OKCancel,
        OKCancle,
        YesNo,
        YesNoCancel,
        /// <summary>A notice that closes itself after the time given.</summary>
        None,
    }

    /// <summary>The button chosen; None when the box was closed without one or not shown.</summary>
    public enum DialogResult
    {
        None,
        OK,
        Yes,
        No,
        Cancel,
    }
}
