/*
 * Awake builds and initializes the project container synchronously, then hands a coroutine to the
 * container's coroutine performer. The coroutine shows the loading screen, waits for configs,
 * loads the saved settings, and switches to the main scene. Each step yields before the next, so
 * settings are applied after configs exist and the switch happens only after both.
 */
using System.Collections;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.LoadingScreen;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Infrastructure.EntryPoint
{
    /// <summary>
    /// Starts the game from the first scene: builds the project container, loads configs and the
    /// saved settings, then switches to the main menu.
    /// </summary>
    public class GameEntryPoint : MonoBehaviour
    {
        private void Awake()
        {
            // The project container is the root and has no parent.
            var projectContainer = new DIContainer();
            ProjectContextRegistrations.Process(projectContainer);
            projectContainer.Initialize();
            Debug.Log("Project container built");

            // The coroutine runs on the performer's object rather than on this component.
            projectContainer.Resolve<ICoroutinesPerformer>().StartPerform(Initialize(projectContainer));
        }

        private IEnumerator Initialize(DIContainer container)
        {
            container.Resolve<ILoadingScreen>().Show();

            yield return container.Resolve<ConfigsProviderService>().LoadAsync();
            Debug.Log("Configs loaded");

            yield return LoadSettings(container);

            yield return container.Resolve<SceneSwitcherService>().ProcessSwitchTo(Scenes.MainScene);
        }

        private static IEnumerator LoadSettings(DIContainer container)
        {
            SettingsService settings = container.Resolve<SettingsService>();
            // The service is initialized before the save is read.
            settings.Initialize();

            Task<LoadResult<SettingsData>> loading = container.Resolve<ISaveLoadService>()
                .LoadAsync<SettingsData>(SettingsDataValidator.IsValid);
            // The task is polled once per frame until it completes.
            yield return new WaitUntil(() => loading.IsCompleted);

            // A missing or invalid save leaves the defaults, which still have to be applied.
            if (loading.Result.Status == LoadStatus.Success)
                settings.ReadFrom(loading.Result.Data);
            else
                settings.ApplySettings();

            Debug.Log($"Settings loaded: {loading.Result.Status}");
        }
    }
}
