/*
 * Tuning asset read by BlizzardAtmosphereController for intensity, wind, gust timing, exposure
 * blend, fog visibility, whiteout and particle limits, and passed whole to the snow shells.
 */
using UnityEngine;

namespace LorvoTec.Weather
{
    /// <summary>
    /// Readable tuning values for the blizzard prototype.
    /// </summary>
    [CreateAssetMenu(menuName = "Configs/Gameplay/Blizzard")]
    public sealed class BlizzardConfig : ScriptableObject
    {
        public Texture2D MistMask;

        [Tooltip("Optional custom mask for the falling snowflakes.")]
        public Texture2D SnowflakeMask;
        [Range(0f, 1f)] public float Intensity = 0.85f;
        [Min(0f)] public float WindSpeed = 8f;
        public Vector3 WindDirection = new Vector3(1f, 0f, 0.15f);
        /// <summary>
        /// Seconds for exposure to travel fully between indoor and outdoor.
        /// </summary>
        [Min(0.01f)] public float BlendSeconds = 0.8f;

        [Header("Gusts")]
        public bool EnableWindGusts = true;
        /// <summary>
        /// Seconds between gusts, x the minimum and y the maximum, each floored at 0.1.
        /// </summary>
        public Vector2 GustInterval = new Vector2(5f, 12f);
        [Min(0.1f)] public float GustDuration = 3.2f;
        /// <summary>
        /// Raises both weather intensity and wind speed during a gust.
        /// </summary>
        [Range(0f, 1f)] public float GustStrength = 0.65f;

        [Header("Snow shells")]
        [Min(0.5f)] public float InnerRadius = 5f;
        [Min(0.5f)] public float OuterRadius = 15f;
        [Range(0f, 1f)] public float InnerOpacity = 0.24f;
        [Range(0f, 1f)] public float OuterOpacity = 0.42f;
        [Min(0f)] public float InnerScroll = 0.85f;
        [Min(0f)] public float OuterScroll = 0.28f;
        [Range(0f, 1f)] public float GustVeil = 0.32f;

        [Header("Fog")]
        public Color FogColor = new Color(0.75f, 0.81f, 0.87f);
        /// <summary>
        /// Fog density targets 1.5 divided by these distances; gusts move the target from calm
        /// toward gust visibility.
        /// </summary>
        [Min(1f)] public float CalmVisibility = 28f;
        [Min(1f)] public float GustVisibility = 7f;
        [Tooltip("Hide the world beyond Whiteout Radius while outdoors.")]
        public bool EnableWhiteout = true;
        /// <summary>
        /// Whiteout fog density targets 2.1 divided by this radius.
        /// </summary>
        [Min(1f)] public float WhiteoutRadius = 5f;

        [Header("Particles")]
        [Min(1f)] public int NearParticleLimit = 100;
        [Min(1f)] public int WindParticleLimit = 60;
    }
}
