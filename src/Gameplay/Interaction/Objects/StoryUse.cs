/*
 * Interactable whose prompt, availability and use are supplied at runtime through Configure. Its
 * InteractAsync replaces the base pipeline: no requirements, action lists, busy flag or linked
 * cancellation are involved, and the call goes straight to the configured delegate when CanFocus
 * holds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    public sealed class StoryUse : InteractableObject
    {
        private Func<bool> _available;
        private Func<CancellationToken, Task<InteractionResult>> _use;

        /// <summary>
        /// Stays unfocusable until Configure supplies an availability predicate that returns true.
        /// </summary>
        public override bool CanFocus => base.CanFocus && (_available?.Invoke() ?? false);

        internal void Configure(
            string prompt,
            Func<bool> available,
            Func<CancellationToken, Task<InteractionResult>> use)
        {
            SetInteractionText(prompt);
            _available = available;
            _use = use;
        }

        public override Task<InteractionResult> InteractAsync(IInteractor interactor, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!CanFocus)
            {
                return Task.FromResult(InteractionResult.Unavailable("Сейчас это действие недоступно."));
            }

            return _use(cancellationToken);
        }
    }
}
