/*
 * Extends ITransformPosition with a velocity and a setter for the move direction, rather than a
 * move call made each frame.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public interface IDirectionalMover : ITransformPosition
    {
        Vector3 CurrentVelocity { get; }

        void SetMoveDirection(Vector3 direction);
    }
}
