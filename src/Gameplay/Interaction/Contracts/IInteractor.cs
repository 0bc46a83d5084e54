/*
 * Exposes the Transform of the interacting body.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractor
    {
        Transform BodyTransform { get; }
    }
}
