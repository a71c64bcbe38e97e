/*
 * Three one-way value converters for bool bindings, each treating null as false. A non-null value
 * that is not a bool makes the cast throw, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;

namespace GateWayFramework
{
    public class BoolToBackVisiableConverter : IValueConverter
    {
        /// <summary>
        /// Inverts the value: null or false gives true, and true gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return true;
            }
            return (bool)value == false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolToVisibilityBackConverter : IValueConverter
    {
        /// <summary>
        /// Returns the Visibility names as strings: false gives "Visible", while true or null gives
        /// "Collapsed".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return "Collapsed";
            }
            return (bool)value == false ? "Visible" : "Collapsed";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolToHeigthcoverter : IValueConverter
    {
        /// <summary>
        /// Returns a boxed int height: true gives 620, while false or null gives 370.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 370;
            }
            return (bool)value == true ? 620 : 370;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
