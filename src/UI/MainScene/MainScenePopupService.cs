/*
 * Main menu popup service. It adds no popups of its own and only supplies the main scene UI root's
 * popup layer as the PopupLayer the base class works with.
 */
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Core.Popup;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.MainScene
{
    public class MainScenePopupService : PopupService
    {
        private readonly MainSceneUIRoot _root;

        public MainScenePopupService(
            ViewsFactory viewsFactory,
            ProjectPresentersFactory presentersFactory,
            MainSceneUIRoot root) : base(viewsFactory, presentersFactory)
        {
            _root = root;
        }

        protected override Transform PopupLayer => _root.PopupsLayer;
    }
}
