/*
 * Multiplies a bound number by a second bound factor and, in ConvertBack, divides by the factor
 * stored during the most recent Convert call.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Apps.BaseData
{
    public class RightFixdMultiplicationConverter : IMultiValueConverter
    {
        double fixedValue;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return 0;
            double left = System.Convert.ToDouble(values[0]);
            // The factor is stored before the zero check, so ConvertBack uses it even after
            // Convert returned NaN; with inputs 3 and 2, Convert gives 6 and ConvertBack of 6
            // gives 3.
            fixedValue = System.Convert.ToDouble(values[1]);
            if (fixedValue == 0)
            {
                return double.NaN;
            }
            else
            {
                return left * fixedValue;
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { System.Convert.ToDouble(value) / fixedValue };
        }
    }
}
