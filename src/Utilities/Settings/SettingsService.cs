/*
 * Holds the current settings, replacing them only with copies that have been validated and
 * normalized, and pushes them to Unity quality, screen, frame rate, audio and localization.
 * Initialize must run first: it loads the config that supplies the defaults and the sensitivity
 * range used in normalization, and the public methods other than the properties throw before that.
 * ReadFrom stores and applies, while UpdateSettings only stores, so ApplySettings must follow it
 * for changes to take effect. MouseSensitivityChanged is raised only by ApplySettings.
 */
using System;
using _Project.Develop.Runtime.Configs;
using _Project.Develop.Runtime.Utilities.Audio;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataProviders;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace _Project.Develop.Runtime.Utilities.Settings
{
    public class SettingsService : IDataReader<SettingsData>, IDataWriter<SettingsData>, ILookSensitivity
    {
        /// <summary>
        /// Smaller stored values are raised to these minimums, so 320×200 becomes 640×480.
        /// </summary>
        private const int MinResolutionWidth = 640;
        private const int MinResolutionHeight = 480;

        private readonly ConfigsProviderService _configsProviderService;
        private readonly AudioService _audioService;

        private GameSettingsConfig _defaultSettingsConfig;
        private SettingsData _data;

        public event Action<float> MouseSensitivityChanged;

        public SettingsService(ConfigsProviderService configsProviderService, AudioService audioService)
        {
            _configsProviderService = configsProviderService;
            _audioService = audioService;
        }

        public float MouseSensitivity => _data.MouseSensitivity;
        public float MinMouseSensitivity => _defaultSettingsConfig.MinMouseSensitivity;
        public float MaxMouseSensitivity => _defaultSettingsConfig.MaxMouseSensitivity;

        public void Initialize()
        {
            _defaultSettingsConfig = _configsProviderService.GetConfig<GameSettingsConfig>();
            // The config must be set on the line above, or EnsureInitialized inside UpdateSettings
            // would throw. The defaults are stored but not applied here.
            UpdateSettings(_defaultSettingsConfig.GetDefaultSettings());
        }

        public void ReadFrom(SettingsData settings)
        {
            UpdateSettings(settings);
            ApplySettings();
        }

        /// <summary>
        /// Copies each field into an object the caller supplies, and does not hand out the held
        /// instance.
        /// </summary>
        public void WriteTo(SettingsData data)
        {
            EnsureInitialized();

            if (data == null)
                throw new ArgumentNullException(nameof(data));

            data.ScreenMode = _data.ScreenMode;
            data.ResolutionWidth = _data.ResolutionWidth;
            data.ResolutionHeight = _data.ResolutionHeight;
            data.IsVSyncEnabled = _data.IsVSyncEnabled;
            data.FrameRateLimit = _data.FrameRateLimit;
            data.QualityIndex = _data.QualityIndex;
            data.MasterVolume = _data.MasterVolume;
            data.MusicVolume = _data.MusicVolume;
            data.SfxVolume = _data.SfxVolume;
            data.MouseSensitivity = _data.MouseSensitivity;
            data.LanguageCode = _data.LanguageCode;
        }

        public SettingsData GetSnapshot()
        {
            EnsureInitialized();
            return _data.Clone();
        }

        public void UpdateSettings(SettingsData settings)
        {
            EnsureInitialized();

            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            // The exception message is only the parameter name.
            if (!SettingsDataValidator.IsValid(settings))
                throw new ArgumentException(nameof(settings));

            // Normalizing a clone leaves the caller's object unchanged and means later edits to it
            // do not affect the held data.
            SettingsData normalized = settings.Clone();
            Normalize(normalized);
            _data = normalized;
        }

        public void ApplySettings()
        {
            EnsureInitialized();
            // Quality goes before the frame-rate step because switching quality level applies that
            // level's own vSync count, which the frame-rate step then overrides.
            ApplyQualitySettings();
            ApplyScreenSettings();
            ApplyFrameRateSettings();
            ApplyAudioSettings();

            // If the language is unavailable, ApplyLanguage throws and the sensitivity event is
            // not raised.
            ApplyLanguage();
            NotifyMouseSensitivityChanged();
        }

        public SettingsData GetDefaultSettings()
        {
            EnsureInitialized();
            // Defaults are normalized here but not validated, unlike input passed through
            // UpdateSettings.
            SettingsData settings = _defaultSettingsConfig.GetDefaultSettings();
            Normalize(settings);
            return settings;
        }

        private void ApplyQualitySettings()
        {
            QualitySettings.SetQualityLevel(_data.QualityIndex);
        }

        private void ApplyScreenSettings()
        {
            Screen.SetResolution(_data.ResolutionWidth, _data.ResolutionHeight, _data.ScreenMode);
        }

        private void ApplyFrameRateSettings()
        {
            // With vSync on, the stored frame-rate limit is ignored and the target is set to the
            // Unlimited value.
            QualitySettings.vSyncCount = _data.IsVSyncEnabled ? 1 : 0;
            Application.targetFrameRate = _data.IsVSyncEnabled
                ? (int)FrameRateLimit.Unlimited
                : (int)_data.FrameRateLimit;
        }

        private void ApplyAudioSettings()
        {
            _audioService.SetMasterVolume(_data.MasterVolume);
            _audioService.SetMusicVolume(_data.MusicVolume);
            _audioService.SetSoundVolume(_data.SfxVolume);
        }

        private void ApplyLanguage()
        {
            var locale = LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(_data.LanguageCode));

            if (locale == null)
                throw new InvalidOperationException($"Language '{_data.LanguageCode}' is unavailable.");
            // The locale is assigned only when it differs, so an unchanged language does not
            // trigger a switch.
            if (LocalizationSettings.SelectedLocale != locale)
                LocalizationSettings.SelectedLocale = locale;
        }

        private void NotifyMouseSensitivityChanged()
        {
            MouseSensitivityChanged?.Invoke(_data.MouseSensitivity);
        }

        private void Normalize(SettingsData settings)
        {
            settings.ResolutionWidth = Mathf.Max(MinResolutionWidth, settings.ResolutionWidth);
            settings.ResolutionHeight = Mathf.Max(MinResolutionHeight, settings.ResolutionHeight);
            // Example: with 6 quality levels, 9 becomes 5 and -1 becomes 0.
            settings.QualityIndex = Mathf.Clamp(settings.QualityIndex, 0, QualitySettings.names.Length - 1);
            settings.MasterVolume = Mathf.Clamp01(settings.MasterVolume);
            settings.MusicVolume = Mathf.Clamp01(settings.MusicVolume);
            settings.SfxVolume = Mathf.Clamp01(settings.SfxVolume);
            settings.MouseSensitivity = Mathf.Clamp(
                settings.MouseSensitivity,
                _defaultSettingsConfig.MinMouseSensitivity,
                _defaultSettingsConfig.MaxMouseSensitivity);
            // An empty code or an unknown one such as "xx" falls back to the selected locale. Only
            // when no locale is selected does this throw, and the stored code is then the locale's
            // own identifier code.
            var locale = string.IsNullOrWhiteSpace(settings.LanguageCode)
                ? LocalizationSettings.SelectedLocale
                : LocalizationSettings.AvailableLocales.GetLocale(new LocaleIdentifier(settings.LanguageCode));

            if (locale is null)
                locale = LocalizationSettings.SelectedLocale;
            if (locale == null)
                throw new InvalidOperationException("No localization language is available.");
            settings.LanguageCode = locale.Identifier.Code;
        }

        private void EnsureInitialized()
        {
            // The config doubles as the flag that shows Initialize has run.
            if (_defaultSettingsConfig == null)
                throw new InvalidOperationException("SettingsService must be initialized before use.");
        }
    }
}
