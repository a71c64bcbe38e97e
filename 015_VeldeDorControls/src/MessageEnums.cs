namespace VeldeDor.Controls
{
    /// <summary>The buttons the message box shows; Normal is the OK button alone.</summary>
    public enum MessageButtons
    {
        Normal,
        YesOrNo,
        YesOrNoOrCancel,
        OkOrCancel,
    }

    /// <summary>The icon beside the message; None shows the default icon.</summary>
    public enum MessageIcons
    {
        None,
        Question,
        Warning,
        Error,
        Ok,
    }

    /// <summary>
    /// The button the user chose. None when the box was closed without one; SDKModel when the
    /// program runs hidden under remote control and no box is shown.
    /// </summary>
    public enum DialogResult
    {
        None,
        Ok,
        Yes,
        No,
        Cancel,
        SDKModel,
    }
}
