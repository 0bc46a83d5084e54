/*
 * Tracks the third day, which never allows sleep. Staying with the baby becomes possible once it
 * is fed, a breakable source has been chopped, two of its fragment boards have burned and the
 * stove is critical. The constructor records sources that are still unbroken along with their
 * usable fragment fuel. The stove's burn event counts only those boards, and StayWithBaby latches
 * so CanStayWithBaby turns false afterwards.
 */
using System;
using System.Collections.Generic;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal sealed class ThirdDayScenario : IDayScenario
    {
        private const int RequiredBoards = 2;

        private readonly BabyFeedingIntake _baby;
        private readonly StoveController _stove;
        /// <summary>
        /// Holds only sources that were unbroken and had fragments at construction;
        /// HasChoppedSource asks whether any of them has since broken.
        /// </summary>
        private readonly List<AxeHitTarget> _sources = new();
        /// <summary>
        /// Fragments from every non-null source are collected here, even from sources already
        /// broken.
        /// </summary>
        private readonly HashSet<FuelItem> _boards = new();
        private int _burnedBoards;

        public bool CanSleep => false;
        public bool HasChoppedSource => _sources.Exists(source =>
            source != null && source.IsBroken);
        /// <summary>
        /// Clamped at zero, so burning a third board keeps it at 0.
        /// </summary>
        public int BoardsRemaining => Math.Max(0,
            RequiredBoards - _burnedBoards);
        public bool StayedWithBaby { get; private set; }
        public bool CanStayWithBaby => _baby.IsFed && HasChoppedSource
            && BoardsRemaining == 0 && _stove.IsCritical && !StayedWithBaby;

        public ThirdDayScenario(BabyFeedingIntake baby, StoveController stove,
            AxeHitTarget[] sources)
        {
            _baby = baby;
            _stove = stove;
            foreach (AxeHitTarget source in sources)
            {
                if (source == null)
                {
                    continue;
                }

                FuelItem[] fragments = source.GetFragmentFuel();
                if (!source.IsBroken && fragments.Length > 0)
                {
                    _sources.Add(source);
                }

                foreach (FuelItem fuel in fragments)
                {
                    // Only enabled fuel with finite, positive heat counts as a board.
                    if (fuel != null && fuel.enabled
                        && float.IsFinite(fuel.HeatValue)
                        && fuel.HeatValue > 0)
                    {
                        _boards.Add(fuel);
                    }
                }
            }

            _stove.FuelItemBurned += OnFuelBurned;
        }

        public void StayWithBaby()
        {
            StayedWithBaby = true;
        }

        private void OnFuelBurned(FuelItem fuel)
        {
            // Remove both filters out other fuel and ensures each board is counted once.
            if (_boards.Remove(fuel))
            {
                _burnedBoards++;
            }
        }

        public void Dispose()
        {
            _stove.FuelItemBurned -= OnFuelBurned;
        }
    }
}
