/*
 * Makes third-person movement relative to an outside direction provider, such as the orbit
 * camera's yaw. It sends the resulting world direction to both the mover and the body rotator, so
 * the body turns toward where it moves. Outside Gameplay mode, and on disable, both get zero
 * through Stop.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers.Movement
{
    public class ThirdPersonMovementController : Controller
    {
        private readonly IDirectionalMover _mover;
        private readonly IRotatable _rotatable;
        private readonly IMovementDirectionProvider _directionProvider;
        private readonly ICharacterInput _characterInput;

        public ThirdPersonMovementController(
            IDirectionalMover mover,
            IRotatable rotatable,
            IMovementDirectionProvider directionProvider,
            ICharacterInput characterInput)
        {
            _mover = mover;
            _rotatable = rotatable;
            _directionProvider = directionProvider;
            _characterInput = characterInput;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (_characterInput.CurrentMode != CommonInputMode.Gameplay)
            {
                Stop();
                return;
            }
            // The provider converts raw 2D input. With OrbitCameraRotator that means rotating by
            // the camera's yaw and clamping the length to 1.
            var inputDirection = _directionProvider.GetMoveDirection(_characterInput.Move);
            _mover.SetMoveDirection(inputDirection);
            // The same vector drives the rotation, so facing always matches the direction of
            // movement.
            _rotatable.SetRotateDirection(inputDirection);
        }

        protected override void OnDisable()
        {
            Stop();
        }

        /// <summary>
        /// Clears movement and rotation together, so neither keeps a stale direction after leaving
        /// Gameplay mode or after disable.
        /// </summary>
        private void Stop()
        {
            _mover.SetMoveDirection(Vector3.zero);
            _rotatable.SetRotateDirection(Vector3.zero);
        }
    }
}
