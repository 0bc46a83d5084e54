// Stand-in for UnityEngine.Resources (engine): assets read from <RootFolder>/<path>.json or registered loaders, cached per path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Func<string, string, Object>> _loaders = new Dictionary<string, Func<string, string, Object>>();

        /// <summary>
        /// Assets are read from loose files under this folder at run time, whereas Unity packs
        /// Resources folders into the build.
        /// </summary>
        internal static string RootFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        // Loader for non-JSON assets: gets the file text and the resource path.
        internal static void RegisterLoader(string extension, Func<string, string, Object> load) => _loaders[extension] = load;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // A prefab asked for as a component type gives that component of its root.
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = LoadAsset(path);
            if (asset == null || systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) ? go.GetComponent(systemTypeInstance) : null;
        }

        // Every asset of type T in the folder and its subfolders.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(RootFolder, path);
            if (!Directory.Exists(folder))
            {
                return Array.Empty<T>();
            }
            return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".json") || _loaders.ContainsKey(Path.GetExtension(f)))
                .Select(f => Path.ChangeExtension(Path.GetRelativePath(RootFolder, f), null).Replace('\\', '/'))
                .Distinct()
                .OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => Load(p, typeof(T)) as T)
                .Where(a => a != null)
                .ToArray();
        }

        internal static void ClearCache() => _cache.Clear();

        private static Object LoadAsset(string path)
        {
            if (_cache.TryGetValue(path, out Object cached))
            {
                return cached;
            }
            Object asset = null;
            try
            {
                string file = Path.Combine(RootFolder, path + ".json");
                if (File.Exists(file))
                {
                    asset = AssetReader.Read(File.ReadAllText(file), path);
                }
                else
                {
                    foreach (KeyValuePair<string, Func<string, string, Object>> loader in _loaders)
                    {
                        file = Path.Combine(RootFolder, path + loader.Key);
                        if (File.Exists(file))
                        {
                            asset = loader.Value(File.ReadAllText(file), path);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Resources: can't read '{path}': {e.Message}");
                return null;
            }
            if (asset != null)
            {
                if (string.IsNullOrEmpty(asset.name))
                {
                    asset.name = Path.GetFileName(path);
                }
                _cache[path] = asset;
            }
            return asset;
        }
    }
}
