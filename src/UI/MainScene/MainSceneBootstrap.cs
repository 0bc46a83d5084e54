/*
 * Sets up the main menu scene through three overrides that must run in order: ProcessRegistrations
 * stores the scene container and registers the UI root, popup service and presenters factory;
 * Initialize builds the screen view and its presenter from that container; Run switches the app
 * state and gives the menu focus. Initialize and Run read the stored container and presenter, so
 * they fail if the earlier steps have not run. The presenter lives until this object is destroyed.
 */
using System.Collections;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;

namespace _Project.Develop.Runtime.UI.MainScene
{
    /// <summary>Точка входа сцены главного меню.</summary>
    public class MainSceneBootstrap : SceneBootstrap
    {
        [SerializeField] private CommonInputUIBinding _uiInput;

        private DIContainer _container;
        private MainSceneScreenPresenter _screenPresenter;

        /// <inheritdoc />
        public override void ProcessRegistrations(DIContainer container, IInputSceneArgs sceneArgs = null)
        {
            _container = container;
            // CreateUIRoot instantiates the root from a Resources prefab. The popup service and
            // the screen view both resolve MainSceneUIRoot from the container, so they are placed
            // in the same root.
            container.RegisterAsSingle(CreateUIRoot).NonLazy();
            container.RegisterAsSingle(c => new MainScenePopupService(
                c.Resolve<ViewsFactory>(), c.Resolve<ProjectPresentersFactory>(), c.Resolve<MainSceneUIRoot>()));
            container.RegisterAsSingle(c => new MainScenePresentersFactory(c));
        }

        /// <inheritdoc />
        public override IEnumerator Initialize()
        {
            // The cast throws InvalidCastException if ICommonInput resolves to any type other than
            // CommonInputReader.
            _uiInput.Initialize((CommonInputReader)_container.Resolve<ICommonInput>());

            // The screen view is created under the root's HUD layer, so it sits inside the same
            // root that the popup service uses.
            MainSceneScreenView view = _container.Resolve<ViewsFactory>().Create<MainSceneScreenView>(
                ViewIDs.MainSceneScreen, _container.Resolve<MainSceneUIRoot>().HUDLayer);
            _screenPresenter = _container.Resolve<MainScenePresentersFactory>().CreateMainMenuScreen(view);
            _screenPresenter.Initialize();
            // Nothing is awaited, so this coroutine ends on its first step.
            yield break;
        }

        /// <inheritdoc />
        public override void Run()
        {
            // The menu takes clicks only in the MainMenu state, and gameplay may have left the
            // cursor locked.
            _container.Resolve<AppStateService>().SetState(AppState.MainMenu);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // A scene without an EventSystem has no current one. Selecting FirstSelected gives UI
            // navigation a starting control.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(_screenPresenter.FirstSelected);
        }

        private void OnDestroy()
        {
            // The null check covers destruction before Initialize has created the presenter.
            _screenPresenter?.Dispose();
        }

        /// <summary>
        /// If the prefab is missing, Resources.Load gives null and Object.Instantiate throws an
        /// ArgumentException.
        /// </summary>
        private static MainSceneUIRoot CreateUIRoot(DIContainer container)
        {
            MainSceneUIRoot prefab = container.Resolve<ResourcesAssetsLoader>()
                .Load<MainSceneUIRoot>("UI/MainScene/MainSceneUIRoot");

            return Object.Instantiate(prefab);
        }
    }
}
