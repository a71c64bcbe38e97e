/*
 * Extension methods that decide what the property grid shows for a PropertyDescriptor. Display
 * names and categories are looked up by property name in two localized mapping lists. A few
 * property types and names get replacement type converters and editors. In every other case the
 * descriptor's own values are used.
 */
using FrontendUI.WPF.Convert;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Localized;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;

namespace FrontendUI.WPF.Extension
{
    internal static class CustomPropertyDescriptorHelper
    {
        /// <summary>
        /// Both mapping lists are loaded on first use of the class; Reset reloads them so later
        /// lookups see the current localization data.
        /// </summary>
        static CustomPropertyDescriptorHelper()
        {
            _displaynameMaps = LocalizedHelper.GetMappingItems("property_displayname");
            _categoryMaps = LocalizedHelper.GetMappingItems("property_category");
        }

        public static void Reset()
        {
            _displaynameMaps = LocalizedHelper.GetMappingItems("property_displayname");
            _categoryMaps = LocalizedHelper.GetMappingItems("property_category");
        }

        private static List<MappingItem> _displaynameMaps;
        private static List<MappingItem> _categoryMaps;

        #region TypeEditor

        internal static TypeConverter GetTypeConverter(this PropertyDescriptor pd)
        {
            // The first match wins. Any property named Header gets a StringConverter whatever its
            // type, while a property named Margin gets MarginConvert only when it is a Thickness.
            if (pd.PropertyType == typeof(Font))
            {
                return new FontConver();
            }
            else if (pd.Name == "Header")
            {
                return new StringConverter();
            }
            else if (pd.PropertyType == typeof(System.Windows.Thickness) && pd.Name == "Margin")
            {
                return new MarginConvert();
            }
            return pd.Converter;
        }
        #endregion

        #region DisplayName
        internal static string GetDisplayName(this PropertyDescriptor pd)
        {
            // A name with no mapping entry falls back to the descriptor's own DisplayName;
            // GetCategory falls back to its Category the same way.
            return LocalizedHelper.GetMappingValue(_displaynameMaps, pd.Name) ?? pd.DisplayName;
        }
        #endregion

        #region Category
        internal static string GetCategory(this PropertyDescriptor pd)
        {
            return LocalizedHelper.GetMappingValue(_categoryMaps, pd.Name) ?? pd.Category;
        }

        #endregion

        #region GetCustomEditor

        internal static Object GetCustomEditor(this PropertyDescriptor pd, Type baseEditorType)
        {
            // Types are compared exactly, so a property declared as a Brush subclass falls through
            // to the descriptor's own editor. Each call creates a new editor instance.
            if (pd.PropertyType == typeof(System.Windows.Media.Brush))
            {
                return new BrushEditor();
            }
            else if (pd.PropertyType == typeof(Font))
            {
                return new FontEditor();
            }
            else if (pd.PropertyType == typeof(string) && pd.Name == "ImageData")
            {
                return new ImageSourceEditor();
            }
            return pd.GetEditor(baseEditorType);
        }
        #endregion
    }
}
