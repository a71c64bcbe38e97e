using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace FrontendUI.WPF.Convert
{
    /// <summary>
    /// The part of a System.Drawing.Font (OKNGControl's OKFont, NGFont) that the bound WPF font property
    /// takes, as BaseControl.Font sets them: its family, its size, Bold or Normal, Italic or Normal.
    /// </summary>
    public class DrawingFontConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var font = value as System.Drawing.Font;
            if (font == null)
                return DependencyProperty.UnsetValue;
            if (targetType == typeof(FontFamily))
                return new FontFamily(font.FontFamily.Name);
            if (targetType == typeof(FontWeight))
                return font.Bold ? FontWeights.Bold : FontWeights.Normal;
            if (targetType == typeof(FontStyle))
                return font.Italic ? FontStyles.Italic : FontStyles.Normal;
            return (double)font.Size;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
