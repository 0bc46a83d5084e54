/*
 * Interaction action that delegates to the assigned game flow controller's SleepAsync and returns
 * its result, or a Failed result when no controller is assigned.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    [AddComponentMenu("Interaction/Actions/Sleep")]
    public sealed class SleepInteractionAction : MonoBehaviour, IInteractionAction
    {
        /// <summary>
        /// Assigned in the Inspector; the caller's token is passed through unchanged.
        /// </summary>
        [SerializeField] private GameFlowController _flow;

        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken) =>
            _flow != null
                ? _flow.SleepAsync(cancellationToken)
                : Task.FromResult(InteractionResult.Failed("Назначь Game Flow Controller для действия сна."));
    }
}
