/*
 * Turns a 2D input vector into a 3D movement direction.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public interface IMovementDirectionProvider
    {
        Vector3 GetMoveDirection(Vector2 input);
    }
}
