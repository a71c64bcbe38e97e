using VM.PlatformSDKCS;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Reports a refused SDK call in the message box, as the platform's VmException does.
    /// </summary>
    public static class ShowMessage
    {
        public static void ShowVmExceptionMessage(VmException ex)
        {
            ex.ShowVmExceptionMessage();
        }
    }
}
