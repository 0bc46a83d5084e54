/*
 * Opens popups on the gameplay UI root's popup layer. It extends the shared popup service with a
 * pause popup: the view is created through the inherited views factory, its presenter is built by
 * the gameplay presenters factory, and both go to the base class's OnPopupCreated with the
 * optional close callback.
 */
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    public class GameplayPopupService : PopupService
    {
        private readonly GameplayPresentersFactory _gameplayPresentersFactory;
        private readonly GameplayUIRoot _root;

        public GameplayPopupService(
            ViewsFactory viewsFactory,
            ProjectPresentersFactory projectPresentersFactory,
            GameplayPresentersFactory gameplayPresentersFactory,
            GameplayUIRoot root)
            : base(viewsFactory, projectPresentersFactory)
        {
            _gameplayPresentersFactory = gameplayPresentersFactory;
            _root = root;
        }

        protected override Transform PopupLayer => _root.PopupsLayer;
        public PausePopupPresenter OpenPause(System.Action closed = null)
        {
            // The view is created before the presenter because the presenter is built around it.
            // OnPopupCreated gets the pair before the presenter is returned to the caller.
            PausePopupView view = ViewsFactory.Create<PausePopupView>(ViewIDs.PausePopup, PopupLayer);
            PausePopupPresenter presenter = _gameplayPresentersFactory.CreatePausePopupPresenter(view);
            OnPopupCreated(presenter, view, closed);
            return presenter;
        }
    }
}
