/*
 * Main menu view that turns Play, Settings and Exit button clicks into plain C# events and adds
 * hover feedback. Awake attaches pointer enter and exit triggers to each button. Hovered buttons
 * are tracked in a set, and a short sound plays when a button newly becomes hovered. Update eases
 * each label toward a larger scale while its button is hovered and the menu is interactable.
 */
using _Project.Develop.Runtime.UI.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.MainScene
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class MainSceneScreenView : MonoBehaviour, IView
    {
        [SerializeField] private Button _playButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _exitButton;
        private CanvasGroup _canvasGroup;
        private AudioSource _hoverAudio;
        private AudioClip _hoverClip;
        private readonly HashSet<Button> _hovered = new HashSet<Button>();
        private Button[] _buttons;
        private RectTransform[] _labels;

        public event Action PlayClicked;
        public event Action SettingsClicked;
        public event Action ExitClicked;

        public GameObject FirstSelected => _playButton.gameObject;
        public GameObject ExitSelected => _exitButton.gameObject;
        public GameObject SettingsSelected => _settingsButton.gameObject;
        /// <summary>
        /// Блокирует ввод, пока открыто дочернее окно.
        /// </summary>
        public void SetInteractable(bool value)
        {
            // Both flags change together. With blocksRaycasts off, pointer events stop reaching
            // the buttons, so the hover triggers also go quiet.
            _canvasGroup.interactable = value;
            _canvasGroup.blocksRaycasts = value;
        }

        private void Awake()
        {
            // A CanvasGroup must be on the same object; without one, SetInteractable and Update
            // would throw.
            _canvasGroup = GetComponent<CanvasGroup>();

            // If the clip is missing, Resources.Load returns null and SetHover plays no sound.
            _hoverClip = Resources.Load<AudioClip>("Story/Audio/MenuHover");
            _hoverAudio = gameObject.AddComponent<AudioSource>();
            _hoverAudio.playOnAwake = false;

            _buttons = new[] { _playButton, _settingsButton, _exitButton };
            _labels = new RectTransform[_buttons.Length];

            for (int i = 0; i < _buttons.Length; i++)
            {
                Button button = _buttons[i];
                // Each button needs a TMP text child; that label's RectTransform is what gets
                // scaled on hover.
                _labels[i] = button.GetComponentInChildren<TMPro.TMP_Text>().rectTransform;
                EventTrigger events = button.gameObject.AddComponent<EventTrigger>();

                // button is declared inside the loop body, so each lambda captures its own button.
                Register(events, EventTriggerType.PointerEnter, () => SetHover(button, true));
                Register(events, EventTriggerType.PointerExit, () => SetHover(button, false));
            }
        }

        private void Update()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                RectTransform label = _labels[i];
                // Example: at 60 fps the scale vector moves 0.03 per frame. The gap from 1 to 1.12
                // on all three axes has length about 0.21, so growing takes about seven frames.
                float scale = _canvasGroup.interactable && _hovered.Contains(_buttons[i]) ? 1.12f : 1f;

                label.localScale = Vector3.MoveTowards(
                    label.localScale,
                    Vector3.one * scale,
                    Time.unscaledDeltaTime * 1.8f);
            }
        }

        private void SetHover(Button button, bool hover)
        {
            // Only interactable buttons count as hovered. Leaving a button, or entering one that
            // is not interactable, removes it from the set.
            if (hover && button.IsInteractable())
            {
                // HashSet.Add returns false for a button already in the set, so the sound plays
                // once per entry, at volume 0.3.
                if (_hovered.Add(button) && _hoverClip != null)
                    _hoverAudio.PlayOneShot(_hoverClip, 0.3f);
            }
            else
                _hovered.Remove(button);
        }

        private static void Register(EventTrigger events, EventTriggerType type, Action callback)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            // The pointer event data is dropped; callers only need the notification.
            entry.callback.AddListener(_ => callback());
            events.triggers.Add(entry);
        }

        private void OnEnable()
        {
            // Click listeners exist only while the view is enabled. The events use ?.Invoke, so a
            // click with no subscriber does nothing.
            _playButton.onClick.AddListener(OnPlayClicked);
            _settingsButton.onClick.AddListener(OnSettingsClicked);
            _exitButton.onClick.AddListener(OnExitClicked);
        }

        private void OnDisable()
        {
            _playButton.onClick.RemoveListener(OnPlayClicked);
            _settingsButton.onClick.RemoveListener(OnSettingsClicked);
            _exitButton.onClick.RemoveListener(OnExitClicked);
        }

        private void OnPlayClicked()
        {
            PlayClicked?.Invoke();
        }

        private void OnSettingsClicked()
        {
            SettingsClicked?.Invoke();
        }

        private void OnExitClicked()
        {
            ExitClicked?.Invoke();
        }


    }
}
