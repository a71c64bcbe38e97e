/*
 * Value converters for the parameter UI. EqualConverter tests two ints for equality.
 * UserTempConverter maps a string key to a DataTemplate in a lazily loaded, process-wide
 * ResourceDictionary that other code extends with merged dictionaries. The two remaining
 * converters turn an item count into the visibility and margin of the add-combination button.
 * Every ConvertBack throws, so all of them work only in one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
namespace Apps.XmlUI
{
    public class EqualConverter : IMultiValueConverter
    {


        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                // Returns true only when there are at least two values and the first two are boxed
                // ints with equal values. Extra values are ignored, and a long, a string or an
                // unset value gives false.
                if (values.Length > 1 && values[0] is int && values[1] is int)
                {
                    int left = (int)values[0];
                    int right = (int)values[1];
                    return left == right;
                }
                else
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder("EqualConverter:");
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] == null)
                        {
                            sb.Append("null");
                        }
                        else
                        {
                            sb.Append(values[i].ToString());
                        }
                        sb.Append(",");
                    }
                }
                return false;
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
    /// 根据对象的类型确定实际执行的转换器
    /// </summary>
    public class UserTempConverter : IValueConverter
    {
        /// <summary>
        /// Static and shared by all instances; ParamUserControl adds each assembly whose templates
        /// it has merged.
        /// </summary>
        public static List<Assembly> ExternAssembly = new List<Assembly>();

        /// <summary>
        /// 静态资源
        /// </summary>
        public static ResourceDictionary _ResourceDictionary;

        public ResourceDictionary ResourceDictionary
        {
            get
            {
                // Loaded once on first access and kept in the static field, so dictionaries merged
                // into it reach every converter instance.
                if (_ResourceDictionary == null)
                {
                    System.Uri resourceLocater = new System.Uri("/Apps.XmlUI;component/Styles/ParamUserControlDataTemplate.xaml", System.UriKind.Relative);
                    _ResourceDictionary = Application.LoadComponent(resourceLocater) as ResourceDictionary;
                }
                return _ResourceDictionary;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ResourceDictionary == null)
                return null;

            System.Windows.DataTemplate tempResult;
            // The value must be a string or null; any other type fails the cast. For example, the
            // key "Int" returns the template stored under "Int" when the dictionary contains it,
            // and null or an unknown key falls back to "Default".
            if (value != null && ResourceDictionary.Contains((string)value))
            {
                tempResult = ResourceDictionary[(string)value] as DataTemplate;
            }
            else
            {
                tempResult = ResourceDictionary["Default"] as DataTemplate;
            }
            return tempResult;
        }



        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 显示添加组合的Button
    /// </summary>
    public class AddComboxVisbileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                ObservableCollection<object> obj = value as ObservableCollection<object>;

                // The value must be an ObservableCollection<object>. Zero or one item hides the
                // button and two or more show it; a null value shows it.
                if (obj.Count <= 1)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 添加组合的Button的边距
    /// </summary>
    public class AddButtonMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                ObservableCollection<object> obj = value as ObservableCollection<object>;

                // One item or none gives Thickness(29,1,70,0), and more items give (0,5,0,0), the
                // same margin used when the value is null.
                return obj.Count <= 1 ? new Thickness(29, 1, 70, 0) : new Thickness(0, 5, 0, 0);
            }
            return new Thickness(0, 5, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
