/*
 * An objective completes once all of its conditions are completed. Activate subscribes to each
 * condition and activates it, then checks completion, so conditions that were already done count.
 * Completing sets the flag, deactivates the objective and only then raises Completed. A completed
 * objective ignores Activate.
 */
using System;
using System.Collections.Generic;

namespace _Project.Features.Objectives.Runtime.Core
{
    public class Objective
    {
        public string Id { get; }
        public string Description { get; }
        public bool IsCompleted { get; private set; }
        public IReadOnlyList<IObjectiveCondition> Conditions => _conditions;

        private readonly IReadOnlyList<IObjectiveCondition> _conditions;
        private bool _isActive;

        public event Action<Objective> Completed;
        public event Action<Objective, IObjectiveCondition> ConditionCompleted;

        public Objective(
            string id,
            string description,
            IReadOnlyList<IObjectiveCondition> conditions)
        {
            Id = id;
            Description = description;
            _conditions = conditions;
        }

        public void Activate()
        {
            if (IsCompleted || _isActive)
                return;

            _isActive = true;

            foreach (IObjectiveCondition condition in _conditions)
            {
                condition.Completed += OnConditionCompleted;
                condition.Activate();

                // A condition can complete during its own Activate and finish the objective, which
                // has then already deactivated. Stopping here keeps the remaining conditions from
                // being subscribed.
                if (IsCompleted)
                    return;
            }

            // This check completes an objective with no conditions at once, and also one whose
            // conditions were all finished before activation and will not fire again.
            CheckCompletion();
        }

        public void Deactivate()
        {
            _isActive = false;

            // Every condition is deactivated, including any that an early return left inactive.
            // Removing a handler that was never added has no effect.
            foreach (IObjectiveCondition condition in _conditions)
            {
                condition.Completed -= OnConditionCompleted;
                condition.Deactivate();
            }
        }

        private void OnConditionCompleted(IObjectiveCondition condition)
        {
            ConditionCompleted?.Invoke(this, condition);
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            if (IsCompleted)
                return;

            foreach (IObjectiveCondition condition in _conditions)
            {
                if (!condition.IsCompleted)
                    return;
            }

            Complete();
        }

        private void Complete()
        {
            if (IsCompleted)
                return;

            IsCompleted = true;
            // Deactivation runs before Completed is raised, so handlers see the objective already
            // unsubscribed from its conditions.
            Deactivate();
            Completed?.Invoke(this);
        }
    }
}
