/*
 * Lists input modes: disabled, UI, or gameplay.
 */
namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    public enum CommonInputMode
    {
        Disabled,
        UI,
        Gameplay
    }
}
