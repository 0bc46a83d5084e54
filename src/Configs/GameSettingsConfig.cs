/*
 * Holds designer-set defaults for screen, graphics, audio, controls and language in a
 * ScriptableObject asset. It builds a fresh SettingsData from those defaults whenever one is
 * requested.
 */
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs
{
    [CreateAssetMenu(fileName = "GameSettingsConfig", menuName = "Configs/NewGameSettingsConfig")]
    public class GameSettingsConfig : ScriptableObject
    {
        [field: Header("Screen")]
        [field: SerializeField] public FullScreenMode DefaultScreenMode { get; private set; }
        [field: SerializeField] public bool DefaultVSync { get; private set; }
        [field: SerializeField] public FrameRateLimit DefaultFrameRateLimit { get; private set; }

        [field: Header("Graphics")]
        [field: SerializeField] public int DefaultQualityIndex { get; private set; }
        [field: Header("Audio")]
        [field: SerializeField]
        public float DefaultMasterVolume { get; private set; }
        [field: SerializeField] public float DefaultMusicVolume { get; private set; }
        [field: SerializeField] public float DefaultSfxVolume { get; private set; }

        [field: Header("Controls")]
        [field: SerializeField]
        public float DefaultMouseSensitivity { get; private set; }
        [field: SerializeField] public float MinMouseSensitivity { get; private set; }
        [field: SerializeField] public float MaxMouseSensitivity { get; private set; }

        /// <summary>
        /// The "ru" initializer only seeds newly created assets. A saved asset's serialized value
        /// replaces it.
        /// </summary>
        [field: SerializeField] public string DefaultLanguageCode { get; private set; } = "ru";

        /// <summary>
        /// Resolution is not stored in the asset. It is read from Screen.currentResolution at call
        /// time, so the result depends on the display in use when this runs. Every call returns a
        /// new object, so callers can change it without touching the asset.
        /// </summary>
        public SettingsData GetDefaultSettings()
        {
            return new SettingsData
            {
                ScreenMode = DefaultScreenMode,
                ResolutionWidth = Screen.currentResolution.width,
                ResolutionHeight = Screen.currentResolution.height,
                IsVSyncEnabled = DefaultVSync,
                FrameRateLimit = DefaultFrameRateLimit,
                QualityIndex = DefaultQualityIndex,
                MasterVolume = DefaultMasterVolume,
                MusicVolume = DefaultMusicVolume,
                SfxVolume = DefaultSfxVolume,
                MouseSensitivity = DefaultMouseSensitivity,
                LanguageCode = DefaultLanguageCode
            };
        }
    }
}
