/*
 * Emits a local swirl whose particle velocity follows the controller's current wind and whose rate
 * follows its wind strength, gated by the rig's outdoor flag.
 */
using UnityEngine;

namespace LorvoTec.Weather
{
    /// <summary>A secondary local snow swirl driven by the global wind.</summary>
    [DisallowMultipleComponent, RequireComponent(typeof(ParticleSystem))]
    public sealed class BlizzardLocalVortex : MonoBehaviour
    {
        [SerializeField] private BlizzardAtmosphereController _atmosphere;
        [SerializeField] private BlizzardRig _rig;
        [SerializeField, Min(0f)] private float _emissionRate = 18f;
        [SerializeField] private bool _onlyOutside = true;
        private ParticleSystem _particles;

        private void Awake()
        {
            _particles = GetComponent<ParticleSystem>();
            if (_atmosphere == null) _atmosphere = FindAnyObjectByType<BlizzardAtmosphereController>();
            if (_rig == null) _rig = FindAnyObjectByType<BlizzardRig>();
            // Noise is disabled so the copied wind is the only motion.
            if (_atmosphere != null) { var noise = _particles.noise; noise.enabled = false; }
        }

        private void Update()
        {
            if (_particles == null) return;
            bool active = !_onlyOutside || (_rig != null && _rig.IsOutside);
            // Without a controller the full rate applies and the authored velocity is kept.
            float wind = _atmosphere != null ? _atmosphere.CurrentWindStrength : 1f;
            if (_atmosphere != null) BlizzardAtmosphereController.ApplyWind(_particles, _atmosphere.CurrentWind * 0.75f);
            var emission = _particles.emission;
            // CurrentWindStrength already includes exposure, so 18 per second at strength 0.5
            // emits 9, and emission reaches zero indoors even when _onlyOutside is off.
            emission.rateOverTime = active ? _emissionRate * wind : 0f;
        }
    }
}
