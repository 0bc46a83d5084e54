/*
 * Declares something that rotates from a two-component look input.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface ILookable
    {
        void Rotate(Vector2 rotation);
    }
}
