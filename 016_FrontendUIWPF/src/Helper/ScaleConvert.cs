using System;
using System.Windows.Data;

namespace FrontendUI.WPF.Helper
{
    /// <summary>
    /// 缩放
    /// </summary>
    public class ScaleConvert : IValueConverter
    {
        public object Convert(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // A missing value or factor gives a scale of 1.0, not the product.
            if (value == null || parameter == null)
            {
                return 1.0;
            }
            // The factor is parsed with the invariant culture, not cultureInfo. For example, value
            // 2.0 with "0.5" gives 1.0. A value that is not a boxed double throws on the cast.
            var c = System.Convert.ToDouble(parameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            return (double)value * c;
        }

        public object ConvertBack(object value, Type type, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // One-way only; bindings must not write back through it.
            throw new NotSupportedException();
        }
    }
}
