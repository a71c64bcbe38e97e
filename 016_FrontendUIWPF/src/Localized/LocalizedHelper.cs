using System.Collections.Generic;
using System.Linq;
using FrontendUI.WPF.Extension;

namespace FrontendUI.WPF.Localized
{
    /// <summary>A text of a mapping group: a property's name and its text in the current language.</summary>
    public class MappingItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The property grid's texts in the current language, by group ("property_displayname",
    /// "property_category"). The program ships no translated texts (see AppLocalizationService), so
    /// every group is empty and each property keeps its own display name and category.
    /// </summary>
    public static class LocalizedHelper
    {
        /// <summary>Reads the groups again in the current language, as the designer does when it opens.</summary>
        public static void Reset()
        {
            CustomPropertyDescriptorHelper.Reset();
        }

        public static List<MappingItem> GetMappingItems(string group)
        {
            return new List<MappingItem>();
        }

        /// <summary>The text of a name in a group, or null when the group has none.</summary>
        public static string GetMappingValue(List<MappingItem> items, string name)
        {
            return items?.FirstOrDefault(p => p.Name == name)?.Value;
        }
    }
}
