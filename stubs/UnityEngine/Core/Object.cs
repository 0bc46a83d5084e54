// Stand-in for UnityEngine.Object (engine): identity, "destroyed equals null", Instantiate, Destroy, find.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        private static int _nextInstanceId;
        private readonly int _instanceId = Interlocked.Increment(ref _nextInstanceId);
        private string _name = "";
        internal bool _destroyed;
        internal bool _destroyPending;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => _instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if (x is null)
            {
                return y is null || y._destroyed;
            }
            if (y is null)
            {
                return x._destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => exists != null;

        public static T Instantiate<T>(T original) where T : Object => ObjectCloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            ObjectCloner.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            ObjectCloner.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            ObjectCloner.Clone(original, null, true, position, rotation);

        // Deferred to the end of the frame (or t seconds of scaled time later).
        public static void Destroy(Object obj, float t = 0f) => EngineLoop.ScheduleDestroy(obj, t);

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) => SceneManager.MoveToDontDestroyOnLoad(target);

        // First component (or GameObject) of type T on an active object of a loaded scene.
        public static T FindAnyObjectByType<T>() where T : Object => FindAll<T>().FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll<T>().ToArray();

        private static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject root in SceneManager.AllRoots())
            {
                foreach (GameObject go in root._transform.CollectTree())
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    if (go is T found)
                    {
                        yield return found;
                    }
                    foreach (Component c in go._components.ToArray())
                    {
                        if (c is T t && !c._destroyed)
                        {
                            yield return t;
                        }
                    }
                }
            }
        }
    }

    public enum FindObjectsSortMode
    {
        None = 0,
    }
}
