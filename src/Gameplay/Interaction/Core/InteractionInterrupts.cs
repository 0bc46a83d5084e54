/*
 * Event channel that passes an interrupt request to whatever handlers are subscribed at that
 * moment.
 */
using System;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    internal sealed class InteractionInterrupts
    {
        public event Action Requested;

        public bool CanRequest => Requested != null;

        public void Request()
        {
            Requested?.Invoke();
        }
    }
}
