/*
 * The pause popup with resume, settings and main-menu buttons. Clicks become events while the view
 * is enabled, and all three buttons can be made interactable or not together.
 */
using System;
using _Project.Develop.Runtime.UI.Core.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Gameplay.Pause
{
    public class PausePopupView : PopupViewBase
    {
        [SerializeField] private Button _resumeButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _mainMenuButton;

        public event Action ResumeClicked;
        public event Action SettingsClicked;
        public event Action MainMenuClicked;
        public GameObject FirstSelected => _resumeButton.gameObject;
        /// <summary>
        /// Exposes the settings button's object so a caller can select it.
        /// </summary>
        public GameObject SettingsSelected => _settingsButton.gameObject;

        /// <summary>
        /// Sets every button's interactable state to the same value, so a partly enabled menu
        /// cannot happen here.
        /// </summary>
        public void SetInteractable(bool value)
        {
            _resumeButton.interactable = value;
            _settingsButton.interactable = value;
            _mainMenuButton.interactable = value;
        }

        /// <summary>
        /// Listeners are added on enable and removed on disable, so they do not build up when the
        /// popup is shown more than once.
        /// </summary>
        private void OnEnable()
        {
            _resumeButton.onClick.AddListener(OnResumeClicked);
            _settingsButton.onClick.AddListener(OnSettingsClicked);
            _mainMenuButton.onClick.AddListener(OnMainMenuClicked);
        }

        private void OnDisable()
        {
            _resumeButton.onClick.RemoveListener(OnResumeClicked);
            _settingsButton.onClick.RemoveListener(OnSettingsClicked);
            _mainMenuButton.onClick.RemoveListener(OnMainMenuClicked);
        }

        private void OnResumeClicked() =>
            ResumeClicked?.Invoke();

        private void OnSettingsClicked() =>
            SettingsClicked?.Invoke();

        private void OnMainMenuClicked() =>
            MainMenuClicked?.Invoke();
    }
}
