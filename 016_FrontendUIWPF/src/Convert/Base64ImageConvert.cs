using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace FrontendUI.WPF.Convert
{
    /// <summary>
    /// The image of a file's bytes held as Base64 text (PicBox.ImageData); none for no text.
    /// </summary>
    public class Base64ImageConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            return string.IsNullOrEmpty(text) ? null : new ImageSourceConverter().ConvertFrom(System.Convert.FromBase64String(text));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
