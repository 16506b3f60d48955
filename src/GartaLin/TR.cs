using GartaLin.Services;

namespace GartaLin
{
    /// <summary>
    /// Translated strings of the selected language; a missing key reads as the key itself.
    /// </summary>
    public static class TR
    {
        public static string _(string key)
        {
            return TranslationsDataBase.Translate(key, key);
        }

        public static string emptydefault(string key)
        {
            return TranslationsDataBase.Translate(key, string.Empty);
        }
    }
}
