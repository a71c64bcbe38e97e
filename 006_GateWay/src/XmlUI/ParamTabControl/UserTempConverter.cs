/*
 * Bridges a double source and its text display: Convert shows three decimal places, and
 * ConvertBack parses the text back to a double.
 */
using System;
using System.Windows.Data;

namespace GateWay.XmlUI.ParamTabControl
{
    public class UserTempConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double. Formatting uses the current culture, not the
            // culture argument, so 2.5 becomes "2.500".
            return ((double)value).ToString("F3");
        }

        // 反向转换，将任意类型的string再次转化为double
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Text that cannot be converted yields null.
                return System.Convert.ToDouble(value);
            }
            catch
            {
                return null;
            }
        }
    }
}
