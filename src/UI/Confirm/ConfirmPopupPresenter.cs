/*
 * Lets the user confirm or cancel an action in a popup. Configure sets the texts and the callback.
 * Initialize then connects the view's buttons and the cancel input, which both lead to one shared
 * decision. Confirming runs the callback and then closes the popup. Cancelling only closes it.
 */
using System;
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Confirm
{
    public class ConfirmPopupPresenter : PopupPresenterBase
    {
        private readonly ConfirmPopupView _view;
        private Action _onConfirmed;
        private readonly ICommonInput _input;
        /// <summary>
        /// Set by the first confirm or cancel. Nothing here resets it, so each presenter accepts a
        /// single decision and ignores any later click or cancel press.
        /// </summary>
        private bool _decisionMade;

        public ConfirmPopupPresenter(ICoroutinesPerformer coroutinesPerformer, ConfirmPopupView view, ICommonInput input) :
            base(coroutinesPerformer)
        {
            _view = view;
            _input = input;
        }

        protected override PopupViewBase PopupView => _view;

        public GameObject FirstSelected => _view.FirstSelected;

        public override void Initialize()
        {
            base.Initialize();
            _view.Confirmed += OnConfirmed;
            _view.Cancelled += OnCancelled;
            // The cancel input counts the same as the cancel button.
            _input.CancelPressed += OnCancelled;
        }

        public override void Dispose()
        {
            _view.Confirmed -= OnConfirmed;
            _view.Cancelled -= OnCancelled;
            _input.CancelPressed -= OnCancelled;
            base.Dispose();
        }

        public void Configure(string title, string message, string confirmText, string cancelText, 
            Action confirmAction)
        {
            _view.SetTitleText(title);
            _view.SetMessage(message);
            _view.SetConfirmText(confirmText);
            _view.SetCancelText(cancelText);
            _onConfirmed = confirmAction;
        }

        private void OnCancelled()
        {
            if (_decisionMade)
                return;

            _decisionMade = true;

            OnCloseRequest();
        }

        private void OnConfirmed()
        {
            if (_decisionMade)
                return;

            _decisionMade = true;

            // The callback runs before the close request. With no callback configured, confirming
            // just closes the popup.
            _onConfirmed?.Invoke();

            OnCloseRequest();
        }
    }
}
