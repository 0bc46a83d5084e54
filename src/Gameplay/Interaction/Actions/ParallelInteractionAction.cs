/*
 * Runs a list of child interaction actions concurrently and reports one combined result.
 * Validation first rejects missing, non-action, repeated or disabled components, including inside
 * nested groups. Each child runs on a token linked to the caller's; the first child returning a
 * non-success result is recorded in a shared FailureState and cancels the rest, so the group
 * returns that failure instead of the cancellation it caused.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>Запускает несколько действий одновременно и завершается после всех.</summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Interaction/Actions/Parallel")]
    public sealed class ParallelInteractionAction : MonoBehaviour, IInteractionActionGroup, IInteractionAction
    {
        [SerializeField, Tooltip("Компоненты действий, которые запускаются одновременно. В основном списке взаимодействия укажите только эту группу.")]
        private List<MonoBehaviour> _actions = new List<MonoBehaviour>();

        /// <summary>
        /// A null list is exposed as empty, so callers enumerating the group never receive null.
        /// </summary>
        IEnumerable<MonoBehaviour> IInteractionActionGroup.ReferencedActions =>
            _actions ?? (IEnumerable<MonoBehaviour>)System.Array.Empty<MonoBehaviour>();

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            InteractionResult validation = ValidateActions();
            if (!validation.IsSuccess)
                return validation;

            IInteractionAction[] actions = new IInteractionAction[_actions.Count];
            for (int i = 0; i < actions.Length; i++)
                actions[i] = (IInteractionAction)_actions[i];

            // Cancelling this linked source stops the siblings without cancelling the caller's
            // token, and it still fires when the caller cancels.
            using (CancellationTokenSource operation =
                   CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                var failure = new FailureState();
                var tasks = new Task[actions.Length];
                for (int i = 0; i < actions.Length; i++)
                    tasks[i] = ExecuteChildAsync(actions[i], context, operation, failure);

                // Example: child A returns Failed and cancels the others, and child B then throws
                // OperationCanceledException; WhenAll throws, the filter matches because A's
                // result is recorded and the caller did not cancel, so A's failure is returned.
                // Other exceptions propagate.
                try { await Task.WhenAll(tasks); }
                catch (System.OperationCanceledException)
                    when (!cancellationToken.IsCancellationRequested && failure.Result.HasValue)
                {
                    // Satellite completion is already captured; surface its failure rather than abandonment.
                }

                // A caller cancellation wins over any recorded result, even when every child
                // succeeded.
                cancellationToken.ThrowIfCancellationRequested();
                return failure.Result ?? InteractionResult.Success();
            }
        }

        /// <summary>
        /// Seeds the visited set with this group, so a child list that references the group itself
        /// is reported as a cycle.
        /// </summary>
        internal InteractionResult ValidateActions() =>
            ValidateActions(new HashSet<IInteractionAction> { this });

        private InteractionResult ValidateActions(HashSet<IInteractionAction> visited)
        {
            if (_actions == null)
                return InteractionResult.Failed("У параллельного действия не задан список действий.");

            foreach (MonoBehaviour child in _actions)
            {
                if (child == null || !(child is IInteractionAction action))
                    return InteractionResult.Failed("В параллельной группе есть пустой или неподходящий компонент.");
                // The visited set is shared across nesting, so the same action used twice anywhere
                // in the tree fails here.
                if (!visited.Add(action))
                    return InteractionResult.Failed("Параллельная группа содержит повтор действия или циклическую ссылку.");
                if (!child.isActiveAndEnabled)
                    return InteractionResult.Unavailable("Компонент параллельного действия отключён.");

                // Recurses with the same visited set, so cycles through nested groups are caught.
                if (child is ParallelInteractionAction nested)
                {
                    InteractionResult nestedResult = nested.ValidateActions(visited);
                    if (!nestedResult.IsSuccess)
                        return nestedResult;
                }
            }
            return InteractionResult.Success();
        }

        private static async Task ExecuteChildAsync(
            IInteractionAction action,
            InteractionContext context,
            CancellationTokenSource operation,
            FailureState failure)
        {
            try
            {
                operation.Token.ThrowIfCancellationRequested();
                InteractionResult result = await action.ExecuteAsync(context, operation.Token);
                if (!result.IsSuccess)
                {
                    // The lock keeps only the first failure when several children fail at once.
                    lock (failure)
                    {
                        if (!failure.Result.HasValue)
                            failure.Result = result;
                    }
                    operation.Cancel();
                }
            }
            catch
            {
                // Any exception, cancellation included, also stops the siblings before it reaches
                // WhenAll.
                operation.Cancel();
                throw;
            }
        }

        private sealed class FailureState
        {
            public InteractionResult? Result;
        }
    }
}
