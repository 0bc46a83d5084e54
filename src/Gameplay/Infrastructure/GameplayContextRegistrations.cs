/*
 * Registers the gameplay scene's services in a DI container as singletons, each built by a private
 * factory method that resolves its own dependencies from that same container. Dependencies are
 * resolved inside the factory methods, so dependency chains form when those methods run rather
 * than in the order of the Register calls. For example, the hero factory pulls the camera,
 * character, controller and interaction factories, and the interaction factory in turn pulls the
 * UI root, which instantiates its prefab. ICommonInput, SettingsService, ResourcesAssetsLoader,
 * ConfigsProviderService, ViewsFactory and several other resolved types are not registered by this
 * method, so the container must already be able to supply them.
 */
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Gameplay.Cameras;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Factories;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public class GameplayContextRegistrations
    {
        public static void Process(DIContainer container)
        {
            // Holds scene-owned Unity objects; CreateUIRoot passes its instantiated prefab to this
            // object's Own and registers what Own returns.
            container.RegisterAsSingle(_ => new SceneUnityObjects()).NonLazy();
            // Registered under the ICharacterInput key, which is the type
            // CreateCharacterControllerFactory resolves; the reader wraps the common input taken
            // from the container.
            container.RegisterAsSingle<ICharacterInput>(CreateCharacterInputReader).NonLazy();

            container.RegisterAsSingle(CreateCharacterControllerFactory);
            container.RegisterAsSingle(CreateCharacterFactory);
            container.RegisterAsSingle(CreateCameraFactory);
            container.RegisterAsSingle(CreateControllersUpdateService);

            // Keyed as IInteractionInput, the type CreateInteractionFactory resolves, so consumers
            // reach the reader built in CreateInteractionInput through that interface.
            container.RegisterAsSingle<IInteractionInput>(CreateInteractionInput).NonLazy();
            container.RegisterAsSingle(CreateInteractionFactory);
            container.RegisterAsSingle(CreateHeroFactory);
            container.RegisterAsSingle(CreateMainHeroHolderService);

            container.RegisterAsSingle(CreatePopupService);
            // Building the UI root instantiates a prefab into the scene; the popup service and the
            // interaction factory both resolve this GameplayUIRoot, and the pause service reaches
            // it through the popup service.
            container.RegisterAsSingle(CreateUIRoot).NonLazy();
            container.RegisterAsSingle(CreateGameplayPresentersFactory);
            // Resolving the pause service also resolves the popup service and, through it, the UI
            // root and the gameplay presenters factory.
            container.RegisterAsSingle(CreateGameplayPauseService).NonLazy();

            // Lets the dialogue module add its own registrations to the same container after the
            // gameplay ones above.
            Gameplay.Dialogues.DialogueModule.Register(container);
        }

        // ===================== ВХОДЫ =====================

        private static CharacterInputReader CreateCharacterInputReader(DIContainer container)
        {
            return new CharacterInputReader(container.Resolve<ICommonInput>());
        }

        // ===================== ФАБРИКИ =====================

        private static CharacterControllerFactory CreateCharacterControllerFactory(DIContainer container)
        {
            var characterInput = container.Resolve<ICharacterInput>();
            var settingsService = container.Resolve<SettingsService>();

            return new CharacterControllerFactory(
                characterInput,
                settingsService);
        }

        private static CharacterFactory CreateCharacterFactory(DIContainer container)
        {
            return new CharacterFactory();
        }

        private static CameraFactory CreateCameraFactory(DIContainer container)
        {
            var assetsLoader = container.Resolve<ResourcesAssetsLoader>();

            return new CameraFactory(assetsLoader);
        }

        private static ControllersUpdateService CreateControllersUpdateService(DIContainer container)
        {
            return new ControllersUpdateService();
        }

        private static InteractionInputReader CreateInteractionInput(DIContainer container)
        {
            var commonInput = container.Resolve<ICommonInput>();
            var assets = container.Resolve<ResourcesAssetsLoader>();
            // Loads the input action asset from the resources path Inputs/GameplayActions and
            // hands it to the reader together with the common input.
            var actions = assets.Load<UnityEngine.InputSystem.InputActionAsset>("Inputs/GameplayActions");
            return new InteractionInputReader(commonInput, actions);
        }

        private static InteractionFactory CreateInteractionFactory(DIContainer container)
        {
            // Both configs come from the configs provider service; the UI root resolved below is
            // the same GameplayUIRoot registration the popup service receives.
            OutlineConfig outlineConfig = container.Resolve<ConfigsProviderService>().GetConfig<OutlineConfig>();
            InputHintIconsConfig iconsConfig = container
                .Resolve<ConfigsProviderService>()
                .GetConfig<InputHintIconsConfig>();
            IInteractionInput interactionInput = container.Resolve<IInteractionInput>();
            ICommonInput commonInput = container.Resolve<ICommonInput>();
            GameplayUIRoot uiRoot = container.Resolve<GameplayUIRoot>();
            ViewsFactory viewsFactory = container.Resolve<ViewsFactory>();
            return new InteractionFactory(interactionInput, commonInput, uiRoot, outlineConfig, iconsConfig, viewsFactory);
        }

        private static HeroFactory CreateHeroFactory(DIContainer container)
        {
            var cameraFactory = container.Resolve<CameraFactory>();
            var characterFactory = container.Resolve<CharacterFactory>();
            var controllerFactory = container.Resolve<CharacterControllerFactory>();
            var updateService = container.Resolve<ControllersUpdateService>();
            var settingsService = container.Resolve<SettingsService>();
            // Resolving the interaction factory here means building the hero factory also resolves
            // the gameplay UI root and so instantiates its prefab.
            var interactionFactory = container.Resolve<InteractionFactory>();

            return new HeroFactory(
                cameraFactory,
                characterFactory,
                controllerFactory,
                updateService,
                settingsService,
                interactionFactory);
        }

        private static MainHeroHolderService CreateMainHeroHolderService(DIContainer container)
        {
            return new MainHeroHolderService();
        }


        private static GameplayPopupService CreatePopupService(DIContainer container)
        {
            return new GameplayPopupService(
                container.Resolve<ViewsFactory>(),
                container.Resolve<ProjectPresentersFactory>(),
                container.Resolve<GameplayPresentersFactory>(),
                container.Resolve<GameplayUIRoot>());
        }
        
        private static GameplayUIRoot CreateUIRoot(DIContainer container)
        {
            var loader = container.Resolve<ResourcesAssetsLoader>();
            // Loads the prefab from the resources path UI/Gameplay/GameplayUIRoot and instantiates
            // a copy, so the registered value is the scene instance rather than the prefab asset.
            GameplayUIRoot prefab = loader.Load<GameplayUIRoot>("UI/Gameplay/GameplayUIRoot");
            GameplayUIRoot instance = Object.Instantiate(prefab);
            // The value returned by Own, not the raw instance, is what the container stores for
            // GameplayUIRoot.
            return container.Resolve<SceneUnityObjects>().Own(instance);
        }
        
        private static GameplayPresentersFactory CreateGameplayPresentersFactory(DIContainer container)
        {
            return new GameplayPresentersFactory(container);
        }
        
        private static GameplayPauseService CreateGameplayPauseService(DIContainer container)
        {
            return new GameplayPauseService(
                container.Resolve<ICommonInput>(),
                container.Resolve<AppStateService>(),
                container.Resolve<GameplayPopupService>(),
                container.Resolve<SceneSwitcherService>(),
                container.Resolve<ICoroutinesPerformer>());
        }
    }
}
