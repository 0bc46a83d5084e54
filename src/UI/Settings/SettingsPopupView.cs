/*
 * Holds the settings controls and converts between them and SettingsData. Initialize must run once
 * before the other calls. It attaches a localized binding to each dropdown, reads the locale
 * codes, sets the sensitivity range and makes every control raise Changed. SetValues rebuilds each
 * dropdown's options from a list and sets controls without their change events. WriteTo maps the
 * selected indices back through the same lists, so both depend on those lists staying in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Project.Develop.Runtime.UI.CommonViews;
using _Project.Develop.Runtime.UI.Core.Popup;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Settings
{
    /// <summary>
    /// Settings controls in tabs. Dropdown options are localized source keys; a change of any
    /// control raises Changed.
    /// </summary>
    public class SettingsPopupView : PopupViewBase
    {
        /// <summary>
        /// The screen mode dropdown lists these in enum order, and WriteTo turns the dropdown index
        /// back into an enum value through this same array.
        /// </summary>
        private static readonly FullScreenMode[] ScreenModes =
            (FullScreenMode[])Enum.GetValues(typeof(FullScreenMode));
        private static readonly FrameRateLimit[] FrameRateLimits =
            (FrameRateLimit[])Enum.GetValues(typeof(FrameRateLimit));

        [SerializeField] private SettingsTabsView _tabs;
        [SerializeField] private TMP_Dropdown _screenMode;
        [SerializeField] private TMP_Dropdown _resolution;
        [SerializeField] private Toggle _vSync;
        [SerializeField] private TMP_Dropdown _frameRateLimit;
        [SerializeField] private TMP_Dropdown _quality;
        [SerializeField] private Slider _masterVolume;
        [SerializeField] private Slider _musicVolume;
        [SerializeField] private Slider _sfxVolume;
        [SerializeField] private Slider _mouseSensitivity;
        [SerializeField] private TMP_Dropdown _language;
        [SerializeField] private Button _closeButton;

        /// <summary>
        /// The distinct width and height pairs shown in the resolution dropdown. An index into this
        /// list is an index into that dropdown.
        /// </summary>
        private readonly List<Vector2Int> _resolutions = new List<Vector2Int>();
        /// <summary>
        /// Holds one binding per dropdown and is filled by Initialize. A second Initialize call
        /// throws ArgumentException at Add, because the keys are already present.
        /// </summary>
        private readonly Dictionary<TMP_Dropdown, LocalizedDropdownBinding> _bindings =
            new Dictionary<TMP_Dropdown, LocalizedDropdownBinding>();
        private string[] _languages;

        public event Action Changed;
        public event Action CloseClicked;

        public GameObject FirstSelected => _closeButton.gameObject;

        public void Initialize(ITextLocalizer localizer, float minSensitivity, float maxSensitivity)
        {
            foreach (TMP_Dropdown dropdown in new[] { _screenMode, _resolution, _frameRateLimit, _quality, _language })
            {
                LocalizedDropdownBinding binding = dropdown.gameObject.AddComponent<LocalizedDropdownBinding>();
                binding.Initialize(dropdown, localizer);
                _bindings.Add(dropdown, binding);
                dropdown.onValueChanged.AddListener(_ => Changed?.Invoke());
            }

            // The locale codes in AvailableLocales order. The language dropdown index maps into
            // this array.
            _languages = LocalizationSettings.AvailableLocales.Locales.Select(locale => locale.Identifier.Code).ToArray();
            _mouseSensitivity.minValue = minSensitivity;
            _mouseSensitivity.maxValue = maxSensitivity;

            foreach (Slider slider in new[] { _masterVolume, _musicVolume, _sfxVolume, _mouseSensitivity })
                slider.onValueChanged.AddListener(_ => Changed?.Invoke());

            _vSync.onValueChanged.AddListener(_ => Changed?.Invoke());
            _closeButton.onClick.AddListener(() => CloseClicked?.Invoke());
        }

        public void SetValues(SettingsData settings)
        {
            _resolutions.Clear();
            // Distinct merges resolutions that differ only in refresh rate; for example, 1920x1080
            // at 60 Hz and at 144 Hz become a single option.
            _resolutions.AddRange(Screen.resolutions.Select(r => new Vector2Int(r.width, r.height)).Distinct());
            var resolution = new Vector2Int(settings.ResolutionWidth, settings.ResolutionHeight);

            // A stored resolution that the display does not list is appended, so it still has an
            // index. For example, a saved 1280x720 stays selectable and WriteTo writes it back
            // unchanged.
            if (_resolutions.Contains(resolution) == false)
                _resolutions.Add(resolution);

            // IndexOf gives -1 for a value missing from the array, and SetOptions turns that into
            // the first option.
            SetOptions(_screenMode, ScreenModes.Select(mode => mode.ToString()), Array.IndexOf(ScreenModes, settings.ScreenMode));
            SetOptions(_resolution, _resolutions.Select(r => $"{r.x}x{r.y}"), _resolutions.IndexOf(resolution));
            SetOptions(_frameRateLimit, FrameRateLimits.Select(limit => limit.ToString()),
                Array.IndexOf(FrameRateLimits, settings.FrameRateLimit));
            // The stored quality index is used directly as the dropdown index, so it matches the
            // order of QualitySettings.names.
            SetOptions(_quality, QualitySettings.names, settings.QualityIndex);
            // A stored code that matches no locale shows the first locale. The next change then
            // writes that first locale's code.
            SetOptions(_language, _languages, Array.IndexOf(_languages, settings.LanguageCode));
            _vSync.SetIsOnWithoutNotify(settings.IsVSyncEnabled);
            _masterVolume.SetValueWithoutNotify(settings.MasterVolume);
            _musicVolume.SetValueWithoutNotify(settings.MusicVolume);
            _sfxVolume.SetValueWithoutNotify(settings.SfxVolume);
            _mouseSensitivity.SetValueWithoutNotify(settings.MouseSensitivity);
            _tabs.RefreshNavigation();
        }

        public void WriteTo(SettingsData settings)
        {
            // Each dropdown's value must index the list that the last SetValues built for it. An
            // empty list, such as having no locales, makes the lookup throw.
            settings.ScreenMode = ScreenModes[_screenMode.value];
            settings.ResolutionWidth = _resolutions[_resolution.value].x;
            settings.ResolutionHeight = _resolutions[_resolution.value].y;
            settings.IsVSyncEnabled = _vSync.isOn;
            settings.FrameRateLimit = FrameRateLimits[_frameRateLimit.value];
            settings.QualityIndex = _quality.value;
            settings.MasterVolume = _masterVolume.value;
            settings.MusicVolume = _musicVolume.value;
            settings.SfxVolume = _sfxVolume.value;
            settings.MouseSensitivity = _mouseSensitivity.value;
            settings.LanguageCode = _languages[_language.value];
        }

        private void SetOptions(TMP_Dropdown dropdown, IEnumerable<string> sources, int selected)
        {
            // Options are materialized once, and -1 is clamped to 0: with options A, B, C and a
            // selected index of -1, A is shown.
            _bindings[dropdown].SetOptions(sources.ToList(), Mathf.Max(0, selected));
        }
    }
}
