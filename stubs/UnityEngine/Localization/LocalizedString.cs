// Stand-in for UnityEngine.Localization.LocalizedString (Localization package): a table entry that follows the selected locale.
// Serialized fields: "_table" (table name) and "_entry" (entry key), e.g. {"_table": "UI", "_entry": "Loading"}.
using System;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private string _table;
        [SerializeField] private string _entry;

        [NonSerialized] private ChangeHandler _changed;

        public LocalizedString(string tableReference, string entryReference)
        {
            _table = tableReference;
            _entry = entryReference;
        }

        // A new handler gets the current text at once, and every handler gets it again when the locale changes.
        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null)
                    return;
                if (_changed == null)
                    LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                _changed += value;
                value(GetLocalizedString());
            }
            remove
            {
                if (_changed == null)
                    return;
                _changed -= value;
                if (_changed == null)
                    LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        public string GetLocalizedString() => GetLocalizedString(null);

        public string GetLocalizedString(params object[] args)
        {
            var locale = LocalizationSettings.SelectedLocale;
            string value = LocalizationSettings.StringDatabase.GetTable(_table, locale)?.GetEntry(_entry)?.Value;
            if (value == null)
                return $"No translation found for '{_entry}' in {_table}";
            return args == null || args.Length == 0 ? value : string.Format(value, args);
        }

        private void OnLocaleChanged(Locale locale)
        {
            _changed?.Invoke(GetLocalizedString());
        }
    }
}
