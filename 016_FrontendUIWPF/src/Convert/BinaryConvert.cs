/*
 * Renders a property in a property grid as a bracketed, localized label that only tells whether a
 * value is present, and passes text typed back through unchanged.
 */
using Apps.Localization;
using FrontendUI.WPF.Helper;
using System;
using System.ComponentModel;
using System.Globalization;

namespace FrontendUI.WPF.Convert
{
    public class BinaryConvert : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only null-ness matters: any non-null value, including an empty one, picks the second
            // localization key, and the requested destination type is ignored.
            var val = value == null ? "无" : "二进制";
            return string.Format("[{0}]", AppLocalizationService.GetLang(val));
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value;
        }
    }
}
