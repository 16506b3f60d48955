using System.Collections.Generic;

namespace GartaLin.Utils
{
    public static class Template
    {
        /// <summary>
        /// Fills {name} placeholders, e.g. "{current}/{target}" with current 3 and target 5 gives
        /// "3/5".
        /// </summary>
        public static string _(string text, Dictionary<string, string> values)
        {
            foreach (var pair in values)
            {
                text = text.Replace("{" + pair.Key + "}", pair.Value);
            }
            return text;
        }
    }
}
