/*
 * A one-way WPF converter that turns a column width into the maximum width for address text by
 * subtracting 23.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// 将地址空间列宽减去表达式字体所占宽度 来获得最终的地址文本的最大字符长度
    /// </summary>
    public class MaxTextLenConverter : IValueConverter
    {

        /// <summary>
        /// 将地址空间列宽减去表达式字体所占宽度 来获得最终的地址文本的最大字符长度
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With no width it falls back to 35. This equals the default column width of 58
            // (71-13) minus 23.
            if (value == null)
                return 35;

            // The value must be a boxed double, or the unboxing cast throws. For example, 58.0
            // gives 35.0, and 100.0 gives 77.0.
            return (double)value-23;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the width-to-text direction is supported.
            throw new NotSupportedException();
        }
    }    
}
