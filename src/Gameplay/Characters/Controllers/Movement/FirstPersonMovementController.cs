/*
 * Turns move input into a horizontal world direction based on the body's facing, and passes it to
 * the mover every update. Outside Gameplay mode, and when the controller is disabled, the mover
 * gets zero, so the character stops instead of keeping its last direction.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers.Movement
{
    public class FirstPersonMovementController : Controller
    {
        private readonly IDirectionalMover _mover;
        private readonly ICharacterInput _characterInput;

        public FirstPersonMovementController(IDirectionalMover mover, ICharacterInput characterInput)
        {
            _mover = mover;
            _characterInput = characterInput;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            if (_characterInput.CurrentMode != CommonInputMode.Gameplay)
            {
                _mover.SetMoveDirection(UnityEngine.Vector3.zero);
                return;
            }

            var input = _characterInput.Move;
            // Forward is scaled by the y input and right by the x input, so the stick axes follow
            // the body's own axes.
            UnityEngine.Vector3 moveDirection = _mover.BodyTransform.forward * input.y +
                                                _mover.BodyTransform.right * input.x;
            // Dropping y keeps motion horizontal even if the body is tilted. The clamp then cuts
            // diagonal input (1,1), length 1.41, down to 1.
            moveDirection.y = 0f;
            moveDirection = UnityEngine.Vector3.ClampMagnitude(moveDirection, 1f);

            _mover.SetMoveDirection(moveDirection);
        }

        /// <summary>
        /// Stops movement so a disabled controller leaves the character standing still.
        /// </summary>
        protected override void OnDisable()
        {
            _mover.SetMoveDirection(UnityEngine.Vector3.zero);
        }
    }
}
