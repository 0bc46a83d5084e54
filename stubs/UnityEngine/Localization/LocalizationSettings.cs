// Stand-in for UnityEngine.Localization.Settings (Localization package): locales, the selected locale and string tables.
// Data files (plain JSON read as text from Resources.RootFolder, not assets):
//   Localization/Locales.json        ["ru", "en"]   codes in order; the first is selected at start
//   Localization/Tables/<Table>.json {"key": {"ru": "...", "en": "..."}}   a missing code means no entry
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(locale => locale.Identifier.Equals(id));
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<(string, string), StringTable> _tables = new Dictionary<(string, string), StringTable>();

        // Loads the table of the selected locale; Failed when the file or locale is missing.
        public AsyncOperationHandle<StringTable> GetTableAsync(string tableReference)
        {
            // The handle is complete on return, with no loading in the background, unlike Unity; a
            // table name is the only reference this stub accepts.
            StringTable table = GetTable(tableReference, LocalizationSettings.SelectedLocale);
            return new AsyncOperationHandle<StringTable>(table,
                table != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed);
        }

        internal StringTable GetTable(string tableReference, Locale locale)
        {
            if (locale == null || string.IsNullOrEmpty(tableReference))
                return null;
            string code = locale.Identifier.Code;
            if (_tables.TryGetValue((tableReference, code), out var table))
                return table;

            string path = Path.Combine(Resources.RootFolder, "Localization", "Tables", tableReference + ".json");
            if (!File.Exists(path))
                return null;
            var entries = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
            table = new StringTable();
            foreach (var pair in entries)
            {
                foreach (var text in pair.Value)
                {
                    if (string.Equals(text.Key, code, StringComparison.OrdinalIgnoreCase))
                        table.Add(pair.Key, text.Value);
                }
            }
            _tables[(tableReference, code)] = table;
            return table;
        }
    }

    public static class LocalizationSettings
    {
        private static LocalesProvider _locales;
        private static LocalizedStringDatabase _stringDatabase;
        private static Locale _selected;

        public static event Action<Locale> SelectedLocaleChanged;

        public static LocalesProvider AvailableLocales => _locales ??= LoadLocales();
        public static LocalizedStringDatabase StringDatabase => _stringDatabase ??= new LocalizedStringDatabase();

        public static Locale SelectedLocale
        {
            get => _selected ??= AvailableLocales.Locales.FirstOrDefault();
            set
            {
                if (ReferenceEquals(SelectedLocale, value))
                    return;
                _selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        [ModuleInitializer]
        internal static void Register()
        {
            EngineLoop.Resetting += () =>
            {
                _locales = null;
                _stringDatabase = null;
                _selected = null;
                SelectedLocaleChanged = null;
            };
        }

        private static LocalesProvider LoadLocales()
        {
            var provider = new LocalesProvider();
            string path = Path.Combine(Resources.RootFolder, "Localization", "Locales.json");
            if (File.Exists(path))
            {
                foreach (string code in JsonSerializer.Deserialize<string[]>(File.ReadAllText(path)))
                    provider.Locales.Add(new Locale(new LocaleIdentifier(code)));
            }
            return provider;
        }
    }
}
