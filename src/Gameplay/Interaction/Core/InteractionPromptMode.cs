/*
 * Lists where an interaction prompt shows: on the HUD, in the world, or nowhere.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public enum InteractionPromptMode
    {
        HUD,
        World,
        Off
    }
}
