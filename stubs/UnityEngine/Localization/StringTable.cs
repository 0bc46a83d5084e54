// Stand-in for UnityEngine.Localization.Tables (Localization package): one string table of one locale.
using System.Collections.Generic;

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        internal StringTableEntry(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only here, while the Localization package's entry also has a setter.
        /// </summary>
        public string Value { get; }
    }

    public class StringTable
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        public StringTableEntry GetEntry(string key) =>
            key != null && _entries.TryGetValue(key, out var entry) ? entry : null;

        internal void Add(string key, string value) => _entries[key] = new StringTableEntry(value);
    }
}
