/*
 * Adds a position vector to the body Transform that ITransform exposes.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface ITransformPosition : ITransform
    {
        Vector3 Position { get; }
    }
}
