/*
 * Declares a move command that takes a 3D direction on each call.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
    public interface IMover
    {
        void Move(Vector3 direction);
    }
}
