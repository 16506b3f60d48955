using System.Collections.Generic;
using IniParser.Model;
using IniParser.Parser;
using UnityEngine;

namespace GartaLin
{
    /// <summary>
    /// The game's ini tables (Resources/&lt;table&gt;), each parsed once on first use.
    /// </summary>
    public class ConfigDatabase
    {
        private static ConfigDatabase _instance;

        public static ConfigDatabase instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ConfigDatabase();
                }
                return _instance;
            }
        }

        private Dictionary<string, IniData> tables = new Dictionary<string, IniData>();

        /// <summary>
        /// A missing section gives an accessor that answers every key with its default.
        /// </summary>
        public IniSectionAccessor GetSection(string table, string section)
        {
            IniData data;
            if (!tables.TryGetValue(table, out data))
            {
                data = new IniDataParser().Parse(Resources.Load<TextAsset>(table).text);
                tables[table] = data;
            }
            return new IniSectionAccessor(data.Sections[section]);
        }
    }
}
