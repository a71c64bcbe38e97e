/*
 * Font styles with fixed numeric values; the default value, 0, is Regular.
 */
namespace FrontendUI.WPF.Editors
{
    public enum EditorFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
    }
}
