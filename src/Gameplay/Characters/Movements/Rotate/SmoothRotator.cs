/*
 * Turns a transform toward the last horizontal direction it was given, at a fixed maximum rate,
 * one step per Update.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public class SmoothRotator : IRotator
    {
        private readonly Transform _transform;
        private readonly float _rotationSpeed;

        private Vector3 _currentDirection;

        public Quaternion CurrentRotation => _transform.rotation;

        public SmoothRotator(Transform transform, float rotationSpeed)
        {
            _transform = transform;
            // Negative speeds become zero, which leaves the rotation unchanged.
            _rotationSpeed = Mathf.Max(0f, rotationSpeed);
        }

        public void SetRotateDirection(Vector3 direction)
        {
            direction.y = 0f;
            _currentDirection = direction;
        }

        public void Update(float deltaTime)
        {
            // A target shorter than 0.05 means no turning, so the body keeps its facing when input
            // stops.
            if (_currentDirection.sqrMagnitude <= 0.0025f)
                return;

            var targetRotation = Quaternion.LookRotation(_currentDirection);
            // Each call turns at most speed·deltaTime degrees; for example, 720 at 0.02 s gives
            // 14.4°.
            _transform.rotation = Quaternion.RotateTowards(
                _transform.rotation,
                targetRotation,
                _rotationSpeed * deltaTime);
        }
    }
}
