/*
 * Lists interaction outcomes: unavailable, succeeded, rejected, or failed.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public enum InteractionStatus
    {
        Unavailable,
        Succeeded,
        Rejected,
        Failed
    }
}
