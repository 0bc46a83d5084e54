/*
 * Base for popup presenters: Show and Hide start the view's tween and wait for it on the coroutine
 * performer, with at most one such wait running. Starting either stops the current wait, so a Hide
 * during Show drops the Show's wait. Subclasses raise CloseRequest through OnCloseRequest, and the
 * popup service answers with Hide. Dispose stops any wait and drops the subscribers.
 */
using System;
using System.Collections;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using DG.Tweening;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    /// <summary>
    /// A popup presenter: the popup service shows it, and hides and disposes it once it asks to
    /// close.
    /// </summary>
    public abstract class PopupPresenterBase : IPresenter
    {
        private readonly ICoroutinesPerformer _coroutinesPerformer;
        private Coroutine _process;

        public event Action<PopupPresenterBase> CloseRequest;

        protected PopupPresenterBase(ICoroutinesPerformer coroutinesPerformer)
        {
            _coroutinesPerformer = coroutinesPerformer;
        }

        protected abstract PopupViewBase PopupView { get; }

        public virtual void Initialize()
        {
        }

        public virtual void Dispose()
        {
            StopProcess();
            CloseRequest = null;
        }

        public void Show()
        {
            StopProcess();
            // The view's tween starts here at once; only the wait for its end is the coroutine.
            _process = _coroutinesPerformer.StartPerform(Process(PopupView.Show()));
        }

        public void Hide(Action hidden)
        {
            StopProcess();
            // hidden runs only when the hide tween completes, so if the wait is stopped by Dispose
            // or another Show, it never runs.
            _process = _coroutinesPerformer.StartPerform(Process(PopupView.Hide(), hidden));
        }

        protected void OnCloseRequest()
        {
            CloseRequest?.Invoke(this);
        }

        private IEnumerator Process(Tween animation, Action finished = null)
        {
            yield return animation.WaitForCompletion();
            // The handle is cleared before the callback, so a callback that disposes this
            // presenter doesn't stop the coroutine it is running in.
            _process = null;
            finished?.Invoke();
        }

        private void StopProcess()
        {
            if (_process != null)
                _coroutinesPerformer.StopPerform(_process);

            _process = null;
        }
    }
}
