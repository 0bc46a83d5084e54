/*
 * Tracks the stove's heat between zero and a maximum. Heat cools each frame unless cooling is
 * turned off or suspended, and it rises when fuel is burned. Critical level, cooling rate and
 * starting heat come from the active DayConfig when one is set, otherwise from serialized fields.
 * Every real change to the heat goes through SetHeat, which updates the firelight and raises
 * HeatChanged.
 */
using _Project.Develop.Runtime.Configs.Gameplay;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Stove
{
    [DisallowMultipleComponent]
    public sealed class StoveController : MonoBehaviour
    {
        [Header("Heat"), SerializeField, Range(0, 100)]
        private float _startingHeat = 50;
        [SerializeField, Min(0)] private float _coolingPerSecond = 1;
        [SerializeField, Range(0, 100)] private float _criticalHeat = 10;
        [SerializeField] private bool _coolingEnabled = true;
        [Header("Firelight"), SerializeField]
        private Light _fireLight;
        [SerializeField] private Renderer _embers;
        [SerializeField, Min(0)] private float _emberIntensity = 0.05f;
        [SerializeField, Min(0)] private float _fullHeatIntensity = 2;

        private DayConfig _dayConfig;
        private float _maximumHeat = 100;
        private bool _coolingSuspended;

        public float Heat { get; private set; }
        public bool IsCritical => Heat <= CriticalHeat;
        internal float CriticalHeat => _dayConfig != null ? _dayConfig.CriticalHeat : _criticalHeat;

        /// <summary>
        /// The maximum is assigned before SetHeat, so the starting heat is clamped to the new
        /// limit.
        /// </summary>
        internal void ApplyDayHeat(DayConfig config, float fallbackHeat, float maximumHeat = 100)
        {
            _dayConfig = config;
            _maximumHeat = maximumHeat;
            SetHeat(config != null ? config.StartingHeat : fallbackHeat);
        }
        public event Action<float> HeatChanged;
        public event Action<float> FuelBurned;
        internal event Action<FuelItem> FuelItemBurned;

        public void AddFuelHeat(float heat)
        {
            if (!float.IsFinite(heat) || heat <= 0)
                return;

            SetHeat(Heat + heat);
            // This is raised even when the heat was already at the maximum and did not change.
            FuelBurned?.Invoke(Heat);
        }

        internal void BurnFuel(FuelItem fuel)
        {
            AddFuelHeat(fuel.HeatValue);
            FuelItemBurned?.Invoke(fuel);
        }

        private void Awake()
        {
            // Awake always clamps to 0..100, whatever the maximum is, and it raises no
            // HeatChanged.
            Heat = Mathf.Clamp(_startingHeat, 0, 100);
            UpdateFireLight();
        }

        private void Update()
        {
            if (!_coolingEnabled || _coolingSuspended || Heat <= 0)
                return;

            // At a cooling rate of 1 per second and 60 frames per second, about 0.0167 heat is
            // lost each frame. Cooling stops once the heat reaches zero.
            SetHeat(Heat - (_dayConfig != null ? _dayConfig.CoolingPerSecond : _coolingPerSecond) * Time.deltaTime);
        }

        public void SetCoolingEnabled(bool enabled) => _coolingEnabled = enabled;
        internal void SuspendCooling(bool suspended) => _coolingSuspended = suspended;

        public void SetHeat(float heat)
        {
            if (!float.IsFinite(heat))
                return;

            float clamped = Mathf.Clamp(heat, 0, _maximumHeat);
            // Unchanged values return early, so listeners receive HeatChanged only on a real
            // change.
            if (clamped == Heat)
                return;

            Heat = clamped;
            UpdateFireLight();
            HeatChanged?.Invoke(Heat);
        }

        private void UpdateFireLight()
        {
            if (_fireLight != null)
            {
                // The light scales against a fixed 100, not the maximum, and Lerp clamps its
                // factor. With the default intensities, heat 50 gives 0.05 + 0.5 × 1.95 = 1.025,
                // and any heat above 100 gives the full 2.
                _fireLight.intensity = Mathf.Lerp(
                    _emberIntensity,
                    _fullHeatIntensity,
                    Heat / 100);
            }

            if (_embers != null)
                _embers.enabled = Heat > 0.01f;
        }
    }
}
