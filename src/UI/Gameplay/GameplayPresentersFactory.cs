/*
 * Builds gameplay presenters, resolving their dependencies from the DI container on each call
 * rather than in the constructor. A pause popup presenter is created new with the coroutine
 * performer, its view and common input. A dialogue presenter is made elsewhere and only configured
 * here: the gameplay input actions asset is loaded and the input hint icon config is fetched, then
 * both are passed with the view to Initialize.
 */
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    public class GameplayPresentersFactory
    {
        private readonly DIContainer _container;

        public GameplayPresentersFactory(DIContainer container)
        {
            _container = container;
        }

        public PausePopupPresenter CreatePausePopupPresenter(PausePopupView view)
        {
            return new PausePopupPresenter(
                _container.Resolve<ICoroutinesPerformer>(),
                view,
                _container.Resolve<ICommonInput>());
        }

        /// <summary>
        /// Привязывает сообщения диалога к действиям ввода и иконкам подсказок.
        /// </summary>
        public DialoguePresenter ConfigureDialoguePresenter(DialoguePresenter presenter, DialogueView view)
        {
            // The actions asset and icon config are looked up again on every call; nothing is
            // cached in the factory.
            InputActionAsset actions = _container.Resolve<ResourcesAssetsLoader>()
                .Load<InputActionAsset>("Inputs/GameplayActions");
            InputHintIconsConfig icons = _container.Resolve<ConfigsProviderService>()
                .GetConfig<InputHintIconsConfig>();

            presenter.Initialize(view, actions, icons);
            // Returns the same instance it was given, so the call can be chained.
            return presenter;
        }
    }
}
