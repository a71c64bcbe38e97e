/*
 * Binding converter that shows an element only when the bound value is a NameValueItem; any other
 * value, null included, gives Collapsed.
 */
using Apps.XmlParser.ParamTab;
using System;
using System.Windows;
using System.Windows.Data;

namespace Apps.XmlUI.ParamTab
{
    public class NameValueItemVisibilityConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is NameValueItem)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
