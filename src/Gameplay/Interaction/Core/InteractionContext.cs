/*
 * Immutable value handed to requirements and actions, carrying the interactor and target; the
 * interrupt channel is set only by the internal constructor and is null otherwise.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public readonly struct InteractionContext
    {
        public IInteractor Interactor { get; }
        public IInteractable Target { get; }
        internal InteractionInterrupts Interrupts { get; }

        public InteractionContext(IInteractor interactor, IInteractable target)
            : this(interactor, target, null)
        {
        }

        internal InteractionContext(
            IInteractor interactor,
            IInteractable target,
            InteractionInterrupts interrupts)
        {
            // Both references are required and null throws, so every constructed context has them.
            Interactor = interactor ?? throw new ArgumentNullException(nameof(interactor));
            Target = target ?? throw new ArgumentNullException(nameof(target));
            Interrupts = interrupts;
        }
    }
}
