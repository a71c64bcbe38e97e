/*
 * Turns an ROI type enum into a WPF Style taken from a XAML resource dictionary, so that bound
 * shapes can be styled by ROI type. The dictionary is loaded on first use and kept in a static
 * field that all converter instances share. Conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanvoTo.ImageView
{
    public class DorderixCoverCircleStyleConverter : IValueConverter
    {
        /// <summary>
        /// Static, so the dictionary is loaded once and then reused by every converter instance.
        /// </summary>
        private static ResourceDictionary _ResourceDictionary;
        public ResourceDictionary ResourceDictionary
        {
            get
            {
                if (_ResourceDictionary == null)
                {
                    var uri = new Uri("/VM.PcUI;component/ImageView/ROIDictionary.xaml", UriKind.Relative);
                    _ResourceDictionary = (ResourceDictionary)Application.LoadComponent(uri);
                }
                return _ResourceDictionary;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ResourceDictionary == null)
                return null;

            // A null value makes this unboxing cast throw.
            ROITypeUIEnum roiType = (ROITypeUIEnum)value;
            // Level and Cover get their own styles, and every other type falls back to
            // TransparentPath; a key whose value isn't a Style yields null.
            if (roiType == ROITypeUIEnum.Level)
                return ResourceDictionary["LevelPath"] as Style;
            else if (roiType == ROITypeUIEnum.Cover)
                return ResourceDictionary["CoverPath"] as Style;
            else
                return ResourceDictionary["TransparentPath"] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from a style to an ROI type isn't supported.
            throw new NotImplementedException();
        }
    }
}
