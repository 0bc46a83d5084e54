// Stand-in for UnityEngine.Light, RenderSettings and the lighting enums (engine): plain values.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    // Prefab fields: "intensity", "color", "range".
    public class Light : Behaviour
    {
        [field: SerializeField] public float intensity { get; set; } = 1f;

        [field: SerializeField] public Color color { get; set; } = Color.white;

        [field: SerializeField] public float range { get; set; } = 10f;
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
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4
    }
}
