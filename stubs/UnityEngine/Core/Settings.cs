// Stand-in for UnityEngine.Application, Screen, Cursor and QualitySettings (engine): player state with defaults.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// A fixed folder under the system temp path; Unity's persistentDataPath is
        /// platform-specific and read-only, while this one has a setter.
        /// </summary>
        private static readonly string DefaultDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
        private static string _persistentDataPath = DefaultDataPath;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        // Tests may point it elsewhere; Reset restores the default folder. The folder is created on read.
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set => _persistentDataPath = value;
        }

        public static event Action quitting;

        public static bool IsPlaying(Object obj) => true;

        // Raises quitting; the player ends its loop on it.
        public static void Quit() => quitting?.Invoke();

        internal static void ResetApplication()
        {
            targetFrameRate = -1;
            _persistentDataPath = DefaultDataPath;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// Always 1920 x 1080, whatever SetResolution sets.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        internal static void ResetScreen() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

    /// <summary>
    /// Only None and Locked; Unity's CursorLockMode also has Confined.
    /// </summary>
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;

        internal static void ResetCursor()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    public static class QualitySettings
    {
        private static int _level = 2;

        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => _level;

        /// <summary>
        /// applyExpensiveChanges is ignored here.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) =>
            _level = Math.Clamp(index, 0, names.Length - 1);

        internal static void ResetQuality()
        {
            _level = 2;
            vSyncCount = 1;
        }
    }
}
