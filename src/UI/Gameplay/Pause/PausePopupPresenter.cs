/*
 * Connects the pause popup's buttons and the cancel input to resume, settings and main-menu
 * actions. Resume closes the popup once. Settings and main menu only raise events for outside code
 * and leave the popup open. SetInteractable blocks all three paths together.
 */
using System;
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay.Pause
{
    public class PausePopupPresenter : PopupPresenterBase
    {
        private readonly PausePopupView _view;
        private readonly ICommonInput _input;
        /// <summary>
        /// True after SetInteractable(false). This is needed because the cancel input reaches the
        /// handlers even when the buttons are disabled.
        /// </summary>
        private bool _blocked;
        /// <summary>
        /// Set once resume starts and never cleared, so after closing begins every later input is
        /// ignored.
        /// </summary>
        private bool _closing;

        public event Action SettingsRequested;
        public event Action MainMenuRequested;

        public PausePopupPresenter(
            ICoroutinesPerformer coroutines,
            PausePopupView view,
            ICommonInput input)
            : base(coroutines)
        {
            _view = view;
            _input = input;
        }

        protected override PopupViewBase PopupView => _view;

        public GameObject FirstSelected => _view.FirstSelected;

        public GameObject SettingsSelected => _view.SettingsSelected;

        public override void Initialize()
        {
            base.Initialize();

            _view.ResumeClicked += OnResumeClicked;
            _view.SettingsClicked += OnSettingsClicked;
            _view.MainMenuClicked += OnMainMenuClicked;
            // Pressing cancel resumes, the same as the resume button.
            _input.CancelPressed += OnResumeClicked;
        }

        public override void Dispose()
        {
            _view.ResumeClicked -= OnResumeClicked;
            _view.SettingsClicked -= OnSettingsClicked;
            _view.MainMenuClicked -= OnMainMenuClicked;
            _input.CancelPressed -= OnResumeClicked;
            base.Dispose();
        }

        public void SetInteractable(bool value)
        {
            _blocked = value == false;
            _view.SetInteractable(value);
        }

        private void OnResumeClicked()
        {
            if (_blocked || _closing)
                return;

            // The flag is set before the close request, so a cancel press in the same frame cannot
            // request a second close.
            _closing = true;
            SetInteractable(false);
            OnCloseRequest();
        }

        private void OnSettingsClicked()
        {
            if (_blocked || _closing)
                return;
            SettingsRequested?.Invoke();
        }

        private void OnMainMenuClicked()
        {
            if (_blocked || _closing)
                return;
            MainMenuRequested?.Invoke();
        }
    }
}
