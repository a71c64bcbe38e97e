/*
 * Turns a bool into a border brush for binding: true gives black, while false or null give
 * transparent. ConvertBack is not supported, so the converter works only for one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace GateWay.XmlUI.ParamTab
{
    public class BordBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value == null)
                return new SolidColorBrush(Colors.Transparent);
            // A non-null value that is not a boxed bool throws InvalidCastException here.
            bool showBorder = (bool)value;
            if (showBorder == true)
            {
                return new SolidColorBrush(Colors.Black);
            }
            else
                return new SolidColorBrush(Colors.Transparent);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Two-way bindings that write back through this converter throw.
            throw new NotImplementedException();
        }



    }
}
