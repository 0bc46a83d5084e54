// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer (engine): module settings, no simulation.
namespace UnityEngine
{
    /// <summary>
    /// Only World is declared; 0, which is Unity's Local and the value of any space field left
    /// unset here, has no name.
    /// </summary>
    public enum ParticleSystemSimulationSpace
    {
        World = 1
    }

    /// <summary>
    /// Only Stretch is declared; 0, which is Unity's Billboard and the default renderMode here, has
    /// no name.
    /// </summary>
    public enum ParticleSystemRenderMode
    {
        Stretch = 1
    }

    // Module structs hold the system, so writes through a copy reach it (as in Unity).
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [SerializeField] private ParticleSystemSimulationSpace _simulationSpace;
        [SerializeField] private int _maxParticles = 1000;
        [SerializeField] private MinMaxCurve _startSpeed = 5f;
        [SerializeField] private MinMaxCurve _startSize = 1f;
        [SerializeField] private MinMaxCurve _gravityModifier = 0f;
        [SerializeField] private MinMaxCurve _rateOverTime = 10f;
        [SerializeField] private bool _noiseEnabled;
        [SerializeField] private bool _velocityEnabled;
        [SerializeField] private ParticleSystemSimulationSpace _velocitySpace;
        [SerializeField] private MinMaxCurve _velocityX;
        [SerializeField] private MinMaxCurve _velocityY;
        [SerializeField] private MinMaxCurve _velocityZ;

        public MainModule main => new(this);

        public EmissionModule emission => new(this);

        public NoiseModule noise => new(this);

        public VelocityOverLifetimeModule velocityOverLifetime => new(this);

        /// <summary>
        /// Keeps a single constant and no mode, lower constant or curves, unlike Unity's
        /// MinMaxCurve.
        /// </summary>
        [System.Serializable]
        public struct MinMaxCurve
        {
            public float constantMax;

            public MinMaxCurve(float constant) => constantMax = constant;

            // Only the upper constant is ever read back.
            public MinMaxCurve(float min, float max) => constantMax = max;

            public float constant => constantMax;

            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }

        public readonly struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public ParticleSystemSimulationSpace simulationSpace
            {
                get => _system._simulationSpace;
                set => _system._simulationSpace = value;
            }

            public int maxParticles
            {
                get => _system._maxParticles;
                set => _system._maxParticles = value;
            }

            public MinMaxCurve startSpeed
            {
                get => _system._startSpeed;
                set => _system._startSpeed = value;
            }

            public MinMaxCurve startSize
            {
                get => _system._startSize;
                set => _system._startSize = value;
            }

            public MinMaxCurve gravityModifier
            {
                get => _system._gravityModifier;
                set => _system._gravityModifier = value;
            }
        }

        public readonly struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system) => _system = system;

            public MinMaxCurve rateOverTime
            {
                get => _system._rateOverTime;
                set => _system._rateOverTime = value;
            }
        }

        public readonly struct NoiseModule
        {
            private readonly ParticleSystem _system;

            internal NoiseModule(ParticleSystem system) => _system = system;

            public bool enabled
            {
                get => _system._noiseEnabled;
                set => _system._noiseEnabled = value;
            }
        }

        public readonly struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem _system;

            internal VelocityOverLifetimeModule(ParticleSystem system) => _system = system;

            public bool enabled
            {
                get => _system._velocityEnabled;
                set => _system._velocityEnabled = value;
            }

            public ParticleSystemSimulationSpace space
            {
                get => _system._velocitySpace;
                set => _system._velocitySpace = value;
            }

            public MinMaxCurve x
            {
                get => _system._velocityX;
                set => _system._velocityX = value;
            }

            public MinMaxCurve y
            {
                get => _system._velocityY;
                set => _system._velocityY = value;
            }

            public MinMaxCurve z
            {
                get => _system._velocityZ;
                set => _system._velocityZ = value;
            }
        }
    }

    // Prefab fields: "renderMode", "velocityScale", "lengthScale" (material fields come from Renderer).
    public sealed class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public ParticleSystemRenderMode renderMode { get; set; }

        [field: SerializeField] public float velocityScale { get; set; }

        [field: SerializeField] public float lengthScale { get; set; } = 2f;
    }
}
