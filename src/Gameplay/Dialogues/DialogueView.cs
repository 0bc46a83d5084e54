/*
 * Draws the dialogue window: speaker and line text, an advance button with an input hint, and
 * choice buttons cloned from a template. Awake saves the window's original anchors, pivot, line
 * color and alignment so SetSubtitleLayout can switch between a bottom subtitle strip and that
 * layout. Callers pass UnityActions to ShowAdvance and AddChoice; HideAdvance and ClearChoices
 * remove them and clear the EventSystem selection before hiding a button. Confirm and MoveChoice
 * let shortcuts act on the selected button.
 */
using System.Collections.Generic;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public sealed class DialogueView : MonoBehaviour, IView
    {
        [SerializeField] private DialogueSettings _settings;
        [SerializeField] private GameObject _window;
        [SerializeField] private TextMeshProUGUI _speaker;
        [SerializeField] private TextMeshProUGUI _line;
        [SerializeField] private RectTransform _choices;
        [SerializeField] private Button _choiceTemplate;
        [SerializeField] private Button _advanceButton;
        [SerializeField] private TextMeshProUGUI _advanceCaption;
        [SerializeField] private InputBindingHintView _advanceHint;
        [SerializeField] private LocalizedString _continueText;
        [SerializeField] private LocalizedString _skipText;
        
        /// <summary>
        /// Buttons from AddChoice in creation order; ClearChoices destroys all of them.
        /// </summary>
        private readonly List<Button> _activeChoices = new List<Button>();
        private Vector2 _windowAnchorMin, _windowAnchorMax, _windowPivot;
        private Image _backdrop;
        private Color _lineColor;
        private TextAlignmentOptions _lineAlignment;

        public DialogueSettings Settings => _settings;
        public bool HasChoices => _activeChoices.Count > 0;
        /// <summary>
        /// Write-only; int.MaxValue shows every character.
        /// </summary>
        public int VisibleCharacters { set => _line.maxVisibleCharacters = value; }

        private void Awake()
        {
            var window = (RectTransform)_window.transform;
            _windowAnchorMin = window.anchorMin;
            _windowAnchorMax = window.anchorMax;
            _windowPivot = window.pivot;
            _backdrop = _window.GetComponent<Image>();
            _lineColor = _line.color;
            _lineAlignment = _line.alignment;
            // The window stays hidden until Open.
            _window.SetActive(false);
        }

        internal void SetSubtitleLayout(bool enabled, Color? subtitleColor = null)
        {
            var window = (RectTransform)_window.transform;
            
            // Subtitle mode pins the window to fixed anchors near the bottom with a bottom-center
            // pivot, stretched between the two x anchors.
            window.anchorMin = enabled ? new Vector2(.14f, .065f) : _windowAnchorMin;
            window.anchorMax = enabled ? new Vector2(.86f, .065f) : _windowAnchorMax;
            window.pivot = enabled ? new Vector2(.5f, 0) : _windowPivot;
            _line.alignment = enabled ? TextAlignmentOptions.Center : _lineAlignment;
            // A null subtitle color falls back to the color saved in Awake; leaving subtitle mode
            // restores that color.
            _line.color = enabled ? subtitleColor ?? _lineColor : _lineColor;
        }

        public void Open()
        {
            _speaker.gameObject.SetActive(false);
            _line.text = string.Empty;
            // The backdrop stays off until a line with text or the choices are shown.
            _backdrop.enabled = false;
            _advanceButton.gameObject.SetActive(false);
            _choices.gameObject.SetActive(false);
            _window.SetActive(true);
        }

        public void Close()
        {
            ClearChoices();
            _window.SetActive(false);
        }

        public void ShowLine(string speaker, string line)
        {
            _speaker.text = speaker;
            _speaker.gameObject.SetActive(!string.IsNullOrEmpty(speaker));
            _line.text = line;
            // The backdrop hides only when speaker and line are both empty and no choices exist.
            _backdrop.enabled = !(string.IsNullOrEmpty(line)
                && string.IsNullOrEmpty(speaker)
                && !HasChoices);
            // Also resets any typewriter reveal left from the previous line.
            VisibleCharacters = int.MaxValue;
        }

        public int GetCharacterCount()
        {
            // Rebuilds the mesh so the count reflects the text just assigned.
            _line.ForceMeshUpdate();
            return _line.textInfo.characterCount;
        }

        public void ShowAdvance(
            bool isTyping,
            InputBinding binding,
            InputHintIconsConfig icons,
            UnityAction click)
        {
            _advanceCaption.text = (isTyping ? _skipText : _continueText).GetLocalizedString();
            _advanceHint.Show(binding, icons);
            // Each call adds one more listener, so every ShowAdvance needs a HideAdvance with the
            // same delegate.
            _advanceButton.onClick.AddListener(click);
            _advanceButton.gameObject.SetActive(true);
            _advanceButton.Select();
        }

        public void HideAdvance(UnityAction click)
        {
            _advanceButton.onClick.RemoveListener(click);
            HideButton(_advanceButton);
        }

        public void AddChoice(string caption, UnityAction click)
        {
            var button = Object.Instantiate(_choiceTemplate, _choices);
            _activeChoices.Add(button);
            // Includes inactive children when looking for the label.
            button.GetComponentInChildren<TMP_Text>(true).text = caption;
            button.onClick.AddListener(click);
            button.gameObject.SetActive(true);
        }

        public void ShowChoices()
        {
            _backdrop.enabled = true;
            _choices.gameObject.SetActive(true);
            // Throws on an empty list; the presenter checks HasChoices before calling.
            _activeChoices[0].Select();
        }

        public void ClearChoices()
        {
            for (int i = 0; i < _activeChoices.Count; i++)
            {
                HideButton(_activeChoices[i]);
                // Destroy takes effect at end of frame, so each button is hidden first to drop it
                // from the selection now.
                Object.Destroy(_activeChoices[i].gameObject);
            }
            
            _activeChoices.Clear();
            _choices.gameObject.SetActive(false);
        }

        public void Confirm()
        {
            Button button = _advanceButton;
            
            // With choices present, confirms the selected choice, or the first one when the
            // selection is elsewhere; otherwise clicks the advance button, if it is active and
            // interactable.
            if (_activeChoices.Count > 0)
            {
                GameObject selected = EventSystem.current?.currentSelectedGameObject;
                button = _activeChoices.Find(choice => choice.gameObject == selected)
                    ?? _activeChoices[0];
            }
            
            if (button.isActiveAndEnabled && button.IsInteractable())
                button.onClick.Invoke();
        }

        public void MoveChoice(int direction)
        {
            if (_activeChoices.Count == 0 || EventSystem.current == null)
                return;
            
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            int current = _activeChoices.FindIndex(choice => choice.gameObject == selected);
            // Example with three choices: nothing selected picks 0, index 2 moving +1 stays at 2,
            // and index 0 moving -1 stays at 0.
            int next = current < 0 
                ? 0 
                : Mathf.Clamp(current + direction, 0, _activeChoices.Count - 1);
            
            _activeChoices[next].Select();
        }

        private static void HideButton(Button button)
        {
            EventSystem eventSystem = EventSystem.current;
            
            if (eventSystem != null && eventSystem.currentSelectedGameObject == button.gameObject)
                eventSystem.SetSelectedGameObject(null);
            
            button.gameObject.SetActive(false);
        }
    }
}
