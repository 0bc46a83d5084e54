/*
 * Builds the one dialogue service for the DI container and hands it to the StartDialogueAction
 * components in a scene. CreateService loads a DialogueRunner prefab from resources and creates a
 * DialogueView under the gameplay popups layer, giving both to SceneUnityObjects. It then
 * configures the runner's own DialoguePresenter with that view and wraps runner, presenter and
 * common input in a YarnDialogueService. BindSceneActions needs an existing service, and actions
 * report Unavailable until it has run.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarn.Unity;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public static class DialogueModule
    {
        public static void Register(DIContainer container)
        {
            // CreateService is passed as the factory, so the runner and view are built inside it,
            // not here.
            container.RegisterAsSingle<IDialogueService>(CreateService);
        }

        public static void BindSceneActions(Scene scene, IDialogueService service)
        {
            // Passing true to GetComponentsInChildren includes inactive objects, so disabled
            // actions also receive the service.
            foreach (var root in scene.GetRootGameObjects())
                foreach (StartDialogueAction action in root.GetComponentsInChildren<StartDialogueAction>(true))
                    action.Initialize(service);
        }

        private static IDialogueService CreateService(DIContainer container)
        {
            ResourcesAssetsLoader assetsLoader = container.Resolve<ResourcesAssetsLoader>();
            SceneUnityObjects sceneObjects = container.Resolve<SceneUnityObjects>();
            
            DialogueRunner runnerPrefab = assetsLoader.Load<DialogueRunner>("Dialogues/DialogueRunner");
            DialogueRunner runner = sceneObjects.Own(UnityEngine.Object.Instantiate(runnerPrefab));
            
            Transform popupsLayer = container.Resolve<GameplayUIRoot>().PopupsLayer;
            DialogueView view = sceneObjects.Own(container.Resolve<ViewsFactory>()
                .Create<DialogueView>(ViewIDs.Dialogue, popupsLayer));
            DialoguePresenter presenter = container.Resolve<GameplayPresentersFactory>()
                .ConfigureDialoguePresenter(runner.GetComponent<DialoguePresenter>(), view);
            // Replacing the whole array drops any presenters set on the prefab, so only the
            // configured presenter receives lines and options.
            runner.DialoguePresenters = new[] { presenter };
            
            return new YarnDialogueService(
                runner,
                presenter,
                container.Resolve<Utilities.Input.Common.ICommonInput>());
        }
    }
}
