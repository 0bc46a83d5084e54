/*
 * Runs one of four story steps on the target's flow object, picked by the target's configured
 * action value. A target that is not a DayThreeInteractable or has no Flow fails with a message.
 * Any other action value returns Unavailable.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    [AddComponentMenu("Interaction/Actions/Advance Story")]
    public sealed class AdvanceDayThreeAction : MonoBehaviour, IInteractionAction
    {
        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Both checks come before the switch so the switch can dereference target.Flow without
            // a null check.
            if (!(context.Target is DayThreeInteractable target) || target.Flow == null)
                return Task.FromResult(InteractionResult.Failed("Назначь Game Flow на Story Interactable."));
            // StayWithBaby and PullBranch return their result at once and are wrapped in completed
            // tasks. GiveWarmth and EnterStove are awaited by the caller and get the cancellation
            // token.
            return target.Action switch
            {
                DayThreeInteractable.StoryAction.StayWithBaby => Task.FromResult(
                    target.Flow.StayWithBaby()),
                DayThreeInteractable.StoryAction.GiveWarmth => target.Flow.GiveWarmthAsync(cancellationToken),
                DayThreeInteractable.StoryAction.PullBranch => Task.FromResult(target.Flow.PullBranch()),
                DayThreeInteractable.StoryAction.EnterStove => target.Flow.EnterStoveAsync(cancellationToken),
                _ => Task.FromResult(InteractionResult.Unavailable("Сейчас это действие недоступно."))
            };
        }
    }
}
