/*
 * Day scenario that never allows sleep and allows entering the stove only after the baby is fed
 * and the door is open far enough.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal sealed class FifthDayScenario : IDayScenario, IDisposable
    {
        private readonly BabyFeedingIntake _baby;
        private readonly DragDoor _door;
        private readonly float _openFraction;

        public FifthDayScenario(BabyFeedingIntake baby, DragDoor door, float openFraction)
        {
            _baby = baby;
            _door = door;
            _openFraction = openFraction;
        }

        public bool CanSleep => false;

        /// <summary>
        /// A null door counts as closed; with a threshold of 0.8, an open fraction of 0.75 is still
        /// closed.
        /// </summary>
        public bool DoorOpen => _door != null && _door.OpenFraction >= _openFraction;

        public bool CanEnterStove => _baby.IsFed && DoorOpen;

        public void Dispose()
        {
        }
    }
}
