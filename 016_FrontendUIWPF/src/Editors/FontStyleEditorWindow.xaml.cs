/*
 * Dialog that edits a font's family, size and style through a FontStyleModel, showing the style as
 * localized text. Apply checks the size, rebuilds fontInstance and closes with a true result, and
 * the caller then reads fontInstance.
 */
using VM.Controls;
using System.Drawing;
using System.Windows;
using Apps.Localization;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// FontStyleEditorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FontStyleEditorWindow : BaseWindow
    {
        /// <summary>
        /// Holds the font passed in, and is replaced by the edited font only when Apply succeeds.
        /// </summary>
        public Font fontInstance;
        public FontStyleEditorWindow()
        {
            InitializeComponent();
        }


        FontStyleModel model;
        public FontStyleEditorWindow(Font fontInstance)
        {
            InitializeComponent();

            this.fontInstance = fontInstance;

            model= new FontStyleModel();
            model.FontSize = fontInstance.Size.ToString();
            model.FontFamily = fontInstance.FontFamily;
            // The style name gets a "Lang_" prefix before lookup, so Bold shows the localized text
            // for "Lang_Bold".
            model.FontStyle = AppLocalizationService.GetLang("Lang_" + fontInstance.Style.ToString());
            this.DataContext = model;
        }

        private void Apply_OnClick(object sender, RoutedEventArgs e)
        {
           var result= new FloatRule().Validate(cmbFontSize.Text,null);
           // The combo text must pass FloatRule and the model's size must be above zero. For
           // example, "abc" or "0" leaves the dialog open with nothing changed.
           if (!result.IsValid || float.Parse(model.FontSize) <= 0)
           {
               return;
           }
            fontInstance = new Font(model.FontFamily,float.Parse(model.FontSize), (System.Drawing.FontStyle)System.Enum.Parse(typeof(System.Drawing.FontStyle), GetEnText(model.FontStyle)));
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Maps localized style text back to an enum name. Any text that matches neither the
        /// localized Italic nor the localized Bold becomes "Regular".
        /// </summary>
        string GetEnText(string text)
        {
          string value=  AppLocalizationService.GetLang("Lang_Regular");
          string Bold = AppLocalizationService.GetLang("Lang_Bold");
          string Italic = AppLocalizationService.GetLang("Lang_Italic");
            if (text==Italic)
            {
                return "Italic";
            }
            else
            {
                if (text ==Bold)
                    return "Bold";
                else
                    return "Regular";
            }
        }
    }
}
