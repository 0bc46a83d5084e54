/*
 * Draws a full-screen frost texture that gets stronger as the stove's heat falls. Bind supplies
 * the stove and the app-state service. Until it has been called, or when the effect is disabled or
 * the state is not Gameplay or Paused, nothing is drawn and the intensity resets. Update eases the
 * intensity toward a target based on heat, and OnGUI draws the texture on repaint with its alpha
 * set to the intensity times the maximum opacity.
 */
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using UnityEngine;

namespace LorvoTec.Weather
{
    [DisallowMultipleComponent]
    public sealed class BlizzardScreenFrost : MonoBehaviour
    {
        [SerializeField, Range(0f, 1f)] private float _maxOpacity = 0.38f;
        [SerializeField, Min(0f)] private float _fadeSpeed = 0.3f;
        [SerializeField] private Texture2D _frostTexture;
        [SerializeField] private bool _enabledInGame = true;

        private StoveController _stove;
        private AppStateService _appState;
        private float _currentIntensity;

        /// <summary>
        /// A null app-state service gives a null Current, which fails the pattern, so the overlay
        /// stays hidden.
        /// </summary>
        private bool CanShow => _stove != null
            && _enabledInGame
            && _appState?.Current is AppState.Gameplay or AppState.Paused;

        internal void Bind(StoveController stove, AppStateService appState)
        {
            _stove = stove;
            _appState = appState;
        }

        public void Configure(Texture2D texture)
        {
            _frostTexture = texture;
        }

        private void Update()
        {
            if (!CanShow)
            {
                // Resetting here makes the frost fade in from clear when it is shown again,
                // instead of resuming its last strength.
                _currentIntensity = 0f;
                return;
            }

            // Full frost at heat 0, none once heat reaches 100.
            float target = 1f - Mathf.InverseLerp(0f, 100f, _stove.Heat);
            // Example: a heat of 25 gives a target of 0.75; at a fade speed of 0.3, rising from 0
            // takes 2.5 s. Heat outside 0–100 is clamped by InverseLerp, and a fade speed of 0
            // snaps to the target.
            _currentIntensity = _fadeSpeed > 0f
                ? Mathf.MoveTowards(_currentIntensity, target, _fadeSpeed * Time.deltaTime)
                : target;
        }

        private void OnGUI()
        {
            // OnGUI runs once for each GUI event in a frame, so drawing only on Repaint draws the
            // texture once.
            if (Event.current.type != EventType.Repaint || !CanShow
                || _frostTexture == null || _currentIntensity <= 0f)
            {
                return;
            }

            // The previous color and depth are saved and restored so that later GUI code is not
            // tinted. Example: an intensity of 1 gives an alpha of 0.38.
            Color previousColor = GUI.color;
            int previousDepth = GUI.depth;
            GUI.color = new Color(1f, 1f, 1f, _currentIntensity * _maxOpacity);
            // A lower GUI depth is drawn above behaviours that have higher depths.
            GUI.depth = -100;
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), _frostTexture);
            GUI.color = previousColor;
            GUI.depth = previousDepth;
        }
    }
}
