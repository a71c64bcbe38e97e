using Apps.Localization;

namespace Apps.ErrorCode
{
    /// <summary>Texts for the error codes the SDKs return.</summary>
    public static class ErrorCodeInfo
    {
        /// <summary>
        /// The text for the code in the current language, keyed by its hexadecimal form; with no
        /// text the key itself: -2147483647 gives "0x80000001".
        /// </summary>
        public static string GetErrorInfo(int errorCode)
        {
            return AppLocalizationService.GetLang("0x" + errorCode.ToString("X8"));
        }
    }
}
