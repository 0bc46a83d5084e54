/*
 * Tracks an ordinary day's goals: the baby fed, one stove burn reporting heat at or above the
 * required level, and, on days that require it, picking up the axe. CanSleep turns true once every
 * required goal is met. The constructor subscribes to stove and carry-slot events, and Dispose
 * must be called to remove those handlers.
 */
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal sealed class OrdinaryDayScenario : IDayScenario
    {
        private readonly BabyFeedingIntake _baby;
        private readonly StoveController _stove;
        private readonly float _requiredHeat;
        private bool _heated;
        private readonly CarrySlot _carrySlot;
        private readonly bool _requireAxe;

        public bool HasAxe { get; private set; }
        /// <summary>
        /// Falls to 0 once the goal has latched, even if the stove cools afterwards.
        /// </summary>
        public float HeatNeeded => _heated ? 0 : Mathf.Max(0,
            _requiredHeat - _stove.Heat);
        public bool HeatGoalMet => _heated;
        public float RequiredHeat => _requiredHeat;
        public bool RequiresAxe => _requireAxe;
        public bool CanSleep => _baby.IsFed && _heated
            && (!_requireAxe || HasAxe);

        public OrdinaryDayScenario(BabyFeedingIntake baby,
            StoveController stove, float requiredHeat,
            CarrySlot carrySlot, bool requireAxe)
        {
            _baby = baby;
            _stove = stove;
            _requiredHeat = requiredHeat;
            _carrySlot = carrySlot;
            _requireAxe = requireAxe;
            _stove.FuelBurned += OnFuelBurned;
            // The carry slot is watched only on days that require the axe.
            if (_requireAxe && _carrySlot != null)
            {
                _carrySlot.ItemPickedUp += OnItemPickedUp;
            }
        }

        /// <summary>
        /// Latches; it compares the heat carried by the event against the requirement, not the
        /// stove's current heat.
        /// </summary>
        private void OnFuelBurned(float heat)
        {
            _heated |= heat >= _requiredHeat;
        }

        private void OnItemPickedUp(Carryable item)
        {
            // Any picked-up item with a SpringAxeController sets the flag, and nothing clears it.
            HasAxe |= item.TryGetComponent<SpringAxeController>(
                out _);
        }

        public void Dispose()
        {
            _stove.FuelBurned -= OnFuelBurned;
            if (_requireAxe && _carrySlot != null)
            {
                _carrySlot.ItemPickedUp -= OnItemPickedUp;
            }
        }
    }
}
