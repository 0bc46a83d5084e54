/*
 * Lists how dialogue lines advance: manually or on a timer.
 */
namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public enum DialogueAdvanceMode
    {
        Manual,
        Timed
    }
}
