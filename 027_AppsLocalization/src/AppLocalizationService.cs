using System;
using System.Globalization;
using System.Linq;

namespace Apps.Localization
{
    /// <summary>
    /// The program's texts by key in the current language. The program ships no translated
    /// texts, so each key stands for its own text in every language: GetLang("Lang_Err") is
    /// "Lang_Err", and Chinese keys show as they are written.
    /// </summary>
    public static class AppLocalizationService
    {
        /// <summary>The current language; Chinese until the program switches.</summary>
        public static CultureInfo CurLanguageDefine { get; set; } = CultureInfo.GetCultureInfo("zh-cn");

        /// <summary>Switches the current language, for example to "en-us".</summary>
        public static void ChangeLanguage(string lang)
        {
            CurLanguageDefine = CultureInfo.GetCultureInfo(lang);
        }

        /// <summary>The text for the key in the current language, or the key itself.</summary>
        public static string GetLang(string key)
        {
            return key;
        }

        /// <summary>The text for the key in the current language; the fallback when it has none.</summary>
        public static string GetLang(string key, string fallback)
        {
            string text = GetLang(key);
            return text == key ? fallback : text;
        }

        /// <summary>The current language's name in lower case, for example "en-us".</summary>
        public static string GetLangParm()
        {
            return CurLanguageDefine.Name.ToLowerInvariant();
        }

        public static string GetLangType()
        {
            return GetLangParm();
        }

        /// <summary>Each part of a separated name in the current language, joined again.</summary>
        public static string GetLangSet(string value, char separator)
        {
            return string.Join(separator.ToString(), value.Split(separator).Select(GetLang));
        }

        /// <summary>The key whose text in the current language is the given text.</summary>
        public static string UnDoTranslate(string text)
        {
            return text;
        }
    }
}
