/*
 * Rotates by a 2D look delta, with a sensitivity that can be set separately.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public interface ILookRotator
    {
        void Rotate(Vector2 lookDelta);
        void SetLookSensitivity(float sensitivity);
    }
}
