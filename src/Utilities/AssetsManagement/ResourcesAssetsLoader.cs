/*
 * Loads an asset of type T from a Resources path. A missing asset gives null.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.AssetsManagement
{
    public class ResourcesAssetsLoader
    {
        public T Load<T>(string resourcePath) where T : Object => Resources.Load<T>(resourcePath);
    }
}
