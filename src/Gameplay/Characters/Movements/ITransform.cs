/*
 * Exposes the Unity Transform of a character body.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public interface ITransform
    {
        Transform BodyTransform { get; }
    }
}
