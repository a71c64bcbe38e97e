/*
 * Converts a bound value to a boolean for one-way WPF bindings: only a boxed true gives true, and
 * converting back throws NotSupportedException.
 */
using System.Globalization;
using System.Windows.Data;

namespace FrontendUI.WPF.Controls {
    public class BooleanConver : IValueConverter
    {
        public object Convert(object value, System.Type type, object parameter, CultureInfo cultureInfo)
        {
            // Null, false or any non-bool value gives false.
            bool? result = value as bool?;
            if (result != null && result.Value)
            {
                return true;
            }
            else
            {
                     return false;
            }
        }

        public object ConvertBack(object value, System.Type type, object parameter, CultureInfo cultureInfo)
        {
            throw new System.NotSupportedException();
        }
    }
}
