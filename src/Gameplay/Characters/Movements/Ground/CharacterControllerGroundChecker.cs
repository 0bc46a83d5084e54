/*
 * Reports grounded state straight from a Unity CharacterController, whose isGrounded reflects
 * contact below during its most recent Move call.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground
{
    public class CharacterControllerGroundChecker : IGroundChecker
    {
        private readonly CharacterController _controller;

        public CharacterControllerGroundChecker(CharacterController controller)
        {
            _controller = controller;
        }

        public bool IsGrounded => _controller.isGrounded;
    }
}
