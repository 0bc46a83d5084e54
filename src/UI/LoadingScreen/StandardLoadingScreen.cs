/*
 * A loading screen that lives across scene loads. It is shown and hidden by toggling its
 * GameObject and displays a localized loading string. In Awake the serialized spinner is swapped
 * for a bouncing flame, which Update animates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.LoadingScreen
{
    public class StandardLoadingScreen : MonoBehaviour, ILoadingScreen
    {
        [SerializeField] private TMP_Text _loadingText;
        [SerializeField] private LocalizedString _loadingString;
        [SerializeField] private RectTransform _spinner;

        private RectTransform _flame;
        private Image _flameFill;
        private Vector2 _flameRest;

        public bool IsShow => gameObject.activeSelf;

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        private void Update()
        {
            // No flame is built when no spinner is assigned, so the animation is skipped.
            if (_flame == null)
                return;

            // Unscaled time keeps the flame moving while the time scale is zero. Example: at t ≈
            // 0.327 s, sin(1.57) ≈ 1, so the flame sits 17 units above rest with fill 1; at t = 0
            // it is at rest with fill 0.45.
            float cycle = Mathf.Abs(Mathf.Sin(Time.unscaledTime * 4.8f));
            _flame.anchoredPosition = _flameRest + Vector2.up * (cycle * 17f);
            _flameFill.fillAmount = Mathf.Lerp(0.45f, 1f, cycle);
        }

        private void Awake()
        {
            if (_spinner != null)
            {
                // The flame takes the spinner's anchors and rest position, and the spinner itself
                // is hidden.
                _flameRest = _spinner.anchoredPosition;
                _flameFill = _Project.Develop.Runtime.Gameplay.Days.StoryOverlay.CreateFlame(_spinner.parent, _spinner.anchorMin, _flameRest, 68f, out _flame);
                _spinner.gameObject.SetActive(false);
            }

            // Starts hidden and is kept when scenes change.
            Hide();
            DontDestroyOnLoad(this);
        }

        private void OnEnable()
        {
            // The StringChanged subscription delivers the localized text whenever it resolves.
            // Removing it in OnDisable stops updates while the screen is hidden.
            _loadingString.StringChanged += UpdateLoadingText;
        }

        private void OnDisable()
        {
            _loadingString.StringChanged -= UpdateLoadingText;
        }

        private void UpdateLoadingText(string value)
        {
            _loadingText.text = value;
        }
    }
}
