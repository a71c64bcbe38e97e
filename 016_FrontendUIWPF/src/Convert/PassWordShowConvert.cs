/*
 * Shows a bracketed, localized placeholder instead of a password. Null gives the localized "None"
 * and any other value gives "Binary", as in "[None]". Conversion works one way only, because
 * ConvertBack throws.
 */
using Apps.Localization;
using System;
using System.Windows.Data;
using FrontendUI.WPF.Helper;

namespace FrontendUI.WPF.Convert
{
    /// <summary>
    /// 密码显示转换
    /// </summary>
    public class PassWordShowConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string showValue;
            if (value == null)
            {
                showValue = "None";
            }
            else
            {
                showValue = "Binary";
            }
            return string.Format("[{0}]", AppLocalizationService.GetLang(showValue));
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
