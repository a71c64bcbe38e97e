// Stand-in for the vision platform's report of a refused SDK call (VmException.ShowVmExceptionMessage):
// its code and the text of that code, in the message box.
using Apps.ErrorCode;
using Apps.Localization;

namespace VM.PlatformSDKCS
{
    public static class VmExceptionMessage
    {
        public static void ShowVmExceptionMessage(this VmException ex)
        {
            VM.Controls.DorderixMessageBox.Show(AppLocalizationService.GetLang("errCode:") + " " + ex.errorCode.ToString("X") + System.Environment.NewLine
                + AppLocalizationService.GetLang("errInfo:") + " " + AppLocalizationService.GetLang(ErrorCodeInfo.GetErrorInfo(ex.errorCode)), VM.Controls.MessageIcons.Error);
        }
    }
}
