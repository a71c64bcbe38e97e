/*
 * Alternates item background shades by index for binding. Even numbers get #D8D8D8, and odd
 * numbers, null or text that is not a number get #EBEBEB. Text that fails to parse counts as 0,
 * which is even. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTab
{
    /// <summary>
    /// 元素背景颜色
    /// </summary>
    public class ItemBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Null gets the odd-row shade.
            if (value == null)
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EBEBEB"));

            int i = 0;
            // A string that fails to parse leaves i at 0 and so gets the even shade. Example: "3"
            // gives the odd shade, and "-3" also does, because -3 % 2 is -1.
            int.TryParse(value.ToString(), out i);
            if (i % 2 == 0)
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D8D8D8"));
            }
            else
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EBEBEB"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Writing back through this converter throws, so it is for one-way bindings only.
            throw new NotImplementedException();
        }
    }
}
