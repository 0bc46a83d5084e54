/*
 * Gathers configs from each loader in the order given and stores them by type. Yielding each
 * loader's enumerator runs it as a nested coroutine when Unity drives LoadAsync. A type that two
 * loaders supply keeps the later loader's value. Until loading finishes, GetConfig throws for any
 * type not yet stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Utilities.ConfigsManagement
{
    /// <summary>
    /// Gives configs by type once LoadAsync has run its loaders.
    /// </summary>
    public class ConfigsProviderService
    {
        private readonly Dictionary<Type, object> _configs = new Dictionary<Type, object>();
        private readonly IConfigsLoader[] _loaders;

        public ConfigsProviderService(params IConfigsLoader[] loaders)
        {
            _loaders = loaders;
        }

        public IEnumerator LoadAsync()
        {
            foreach (IConfigsLoader loader in _loaders)
                yield return loader.LoadAsync(configs =>
                {
                    foreach (KeyValuePair<Type, object> config in configs)
                        _configs[config.Key] = config.Value;
                });
        }

        public T GetConfig<T>() where T : class
        {
            // The value is stored under typeof(T), so the cast succeeds when the loader put an
            // instance of that type under that key.
            if (_configs.TryGetValue(typeof(T), out object config))
                return (T)config;

            throw new InvalidOperationException($"Config {typeof(T).Name} is not loaded.");
        }
    }
}
