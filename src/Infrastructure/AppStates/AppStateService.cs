/*
 * Holds the current app state and, on each change, sets the matching input mode and pauses or
 * restores time. Listeners are notified through Changed after Current is updated.
 */
using System;
using _Project.Develop.Runtime.Utilities.Input.Common;

namespace _Project.Develop.Runtime.Infrastructure.AppStates
{
    public class AppStateService
    {
        private readonly ICommonInput _input;

        public AppState Current { get; private set; }
        public event Action<AppState> Changed;

        public AppStateService(ICommonInput input)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
        }

        public void SetState(AppState state)
        {
            // The mapping runs before the equality check, so an undefined state throws even if it
            // equals the current one.
            CommonInputMode inputMode = state switch
            {
                AppState.Loading => CommonInputMode.Disabled,
                AppState.MainMenu => CommonInputMode.UI,
                AppState.Gameplay => CommonInputMode.Gameplay,
                AppState.Paused => CommonInputMode.UI,
                AppState.DayTransition => CommonInputMode.UI,
                _ => throw new ArgumentOutOfRangeException(nameof(state))
            };

            if (Current == state)
                return;

            // Entering Paused freezes time, and only leaving Paused restores time to 1. A move
            // between two other states leaves the time scale untouched.
            if (state == AppState.Paused)
                UnityEngine.Time.timeScale = 0f;
            else if (Current == AppState.Paused)
                UnityEngine.Time.timeScale = 1f;

            _input.SetMode(inputMode);
            Current = state;
            Changed?.Invoke(state);
        }
    }
}
