/*
 * Runs a list of action components for one interaction in two passes. The first pass walks every
 * group component, gathering all actions reachable through group references and failing on a
 * reference cycle; parallel groups also validate their actions there. The second pass runs the
 * remaining top-level actions one at a time, skipping anything reachable through a group, and
 * stops at the first result that is not a success.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public static class InteractionActionsRunner
    {
        /// <summary>
        /// An empty array returns Success. Null entries are ignored by the first pass but fail the
        /// second pass when reached, after the actions before them have already run.
        /// </summary>
        public static async Task<InteractionResult> ExecuteAsync(
            MonoBehaviour[] components,
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            // The sets are created only once a group is found, so grouped stays null when there
            // are none, which the second pass checks.
            HashSet<IInteractionAction> grouped = null;
            HashSet<IInteractionActionGroup> visiting = null;
            HashSet<IInteractionActionGroup> scanned = null;

            foreach (var component in components)
            {
                if (component == null || component is not IInteractionActionGroup group)
                {
                    continue;
                }

                cancellationToken.ThrowIfCancellationRequested();
                grouped ??= new HashSet<IInteractionAction>();
                visiting ??= new HashSet<IInteractionActionGroup>();
                scanned ??= new HashSet<IInteractionActionGroup>();

                if (!CollectReferences(group, grouped, visiting, scanned))
                {
                    return InteractionResult.Failed("Группы действий содержат циклическую ссылку.");
                }

                if (component is ParallelInteractionAction parallelGroup)
                {
                    var dependencyResult = parallelGroup.ValidateActions();
                    if (!dependencyResult.IsSuccess)
                    {
                        return dependencyResult;
                    }
                }
            }

            foreach (var component in components)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (component == null || component is not IInteractionAction action)
                {
                    return InteractionResult.Failed("В списке действий есть пустой или неподходящий компонент.");
                }

                // An action referenced by a group is not run here, even when it is also listed at
                // top level, such as a group referenced by another group.
                if (grouped != null && grouped.Contains(action))
                {
                    continue;
                }

                // This is checked right before each action runs, so an action disabled by an
                // earlier one in the list makes the run Unavailable.
                if (!component.isActiveAndEnabled)
                {
                    return InteractionResult.Unavailable("Компонент действия отключён.");
                }

                var result = await action.ExecuteAsync(context, cancellationToken);
                // Checked again after each await, so a cancellation that arrives while an action
                // still returns a result ends the run with an exception instead of going on.
                cancellationToken.ThrowIfCancellationRequested();

                if (!result.IsSuccess)
                {
                    return result;
                }
            }

            return InteractionResult.Success();
        }

        /// <summary>
        /// Depth-first walk. visiting holds the groups on the current path, so meeting one again
        /// means a cycle and returns false; scanned holds groups already expanded, so a group
        /// reached by two paths is walked once. Example: A referencing B and B referencing A gives
        /// false when A is reached again from B; A referencing B and C, both referencing D, expands
        /// D once and returns true.
        /// </summary>
        private static bool CollectReferences(
            IInteractionActionGroup group,
            HashSet<IInteractionAction> referenced,
            HashSet<IInteractionActionGroup> visiting,
            HashSet<IInteractionActionGroup> scanned)
        {
            if (!visiting.Add(group))
            {
                return false;
            }

            if (scanned.Add(group))
            {
                foreach (var component in group.ReferencedActions)
                {
                    if (component == null || component is not IInteractionAction action)
                    {
                        continue;
                    }

                    referenced.Add(action);
                    if (action is IInteractionActionGroup child &&
                        !CollectReferences(child, referenced, visiting, scanned))
                    {
                        return false;
                    }
                }
            }

            // Leaving the path lets a sibling branch reach this group again without it being taken
            // for a cycle.
            visiting.Remove(group);
            return true;
        }
    }
}
