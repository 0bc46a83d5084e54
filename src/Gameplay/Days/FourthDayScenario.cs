/*
 * Day scenario that, once the baby is fed, lowers stove heat toward its critical level over a set
 * time as Update is called, and allows giving warmth only at critical.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal sealed class FourthDayScenario : IDayScenario, IDisposable
    {
        private readonly BabyFeedingIntake _baby;
        private readonly StoveController _stove;

        private float _startHeat;
        private float _elapsed;
        private readonly float _coolingSeconds;
        private bool _coolingStarted;

        public FourthDayScenario(BabyFeedingIntake baby, StoveController stove, float coolingSeconds)
        {
            _baby = baby;
            _stove = stove;
            _coolingSeconds = coolingSeconds;
        }

        public bool CanSleep => false;

        public bool CanGiveWarmth => _baby.IsFed && _stove.IsCritical;

        public void Update(float deltaTime)
        {
            if (!_baby.IsFed || _stove.IsCritical)
                return;

            // Start heat is captured on the first cooling update, so the lerp begins from it.
            if (!_coolingStarted)
            {
                _coolingStarted = true;
                _startHeat = _stove.Heat;
            }

            _elapsed += deltaTime;

            // A non-positive duration jumps to critical. Lerp clamps progress, so with start 100,
            // critical 20 and 5 of 10 seconds, the target is 60.
            float progress = _coolingSeconds > 0f ? _elapsed / _coolingSeconds : 1f;
            float target = Mathf.Lerp(_startHeat, _stove.CriticalHeat, progress);
            // Min keeps heat from ever being raised by this curve.
            _stove.SetHeat(Mathf.Min(_stove.Heat, target));
        }

        public void Dispose()
        {
        }
    }
}
