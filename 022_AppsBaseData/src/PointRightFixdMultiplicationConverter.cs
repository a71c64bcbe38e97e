/*
 * Scales one point by bound width and height factors, and ConvertBack unscales it with the factors
 * stored by the last Convert call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Apps.BaseData
{
    public class PointRightFixdMultiplicationConverter : IMultiValueConverter
    {
        double fixedWidth;
        double fixedHeight;
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || values[0] == null
                || !(values[0] is Point) || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue)
                return 0;
            Point left = (Point)values[0];
            // A zero width returns before fixedHeight is read, so ConvertBack would still divide
            // by the previous height.
            fixedWidth = System.Convert.ToDouble(values[1]);
            if (fixedWidth == 0)
                return new Point(double.NaN, double.NaN);
            fixedHeight = System.Convert.ToDouble(values[2]);
            if (fixedHeight == 0)
                return new Point(double.NaN, double.NaN);
            // Point (0.5, 0.25) with factors 800 and 600 gives (400, 150), and ConvertBack turns
            // (400, 150) back into (0.5, 0.25).
            return new Point(left.X * fixedWidth, left.Y * fixedHeight);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            Point scaled = (Point)value;
            return new object[] { new Point(scaled.X / fixedWidth, scaled.Y / fixedHeight) };
        }
    }
}
