/*
 * Builds input-driven character controllers for first-person, third-person and top-down play and
 * bundles them into a CompositeController. The factory takes one input source and one
 * look-sensitivity source at construction and passes them to every controller it makes, so all
 * controllers from one factory read the same input. Each public method first builds a movement
 * controller. It then adds a look controller where the mode has a camera to turn. A jump
 * controller is added only when a jumper is passed, so a null jumper gives a composite with no
 * jumping. Children are handed to the composite in the order look, movement, jump.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Controllers;
using _Project.Develop.Runtime.Gameplay.Characters.Controllers.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using _Project.Develop.Runtime.Utilities.Settings;
using System;

namespace _Project.Develop.Runtime.Gameplay.Characters.Factories
{
    /// <summary>
    /// The only state is the two readonly shared services, so one instance can build controllers
    /// for several characters.
    /// </summary>
    public class CharacterControllerFactory
    {
        private readonly ICharacterInput _characterInput;
        /// <summary>
        /// Given to every LookController as its sensitivity source; the factory itself never reads
        /// it.
        /// </summary>
        private readonly ILookSensitivity _settingsService;

        public CharacterControllerFactory(ICharacterInput characterInput,
            ILookSensitivity settingsService)
        {
            _settingsService = settingsService;
            _characterInput = characterInput;
        }

        /// <summary>
        /// Takes only the mover and the shared input, with no rotation or direction provider.
        /// </summary>
        private FirstPersonMovementController CreateFPSMovementController(
            IDirectionalMover mover)
        {
            return new FirstPersonMovementController(mover, _characterInput);
        }

        /// <summary>
        /// Shared by the third-person and top-down composites. The only difference between those
        /// two modes here is whether a look controller is added.
        /// </summary>
        private ThirdPersonMovementController CreateTPSMovementController(
            IDirectionalMover mover,
            IRotatable rotatable,
            IMovementDirectionProvider directionProvider)
        {
            return new ThirdPersonMovementController(
                mover,
                rotatable,
                directionProvider,
                _characterInput);
        }

        /// <summary>
        /// blocksLook is null when callers leave the optional argument out, and it is passed on
        /// unchanged.
        /// </summary>
        private LookController CreateLookController(
            ILookRotator rotator,
            Func<bool> blocksLook)
        {
            return new LookController(_settingsService, rotator, _characterInput, blocksLook);
        }

        private JumpController CreateJumpController(
            ICharacterJumper characterJumper)
        {
            return new JumpController(characterJumper, _characterInput);
        }

        public CompositeController CreateFPSCompositeController(
            IDirectionalMover mover,
            ILookRotator rotator,
            ICharacterJumper characterJumper = null,
            Func<bool> blocksLook = null)
        {
            var movementController = CreateFPSMovementController(mover);
            var lookController = CreateLookController(rotator, blocksLook);

            if (characterJumper == null)
            {
                return new CompositeController(
                    lookController,
                    movementController);
            }

            var jumpController = CreateJumpController(characterJumper);

            return new CompositeController(
                lookController,
                movementController,
                jumpController);
        }

        public CompositeController CreateTPSCompositeController(
            IDirectionalMover mover,
            IRotatable rotatable,
            ILookRotator cameraRotator,
            IMovementDirectionProvider directionProvider,
            ICharacterJumper characterJumper = null,
            Func<bool> blocksLook = null)
        {
            var movementController = CreateTPSMovementController(
                mover,
                rotatable,
                directionProvider);

            var lookController = CreateLookController(cameraRotator, blocksLook);

            if (characterJumper == null)
            {
                return new CompositeController(
                    lookController,
                    movementController);
            }

            var jumpController = CreateJumpController(characterJumper);

            return new CompositeController(
                lookController,
                movementController,
                jumpController);
        }

        /// <summary>
        /// Reuses the third-person movement controller but adds no look controller, so the
        /// composite holds one or two children.
        /// </summary>
        public CompositeController CreateTopDownCompositeController(
            IDirectionalMover mover,
            IRotatable rotatable,
            IMovementDirectionProvider directionProvider,
            ICharacterJumper characterJumper = null)
        {
            var movementController = CreateTPSMovementController(
                mover,
                rotatable,
                directionProvider);

            if (characterJumper == null)
                return new CompositeController(movementController);

            var jumpController = CreateJumpController(characterJumper);

            return new CompositeController(
                movementController,
                jumpController);
        }
    }
}
