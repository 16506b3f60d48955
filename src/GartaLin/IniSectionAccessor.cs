/*
 * Reads values of one ini section as strings, numbers, flags, lists or resource lists. Every typed
 * read goes through GetString, so a missing key, or a missing section with null keys, returns the
 * caller's default.
 */
using System;
using System.Globalization;
using System.Linq;
using IniParser.Model;

namespace GartaLin
{
    /// <summary>
    /// Typed reads of one ini section. Lists are comma separated; resources are written as
    /// "type:count", e.g. "gold:2, materials:1".
    /// </summary>
    public class IniSectionAccessor
    {
        private KeyDataCollection keys;

        public IniSectionAccessor(KeyDataCollection keys)
        {
            this.keys = keys;
        }

        public string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public string GetString(string key, string defaultValue)
        {
            // keys is null when ConfigDatabase is given a section that does not exist.
            if (keys != null && keys.ContainsKey(key))
            {
                return keys[key];
            }
            return defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            string value = GetString(key, null);
            // The value is parsed with the invariant culture, so "1.5" reads the same everywhere;
            // a value that is present but not a number throws.
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public float GetFloat(string key, float defaultValue)
        {
            string value = GetString(key, null);
            return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            string value = GetString(key, null);
            // Only "1" or "true", in any letter case, is true; "0", "yes" or "" are false.
            return value == null ? defaultValue : value == "1" || value.ToLower() == "true";
        }

        public string[] GetStringArray(string key)
        {
            // A missing key gives "", and so an empty array; "a, ,b" gives ["a", "b"].
            return GetString(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }

        public Resource[] GetResources(string key)
        {
            return GetStringArray(key).Select(x =>
            {
                // "gold:2" becomes type GOLD with count 2, with the type name matched in any case.
                // Each entry needs a type and a count separated by a colon.
                string[] parts = x.Split(':');
                return new Resource((Resource.eType)Enum.Parse(typeof(Resource.eType), parts[0].Trim(), true),
                    int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
            }).ToArray();
        }
    }
}
