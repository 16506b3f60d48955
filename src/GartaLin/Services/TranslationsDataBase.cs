/*
 * Looks up strings in the section of the chosen language, loading that section on the first
 * lookup.
 */
namespace GartaLin.Services
{
    /// <summary>
    /// The shipped strings table (Resources/strings), one section per language.
    /// </summary>
    public static class TranslationsDataBase
    {
        public static string language = "en";

        private static IniSectionAccessor strings;

        public static void SelectLanguage()
        {
            strings = ConfigDatabase.instance.GetSection("strings", language);
        }

        public static string Translate(string key, string defaultValue)
        {
            // The loaded section is kept, so changing language later needs another SelectLanguage
            // call.
            if (strings == null)
            {
                SelectLanguage();
            }
            return strings.GetString(key, defaultValue);
        }

        /// <summary>
        /// The extension form, so "key"._() goes through TR._ and a missing key gives back the key
        /// itself.
        /// </summary>
        public static string _(this string key)
        {
            return TR._(key);
        }
    }
}
