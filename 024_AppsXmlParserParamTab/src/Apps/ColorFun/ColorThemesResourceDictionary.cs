using System.Windows;
using System.Windows.Media;

namespace Apps.ColorFun
{
    /// <summary>
    /// The theme colours (ColTheme, ColThemeLight) a window of the parameter tabs takes: one
    /// dictionary, merged into each window that asks for it.
    /// </summary>
    public class ColorThemesResourceDictionary : ResourceDictionary
    {
        private static readonly ColorThemesResourceDictionary instance = new ColorThemesResourceDictionary();

        private ColorThemesResourceDictionary()
        {
            Add("ColTheme", Frozen(Color.FromRgb(0x2B, 0x79, 0xD8)));
            Add("ColThemeLight", Frozen(Color.FromRgb(0xDC, 0xEA, 0xFA)));
        }

        public static ColorThemesResourceDictionary GetInstance(FrameworkElement element)
        {
            if (element != null && !element.Resources.MergedDictionaries.Contains(instance))
            {
                element.Resources.MergedDictionaries.Add(instance);
            }
            return instance;
        }

        private static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
