/*
 * An internal interaction action that also lists the MonoBehaviour actions it references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    internal interface IInteractionActionGroup : IInteractionAction
    {
        IEnumerable<MonoBehaviour> ReferencedActions { get; }
    }
}
