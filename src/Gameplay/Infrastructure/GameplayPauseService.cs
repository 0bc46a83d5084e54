/*
 * Opens the pause popup when the pause input fires during gameplay, and returns to gameplay when
 * the popup closes. Pausing saves the cursor lock state and visibility, switches the app state to
 * Paused and frees the cursor; closing the popup puts all of it back. While paused, a settings
 * popup can open on top with the pause popup made non-interactive. Choosing the main menu sets a
 * leaving flag and starts the scene switch. The _disposed and _leaving flags turn each handler
 * into a no-op once the service is torn down or the scene is being left. Initialize must run
 * before pause input has any effect.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    /// <summary>Готовит и снимает состояние gameplay-паузы.</summary>
    public class GameplayPauseService : IInitializable, IDisposable
    {
        private readonly ICommonInput _input;
        private readonly AppStateService _appState;
        private readonly GameplayPopupService _popups;
        private readonly SceneSwitcherService _sceneSwitcher;
        private readonly ICoroutinesPerformer _coroutines;
        /// <summary>
        /// Set while the pause popup is open and cleared when it closes; a non-null value stops a
        /// second pause from opening.
        /// </summary>
        private PausePopupPresenter _pause;
        /// <summary>
        /// Blocks a second settings popup and the main-menu action while settings are open.
        /// </summary>
        private bool _settingsOpen;
        /// <summary>
        /// Set once the main menu is chosen and never reset here, because the scene is being
        /// replaced.
        /// </summary>
        private bool _leaving;
        private bool _disposed;
        /// <summary>
        /// Captured when the game pauses, so closing the popup restores the cursor state that
        /// gameplay had.
        /// </summary>
        private CursorLockMode _previousCursorLock;
        private bool _previousCursorVisible;

        /// <summary>Создаёт контроллер паузы.</summary>
        public GameplayPauseService(ICommonInput input, AppStateService appState,
            GameplayPopupService popups, SceneSwitcherService sceneSwitcher, ICoroutinesPerformer coroutines)
        {
            _input = input;
            _appState = appState;
            _popups = popups;
            _sceneSwitcher = sceneSwitcher;
            _coroutines = coroutines;
        }

        /// <summary>Подключает действие паузы.</summary>
        public void Initialize() => _input.PausePressed += OnPausePressed;

        /// <inheritdoc />
        public void Dispose()
        {
            // Setting the flag first makes any popup callback that arrives during or after
            // teardown return early.
            _disposed = true;
            _input.PausePressed -= OnPausePressed;
            UnsubscribeFromPause();
            _pause = null;
            // If disposal happens while paused, the app state and cursor are returned to gameplay,
            // since no close callback will do it.
            if (_appState.Current == AppState.Paused)
            {
                _appState.SetState(AppState.Gameplay);
                RestoreCursor();
            }
        }

        private void OnPausePressed()
        {
            // Pause opens only from the Gameplay state, so a press during intros, other states, or
            // an already open popup is ignored.
            if (_disposed || _leaving || _pause != null || _appState.Current != AppState.Gameplay)
            {
                return;
            }
            // The cursor state is read before it is changed, otherwise the restore would bring
            // back the unlocked pause cursor.
            _previousCursorLock = Cursor.lockState;
            _previousCursorVisible = Cursor.visible;
            _appState.SetState(AppState.Paused);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            try
            {
                _pause = _popups.OpenPause(OnPauseClosed);
                _pause.SettingsRequested += OnSettingsRequested;
                _pause.MainMenuRequested += OnMainMenuRequested;
                Select(_pause.FirstSelected);
            }
            catch
            {
                // If the popup cannot be opened or wired up, the state and cursor are rolled back
                // before the exception propagates.
                _appState.SetState(AppState.Gameplay);
                RestoreCursor();
                throw;
            }
        }

        private void OnPauseClosed()
        {
            // The popup is already closing, so its events are released and the reference cleared
            // even when the early return below is taken.
            UnsubscribeFromPause();
            _pause = null;
            // Если сцена ушла в главное меню, на эту сцену вернёт только новая её загрузка. Нельзя вернуть
            // Gameplay и включить курсор в уже закрытой домашней сцене.
            if (_disposed || _leaving || _appState.Current != AppState.Paused)
            {
                return;
            }
            // Clears the UI selection so no popup button stays selected once gameplay input
            // resumes.
            Select(null);
            _appState.SetState(AppState.Gameplay);
            RestoreCursor();
        }

        private void OnSettingsRequested()
        {
            if (_disposed || _leaving || _settingsOpen || _pause == null)
            {
                return;
            }
            _settingsOpen = true;
            // The pause popup is locked while settings are open, so its buttons cannot act
            // underneath the settings popup.
            _pause.SetInteractable(false);
            try
            {
                Select(_popups.OpenSettings(OnSettingsClosed).FirstSelected);
            }
            catch
            {
                // A failed settings open runs the normal close path, which clears the flag and
                // unlocks the pause popup, then rethrows.
                OnSettingsClosed();
                throw;
            }
        }

        private void OnSettingsClosed()
        {
            // The flag is cleared before the guards, so it is reset even while leaving or after
            // disposal.
            _settingsOpen = false;
            if (_disposed || _leaving || _pause == null)
            {
                return;
            }
            _pause.SetInteractable(true);
            // Focus returns to the pause popup's settings entry, so keyboard or gamepad navigation
            // continues from where it left off.
            Select(_pause.SettingsSelected);
        }

        private void OnMainMenuRequested()
        {
            if (_disposed || _leaving || _settingsOpen || _pause == null)
            {
                return;
            }
            _leaving = true;
            // The popup is locked and the leaving flag set before the switch starts, so no further
            // button presses or close callbacks act on this scene.
            _pause.SetInteractable(false);
            Select(null); // Сцена закрываемого попапа выключается раньше загрузки следующей.
            // The scene switch runs as a coroutine on the shared performer, so it continues while
            // this scene unloads.
            _coroutines.StartPerform(_sceneSwitcher.ProcessSwitchTo(Scenes.MainScene));
        }

        /// <summary>
        /// Safe to call with no popup open, which is the case for Dispose after a normal close.
        /// </summary>
        private void UnsubscribeFromPause()
        {
            if (_pause == null)
            {
                return;
            }
            _pause.SettingsRequested -= OnSettingsRequested;
            _pause.MainMenuRequested -= OnMainMenuRequested;
        }

        private void RestoreCursor()
        {
            Cursor.lockState = _previousCursorLock;
            Cursor.visible = _previousCursorVisible;
        }

        /// <summary>
        /// Scenes without an EventSystem skip selection instead of throwing.
        /// </summary>
        private static void Select(GameObject target)
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(target);
            }
        }
    }
}
