/*
 * Draws the story HUD: the current objective text, a timed controls hint and a flame gauge that
 * follows stove heat. Nothing runs until Bind supplies the game flow and app state and builds the
 * canvas and its elements. After that, Update fades the HUD in only during gameplay, reacts when
 * the day or objective index changes, and animates the flame. Each objective index gets a fresh
 * Objective with one condition, which is completed and deactivated when the index moves on.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Features.Objectives.Runtime.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    public sealed class StoryObjectives : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the flow's ObjectiveIndex. The English array is used when the locale code
        /// starts with en.
        /// </summary>
        [SerializeField] private string[] _objectives;
        [SerializeField] private string[] _objectivesEnglish;
        [SerializeField, TextArea] private string _dayOneHint;
        [SerializeField, TextArea] private string _dayFiveHint;
        [SerializeField, TextArea] private string _dayOneHintEnglish;
        [SerializeField, TextArea] private string _dayFiveHintEnglish;

        private GameFlowController _flow;
        private AppStateService _state;
        private CanvasGroup _contents;
        private Image _fill;
        private RectTransform _flame;
        private TMP_Text _task;
        private TMP_Text _controls;
        private Objective _objective;
        private ActiveCondition _condition;
        private int _day;
        private float _hintTime;
        private float _shownHeat;
        private bool _english;
        /// <summary>
        /// Starts at -1 so the first objective index of zero or above triggers setup. _day starts
        /// at zero for the same reason with day numbers.
        /// </summary>
        private int _current = -1;

        internal void Bind(GameFlowController flow, AppStateService state)
        {
            _flow = flow;
            _state = state;

            var locale = LocalizationSettings.SelectedLocale;
            // The language is read once in Bind, so a locale chosen later is not picked up. Codes
            // such as en and en-GB count as English.
            _english = !ReferenceEquals(locale, null)
                && locale.Identifier.Code.StartsWith("en", StringComparison.OrdinalIgnoreCase);

            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 4;

            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Matching fully on height scales the layout by screen height against 1080, for
            // example 1.33 on a 1440-pixel-tall screen.
            scaler.matchWidthOrHeight = 1f;

            _contents = gameObject.AddComponent<CanvasGroup>();
            // The overlay never takes clicks, and it starts invisible until gameplay fades it in.
            _contents.blocksRaycasts = false;
            _contents.interactable = false;
            _contents.alpha = 0f;

            // Anchored to the bottom-right corner, 81 units left and 77 up, and 63 units square.
            // _flame is the container that the pulse scales.
            _fill = StoryOverlay.CreateFlame(transform, Vector2.right, new Vector2(-81f, 77f), 63f, out _flame);
            _task = StoryOverlay.CreateText(transform, "Current Objective", "",
                new Vector2(0.5f, 1f), new Vector2(0f, -50f), new Vector2(1050f, 70f), 28f);
            _controls = StoryOverlay.CreateText(transform, "Movement Help", "",
                new Vector2(0.5f, 0f), new Vector2(0f, 163f), new Vector2(1060f, 95f), 24f);
        }

        private void Update()
        {
            if (_flow == null || _state == null)
                return;

            var isPlaying = _state.Current == AppState.Gameplay;
            // Fades at four units of alpha per real second, so a full fade takes a quarter second
            // and is unaffected by time scale.
            _contents.alpha = Mathf.MoveTowards(_contents.alpha, isPlaying ? 1f : 0f, Time.unscaledDeltaTime * 4f);

            if (!isPlaying)
                return;

            if (_flow.CurrentDay != _day)
            {
                _day = _flow.CurrentDay;

                if (_day == 1)
                    _controls.text = _english ? _dayOneHintEnglish : _dayOneHint;
                else if (_day == 5)
                    _controls.text = _english ? _dayFiveHintEnglish : _dayFiveHint;
                else
                    _controls.text = "";

                // Hint alpha is the clamped remaining time, so the hint holds at full for ten
                // seconds and fades over the last one. Days other than 1 and 5 show empty text.
                _hintTime = 11f;
            }

            var objectiveIndex = _flow.ObjectiveIndex;
            if (objectiveIndex != _current)
            {
                // The previous condition is completed before its objective is deactivated; both
                // are null on the first change.
                _condition?.Finish();
                _objective?.Deactivate();
                _current = objectiveIndex;

                var texts = _english ? _objectivesEnglish : _objectives;
                // A negative or out-of-range index, or a missing array, gives an empty description
                // but still creates an objective.
                var description = objectiveIndex >= 0 && texts != null && objectiveIndex < texts.Length
                    ? texts[objectiveIndex]
                    : "";

                _condition = new ActiveCondition(description);
                _objective = new Objective(
                    objectiveIndex.ToString(),
                    description,
                    new IObjectiveCondition[] { _condition });
                _objective.Activate();
                _task.text = _objective.Description;
            }

            _hintTime -= Time.deltaTime;
            _controls.alpha = Mathf.Clamp01(_hintTime);

            // Heat is read as 0–100 and mapped to 0–1. The shown fill chases it at 0.8 per second,
            // so a full bar takes 1.25 s.
            var heat = (_flow.Stove != null ? _flow.Stove.Heat : 0f) / 100f;
            _shownHeat = Mathf.MoveTowards(_shownHeat, heat, 0.8f * Time.deltaTime);
            _fill.fillAmount = _shownHeat;

            // The scale swings by ±4.5% and beats faster as heat rises, from 4 radians per second
            // at zero heat to 7 at full heat.
            var pulse = 1f + 0.045f * Mathf.Sin(Time.time * (4f + 3f * heat));
            _flame.localScale = Vector3.one * pulse;
            _fill.color = Color.Lerp(new Color(0.82f, 0.2f, 0.08f), new Color(1f, 0.72f, 0.27f), heat);
        }

        /// <summary>
        /// Deactivates whichever objective is current when the HUD is destroyed.
        /// </summary>
        private void OnDestroy() =>
            _objective?.Deactivate();

        /// <summary>
        /// A condition with no behaviour of its own; it completes only through Finish, when the
        /// objective index moves on.
        /// </summary>
        private sealed class ActiveCondition : ObjectiveCondition
        {
            internal ActiveCondition(string description) : base(description)
            {
            }

            public override void Activate()
            {
            }

            public override void Deactivate()
            {
            }

            internal void Finish() => Complete();
        }
    }
}
