/*
 * Builds a controllable hero from a HeroConfig. It spawns the character body, picks a camera and a
 * control stack by the configured character type, and optionally wraps them with an interaction
 * controller and a carry slot. It then hands the final controller to the Hero and registers it
 * with the update service. The look-blocking lambdas given to the camera controllers capture the
 * local interaction variable, which the interaction factory fills later through its out parameter.
 * If any step throws, the partly built controller is disabled and the spawned character GameObject
 * is destroyed before the exception is rethrown.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Cameras;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Gameplay.Interaction.Factories;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Hero
{
    /// <summary>
    /// Фабрика создаёт полного главного героя из готового шаблона ресурсов.
    /// </summary>
    public class HeroFactory
    {
        private readonly CameraFactory _cameraFactory;
        private readonly CharacterFactory _characterFactory;
        private readonly CharacterControllerFactory _controllerFactory;
        private readonly ControllersUpdateService _controllersUpdate;
        /// <summary>
        /// Supplies the player's mouse sensitivity, which both the first-person rotator and the
        /// orbit camera combine with their own base settings.
        /// </summary>
        private readonly ILookSensitivity _settings;
        private readonly InteractionFactory _interactionFactory;

        /// <summary>
        /// Конструктор фабрики персонажа.
        /// </summary>
        public HeroFactory(CameraFactory cameraFactory, CharacterFactory characterFactory,
            CharacterControllerFactory controllersFactory,
            ControllersUpdateService controllersUpdate, ILookSensitivity settings,
            InteractionFactory interactionFactory)
        {
            // Every dependency is required, so a null argument fails when the factory is built
            // rather than on the first Create.
            _cameraFactory = cameraFactory ?? throw new ArgumentNullException(nameof(cameraFactory));
            _characterFactory = characterFactory ?? throw new ArgumentNullException(nameof(characterFactory));
            _controllerFactory = controllersFactory
                ?? throw new ArgumentNullException(nameof(controllersFactory));
            _controllersUpdate = controllersUpdate
                ?? throw new ArgumentNullException(nameof(controllersUpdate));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _interactionFactory = interactionFactory ?? throw new ArgumentNullException(nameof(interactionFactory));
        }

        /// <summary>
        /// Создать главного героя.
        /// </summary>
        public Hero Create(HeroConfig config, Vector3 position)
        {
            // A missing config is rejected before anything is spawned, so nothing needs cleaning
            // up on this path.
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Declared outside the try so the catch block can tear down whatever was built before
            // a failure; both stay null if the character factory itself throws.
            Characters.Core.Character character = null;
            CompositeController heroController = null;
            try
            {
                // Only the body and gravity parts of the character config shape the spawned body;
                // the camera part is read in the switch below.
                character = _characterFactory.Create(
                    config.CharacterConfig.BodyConfig,
                    config.CharacterConfig.GravityConfig,
                    position);

                // The Hero exists before any controller so the interaction factory can receive it
                // as the interactor.
                var hero = new Hero(character);
                // Stays null until the interaction factory assigns it through its out parameter.
                // The lambdas below capture the variable itself, so they return false until that
                // happens, and always return false when no InteractionConfig is set.
                Interaction.Controllers.InteractionController interaction = null;
                Camera camera;
                CompositeController characterController;
                // Each branch must assign camera through its out parameter, because the carry and
                // interaction setup below uses it.
                switch (config.CharacterConfig.CharacterType)
                {
                    case PlayerCharacterType.FirstPerson:
                        characterController = CreateFPSController(character,
                            config.CharacterConfig.FirstPersonConfig,
                            () => interaction != null && interaction.BlocksLook,
                            out camera);
                        break;
                    case PlayerCharacterType.ThirdPerson:
                        characterController = CreateTPSController(character,
                            config.CharacterConfig.ThirdPersonConfig, topDown: false,
                            () => interaction != null && interaction.BlocksLook, out camera);
                        break;
                    case PlayerCharacterType.TopDown:
                        characterController = CreateTPSController(character,
                            config.CharacterConfig.TopDownConfig, topDown: true,
                            () => interaction != null && interaction.BlocksLook, out camera);
                        break;
                    default:
                        // An unknown character type ends up in the catch block, which destroys the
                        // already spawned character.
                        throw new ArgumentOutOfRangeException(nameof(config.CharacterConfig.CharacterType));
                }
                // Assigned before the optional interaction step so the catch block can disable the
                // movement controller if that step fails.
                heroController = characterController;

                // Interaction is optional: without an InteractionConfig the hero gets only the
                // movement controller, and the carry setup is skipped as well.
                if (config.InteractionConfig != null)
                {
                    // В FPS pitch и BackSee вращают только глаза. Raycast должен идти от той же оси,
                    // что и прицел, поэтому контроллер получает eyes, если они назначены.
                    var origin = character.EyesPoint != null ? character.EyesPoint : character.BodyTransform;
                    // Stays null unless both a CarryConfig and a CarryGrip exist; a null slot is
                    // passed on to the interaction factory.
                    CarrySlot carry = null;
                    if (config.CarryConfig != null && character.CarryGrip != null)
                    {
                        // Carrying needs a CarrySlot on the character prefab; its absence is a
                        // setup error and throws, which also destroys the spawned character.
                        if (!character.TryGetComponent(out carry))
                        {
                            throw new InvalidOperationException(
                                "The character prefab needs a CarrySlot when carrying is enabled.");
                        }
                        // Only first person moves the grip; in the orbit modes it stays where the
                        // prefab placed it.
                        if (config.CharacterConfig.CharacterType == PlayerCharacterType.FirstPerson)
                        {
                            // Точка захвата переносится под FPS-камеру с сохранением мировой позиции.
                            character.CarryGrip.SetParent(camera.transform, true);
                        }
                        // The slot is initialized after any reparenting, so it receives the grip
                        // in its final parent.
                        carry.Initialize(character.CarryGrip, camera.transform, config.CarryConfig);
                    }
                    // Besides the interactor, this fills the captured interaction variable, which
                    // turns on the look-blocking checks.
                    var interactor = _interactionFactory.Create(hero, origin, camera,
                        config.InteractionConfig, carry, out interaction);
                    // One composite wraps movement and interaction so that a single Enable or
                    // Disable call on the hero covers both.
                    heroController = new CompositeController(characterController, interactor);
                }
                hero.SetController(heroController);

                // The second argument is a condition the update service checks; it becomes true
                // once the hero is disposed or its character is missing or destroyed.
                _controllersUpdate.Add(heroController,
                    () =>
                    hero.IsDisposed
                    || character == null
                    || character.IsDestroyed);
                return hero;
            }
            catch
            {
                // Disabling comes before destroying so no controller stays active for a body that
                // is being removed.
                heroController?.Disable();
                if (character != null)
                {
                    // Destroys the whole character GameObject, not only the component.
                    UnityEngine.Object.Destroy(character.gameObject);
                }
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// First person needs an eyes point. The camera is made from it, and the rotator gets the
        /// camera transform together with the pitch limits from the config.
        /// </summary>
        private CompositeController CreateFPSController(
            Characters.Core.Character character,
            Configs.Gameplay.Characters.Cameras.FirstPersonCameraConfig config,
            Func<bool> blocksLook,
            out Camera camera)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            if (character.EyesPoint == null)
            {
                throw new InvalidOperationException("FPS player requires an eyes point.");
            }

            camera = _cameraFactory.CreateFirstPersonCamera(character.EyesPoint);
            ILookRotator look = new FirstPersonRotator(
                character,
                camera.transform,
                config.BaseLookSensitivity,
                _settings.MouseSensitivity,
                config.MinPitch,
                config.MaxPitch);

            // The blocksLook callback reaches the FPS controller, so look input can be suppressed
            // while interaction asks for it.
            return _controllerFactory.CreateFPSCompositeController(
                character,
                look,
                character.JumpAbility,
                blocksLook);
        }

        /// <summary>
        /// Third person and top-down both use an orbit camera around the body transform; the
        /// topDown flag only selects which composite is built.
        /// </summary>
        private CompositeController CreateTPSController(
            Characters.Core.Character character,
            Configs.Gameplay.Characters.Cameras.OrbitCameraConfig config,
            bool topDown,
            Func<bool> blocksLook,
            out Camera camera)
        {
            Cameras.OrbitCameraRotator rotator = _cameraFactory.CreateOrbitCamera(
                character.BodyTransform,
                config,
                _settings.MouseSensitivity,
                out camera);
            // The top-down composite gets neither blocksLook nor the rotator twice, so interaction
            // cannot block its look. The third-person one gets the rotator in two roles plus the
            // blocking callback.
            return topDown
                ? _controllerFactory.CreateTopDownCompositeController(
                    character,
                    character,
                    rotator,
                    character.JumpAbility)
                : _controllerFactory.CreateTPSCompositeController(
                    character,
                    character,
                    rotator,
                    rotator,
                    character.JumpAbility,
                    blocksLook);
        }
    }
}
