/*
 * Creates the main menu screen presenter. Each call resolves the scene switcher, coroutine
 * performer, app state service and main scene popup service from the DI container.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using _Project.Develop.Runtime.Infrastructure.AppStates;

namespace _Project.Develop.Runtime.UI.MainScene
{
    public class MainScenePresentersFactory
    {
        private readonly DIContainer _container;

        public MainScenePresentersFactory(DIContainer container)
        {
            _container = container;
        }

        public MainSceneScreenPresenter CreateMainMenuScreen(MainSceneScreenView view)
        {
            // Each call returns a new presenter. The caller must call Initialize to hook it to the
            // view and Dispose to unhook it.
            return new MainSceneScreenPresenter(
                view,
                _container.Resolve<SceneSwitcherService>(),
                _container.Resolve<ICoroutinesPerformer>(),
                _container.Resolve<AppStateService>(),
                _container.Resolve<MainScenePopupService>());
        }
    }
}
