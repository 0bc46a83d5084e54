/*
 * Logs a configurable message and always reports success, which makes it useful for checking that
 * an interaction fires.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    [AddComponentMenu("Interaction/Actions/Debug Log")]
    public class DebugLogInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private string _message = "Взаимодействие выполнено";

        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Passing this as the context object links the console entry to this component.
            Debug.Log(_message, this);
            return Task.FromResult(InteractionResult.Success());
        }
    }
}
