/*
 * Keeps one lazily created instance per registered type and falls back to a parent container for
 * types it lacks. Registrations are kept in order so Initialize can create the non-lazy ones in
 * that order, and each instance this container creates is recorded so Initialize can initialize it
 * and Dispose can dispose it in reverse. A set of types under construction catches cyclic
 * dependencies. Instances resolved through the parent stay the parent's: this container neither
 * initializes nor disposes them.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Infrastructure.DI
{
    /// <summary>
    /// Holds one instance per registered type. A type it does not hold is resolved from the parent
    /// container, so scene containers reach the project services.
    /// </summary>
    public class DIContainer : IDisposable
    {
        private readonly DIContainer _parent;
        /// <summary>
        /// The key is the type argument used at registration, so a service registered as an
        /// interface is found only by resolving that interface.
        /// </summary>
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly List<Registration> _order = new List<Registration>();
        private readonly List<object> _created = new List<object>();
        private readonly HashSet<Type> _resolving = new HashSet<Type>();
        private bool _initialized;
        private bool _disposed;

        public DIContainer(DIContainer parent = null)
        {
            _parent = parent;
        }

        public IRegistrationOptions RegisterAsSingle<T>(Func<DIContainer, T> creator)
        {
            // Only this container is checked, so a child may register a type the parent also has
            // and then shadows it.
            if (_registrations.ContainsKey(typeof(T)))
                throw new InvalidOperationException($"{typeof(T).Name} is already registered.");

            var registration = new Registration(container => creator(container));
            _registrations.Add(typeof(T), registration);
            _order.Add(registration);
            return registration;
        }

        public T Resolve<T>()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(DIContainer));

            if (_registrations.TryGetValue(typeof(T), out Registration registration))
            {
                if (registration.Instance == null)
                {
                    // A type that is requested again while it is being created depends on itself.
                    if (!_resolving.Add(typeof(T)))
                        throw new InvalidOperationException($"Cyclic dependency on {typeof(T).Name}.");

                    try
                    {
                        Create(registration);
                    }
                    finally
                    {
                        // The type is removed even when its creator throws, so a later Resolve
                        // retries instead of reporting a cycle.
                        _resolving.Remove(typeof(T));
                    }
                }

                return (T)registration.Instance;
            }

            if (_parent != null)
                return _parent.Resolve<T>();

            throw new InvalidOperationException($"{typeof(T).Name} is not registered.");
        }

        /// <summary>
        /// Creates the non-lazy registrations and initializes everything created so far; what is
        /// created later is initialized at once.
        /// </summary>
        public void Initialize()
        {
            // A snapshot is iterated so a creator that registers more types during the loop
            // doesn't break the enumeration.
            foreach (Registration registration in _order.ToArray())
                if (registration.IsNonLazy && registration.Instance == null)
                    Create(registration);

            // The flag is set before the initialize pass, so anything created from inside an
            // Initialize call is initialized at once in Create.
            _initialized = true;

            // Instances created during this pass are not in the snapshot and were already
            // initialized in Create, so none is initialized twice.
            foreach (object instance in _created.ToArray())
                (instance as IInitializable)?.Initialize();
        }

        /// <summary>
        /// Disposes what this container created, the last created first.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            // A dependency resolved inside a creator finishes first and is recorded before its
            // dependent, so walking backwards disposes dependents before what they use.
            for (int i = _created.Count - 1; i >= 0; i--)
                (_created[i] as IDisposable)?.Dispose();

            _created.Clear();
        }

        private void Create(Registration registration)
        {
            // Instance is set only after the creator returns, so nested resolves made by the
            // creator are added to the created list ahead of this one.
            registration.Instance = registration.Creator(this);
            _created.Add(registration.Instance);

            if (_initialized)
                (registration.Instance as IInitializable)?.Initialize();
        }

        private class Registration : IRegistrationOptions
        {
            public readonly Func<DIContainer, object> Creator;
            public object Instance;
            public bool IsNonLazy;

            public Registration(Func<DIContainer, object> creator)
            {
                Creator = creator;
            }

            public void NonLazy()
            {
                IsNonLazy = true;
            }
        }
    }
}
