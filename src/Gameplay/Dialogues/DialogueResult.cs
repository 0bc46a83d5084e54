/*
 * Lists dialogue outcomes: completed, cancelled, busy, unavailable, or failed.
 */
namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public enum DialogueResult
    {
        Completed,
        Cancelled,
        Busy,
        Unavailable,
        Failed
    }
}
