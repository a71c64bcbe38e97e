/*
 * View model for the font style dialog. It holds the family, the size as text, the style as
 * localized text and the list of style choices. All of them are stored through ViewModelBase's
 * name-keyed store, so each change raises PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using Apps.Localization;

namespace FrontendUI.WPF.Editors
{
   
       public class FontStyleModel : ViewModelBase
        {
            public FontStyleModel()
            {
                // The choices are added in the order Regular, Bold, Italic, using the same keys
                // the window uses to map text back to FontStyle names.
                this.FontStyles = new ObservableCollection<string>();
                FontStyles.Add(AppLocalizationService.GetLang("Lang_Regular"));
                FontStyles.Add(AppLocalizationService.GetLang("Lang_Bold"));
                FontStyles.Add(AppLocalizationService.GetLang("Lang_Italic"));

            }

            public FontFamily FontFamily
            {
                get { return GetValue(() => FontFamily); }
                set { SetValue(() => FontFamily, value); }
            }

            /// <summary>
            /// Kept as text so the size box can bind to it directly; the window parses it on Apply.
            /// </summary>
            public string FontSize
            {
                get { return GetValue(() => FontSize); }
                set { SetValue(() => FontSize, value); }
            }

            public string FontStyle
            {
                get { return GetValue(() => FontStyle); }
                set { SetValue(() => FontStyle, value); }
            }

            public ObservableCollection<string> FontStyles
            {
                get { return GetValue(() => FontStyles); }
                set { SetValue(() => FontStyles, value); }
            }
        }
}
