// Stand-in for Unity's player loop (engine): frames, fixed steps, messages, destroys, await continuations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FixedStep = 0.02f;

        private static readonly EngineSynchronizationContext _context = new EngineSynchronizationContext();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();
        private static readonly Dictionary<Type, int> _orders = new Dictionary<Type, int>();
        private static List<Component> _live = new List<Component>();
        private static bool _liveDirty;
        private static readonly List<Object> _pendingDestroys = new List<Object>();
        private static readonly List<(double at, Object obj)> _timedDestroys = new List<(double, Object)>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Awaitable> _awaitables = new List<Awaitable>();
        private static readonly List<Component> _deferred = new List<Component>();
        private static readonly HashSet<Component> _deferredSet = new HashSet<Component>();
        private static int _deferDepth;

        // While above zero, new GameObjects belong to no scene and get no messages (prefab assets, clones under construction).
        internal static int AssetDepth;

        internal static event Action EarlyUpdate;
        internal static event Action<float> PhysicsStep;
        internal static event Action PostUpdate;
        internal static event Action Resetting;

        /// <summary>
        /// Frames advance only when a caller calls Step, by the deltaTime it passes. Unity's player
        /// loop runs by itself.
        /// </summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            Time.Advance(deltaTime);
            SceneManager.ProcessPending();
            Raise(EarlyUpdate);
            while (Time._fixedTime + FixedStep <= Time._time + 1e-7)
            {
                Time._fixedTime += FixedStep;
                Time._inFixedStep = true;
                try
                {
                    RunPhase("FixedUpdate");
                    try
                    {
                        PhysicsStep?.Invoke(FixedStep);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                finally
                {
                    Time._inFixedStep = false;
                }
            }
            RunStarts();
            RunPhase("Update");
            ResumeCoroutines();
            RunContinuations();
            Raise(PostUpdate);
            RunPhase("LateUpdate");
            // This stub sends OnGUI once a frame. Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            RunPhase("OnGUI");
            FlushDestroys();
        }

        public static void Run(float seconds, float frame = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / frame - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step(frame);
            }
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float frame = 1f / 60f)
        {
            for (float elapsed = 0f; !condition(); elapsed += frame)
            {
                if (elapsed >= maxSeconds)
                {
                    return false;
                }
                Step(frame);
            }
            return true;
        }

        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            foreach (GameObject root in SceneManager.AllRoots())
            {
                DestroyNow(root);
            }
            _live.Clear();
            _pendingDestroys.Clear();
            _timedDestroys.Clear();
            _coroutines.Clear();
            _awaitables.Clear();
            _deferred.Clear();
            _deferredSet.Clear();
            _deferDepth = 0;
            AssetDepth = 0;
            _context.Clear();
            SceneManager.ResetScenes();
            Resources.ClearCache();
            Time.ResetTime();
            Cursor.ResetCursor();
            Screen.ResetScreen();
            QualitySettings.ResetQuality();
            Application.ResetApplication();
            Raise(Resetting);
        }

        // Every subscriber runs even when one throws.
        private static void Raise(Action action)
        {
            foreach (Action handler in action?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- messages ----

        // A method by name, private and inherited too: parameterless, or with one parameter when withArgument.
        internal static MethodInfo FindMethod(Type type, string name, bool withArgument = false)
        {
            if (_methods.TryGetValue((type, name, withArgument), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int count = withArgument ? 1 : 0; found == null && count >= 0; count--)
            {
                for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
                }
            }
            return _methods[(type, name, withArgument)] = found;
        }

        // Calls a message by reflection; exceptions are logged, never thrown. Returns false when there is no such method.
        internal static bool Send(Object target, string message, object argument = null, bool withArgument = false)
        {
            MethodInfo method = FindMethod(target.GetType(), message, withArgument);
            if (method == null)
            {
                return false;
            }
            try
            {
                object[] args = method.GetParameters().Length == 1 ? new[] { argument } : null;
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return true;
        }

        private static int OrderOf(Component c)
        {
            Type type = c.GetType();
            if (!_orders.TryGetValue(type, out int order))
            {
                order = _orders[type] = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            }
            return order;
        }

        private static Component[] LiveSnapshot()
        {
            if (_liveDirty)
            {
                _live = _live.OrderBy(OrderOf).ToList();
                _liveDirty = false;
            }
            return _live.ToArray();
        }

        private static void RunPhase(string message)
        {
            foreach (Component c in LiveSnapshot())
            {
                if (c._onEnabled && c._started && !c._destroyed && FindMethod(c.GetType(), message) != null)
                {
                    Send(c, message);
                }
            }
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                Component[] pending = LiveSnapshot().Where(c => c._onEnabled && !c._started).ToArray();
                if (pending.Length == 0)
                {
                    return;
                }
                foreach (Component c in pending)
                {
                    if (c._onEnabled && !c._started && !c._destroyed)
                    {
                        c._started = true;
                        Send(c, "Start");
                    }
                }
            }
        }

        // ---- lifecycle ----

        private static readonly string[] FrameMessages = { "Start", "FixedUpdate", "Update", "LateUpdate", "OnGUI" };

        // Registers a component that just entered a scene for the frame messages it has.
        internal static void Register(Component c)
        {
            if (!c._destroyed && FrameMessages.Any(m => FindMethod(c.GetType(), m) != null) && !_live.Contains(c))
            {
                _live.Add(c);
                _liveDirty = true;
            }
        }

        // Brings Awake/OnEnable/OnDisable in line with the component's active and enabled state.
        internal static void Refresh(Component c)
        {
            GameObject go = c._gameObject;
            if (c._destroyed || c._destroying || go == null || go._scene == null)
            {
                return;
            }
            if (_deferDepth > 0)
            {
                if (_deferredSet.Add(c))
                {
                    _deferred.Add(c);
                }
                return;
            }
            bool active = go.activeInHierarchy;
            if (active && !c._awoken)
            {
                c._awoken = true;
                Send(c, "Awake");
                if (c._destroyed || c._destroying)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool on = active && c.IsEnabledSelf;
            if (on && !c._onEnabled)
            {
                c._onEnabled = true;
                Send(c, "OnEnable");
            }
            else if (!on && c._onEnabled)
            {
                c._onEnabled = false;
                Send(c, "OnDisable");
            }
            if (!go.activeInHierarchy && c is MonoBehaviour behaviour)
            {
                behaviour.StopAllCoroutines();
            }
        }

        internal static void RefreshTree(GameObject root)
        {
            foreach (GameObject go in root._transform.CollectTree())
            {
                foreach (Component c in go._components.ToArray())
                {
                    Refresh(c);
                }
            }
        }

        // Scene builds: Awake/OnEnable of what the build creates run after it returns, in creation order.
        internal static void BeginDefer() => _deferDepth++;

        internal static void EndDefer()
        {
            if (--_deferDepth > 0)
            {
                return;
            }
            Component[] deferred = _deferred.ToArray();
            _deferred.Clear();
            _deferredSet.Clear();
            foreach (Component c in deferred)
            {
                Refresh(c);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null || obj._destroyPending)
            {
                return;
            }
            if (t > 0f)
            {
                _timedDestroys.Add((Time._time + t, obj));
                return;
            }
            obj._destroyPending = true;
            _pendingDestroys.Add(obj);
        }

        private static void FlushDestroys()
        {
            for (int i = _timedDestroys.Count - 1; i >= 0; i--)
            {
                if (_timedDestroys[i].at <= Time._time)
                {
                    ScheduleDestroy(_timedDestroys[i].obj, 0f);
                    _timedDestroys.RemoveAt(i);
                }
            }
            for (int guard = 0; _pendingDestroys.Count > 0 && guard < 100; guard++)
            {
                Object[] batch = _pendingDestroys.ToArray();
                _pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponents(new[] { c });
                    c._gameObject?._components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject)
                    {
                        Send(obj, "OnDisable");
                        Send(obj, "OnDestroy");
                    }
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = root._transform.CollectTree();
            DestroyComponents(tree.SelectMany(go => go._components).ToArray());
            root._transform.Detach();
            foreach (GameObject go in tree)
            {
                go._destroyed = true;
            }
        }

        // OnDisable for all, then OnDestroy for all that woke, then they read as null.
        private static void DestroyComponents(Component[] components)
        {
            foreach (Component c in components)
            {
                c._destroying = true;
            }
            foreach (Component c in components)
            {
                if (c._onEnabled)
                {
                    c._onEnabled = false;
                    Send(c, "OnDisable");
                }
            }
            foreach (Component c in components)
            {
                if (c._awoken)
                {
                    Send(c, "OnDestroy");
                }
            }
            foreach (Component c in components)
            {
                c._destroyed = true;
                _live.Remove(c);
                if (c is MonoBehaviour behaviour)
                {
                    behaviour.StopAllCoroutines();
                    behaviour.CancelDestroyToken();
                }
            }
        }

        // ---- coroutines and awaits ----

        internal static void AddCoroutine(Coroutine co)
        {
            _coroutines.Add(co);
            co.Advance();
        }

        internal static void StopCoroutines(MonoBehaviour owner, Coroutine only)
        {
            foreach (Coroutine co in _coroutines)
            {
                if (co._owner == owner && (only == null || co == only))
                {
                    co._done = true;
                }
            }
        }

        // Yielded values other than nested enumerators wait one frame.
        private static void ResumeCoroutines()
        {
            _coroutines.RemoveAll(co => co._done);
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (!co._done && co._frame < Time.frameCount)
                {
                    co.Advance();
                }
            }
        }

        internal static void AddAwaitable(Awaitable awaitable) => _awaitables.Add(awaitable);

        private static void RunContinuations()
        {
            Awaitable[] due = _awaitables.Where(a => a.IsDue).ToArray();
            _awaitables.RemoveAll(a => a.IsDue);
            foreach (Awaitable awaitable in due)
            {
                try
                {
                    awaitable.Complete();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _context.RunPosted();
        }

        // Runs posted callbacks (await continuations) once a frame, on the loop's thread.
        private sealed class EngineSynchronizationContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_queue)
                {
                    _queue.Enqueue((d, state));
                }
            }

            /// <summary>
            /// The callback runs at once on the calling thread. Unity's context runs a Send from
            /// another thread on the main thread and blocks until it is done.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            internal void Clear()
            {
                lock (_queue)
                {
                    _queue.Clear();
                }
            }

            internal void RunPosted()
            {
                (SendOrPostCallback, object)[] batch;
                lock (_queue)
                {
                    batch = _queue.ToArray();
                    _queue.Clear();
                }
                foreach ((SendOrPostCallback callback, object state) in batch)
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
