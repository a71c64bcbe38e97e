/*
 * Holds two one-way WPF converters; both throw from ConvertBack. EqualConverter returns true only
 * when the first two bound values are both boxed ints and equal. UserTempConverter maps a string
 * key to a DataTemplate from a resource dictionary, loaded on first use and shared by every
 * instance. A key that is not present falls back to the "Default" template.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace GateWay.XmlUI
{
    /// <summary>
    /// 多参数对比转化,只支持两个int匹配
    /// </summary>
    public class EqualConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (values != null)
            {
                // Values past the second are ignored: [3, 3, "x"] gives true, while [3, "3"] or a
                // long gives false because both must be int.
                if (values.Length > 1 && values[0] is int && values[1] is int)
                {
                    var leftValue = (int)values[0];
                    var rightValue = (int)values[1];
                    if (leftValue == rightValue)
                        return true;
                    else
                        return false;
                }
                else
                {
                    var builder = new System.Text.StringBuilder("EqualConverter:");
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] == null)
                            builder.Append("null");
                        else
                            builder.Append(values[i].ToString());
                        builder.Append(",");
                    }
                    return false;
                }
            }
            else
                return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 用户数据模式转换器
    /// </summary>
    public class UserTempConverter : IValueConverter
    {
        /// <summary>
        /// Static, so the dictionary is loaded once and then reused by every UserTempConverter.
        /// </summary>
        static ResourceDictionary _ResourceDictionary;
        public ResourceDictionary ResourceDictionary
        {
            get
            {
                if(_ResourceDictionary==null)
                {
                    // This relative pack URI points at a XAML resource inside the GateWay.Xml
                    // assembly.
                    var uri = new Uri("/GateWay.Xml;component/Styles/ParamUserControlDataTemplate.xaml", UriKind.Relative);
                    _ResourceDictionary = (ResourceDictionary)Application.LoadComponent(uri);
                }
                return _ResourceDictionary;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ResourceDictionary == null)
                return null;
            DataTemplate rt;
            // A value that is not a string throws InvalidCastException here.
            if (ResourceDictionary.Contains((string)value))
            {
                // If the resource under the key is not a DataTemplate, null is returned instead of
                // falling back to "Default".
                rt = ResourceDictionary[(string)value] as DataTemplate;
            }
            else
            {
                // If "Default" is missing or is not a DataTemplate, the result is null.
                rt = ResourceDictionary["Default"] as DataTemplate;
            }
            return rt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
