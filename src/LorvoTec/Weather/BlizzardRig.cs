/*
 * Sets the emission rates of three snow particle systems from a smoothed intensity and keeps the
 * rig placed on a follow target. In each LateUpdate the rig moves to the target, falling back to
 * the main camera when none is set, and it can copy only the target's yaw. The current intensity
 * then eases toward the configured intensity while outside, or toward zero while inside, and every
 * system's rate is scaled by it. SetOutside, SetIntensity, SetFollowTarget and Configure only
 * store values, and the next LateUpdate uses them.
 */
using UnityEngine;

namespace LorvoTec.Weather
{
    [DisallowMultipleComponent]
    public sealed class BlizzardRig : MonoBehaviour
    {
        [Header("Follow target (optional; auto-uses Camera.main)")]
        [SerializeField] private Transform _followTarget;
        [SerializeField] private Vector3 _followOffset = new(0f, 0f, 0f);
        [SerializeField] private bool _followYawOnly;

        [Header("Indoor / outdoor")]
        [Tooltip("Turn off outside the yard or while inside the house. Can also call SetOutside from your day/zone system.")]
        [SerializeField] private bool _isOutside = true;
        [SerializeField, Range(0f, 1f)] private float _intensity = 0.8f;
        [SerializeField, Min(0f)] private float _blendSpeed = 1.5f;

        [Header("Rates at intensity = 1")]
        [SerializeField, Min(0f)] private float _nearRate = 180f;
        [SerializeField, Min(0f)] private float _farRate = 320f;
        [SerializeField, Min(0f)] private float _mistRate = 20f;

        [Header("Particle systems: assigned automatically by the editor builder")]
        [SerializeField] private ParticleSystem _nearSnow;
        [SerializeField] private ParticleSystem _farSnow;
        [SerializeField] private ParticleSystem _snowMist;

        private float _currentIntensity;

        public float Intensity => _intensity;
        public bool IsOutside => _isOutside;

        private void Awake()
        {
            // Starts at the target level rather than zero, so a rig that begins outside shows full
            // snow on its first frame with no fade-in.
            _currentIntensity = _isOutside ? _intensity : 0f;
            ApplyRates(_currentIntensity);
        }

        private void LateUpdate()
        {
            // Camera.main is looked up only while no target is held. A destroyed target compares
            // equal to null, so the main camera is picked up again.
            if (_followTarget == null && Camera.main != null)
            {
                _followTarget = Camera.main.transform;
            }

            if (_followTarget != null)
            {
                transform.position = _followTarget.position + _followOffset;

                // Only yaw is copied, so the rig ignores the camera's pitch and roll. When the
                // flag is off, the rig keeps its own rotation.
                if (_followYawOnly)
                {
                    transform.rotation = Quaternion.Euler(0f, _followTarget.eulerAngles.y, 0f);
                }
            }

            float target = _isOutside ? _intensity : 0f;
            // Example: with a blend speed of 1.5 and a deltaTime of 0.02, the step is 0.03 per
            // frame, so fading from 0.8 to 0 takes about 0.53 s.
            _currentIntensity = Mathf.MoveTowards(_currentIntensity, target, _blendSpeed * Time.deltaTime);
            ApplyRates(_currentIntensity);
        }

        public void SetOutside(bool isOutside)
        {
            _isOutside = isOutside;
        }

        public void SetIntensity(float intensity)
        {
            // Keeps runtime values in the same 0–1 range as the inspector slider, so 1.4 becomes
            // 1.
            _intensity = Mathf.Clamp01(intensity);
        }

        public void SetFollowTarget(Transform target)
        {
            _followTarget = target;
        }

        public void Configure(
            ParticleSystem nearSnow,
            ParticleSystem farSnow,
            ParticleSystem snowMist)
        {
            // The new systems get their rates at the next LateUpdate, because this method does not
            // call ApplyRates.
            _nearSnow = nearSnow;
            _farSnow = farSnow;
            _snowMist = snowMist;
        }

        /// <summary>
        /// Example: an intensity of 0.8 gives 144, 256 and 16 particles per second with the default
        /// rates.
        /// </summary>
        private void ApplyRates(float value)
        {
            SetRate(_nearSnow, _nearRate * value);
            SetRate(_farSnow, _farRate * value);
            SetRate(_snowMist, _mistRate * value);
        }

        private static void SetRate(ParticleSystem system, float rate)
        {
            // Unassigned systems are skipped, so a rig with only some systems wired still runs.
            if (system == null)
            {
                return;
            }

            var emission = system.emission;
            // The emission module is a struct that fronts the native system, so assigning through
            // the local copy changes the particle system.
            emission.rateOverTime = rate;
        }
    }
}
