/*
 * Holds the saved display, audio, input and language settings as plain get/set properties that a
 * serializer can write and read back; Clone makes a shallow MemberwiseClone copy, so assigning a
 * property on the copy leaves the original unchanged.
 */
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.DataManagement
{
    /// <summary>
    /// The saved player settings. SettingsService validates and normalizes them.
    /// </summary>
    public class SettingsData : ISaveData
    {
        public FullScreenMode ScreenMode { get; set; }
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public bool IsVSyncEnabled { get; set; }
        public FrameRateLimit FrameRateLimit { get; set; }
        public int QualityIndex { get; set; }
        public float MasterVolume { get; set; }
        public float MusicVolume { get; set; }
        public float SfxVolume { get; set; }
        public float MouseSensitivity { get; set; }
        public string LanguageCode { get; set; }

        public SettingsData Clone() => (SettingsData)MemberwiseClone();
    }
}
