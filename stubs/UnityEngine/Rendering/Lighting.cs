// Stand-in for UnityEngine.Light, RenderSettings and the lighting enums (engine): plain values.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        ExponentialSquared = 3
    }

    // Prefab field: "intensity".
    public class Light : Behaviour
    {
        [field: SerializeField] public float intensity { get; set; } = 1f;
    }

    // The scene's fog; back to Unity's defaults on EngineLoop.Reset.
    public static class RenderSettings
    {
        public static bool fog { get; set; }

        public static FogMode fogMode { get; set; }

        public static Color fogColor { get; set; }

        public static float fogDensity { get; set; }

        [ModuleInitializer]
        internal static void Register()
        {
            Reset();
            EngineLoop.Resetting += Reset;
        }

        private static void Reset()
        {
            fog = false;
            fogMode = FogMode.ExponentialSquared;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0
    }

    public enum LightProbeUsage
    {
        Off = 0
    }
}
