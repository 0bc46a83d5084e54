/*
 * Turns 0..1 volumes into decibels and writes them to three exposed parameters of a mixer loaded
 * once from Resources. When no mixer is found, the constructor warns once and every setter then
 * does nothing. A parameter that the mixer does not expose logs a warning on each call.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace _Project.Develop.Runtime.Utilities.Audio
{
    /// <summary>
    /// Sets the main mixer's exposed volume parameters from 0..1 values, in decibels.
    /// </summary>
    public class AudioService
    {
        private const string MixerPath = "Audio/MainMixer";
        private const string MasterVolumeParameter = "MasterVolume";
        private const string MusicVolumeParameter = "MusicVolume";
        private const string SoundVolumeParameter = "SoundVolume";
        private const float MinDecibels = -80f;

        private readonly AudioMixer _mixer;

        public AudioService()
        {
            _mixer = Resources.Load<AudioMixer>(MixerPath);

            if (_mixer == null)
                Debug.LogWarning($"AudioService: no mixer at Resources/{MixerPath}.");
        }

        public void SetMasterVolume(float volume) => SetVolume(MasterVolumeParameter, volume);

        public void SetMusicVolume(float volume) => SetVolume(MusicVolumeParameter, volume);

        public void SetSoundVolume(float volume) => SetVolume(SoundVolumeParameter, volume);

        /// <summary>
        /// 1 gives 0 dB, 0.5 about -6 dB, and 0 or less the floor of -80 dB.
        /// </summary>
        private static float ToDecibels(float volume)
        {
            volume = Mathf.Clamp01(volume);
            // The zero branch avoids Log10(0), which is negative infinity. For example, 0.1 gives
            // 20 × -1 = -20 dB, 0.0001 gives -80 dB, and smaller values stop at -80 dB through
            // Math.Max.
            return volume <= 0f ? MinDecibels : Math.Max(MinDecibels, 20f * (float)Math.Log10(volume));
        }

        private void SetVolume(string parameter, float volume)
        {
            // SetFloat returns false when the mixer has no exposed parameter with that name.
            if (_mixer != null && !_mixer.SetFloat(parameter, ToDecibels(volume)))
                Debug.LogWarning($"AudioService: the mixer does not expose '{parameter}'.");
        }
    }
}
