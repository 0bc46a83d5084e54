/*
 * Supplies translated text from the "Game" string table. It reloads the table asynchronously each
 * time the selected locale changes and raises Changed when a load finishes. A counter tags each
 * load so only the newest may set the table, and Get returns its source text until a load
 * succeeds.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace _Project.Develop.Runtime.Utilities.Localization
{
    public class GameTextLocalizer : ITextLocalizer, IInitializable, System.IDisposable
    {
        private StringTable _table;
        private int _request;
        private bool _disposed;

        public event System.Action Changed;

        public void Initialize()
        {
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            LoadTable();
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
        {
            LoadTable();
        }

        private void LoadTable()
        {
            // With two quick locale changes, loads 1 and 2 start; when load 1 completes, _request
            // is 2, so its result is dropped.
            int request = ++_request;
            // Clearing the table makes Get fall back to source text while the new locale loads.
            _table = null;

            var operation = LocalizationSettings.StringDatabase.GetTableAsync("Game");

            operation.Completed += completed =>
            {
                if (_disposed || request != _request)
                {
                    return;
                }

                if (completed.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                {
                    _table = completed.Result;
                }

                // Also raised when the load fails, leaving the table null so Get keeps returning
                // source text.
                Changed?.Invoke();
            };
        }

        public string Get(string area, string source)
        {
            if (string.IsNullOrEmpty(source)) return source;

            // Looks up the key area.source, e.g. "Menu" and "Play" give "Menu.Play"; a missing
            // table, entry or value returns "Play".
            return _table?.GetEntry(area + "." + source)?.Value ?? source;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Loads still pending see this flag in their callback and do nothing.
            _disposed = true;

            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;

            _table = null;
            Changed = null;
        }
    }
}
