/*
 * Wraps a Unity CharacterController. Horizontal and vertical velocities are stored separately,
 * then combined in Update and applied through one Move call scaled by the frame time.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public class CharacterMotor
    {
        private readonly CharacterController _controller;

        private Vector3 _horizontalVelocity;
        private float _verticalVelocity;

        public Vector3 CurrentVelocity { get; private set; }
        public bool IsGrounded => _controller.isGrounded;

        public CharacterMotor(CharacterController controller)
        {
            _controller = controller;
        }

        public void SetHorizontalVelocity(Vector3 velocity) =>
            _horizontalVelocity = velocity;

        public void SetVerticalVelocity(float velocity) =>
            _verticalVelocity = velocity;

        /// <summary>
        /// Returns Unity's collision flags from the move. Hitting a ceiling while rising zeroes
        /// only this motor's own vertical speed, so CurrentVelocity then reports horizontal motion
        /// alone; the flags are still returned to the caller.
        /// </summary>
        public CollisionFlags Update(float deltaTime)
        {
            CurrentVelocity = _horizontalVelocity + Vector3.up * _verticalVelocity;

            var collisionFlags = _controller.Move(CurrentVelocity * deltaTime);

            if ((collisionFlags & CollisionFlags.Above) != 0 && _verticalVelocity > 0f)
            {
                _verticalVelocity = 0f;
                CurrentVelocity = _horizontalVelocity;
            }

            return collisionFlags;
        }
    }
}
