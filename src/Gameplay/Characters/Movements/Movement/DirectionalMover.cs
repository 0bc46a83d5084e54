/*
 * Converts a world direction into a horizontal velocity on a CharacterMotor. The direction is
 * flattened and its length capped at one before it is scaled by speed.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public class DirectionalMover : IMover
    {
        private readonly CharacterMotor _motor;
        private readonly float _speed;

        public DirectionalMover(CharacterMotor motor, float speed)
        {
            _motor = motor;
            _speed = speed;
        }

        public void Move(Vector3 direction)
        {
            direction.y = 0f;
            
            // For example, (3, 5, 4) flattens to (3, 0, 4), which has length 5 and clamps to (0.6,
            // 0, 0.8). Shorter vectors keep their length, so partial input gives slower movement.
            var velocity = Vector3.ClampMagnitude(direction, 1f) * _speed;
            _motor.SetHorizontalVelocity(velocity);
        }
    }
}
