/*
 * Base class for conditions that subclasses finish by calling Complete. It sets IsCompleted and
 * raises Completed only once, and later calls do nothing. Nothing here resets IsCompleted, and
 * subclasses define Activate and Deactivate.
 */
using System;

namespace _Project.Features.Objectives.Runtime.Core
{
    public abstract class ObjectiveCondition : IObjectiveCondition
    {
        public string Description { get; }
        public bool IsCompleted { get; private set; }

        public event Action<IObjectiveCondition> Completed;

        protected ObjectiveCondition(string description)
        {
            Description = description;
        }

        public abstract void Activate();
        public abstract void Deactivate();

        protected void Complete()
        {
            // The guard keeps a repeated Complete from notifying an objective twice.
            if (IsCompleted)
                return;

            IsCompleted = true;
            Completed?.Invoke(this);
        }
    }
}
