/*
 * Loads each config asset in the path table from Resources, one per frame when run as a coroutine.
 * It passes the whole type-to-asset map to the callback in one call, once every asset has loaded.
 * A missing asset throws, which ends the coroutine before the callback runs, so nothing from this
 * loader gets stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _Project.Develop.Runtime.Configs;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using Object = UnityEngine.Object;

namespace _Project.Develop.Runtime.Utilities.ConfigsManagement
{
    /// <summary>
    /// Loads the config assets from Resources, one path per config type.
    /// </summary>
    public class ResourcesConfigsLoader : IConfigsLoader
    {
        private readonly ResourcesAssetsLoader _assetsLoader;

        /// <summary>
        /// Adding a config means adding an entry here. The key type must be the asset's actual
        /// class, because GetConfig casts the stored object to it.
        /// </summary>
        private readonly Dictionary<Type, string> _configsPaths = new Dictionary<Type, string>
        {
            { typeof(GameSettingsConfig), "Configs/GameSettingsConfig" },
            { typeof(HeroConfig), "Configs/Gameplay/Hero/HeroConfig" },
            { typeof(OutlineConfig), "Configs/UI/OutlineConfig" },
            { typeof(InputHintIconsConfig), "Configs/UI/Interaction/InputHintIconsConfig" },
        };

        public ResourcesConfigsLoader(ResourcesAssetsLoader assetsLoader)
        {
            _assetsLoader = assetsLoader;
        }

        public IEnumerator LoadAsync(Action<Dictionary<Type, object>> onConfigsLoaded)
        {
            var configs = new Dictionary<Type, object>();

            foreach (KeyValuePair<Type, string> configPath in _configsPaths)
            {
                // The asset is loaded as a plain Object. An asset of another type at that path
                // only fails later, at the cast in GetConfig.
                Object config = _assetsLoader.Load<Object>(configPath.Value);

                if (config == null)
                    throw new InvalidOperationException($"Config not found at '{configPath.Value}'.");

                configs.Add(configPath.Key, config);
                // Yielding null in a Unity coroutine waits one frame between assets.
                yield return null;
            }

            onConfigsLoaded?.Invoke(configs);
        }
    }
}
