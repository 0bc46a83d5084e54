/*
 * Lists the top-level application states, including paused and day transition.
 */
namespace _Project.Develop.Runtime.Infrastructure.AppStates
{
    public enum AppState
    {
        Loading,
        MainMenu,
        Gameplay,
        Paused,
        DayTransition
    }
}
