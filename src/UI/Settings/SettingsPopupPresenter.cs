/*
 * Connects the settings view to the settings and save services. Initialize fills the view from a
 * settings snapshot and subscribes to its change and close events and to the cancel input; Dispose
 * removes the same three handlers. Every control change rebuilds the settings from the view,
 * applies them, shows the applied values and starts a save. The close button and the cancel input
 * share one handler, which requests the close once.
 */
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Settings
{
    /// <summary>
    /// Settings popup. Each change is applied at once and saved; the cancel input closes it.
    /// </summary>
    public class SettingsPopupPresenter : PopupPresenterBase
    {
        private readonly SettingsPopupView _view;
        private readonly SettingsService _settings;
        private readonly ISaveLoadService _saveLoad;
        private readonly ITextLocalizer _localizer;
        private readonly ICommonInput _input;
        /// <summary>
        /// Set on the first close signal and never cleared. A second click or cancel press while
        /// the popup closes does not call OnCloseRequest again.
        /// </summary>
        private bool _closing;

        public SettingsPopupPresenter(ICoroutinesPerformer coroutines, SettingsPopupView view,
            SettingsService settings, ISaveLoadService saveLoad, ITextLocalizer localizer, ICommonInput input)
            : base(coroutines)
        {
            _view = view;
            _settings = settings;
            _saveLoad = saveLoad;
            _localizer = localizer;
            _input = input;
        }

        protected override PopupViewBase PopupView => _view;

        public GameObject FirstSelected => _view.FirstSelected;

        public override void Initialize()
        {
            base.Initialize();
            // This must come before SetValues. SetValues looks up the dropdown bindings this call
            // creates and needs the sensitivity range set here.
            _view.Initialize(_localizer, _settings.MinMouseSensitivity, _settings.MaxMouseSensitivity);
            _view.SetValues(_settings.GetSnapshot());
            _view.Changed += OnChanged;
            _view.CloseClicked += OnCloseClicked;
            _input.CancelPressed += OnCloseClicked;
        }

        public override void Dispose()
        {
            _view.Changed -= OnChanged;
            _view.CloseClicked -= OnCloseClicked;
            _input.CancelPressed -= OnCloseClicked;
            base.Dispose();
        }

        private void OnChanged()
        {
            // Starting from a snapshot means any field that WriteTo does not set keeps its stored
            // value.
            SettingsData settings = _settings.GetSnapshot();
            _view.WriteTo(settings);
            _settings.UpdateSettings(settings);
            _settings.ApplySettings();

            // The stored copy is normalized, so the view and the save show what was applied.
            SettingsData applied = _settings.GetSnapshot();
            _view.SetValues(applied);
            // The returned task is not awaited, so this handler never sees the save's outcome.
            _saveLoad.SaveAsync(applied);
        }

        private void OnCloseClicked()
        {
            if (_closing)
                return;

            _closing = true;
            OnCloseRequest();
        }
    }
}
