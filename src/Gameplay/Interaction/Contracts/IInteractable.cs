using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    /// <summary>
    /// Marks an object as selectable by the player.
    /// </summary>
    public interface IInteractionTarget
    {
        /// <summary>
        /// Defaults to true, so implementers opt out of focus rather than in.
        /// </summary>
        bool CanFocus => true;
    }

    /// <summary>
    /// Core contract for an object that can be interacted with.
    /// </summary>
    public interface IInteractable : IInteractionTarget
    {
        /// <summary>True when this target needs the hold HUD feedback.</summary>
        bool HoldToInteract { get; }

        /// <summary>Prompt text shown by gameplay HUD.</summary>
        string InteractionText { get; }

        bool ShowOutline => true;

        InteractionPromptMode PromptMode => InteractionPromptMode.HUD;

        /// <summary>
        /// Non-component implementers fall back to the world origin.
        /// </summary>
        Vector3 GetPromptPosition() => this is Component component ? component.transform.position : Vector3.zero;

        bool CanInteract(IInteractor interactor);
        /// <summary>
        /// Off by default. The controller calls RequestInterrupt only when this returns true.
        /// </summary>
        bool CanInterrupt(IInteractor interactor) => false;

        void RequestInterrupt(IInteractor interactor)
        {
        }

        /// <summary>
        /// The controller cancels the token when it is disabled or the input mode switches to
        /// cutscene.
        /// </summary>
        Task<InteractionResult> InteractAsync(IInteractor interactor, CancellationToken cancellationToken);
    }
}
