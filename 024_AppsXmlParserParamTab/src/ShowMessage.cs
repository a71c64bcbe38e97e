using Apps.ErrorCode;
using Apps.Localization;
using VM.Controls;
using VM.PlatformSDKCS;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// Reports a refused SDK call in the message box: its code and the text of that code.
    /// </summary>
    public static class ShowMessage
    {
        public static void ShowVmExceptionMessage(VmException ex)
        {
            DorderixMessageBox.Show(AppLocalizationService.GetLang("errCode:") + " " + ex.errorCode.ToString("X") + System.Environment.NewLine
                + AppLocalizationService.GetLang("errInfo:") + " " + AppLocalizationService.GetLang(ErrorCodeInfo.GetErrorInfo(ex.errorCode)), MessageIcons.Error);
        }
    }
}
