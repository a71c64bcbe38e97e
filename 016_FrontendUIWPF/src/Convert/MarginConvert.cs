/*
 * Converts a Thickness to and from a short text form holding only its left and top values. Right
 * and bottom are dropped on output and set to zero on input.
 */
using Apps.Localization;
using System;
using System.ComponentModel;
using System.Windows;
using System.Globalization;
using FrontendUI.WPF.Helper;

namespace FrontendUI.WPF.Convert
{
    /// <summary>
    /// 第一行和左边界的转换
    /// </summary>
    public class MarginConvert : TypeConverter
    {
        private static readonly ThicknessConverter MConverter = new ThicknessConverter();

        #region 设置显示的值
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Throws if value is not a Thickness; for example, Thickness(5,10,3,3) becomes "5,10".
            Thickness temp = (Thickness)value;
            return string.Format("{0},{1}", temp.Left, temp.Top);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Capability checks are delegated to the standard ThicknessConverter.
            return MConverter.CanConvertTo(context, destinationType);
        }
        #endregion

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null becomes an empty string, which splits into one part and fails the count check.
            string[] a = String.Format("{0}", value).Split(',');
            double[] tmp = new double[4];

            if (a.Length != 2 && a.Length != 4)
            {
                throw new FormatException(AppLocalizationService.GetLang("格式错误"));
            }
            bool parseSuccess = true;
            for (int i = 0; i < a.Length; i++)
            {
                double result = 0;
                // double.TryParse without a provider uses the current culture.
                if (!double.TryParse(a[i], out result))
                {
                    parseSuccess = false;
                    break;
                }
                tmp[i] = result;
            }
            if (!parseSuccess)
            {
                throw new FormatException(AppLocalizationService.GetLang("格式错误"));
            }
            // A four-part string is accepted, but only its first two values are used: "1,2,3,4"
            // gives Thickness(1,2,0,0).
            return new Thickness(tmp[0], tmp[1], 0, 0);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return MConverter.CanConvertFrom(context, sourceType);
        }
    }
}
