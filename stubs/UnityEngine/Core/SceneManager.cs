// Stand-in for UnityEngine.SceneManagement (engine): scenes built from definitions the player registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        private static int _nextHandle;
        internal readonly string name;
        internal readonly int handle = ++_nextHandle;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool isLoaded = true;

        internal SceneData(string sceneName) => name = sceneName;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData _data;

        internal Scene(SceneData data) => _data = data;

        public string name => _data?.name;
        public bool isLoaded => _data != null && _data.isLoaded;
        public bool IsValid() => _data != null;
        public GameObject[] GetRootGameObjects() => _data?.roots.Where(go => go != null).ToArray() ?? Array.Empty<GameObject>();

        public bool Equals(Scene other) => _data == other._data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => _data?.handle ?? 0;
        public static bool operator ==(Scene a, Scene b) => a._data == b._data;
        public static bool operator !=(Scene a, Scene b) => a._data != b._data;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _definitions = new Dictionary<string, Action>();
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly List<(AsyncOperation operation, Action run)> _pending = new List<(AsyncOperation, Action)>();
        private static SceneData _active;
        private static SceneData _dontDestroyOnLoad = new SceneData("DontDestroyOnLoad");
        private static SceneData _building;

        // Registers a scene: build creates its objects. Awake/OnEnable of what it creates run after it returns.
        public static void Define(string sceneName, Action build) => _definitions[sceneName] = build;

        public static bool IsDefined(string sceneName) => _definitions.ContainsKey(sceneName);

        public static Scene GetActiveScene() => new Scene(ActiveScene());

        // The load happens at the start of the next frame; Single mode first destroys the other scenes' objects.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!_definitions.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been defined (SceneManager.Define).");
                return null;
            }
            var operation = new AsyncOperation();
            _pending.Add((operation, () => Load(sceneName, build, mode)));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = _loaded.Find(s => s.name == sceneName);
            if (scene == null)
            {
                Debug.LogError($"Scene to unload is invalid: '{sceneName}'.");
                return null;
            }
            var operation = new AsyncOperation();
            _pending.Add((operation, () => Unload(scene)));
            return operation;
        }

        private static void Load(string sceneName, Action build, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                _loaded.ToList().ForEach(Unload);
            }
            var scene = new SceneData(sceneName);
            _loaded.Add(scene);
            if (mode == LoadSceneMode.Single || _active == null)
            {
                _active = scene;
            }
            SceneData previous = _building;
            _building = scene;
            EngineLoop.BeginDefer();
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _building = previous;
                EngineLoop.EndDefer();
            }
        }

        private static void Unload(SceneData scene)
        {
            foreach (GameObject root in scene.roots.ToArray())
            {
                EngineLoop.DestroyNow(root);
            }
            scene.isLoaded = false;
            _loaded.Remove(scene);
            if (_active == scene)
            {
                _active = _loaded.FirstOrDefault();
            }
        }

        internal static void ProcessPending()
        {
            var batch = _pending.ToArray();
            _pending.Clear();
            foreach ((AsyncOperation operation, Action run) in batch)
            {
                run();
                operation.Complete();
            }
        }

        private static SceneData ActiveScene()
        {
            if (_active == null)
            {
                _active = new SceneData("Untitled");
                _loaded.Add(_active);
            }
            return _active;
        }

        // New objects go to the scene being built, else the active one.
        internal static SceneData TargetScene() => _building ?? ActiveScene();

        internal static void AddNewObject(GameObject go)
        {
            if (EngineLoop.AssetDepth == 0)
            {
                go._scene = TargetScene();
                go._scene.roots.Add(go);
            }
        }

        internal static IEnumerable<GameObject> AllRoots() =>
            _loaded.Append(_dontDestroyOnLoad).SelectMany(s => s.roots).ToArray();

        internal static void MoveToDontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go._scene == null)
            {
                return;
            }
            if (go._transform._parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.", go);
                return;
            }
            go._scene.roots.Remove(go);
            go._transform.SetSceneOfTree(_dontDestroyOnLoad);
            _dontDestroyOnLoad.roots.Add(go);
        }

        internal static void ResetScenes()
        {
            _loaded.Clear();
            _pending.Clear();
            _active = null;
            _building = null;
            _dontDestroyOnLoad = new SceneData("DontDestroyOnLoad");
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0f;

        // Raised when done; a handler added afterwards runs at once, as in Unity.
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    _completed += value;
                }
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            isDone = true;
            Action<AsyncOperation> handlers = _completed;
            _completed = null;
            try
            {
                handlers?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
