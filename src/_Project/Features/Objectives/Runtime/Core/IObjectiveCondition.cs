/*
 * Declares an objective condition with a description and completion status, whose Completed event
 * passes the condition itself, bracketed by Activate and Deactivate.
 */
using System;

namespace _Project.Features.Objectives.Runtime.Core
{
    public interface IObjectiveCondition
    {
        string Description { get; }
        bool IsCompleted { get; }

        event Action<IObjectiveCondition> Completed;

        void Activate();
        void Deactivate();
    }
}
