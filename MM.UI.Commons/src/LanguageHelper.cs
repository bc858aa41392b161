using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace MM.UI.Commons
{
    /// <summary>
    /// Interface strings. The app merges its language dictionaries (Resource/Language/{name}.xaml)
    /// into Application.Current.Resources; the one merged last is the current language and wins
    /// every lookup.
    /// </summary>
    public static class LanguageHelper
    {
        private const string LanguageFolder = "Resource/Language/";

        /// <summary>
        /// The text for key in the current language; key itself when no dictionary holds it.
        /// </summary>
        public static string GetValue(string key)
        {
            return Application.Current?.Resources[key] as string ?? key;
        }

        /// <summary>
        /// The current language's dictionary name, e.g. "zh" for Resource/Language/zh.xaml; with no
        /// language dictionary merged, the interface culture's two-letter name.
        /// </summary>
        public static string GetCurrentLanguageType()
        {
            var dictionary = Application.Current?.Resources.MergedDictionaries
                .LastOrDefault(d => d.Source != null && d.Source.OriginalString.Contains(LanguageFolder));
            return dictionary != null
                ? Path.GetFileNameWithoutExtension(dictionary.Source.OriginalString)
                : Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
        }
    }
}
