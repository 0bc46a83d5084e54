/*
 * Takes a rotate direction and advances by a delta time passed explicitly to Update.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public interface IRotator
    {
        void SetRotateDirection(Vector3 direction);
        void Update(float deltaTime);
    }
}
