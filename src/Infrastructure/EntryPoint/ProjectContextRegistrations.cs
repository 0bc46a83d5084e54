/*
 * Registers the services that live for the whole game in the root container. Each is built on
 * first Resolve, and creators resolve their dependencies at that moment, so the order of the
 * registrations here does not matter. The common input and the text localizer are non-lazy, so
 * Initialize creates them even if nothing asks for them. Some creators make Unity objects: the
 * coroutine performer's GameObject and the loading screen instance.
 */
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.LoadingScreen;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.Audio;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataRepository;
using _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage;
using _Project.Develop.Runtime.Utilities.DataManagement.Serializers;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Localization;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Infrastructure.EntryPoint
{
    /// <summary>
    /// Services that live for the whole game. Scene containers resolve them through their parent.
    /// </summary>
    public static class ProjectContextRegistrations
    {
        public static void Process(DIContainer container)
        {
            // With a method group the registered type is the method's return type,
            // ICoroutinesPerformer, which is what GameEntryPoint resolves.
            container.RegisterAsSingle(CreateCoroutinesPerformer);
            // Registered as the concrete ResourcesAssetsLoader, the type the other creators
            // resolve.
            container.RegisterAsSingle(_ => new ResourcesAssetsLoader());
            container.RegisterAsSingle(CreateConfigsProviderService);
            container.RegisterAsSingle(_ => new SceneLoaderService());
            container.RegisterAsSingle(CreateLoadingScreen);
            // The switcher is handed this container itself along with the loader and the loading
            // screen.
            container.RegisterAsSingle(CreateSceneSwitcherService);

            // Registered as the reader itself behind ICommonInput, because scene bootstraps cast it
            // to CommonInputReader for the UI input binding.
            container.RegisterAsSingle<ICommonInput>(_ => new CommonInputReader()).NonLazy();
            // AppStateService must resolve ICommonInput, the registered key, not
            // CommonInputReader.
            container.RegisterAsSingle(c => new AppStateService(c.Resolve<ICommonInput>()));

            container.RegisterAsSingle(_ => new AudioService());
            // Settings read configs from the provider, so they can only be applied after the
            // configs have loaded, which GameEntryPoint waits for.
            container.RegisterAsSingle(c => new SettingsService(
                c.Resolve<ConfigsProviderService>(), c.Resolve<AudioService>()));
            container.RegisterAsSingle<ITextLocalizer>(_ => new GameTextLocalizer()).NonLazy();
            container.RegisterAsSingle<ISaveLoadService>(CreateSaveLoadService);

            container.RegisterAsSingle(c => new ViewsFactory(c.Resolve<ResourcesAssetsLoader>()));
            // The presenters factory also gets the root container.
            container.RegisterAsSingle(c => new ProjectPresentersFactory(c));
        }

        private static ICoroutinesPerformer CreateCoroutinesPerformer(DIContainer container)
        {
            // The performer is a component on a new GameObject created for it.
            return new GameObject("[COROUTINES PERFORMER]").AddComponent<CoroutinesPerformer>();
        }

        private static ConfigsProviderService CreateConfigsProviderService(DIContainer container)
        {
            return new ConfigsProviderService(
                new ResourcesConfigsLoader(container.Resolve<ResourcesAssetsLoader>()));
        }

        private static ILoadingScreen CreateLoadingScreen(DIContainer container)
        {
            // The path is relative to a Resources folder.
            StandardLoadingScreen prefab = container.Resolve<ResourcesAssetsLoader>()
                .Load<StandardLoadingScreen>("UI/LoadingScreen/StandardLoadingScreen");

            // The registered loading screen is a scene instance of the prefab, not the prefab
            // asset.
            return Object.Instantiate(prefab);
        }

        private static SceneSwitcherService CreateSceneSwitcherService(DIContainer container)
        {
            return new SceneSwitcherService(
                container.Resolve<SceneLoaderService>(),
                container.Resolve<ILoadingScreen>(),
                container);
        }

        private static ISaveLoadService CreateSaveLoadService(DIContainer container)
        {
            // The serializer, file repository and key storage are built here and owned only by
            // this service.
            return new SaveLoadService(
                new JsonDataSerializer(),
                new FileDataRepository(),
                new TypeNameKeysStorage());
        }
    }
}
