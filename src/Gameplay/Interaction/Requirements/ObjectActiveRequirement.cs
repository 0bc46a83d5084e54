/*
 * Passes when the target object's hierarchy activity equals the expected flag, for example
 * requiring that a door blocker has been deactivated. An unassigned target always fails with a
 * setup message.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Requirements
{
    [AddComponentMenu("Interaction/Requirements/Object Active")]
    public class ObjectActiveRequirement : MonoBehaviour, IInteractionRequirement
    {
        [SerializeField]
        private GameObject _target;

        [SerializeField]
        private bool _expectedActive = true;

        [SerializeField]
        private string _failureReason = "Условие не выполнено";

        public bool IsSatisfied(InteractionContext context, out string failureReason)
        {
            if (_target == null)
            {
                failureReason = "В условии не назначен объект.";
                return false;
            }

            // activeInHierarchy is false when any parent is inactive, even if the target's own
            // active flag is set.
            bool satisfied = _target.activeInHierarchy == _expectedActive;
            failureReason = satisfied ? string.Empty : _failureReason;
            return satisfied;
        }
    }
}
