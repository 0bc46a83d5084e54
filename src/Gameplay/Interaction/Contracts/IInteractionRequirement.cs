/*
 * Checks a requirement against a context and returns the failure reason through an out string.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Core;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractionRequirement
    {
        bool IsSatisfied(InteractionContext context, out string failureReason);
    }
}
