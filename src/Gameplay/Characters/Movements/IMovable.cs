/*
 * Exposes only a current velocity vector, read-only.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface IMovable
    {
        Vector3 CurrentVelocity { get; }
    }
}
