/*
 * Maps an ROITypeUIEnum value to a WPF Style taken from a resource dictionary. The dictionary is
 * loaded from a relative component URI on first use and cached for every converter instance. Level
 * and Cover get their own grid styles; any other value falls back to the transparent grid style.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanvoTo.ImageView
{
    public class DorderixCoverStyleConverter : IValueConverter
    {
        /// <summary>
        /// Static, so the XAML is loaded once and then shared by all instances.
        /// </summary>
        private static ResourceDictionary _ResourceDictionary;
        public ResourceDictionary ResourceDictionary
        {
            get
            {
                if (_ResourceDictionary == null)
                {
                    Uri resourceLocater = new Uri("/VM.PcUI;component/ImageView/ROIDictionary.xaml", System.UriKind.Relative);
                    _ResourceDictionary = (ResourceDictionary)Application.LoadComponent(resourceLocater);
                }

                return _ResourceDictionary;
            }
        }


        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (ResourceDictionary == null)
            {
                return null;
            }
            // The value must be a boxed ROITypeUIEnum; a null value fails this cast.
            ROITypeUIEnum type = (ROITypeUIEnum)value;
            if (type == ROITypeUIEnum.Level)
            {
                // The "as" cast yields null if the key holds something other than a Style.
                return ResourceDictionary["LevelGrid"] as Style;
            }

            else if (type == ROITypeUIEnum.Cover)
            {
                return ResourceDictionary["CoverGrid"] as Style;
            }


            // Any value other than Level or Cover reaches this default.
            return ResourceDictionary["TransparentGrid"] as Style;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Binding is one-way; converting back is not supported.
            throw new NotImplementedException();
        }
    }
}
