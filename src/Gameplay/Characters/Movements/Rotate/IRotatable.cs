/*
 * Extends ITransformPosition with the current rotation and a setter for the rotate direction.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public interface IRotatable : ITransformPosition
    {
        Quaternion CurrentRotation { get; }

        void SetRotateDirection(Vector3 direction);
    }
}
