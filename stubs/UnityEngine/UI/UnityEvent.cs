// Stand-in for UnityEngine.Events (engine): UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Runtime listeners are neither serialized nor copied by Instantiate, as in Unity.
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _calls;

        private protected void Add(Delegate call) => (_calls ??= new List<Delegate>()).Add(call);

        private protected void Remove(Delegate call) => _calls?.RemoveAll(c => c.Equals(call));

        // A snapshot: listeners added or removed during Invoke take effect on the next one.
        private protected Delegate[] Calls() => _calls == null ? Array.Empty<Delegate>() : _calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate call in Calls())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
