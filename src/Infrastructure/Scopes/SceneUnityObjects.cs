using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace _Project.Develop.Runtime.Infrastructure.Scopes
{
    /// <summary>
    /// Unity objects that belong to the scene container; they are destroyed when it is disposed.
    /// </summary>
    public class SceneUnityObjects : IDisposable
    {
        private readonly List<Object> _owned = new List<Object>();

        public T Own<T>(T obj) where T : Object
        {
            _owned.Add(obj);
            return obj;
        }

        public void Dispose()
        {
            foreach (Object obj in _owned)
            {
                if (obj == null)
                    continue;

                // A component is owned together with its object.
                Object.Destroy(obj is UnityEngine.Component component ? component.gameObject : obj);
            }

            _owned.Clear();
        }
    }
}
