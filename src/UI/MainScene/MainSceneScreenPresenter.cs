/*
 * Drives the main menu screen. It reacts to the view's Play, Settings and Exit events only while
 * the app is in the MainMenu state, no popup is open and it has not been disposed. Play starts the
 * switch to the gameplay scene on the coroutine performer. Settings and Exit open popups through
 * the main scene popup service, lock the view while the popup is open, and restore input and
 * button selection when it closes.
 */
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Settings;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.UI.MainScene
{
    public class MainSceneScreenPresenter : IPresenter
    {
        private readonly MainSceneScreenView _view;
        private readonly SceneSwitcherService _sceneSwitcher;
        private readonly ICoroutinesPerformer _coroutines;
        private readonly AppStateService _appState;
        private readonly MainScenePopupService _popupService;
        private bool _initialized;
        private bool _disposed;
        /// <summary>
        /// True while the settings or exit popup is open. Every click handler ignores input while
        /// it is set, so this screen opens only one popup at a time.
        /// </summary>
        private bool _popupOpen;
        private readonly List<IPresenter> _childPresenters = new List<IPresenter>();

        public MainSceneScreenPresenter(
            MainSceneScreenView view,
            SceneSwitcherService sceneSwitcher,
            ICoroutinesPerformer coroutines,
            AppStateService appState,
            MainScenePopupService popupService)
        {
            _view = view;
            _sceneSwitcher = sceneSwitcher;
            _coroutines = coroutines;
            _appState = appState;
            _popupService = popupService;
        }

        public GameObject FirstSelected => _view.FirstSelected;

        public void Initialize()
        {
            // Initialize after Dispose throws. A repeated call while already initialized does
            // nothing, so handlers are never attached twice.
            if (_disposed)
                throw new ObjectDisposedException(nameof(MainSceneScreenPresenter));

            if (_initialized)
                return;

            _view.PlayClicked += OnPlayClicked;
            _view.SettingsClicked += OnSettingsClicked;
            _view.ExitClicked += OnExitClicked;
            _initialized = true;

            foreach (IPresenter presenter in _childPresenters)
                presenter.Initialize();
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // Handlers are removed only if they were added, so Dispose is valid without a prior
            // Initialize.
            if (_initialized)
            {
                _view.PlayClicked -= OnPlayClicked;
                _view.SettingsClicked -= OnSettingsClicked;
                _view.ExitClicked -= OnExitClicked;
            }

            _initialized = false;

            foreach (IPresenter presenter in _childPresenters)
                presenter.Dispose();

            _childPresenters.Clear();
        }

        private void OnPlayClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu)
                return;

            // The switch runs as a coroutine, so this handler returns at once.
            _coroutines.StartPerform(
                _sceneSwitcher.ProcessSwitchTo(Scenes.Gameplay, new GameplayInputArgs(true)));
        }

        private void OnExitClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu)
                return;

            // The flag is set and the view locked before the popup opens, so a second click while
            // the popup is being created is ignored.
            _popupOpen = true;
            _view.SetInteractable(false);

            try
            {
                ConfirmPopupPresenter popup = _popupService.OpenConfirmation(
                    "Exit.Title",
                    "Exit.Message",
                    QuitGame ,
                    OnConfirmationClosed);

                if (EventSystem.current != null)
                    EventSystem.current.SetSelectedGameObject(popup.FirstSelected);
            }
            catch
            {
                // If opening fails, the close handler clears the flag and unlocks the view before
                // the exception is rethrown, so the menu is not left locked.
                OnConfirmationClosed();
                throw;
            }
        }
        private void OnConfirmationClosed()
        {
            // The flag is cleared even after Dispose. Only the view and selection updates are
            // skipped once disposed.
            _popupOpen = false;

            if (_disposed)
                return;

            _view.SetInteractable(true);

            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(_view.ExitSelected);
        }

        private void QuitGame()
        {
            // Application.Quit has no effect in the editor, so a log line confirms the choice
            // there instead.
            if (Application.isEditor)
            {
                Debug.Log("Выход подтверждён.");
                return;
            }

            Application.Quit();
        }
        private void OnSettingsClicked()
        {
            if (_disposed || _popupOpen || _appState.Current != AppState.MainMenu)
                return;

            // Same lock-then-open pattern as OnExitClicked; a failed open is undone through
            // OnSettingsClosed.
            _popupOpen = true;
            _view.SetInteractable(false);

            try
            {
                SettingsPopupPresenter popup = _popupService.OpenSettings(OnSettingsClosed );

                if (EventSystem.current != null)
                    EventSystem.current.SetSelectedGameObject(popup.FirstSelected);
            }
            catch 
            {
                OnSettingsClosed() ;
                throw;
            }
        }

        private void OnSettingsClosed()
        {
            _popupOpen = false;

            if (_disposed)
                return;

            _view.SetInteractable(true);

            // Focus returns to the Settings button.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(_view.SettingsSelected);
        }

    }
}
