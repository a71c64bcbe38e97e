using System;
using System.Globalization;
using System.Windows.Data;

namespace FrontendUI.WPF.Controls.Design
{
    /// <summary>
    /// 非空转换
    /// </summary>
    public class NotNullConvert : IValueConverter
    {
        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value gives true, including empty strings and zero.
            return value != null;
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back to the source throws.
            throw new NotSupportedException();
        }
    }
}
