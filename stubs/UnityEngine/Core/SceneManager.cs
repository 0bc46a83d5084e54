// Stand-in for UnityEngine.SceneManagement (engine): scenes built from definitions the player registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal SceneData(string sceneName) => name = sceneName;
    }

    public struct Scene
    {
        internal readonly SceneData _data;

        internal Scene(SceneData data) => _data = data;

        public string name => _data?.name;
        public GameObject[] GetRootGameObjects() => _data?.roots.Where(go => go != null).ToArray() ?? Array.Empty<GameObject>();
    }

    public enum LoadSceneMode
    {
        /// <summary>
        /// Only Single exists here; Unity's LoadSceneMode also has Additive.
        /// </summary>
        Single = 0,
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

        // The load happens at the start of the next frame; it first destroys the other scenes' objects (Single mode).
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!_definitions.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been defined (SceneManager.Define).");
                return null;
            }
            var operation = new AsyncOperation();
            _pending.Add((operation, () => Load(sceneName, build)));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Unity refuses to unload the last loaded scene, but this stub unloads it, and the
            // active scene becomes null until the next object creation makes an "Untitled" one.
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

        private static void Load(string sceneName, Action build)
        {
            _loaded.ToList().ForEach(Unload);
            var scene = new SceneData(sceneName);
            _loaded.Add(scene);
            _active = scene;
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
                operation.isDone = true;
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
    /// <summary>
    /// Only isDone is given; Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}
