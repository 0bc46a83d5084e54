/*
 * An internal day scenario that reports whether sleep is allowed and can be disposed.
 */
using System;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    internal interface IDayScenario : IDisposable
    {
        bool CanSleep { get; }
    }
}
