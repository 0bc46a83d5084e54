/*
 * Picks an interaction target, given the current one as input.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Contracts
{
    public interface IInteractionScanner
    {
        IInteractionTarget FindTarget(IInteractionTarget currentTarget);
    }
}
