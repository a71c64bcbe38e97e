/*
 * Value converter that maps a string key to a DataTemplate from a resource dictionary. The
 * dictionary is loaded from the EventConfigDataTemplate.xaml pack URI on first use and cached
 * statically. Convert returns the template stored under the key, or the one under "Default" when
 * the key is absent. ConvertBack always throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace GateWayFramework
{
    public class DataTemplateConverter : IValueConverter
    {
        #region Fields

        /// <summary>
        /// Static, so every converter instance shares one loaded dictionary.
        /// </summary>
        private static ResourceDictionary _ResourceDictionary;

        #endregion Fields

        #region Properties

        public ResourceDictionary ResourceDictionary
        {
            get
            {
                // Loaded lazily on the first access from any instance; later calls reuse it.
                if (_ResourceDictionary == null)
                {
                    _ResourceDictionary = (ResourceDictionary)Application.LoadComponent(
                        new Uri(
                            "/GateWayFrameworkMain;component/EventConfigUI/EventConfigDataTemplate.xaml",
                            UriKind.Relative
                        )
                    );
                }
                return _ResourceDictionary;
            }
        }

        #endregion 

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ResourceDictionary == null)
            {
                return null;
            }
            DataTemplate datatemplate;
            // The value is cast to string, so a non-string value throws here instead of falling
            // back.
            if (ResourceDictionary.Contains((string)value))
            {
                datatemplate = ResourceDictionary[(string)value] as DataTemplate;
            }
            else
            {
                // If "Default" is also missing, the cast yields null and the converter returns
                // null.
                datatemplate = ResourceDictionary["Default"] as DataTemplate;
            }
            return datatemplate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; bindings in the other direction get NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }
}
