using System.Windows;

namespace ValraRa
{
    /// <summary>
    /// Looks up the UI strings of the language dictionary that Settings.SetLanguageDictionary
    /// merges into the application resources (Resources/StringResources/Stringresource_[lang].xaml).
    /// </summary>
    public static class LanguageDatabase
    {
        /// <summary>
        /// The string stored under key, or the key itself when there is no such string.
        /// </summary>
        public static string GetString(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
