/*
 * Snaps a transform to face a horizontal direction at once. Update does nothing because no turning
 * is spread over frames.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public class InstantRotator : IRotator
    {
        private readonly Transform _bodyTransform;

        public InstantRotator(Transform bodyTransform)
        {
            _bodyTransform = bodyTransform;
        }

        public void SetRotateDirection(Vector3 direction)
        {
            direction.y = 0f;

            // Directions shorter than 0.05 after flattening are ignored. This keeps the last
            // facing and never gives LookRotation a zero vector.
            if (direction.sqrMagnitude <= 0.0025f)
                return;

            _bodyTransform.rotation = Quaternion.LookRotation(direction);
        }

        public void Update(float deltaTime)
        {
        }
    }
}
