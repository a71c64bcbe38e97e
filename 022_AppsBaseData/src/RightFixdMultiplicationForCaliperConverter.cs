/*
 * Multiplies a bound number by a bound factor, except that any negative number yields 5.0 whatever
 * the factor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Apps.BaseData
{
    public class RightFixdMultiplicationForCaliperConverter : IMultiValueConverter
    {
        double fixedValue;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
                return 0;
            double left = System.Convert.ToDouble(values[0]);
            fixedValue = System.Convert.ToDouble(values[1]);
            // This check runs before the zero-factor check, so -1 with factor 0 gives 5.0, not
            // NaN; fixedValue is already stored for ConvertBack.
            if (left < 0)
                return 5.0;
            if (fixedValue == 0)
                return double.NaN;
            else
                return left * fixedValue;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { System.Convert.ToDouble(value) / fixedValue };
        }
    }
}
