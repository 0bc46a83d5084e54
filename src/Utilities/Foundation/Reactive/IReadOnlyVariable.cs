/*
 * Exposes a current value and a subscription whose handler receives two values of T.
 */
using System;

namespace _Project.Develop.Runtime.Utilities.Foundation.Reactive
{
    public interface IReadOnlyVariable<T>
    {
        T Value { get; }

        IDisposable Subscribe(Action<T, T> action); 
    }
}
