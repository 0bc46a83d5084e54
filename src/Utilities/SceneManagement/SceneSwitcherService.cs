/*
 * Runs a scene switch as a coroutine: show the loading screen, dispose the old scene container,
 * pass through the empty scene, load the target, then build a child container of the project
 * container, let the scene's bootstrap register into it, initialize the container and then the
 * bootstrap, hide the screen and run. The scene container is the only state kept between switches.
 */
using System;
using System.Collections;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI.LoadingScreen;
using UnityEngine;
using Object = UnityEngine.Object;

namespace _Project.Develop.Runtime.Utilities.SceneManagement
{
    /// <summary>
    /// Switches scenes behind the loading screen. Each scene gets a child container of the project
    /// container, disposed when the next switch starts.
    /// </summary>
    public class SceneSwitcherService
    {
        private readonly SceneLoaderService _sceneLoader;
        private readonly ILoadingScreen _loadingScreen;
        private readonly DIContainer _projectContainer;
        private DIContainer _sceneContainer;

        public SceneSwitcherService(SceneLoaderService sceneLoader, ILoadingScreen loadingScreen,
            DIContainer projectContainer)
        {
            _sceneLoader = sceneLoader;
            _loadingScreen = loadingScreen;
            _projectContainer = projectContainer;
        }

        public IEnumerator ProcessSwitchTo(string sceneName, IInputSceneArgs sceneArgs = null)
        {
            Debug.Log($"Switching to {sceneName}");
            _loadingScreen.Show();

            // The old container is released before its scene unloads, and the field is cleared so
            // a throw before the new container exists never leaves a disposed container there.
            _sceneContainer?.Dispose();
            _sceneContainer = null;

            // The empty scene unloads the previous one before the target loads.
            yield return _sceneLoader.LoadAsync(Scenes.Empty);
            yield return _sceneLoader.LoadAsync(sceneName);

            SceneBootstrap bootstrap = Object.FindAnyObjectByType<SceneBootstrap>();

            if (bootstrap == null)
                throw new InvalidOperationException($"Scene '{sceneName}' has no SceneBootstrap.");

            // Registrations must finish before Initialize, and both before bootstrap.Initialize,
            // which can rely on resolved services.
            _sceneContainer = new DIContainer(_projectContainer);
            bootstrap.ProcessRegistrations(_sceneContainer, sceneArgs);
            _sceneContainer.Initialize();

            yield return bootstrap.Initialize();

            _loadingScreen.Hide();
            bootstrap.Run();
        }
    }
}
