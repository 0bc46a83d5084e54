/*
 * Opens a popup by creating its view under PopupLayer and a presenter for it, then records both in
 * a dictionary keyed by presenter. A popup closes when its presenter raises CloseRequest or
 * ClosePopup is called: the hide animation plays, then the presenter is disposed, the view
 * destroyed and the closed callback run. Dispose releases every open popup at once, with no
 * animation and no callbacks. Subclasses supply the layer and can add popups through
 * OnPopupCreated.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.Settings;
using UnityEngine;
using UnityEngine.Localization;

namespace _Project.Develop.Runtime.UI.Core.Popup
{
    /// <summary>
    /// Opens popups under the scene's popup layer and releases each one once it has closed.
    /// </summary>
    public abstract class PopupService : IDisposable
    {
        private const string TextsTable = "UI";

        protected readonly ViewsFactory ViewsFactory;

        private readonly ProjectPresentersFactory _presentersFactory;
        private readonly Dictionary<PopupPresenterBase, PopupInfo> _popups =
            new Dictionary<PopupPresenterBase, PopupInfo>();

        protected PopupService(ViewsFactory viewsFactory, ProjectPresentersFactory presentersFactory)
        {
            ViewsFactory = viewsFactory;
            _presentersFactory = presentersFactory;
        }

        protected abstract Transform PopupLayer { get; }

        /// <summary>
        /// Title and message are keys of the UI string table.
        /// </summary>
        public ConfirmPopupPresenter OpenConfirmation(string titleKey, string messageKey, Action onConfirm,
            Action closed = null)
        {
            ConfirmPopupView view = ViewsFactory.Create<ConfirmPopupView>(ViewIDs.ConfirmPopup, PopupLayer);
            ConfirmPopupPresenter presenter = _presentersFactory.CreateConfirmPopupPresenter(view);
            // The strings are looked up once, here, in the current locale.
            presenter.Configure(Localize(titleKey), Localize(messageKey), Localize("Confirm"),
                Localize("Cancel"), onConfirm);
            OnPopupCreated(presenter, view, closed);
            return presenter;
        }

        public SettingsPopupPresenter OpenSettings(Action closed = null)
        {
            SettingsPopupView view = ViewsFactory.Create<SettingsPopupView>(ViewIDs.SettingsPopup, PopupLayer);
            SettingsPopupPresenter presenter = _presentersFactory.CreateSettingsPopupPresenter(view);
            OnPopupCreated(presenter, view, closed);
            return presenter;
        }

        public void ClosePopup(PopupPresenterBase presenter)
        {
            // A presenter already released or already closing is ignored, so repeated close
            // requests run one hide.
            if (_popups.TryGetValue(presenter, out PopupInfo info) == false || info.Closing)
                return;

            // The flag lives on the shared info object, which the hide callback sees too.
            info.Closing = true;
            presenter.Hide(() =>
            {
                // The popup is released before Closed runs, so the callback finds it gone and may
                // open another.
                Release(presenter);
                info.Closed?.Invoke();
            });
        }

        public void Dispose()
        {
            // The keys are copied because Release removes entries from the dictionary.
            foreach (PopupPresenterBase presenter in new List<PopupPresenterBase>(_popups.Keys))
                Release(presenter);
        }

        protected void OnPopupCreated(PopupPresenterBase presenter, PopupViewBase view, Action closed = null)
        {
            // The same presenter added twice makes Add throw.
            _popups.Add(presenter, new PopupInfo(view, closed));
            // This subscription is dropped when the presenter's Dispose clears CloseRequest.
            presenter.CloseRequest += ClosePopup;
            // Initialize comes before Show, so the presenter is set up before its view animates
            // in.
            presenter.Initialize();
            presenter.Show();
        }

        private void Release(PopupPresenterBase presenter)
        {
            PopupInfo info = _popups[presenter];
            _popups.Remove(presenter);
            presenter.Dispose();

            // A view destroyed elsewhere compares equal to null in Unity and is not destroyed
            // again.
            if (info.View != null)
                ViewsFactory.Release(info.View);
        }

        private static string Localize(string key) => new LocalizedString(TextsTable, key).GetLocalizedString();

        private class PopupInfo
        {
            public readonly PopupViewBase View;
            public readonly Action Closed;
            public bool Closing;

            public PopupInfo(PopupViewBase view, Action closed)
            {
                View = view;
                Closed = closed;
            }
        }
    }
}
