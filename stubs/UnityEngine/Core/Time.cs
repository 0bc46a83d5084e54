// Stand-in for UnityEngine.Time (engine): frame clock advanced by EngineLoop.Step, never the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;
        internal static double _unscaledTime;
        internal static double _fixedTime;
        internal static bool _inFixedStep;
        private static float _deltaTime;
        private static float _unscaledDeltaTime;
        private static float _timeScale = 1f;

        // Inside FixedUpdate and physics, deltaTime and time give the fixed step's values, as in Unity.
        public static float time => (float)(_inFixedStep ? _fixedTime : _time);
        public static float deltaTime => _inFixedStep ? EngineLoop.FixedStep : _deltaTime;
        public static float unscaledTime => (float)_unscaledTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        public static float fixedDeltaTime => EngineLoop.FixedStep;
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = value < 0f ? 0f : value;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            _unscaledDeltaTime = dt;
            _unscaledTime += dt;
            // No cap is applied, whereas Unity limits deltaTime to Time.maximumDeltaTime.
            _deltaTime = dt * _timeScale;
            _time += _deltaTime;
        }

        internal static void ResetTime()
        {
            _time = _unscaledTime = _fixedTime = 0;
            _deltaTime = _unscaledDeltaTime = 0f;
            _timeScale = 1f;
            _inFixedStep = false;
            frameCount = 0;
        }
    }
}
