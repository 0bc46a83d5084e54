/*
 * Drives a blizzard around the player camera every LateUpdate. An exposure value eases toward 1
 * while the rig reports the player outside, the blizzard is running, outdoor weather is allowed
 * and no shelter box covers the camera; it eases toward 0 otherwise. Exposure is combined with
 * weather intensity and a gust curve into one target strength. That strength is pushed to the rig,
 * particle velocities, ground drift emission, wind audio, particle opacity, the snow shells and
 * scene fog. Scene fog is captured in OnEnable and written back whenever the camera is in a fog
 * exclusion box, the weather fades out or the component is disabled. Without a config, gusts come
 * from Perlin noise and fog and shells are left alone.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace LorvoTec.Weather
{
    /// <summary>
    /// Coordinates snow, ground drift, gusts, wind audio and weather readability.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(150)]
    public sealed class BlizzardAtmosphereController : MonoBehaviour
    {
        [Header("Previous Blizzard Generator")]
        [SerializeField] private BlizzardRig _rig;
        /// <summary>
        /// When null, Awake skips particle setup and OnEnable captures no fog and builds no shells.
        /// LateUpdate then uses the local gust and smoothing fields and never touches fog.
        /// </summary>
        [SerializeField] private BlizzardConfig _config;
        /// <summary>
        /// Only each box's x/z footprint is tested; the vertical test is a band above the box's top
        /// face, see IsSheltered.
        /// </summary>
        [SerializeField, Tooltip("Floor footprints that shelter the player from snow.")]
        private BoxCollider[] _shelters = System.Array.Empty<BoxCollider>();
        /// <summary>
        /// Highest point, in world units above a shelter's top face, at which the camera still
        /// counts as sheltered.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _shelterHeight = 3.1f;
        /// <summary>
        /// Awake copies this single box into _fogExclusionVolumes only when that array is empty.
        /// </summary>
        [SerializeField] [HideInInspector, FormerlySerializedAs("_fogExclusionVolume")]
        private BoxCollider _legacyFogExclusionVolume;
        /// <summary>
        /// Entries past the sixteenth active, non-empty box are ignored by UpdateFogExclusion.
        /// </summary>
        [SerializeField, Tooltip("Up to 16 active boxes exclude snow, mist and whiteout. Weather fog is disabled when the camera is inside any box.")]
        private BoxCollider[] _fogExclusionVolumes = System.Array.Empty<BoxCollider>();
        [SerializeField] private LayerMask _groundMask = ~0;
        [SerializeField, Min(0.05f)] private float _groundOffset = 0.15f;
        /// <summary>
        /// Measured from one unit above the camera, so the ground is found at most this distance
        /// minus one below it.
        /// </summary>
        [SerializeField, Min(0f)] private float _groundRayDistance = 8f;

        [Header("Wind")]
        [SerializeField] private Vector3 _windDirection = new Vector3(1f, 0f, 0.15f);
        [SerializeField, Min(0f)] private float _windSpeed = 10f;
        /// <summary>
        /// _gustStrength, _gustFrequency and _smoothing are read only when _config is null;
        /// _smoothing is then the exposure change per second.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _gustStrength = 0.65f;
        [SerializeField, Min(0.01f)] private float _gustFrequency = 0.12f;
        [SerializeField, Min(0f)] private float _smoothing = 2.5f;

        [Header("Weather profile")]
        [SerializeField] private ParticleSystem _nearSnow;
        [SerializeField] private ParticleSystem _farSnow;
        [SerializeField] private ParticleSystem _snowMist;
        [SerializeField] private ParticleSystem _groundDrift;
        [SerializeField] private Transform _groundEmitter;
        [SerializeField] private Transform _playerCamera;
        /// <summary>
        /// Inspector edits are only clamped by OnValidate; the intensity preset is applied only
        /// through SetDay.
        /// </summary>
        [SerializeField, Range(1, 5)] private int _day = 2;
        /// <summary>
        /// Replaced by the config intensity in Awake when a config is assigned.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _weatherIntensity = 0.85f;
        [SerializeField, Min(0f)] private float _groundParticlesPerSecond = 35f;
        [SerializeField] private AudioSource _windAudio;
        [SerializeField, Range(0f, 1f)] private float _maximumWindVolume = 0.75f;
        [SerializeField] private BlizzardScreenFrost _screenFrost;

        private bool _running = true;
        private bool _outsideAllowed = true;
        private float _currentWindStrength;
        private float _exposure;
        /// <summary>
        /// _gustEnd of 0 marks a scheduled gust whose start time has not been reached yet.
        /// </summary>
        private float _nextGust;
        private float _gustEnd;
        private BlizzardShells _shells;
        /// <summary>
        /// Scene fog captured in OnEnable; RestoreFog writes these back.
        /// </summary>
        private bool _fogEnabled;
        private FogMode _fogMode;
        private Color _fogColor;
        private float _fogDensity;
        private ParticleSystemRenderer[] _particleRenderers;
        private MaterialPropertyBlock _particleProperties;
        /// <summary>
        /// Created only when the config has no snowflake mask; owned here and destroyed in
        /// OnDestroy.
        /// </summary>
        private Texture2D _generatedFlakeMask;

        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        private static readonly int TintColor = Shader.PropertyToID("_Color");
        private static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        private static readonly int FogVolumeCount = Shader.PropertyToID("_BlizzardFogVolumeCount");
        private static readonly int WorldToFogVolumes = Shader.PropertyToID("_BlizzardWorldToFogVolumes");
        private const int MaxFogExclusionVolumes = 16;
        /// <summary>
        /// Reused every frame; slots past _fogExclusionCount keep old matrices, but the shader and
        /// IsInsideWeatherVolume read only up to the count.
        /// </summary>
        private readonly Matrix4x4[] _worldToFogVolumes = new Matrix4x4[MaxFogExclusionVolumes];
        private int _fogExclusionCount;

        /// <summary>Current wind strength after gusts and outdoor exposure.</summary>
        public float CurrentWindStrength => _currentWindStrength;

        /// <summary>World-space wind vector applied to snow and ground systems.</summary>
        internal Vector3 CurrentWind { get; private set; }

        /// <summary>Current day of the weather profile.</summary>
        public int Day => _day;

        internal BlizzardScreenFrost ScreenFrost => _screenFrost;

        private void Awake()
        {
            if (_rig == null) _rig = GetComponent<BlizzardRig>();
            // Upgrades the single legacy volume into the array so older setups still exclude
            // weather.
            if (_fogExclusionVolumes.Length == 0 && _legacyFogExclusionVolume != null)
                _fogExclusionVolumes = new[] { _legacyFogExclusionVolume };

            if (_config != null)
            {
                SetIntensity(_config.Intensity);
                SetWindDirection(_config.WindDirection);
                SetWindSpeed(_config.WindSpeed);
                // The config limits apply to near and far snow with small start sizes; mist and
                // drift get fixed caps and keep their authored sizes.
                LimitParticles(_nearSnow, _config.NearParticleLimit, 0.05f, 0.12f);
                LimitParticles(_farSnow, _config.WindParticleLimit, 0.055f, 0.13f);
                LimitParticles(_snowMist, 12);
                LimitParticles(_groundDrift, 48);
            }
            // The order matters: indices 0 and 1 (near and far snow) receive the flake texture in
            // SetParticleOpacity, and index 1 is the far snow stretched below.
            _particleRenderers = new[] { GetRenderer(_nearSnow), GetRenderer(_farSnow), GetRenderer(_snowMist), GetRenderer(_groundDrift) };
            _particleProperties = new MaterialPropertyBlock();
            if (_config != null)
            {
                if (_config.SnowflakeMask == null) _generatedFlakeMask = CreateFlakeMask();
                if (_particleRenderers[1] != null)
                {
                    // Far snow is drawn as streaks whose length follows particle velocity.
                    _particleRenderers[1].renderMode = ParticleSystemRenderMode.Stretch;
                    _particleRenderers[1].velocityScale = 0.055f;
                    _particleRenderers[1].lengthScale = 1.6f;
                }
            }
            // Particles start fully transparent so weather fades in through exposure.
            SetParticleOpacity(0f);
        }

        private void OnEnable()
        {
            // ScheduleGust reads the config, so nothing here can run without it.
            if (_config == null) return;
            // Captured on every enable; because OnDisable restores it, this is the scene's own
            // fog, not blizzard fog.
            _fogEnabled = RenderSettings.fog;
            _fogMode = RenderSettings.fogMode;
            _fogColor = RenderSettings.fogColor;
            _fogDensity = RenderSettings.fogDensity;
            ScheduleGust();
            var layeredShader = Resources.Load<Shader>("Weather/BlizzardShell");
            // Shells exist only if the shell shader loads; the whiteout shader is passed even when
            // that load returns null.
            if (layeredShader != null) _shells = new BlizzardShells(transform, layeredShader, Resources.Load<Shader>("Weather/BlizzardWhiteout"), _config);
        }

        private void LateUpdate()
        {
            if (_rig == null) return;
            if (_playerCamera == null && Camera.main != null) _playerCamera = Camera.main.transform;
            if (_playerCamera == null) return;
            // Runs before the rest so the uploaded boxes and the camera test reflect this frame's
            // box transforms.
            bool suppressedByWeatherVolume = UpdateFogExclusion(_playerCamera.position);

            bool degraded = _running && _outsideAllowed && _rig.IsOutside && !IsSheltered(_playerCamera.position);
            // A config turns BlendSeconds into a rate: 0.8 s gives 1.25 per second, so exposure
            // goes from 0 to 1 in 0.8 s.
            float changeSpeed = _config != null ? 1f / Mathf.Max(0.01f, _config.BlendSeconds) : _smoothing;
            _exposure = Mathf.MoveTowards(_exposure, degraded ? 1f : 0f, changeSpeed * Time.deltaTime);
            float gust = _config != null ? UpdateGust() : Mathf.PerlinNoise(Time.time * _gustFrequency, 13.73f);
            float strength = _config != null ? _config.GustStrength : _gustStrength;
            // Gusts raise intensity multiplicatively: 0.85 intensity, gust 1 and strength 0.65
            // give 0.85 × 1.65 ≈ 1.40, clamped to 1.
            float intensity = Mathf.Clamp01(_weatherIntensity * (1f + gust * strength));
            float target = intensity * _exposure;
            _currentWindStrength = target;
            _rig.SetIntensity(target);

            // Only the horizontal part of the direction is used; a near-vertical direction falls
            // back to world right.
            Vector3 horizontal = Vector3.ProjectOnPlane(_windDirection, Vector3.up);
            if (horizontal.sqrMagnitude < 0.001f) horizontal = Vector3.right;
            horizontal = horizontal.normalized;
            // Wind magnitude depends on gust and intensity but not on exposure. With speed 8, gust
            // 0 and intensity 0.85 the factor is 0.55 × 0.9475 ≈ 0.52.
            Vector3 wind = (horizontal * _windSpeed + Vector3.down * 0.9f) * (Mathf.Lerp(0.55f, 1f + strength, gust) * Mathf.Lerp(0.65f, 1f, intensity));
            CurrentWind = wind;
            // Far snow moves faster than near snow, and ground drift receives only the horizontal
            // wind.
            ApplyWind(_nearSnow, wind * 0.65f);
            ApplyWind(_farSnow, wind * 1.45f);
            ApplyWind(_snowMist, wind * 0.65f);
            ApplyWind(_groundDrift, Vector3.ProjectOnPlane(wind, Vector3.up) * 1.15f);
            if (_groundDrift != null)
            {
                var emission = _groundDrift.emission;
                emission.rateOverTime = _groundParticlesPerSecond * target;
            }
            UpdateGroundEmitter();
            if (_windAudio != null) _windAudio.volume = _maximumWindVolume * target;
            SetParticleOpacity(_exposure);
            if (_config != null)
            {
                // Whiteout follows exposure alone, so it reaches full strength outdoors even when
                // gusts are calm.
                float whiteout = _config.EnableWhiteout && _weatherIntensity > 0f ? _exposure : 0f;
                _shells?.Update(_config, _playerCamera.position, CurrentWind, target, gust, whiteout, Time.deltaTime);
            }
            if (_config != null)
            {
                // Inside an exclusion box the scene fog is shown unchanged, whatever the exposure.
                if (suppressedByWeatherVolume) RestoreFog();
                else ApplyFog(target, gust, _config.EnableWhiteout && _weatherIntensity > 0f ? _exposure : 0f);
            }
        }

        /// <summary>
        /// Builds, for each usable box, a matrix from world space to a unit cube centred on the
        /// box. It first applies the box transform's worldToLocal and then divides out the
        /// collider's local center and size. A box of size (4,2,4) and center (0,1,0) maps local
        /// point (1,1.5,0) to (0.25,0.25,0), which is inside. The count is uploaded every frame;
        /// the matrix array only when at least one box is active. Returns whether the camera is
        /// inside any box.
        /// </summary>
        private bool UpdateFogExclusion(Vector3 cameraPosition)
        {
            int count = 0;
            foreach (var volume in _fogExclusionVolumes)
            {
                if (count == MaxFogExclusionVolumes) break;
                if (volume == null || !volume.enabled || !volume.gameObject.activeInHierarchy) continue;
                var size = volume.size;
                if (size.x <= 0f || size.y <= 0f || size.z <= 0f) continue;
                var matrix = Matrix4x4.TRS(volume.center, Quaternion.identity, size).inverse *
                             volume.transform.worldToLocalMatrix;
                _worldToFogVolumes[count++] = matrix;
            }
            if (count > 0) Shader.SetGlobalMatrixArray(WorldToFogVolumes, _worldToFogVolumes);
            Shader.SetGlobalInteger(FogVolumeCount, count);
            _fogExclusionCount = count;
            return IsInsideWeatherVolume(cameraPosition);
        }

        /// <summary>
        /// Uses the matrices from the last UpdateFogExclusion. A point is inside when every
        /// coordinate lies within ±0.5, boundary included; before the first upload the count is 0
        /// and this returns false.
        /// </summary>
        internal bool IsInsideWeatherVolume(Vector3 position)
        {
            for (int i = 0; i < _fogExclusionCount; i++)
            {
                var local = _worldToFogVolumes[i].MultiplyPoint3x4(position);
                if (Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The x/z test is done in the box's local space against half its size, so box rotation and
        /// scale are respected horizontally. Height is world y above the top face's centre and is
        /// accepted from 0.4 below up to _shelterHeight above. Top at y 0.2 and camera at 1.7 gives
        /// 1.5, which shelters with the default 3.1. Only activeInHierarchy is checked, not whether
        /// the collider is enabled.
        /// </summary>
        private bool IsSheltered(Vector3 position)
        {
            foreach (var shelter in _shelters)
            {
                if (shelter == null || !shelter.gameObject.activeInHierarchy) continue;
                var t = shelter.transform;
                var local = t.InverseTransformPoint(position) - shelter.center;
                var half = shelter.size * 0.5f;
                float height = position.y - t.TransformPoint(shelter.center + Vector3.up * half.y).y;
                if (Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.z) <= half.z && height >= -0.4f && height <= _shelterHeight) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 until _nextGust. On the first frame at or after it, the gust end is fixed and
        /// the gust runs from 0 to 1 and back to 0 over GustDuration as a smoothed triangle. With a
        /// duration of 3.2 s and 0.8 s elapsed, t is 0.25, the triangle is 0.5 and SmoothStep gives
        /// 0.5. When the gust ends, the next one is scheduled.
        /// </summary>
        private float UpdateGust()
        {
            if (!_config.EnableWindGusts) return 0f;
            if (Time.time >= _nextGust)
            {
                if (_gustEnd <= 0f) _gustEnd = Time.time + Mathf.Max(0.1f, _config.GustDuration);
                if (Time.time >= _gustEnd) { ScheduleGust(); return 0f; }
                float t = 1f - (_gustEnd - Time.time) / Mathf.Max(0.1f, _config.GustDuration);
                return Mathf.SmoothStep(0f, 1f, 1f - Mathf.Abs(2f * t - 1f));
            }
            return 0f;
        }

        /// <summary>
        /// The wait is drawn between max(0.1, x) and the larger of that and y. If y is below x, the
        /// wait is exactly the minimum.
        /// </summary>
        private void ScheduleGust()
        {
            _gustEnd = 0f;
            float minimum = Mathf.Max(0.1f, _config.GustInterval.x);
            _nextGust = Time.time + Random.Range(minimum, Mathf.Max(minimum, _config.GustInterval.y));
        }

        /// <summary>
        /// The fog target is density 1.5 / visibility, giving about 0.054 at the calm 28 and 0.21
        /// at the gust 7. Density blends from the scene density (0 if scene fog was off) by
        /// strength, then toward 2.1 / WhiteoutRadius (0.42 at radius 5) by whiteout. Below
        /// strength 0.001 the scene fog is restored instead.
        /// </summary>
        private void ApplyFog(float strength, float gust, float whiteout)
        {
            if (strength <= 0.001f) { RestoreFog(); return; }
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogColor = Color.Lerp(_fogColor, _config.FogColor, _exposure);
            float visibility = Mathf.Lerp(_config.CalmVisibility, _config.GustVisibility, gust);
            float veilDensity = Mathf.Lerp(_fogEnabled ? _fogDensity : 0f, 1.5f / Mathf.Max(1f, visibility), strength);
            RenderSettings.fogDensity = Mathf.Lerp(veilDensity, 2.1f / Mathf.Max(1f, _config.WhiteoutRadius), whiteout);
        }

        private void RestoreFog()
        {
            RenderSettings.fog = _fogEnabled;
            RenderSettings.fogColor = _fogColor;
            RenderSettings.fogMode = _fogMode;
            RenderSettings.fogDensity = _fogDensity;
        }

        /// <summary>
        /// Returns every output to neutral: no shader boxes, zero rig intensity, silent audio,
        /// transparent particles, no drift and scene fog. Exposure resets so weather fades in again
        /// after re-enabling; shells are rebuilt in OnEnable.
        /// </summary>
        private void OnDisable()
        {
            Shader.SetGlobalInteger(FogVolumeCount, 0);
            _fogExclusionCount = 0;
            if (_rig != null) _rig.SetIntensity(0f);
            _currentWindStrength = 0f;
            if (_windAudio != null) _windAudio.volume = 0f;
            SetParticleOpacity(0f);
            if (_groundDrift != null) { var emission = _groundDrift.emission; emission.rateOverTime = 0f; }
            if (_config != null) RestoreFog();
            _shells?.Dispose();
            _shells = null;
            _exposure = 0f;
        }

        private void OnDestroy()
        {
            if (_generatedFlakeMask != null) Destroy(_generatedFlakeMask);
        }

        private static ParticleSystemRenderer GetRenderer(ParticleSystem system) =>
            system != null ? system.GetComponent<ParticleSystemRenderer>() : null;

        /// <summary>
        /// World simulation with zero start speed, zero gravity and noise off leaves velocity over
        /// lifetime, set by ApplyWind, as the only motion. Start size changes only when max is
        /// positive, and the limit is at least 1.
        /// </summary>
        private static void LimitParticles(ParticleSystem system, int limit, float min = 0f, float max = 0f)
        {
            if (system == null) return;
            var main = system.main;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = Mathf.Max(1, limit);
            main.startSpeed = 0f;
            main.gravityModifier = 0f;
            var noise = system.noise;
            noise.enabled = false;
            if (max > 0f) main.startSize = new ParticleSystem.MinMaxCurve(min, max);
        }

        /// <summary>
        /// Reads the shared material colour each call and writes the scaled alpha through a
        /// property block. The material stays untouched and repeated calls don't compound.
        /// _BaseColor is preferred, with _Color as the fallback.
        /// </summary>
        private void SetParticleOpacity(float opacity)
        {
            if (_particleRenderers == null || _particleProperties == null) return;
            for (int i = 0; i < _particleRenderers.Length; i++)
            {
                var renderer = _particleRenderers[i];
                if (renderer == null || renderer.sharedMaterial == null) continue;
                var material = renderer.sharedMaterial;
                int property = material.HasProperty(BaseColor) ? BaseColor : TintColor;
                if (!material.HasProperty(property)) continue;
                var color = material.GetColor(property);
                color.a *= opacity;
                renderer.GetPropertyBlock(_particleProperties);
                _particleProperties.SetColor(property, color);
                if (i < 2 && _config != null && material.HasProperty(BaseMap))
                    _particleProperties.SetTexture(BaseMap, _config.SnowflakeMask != null ? _config.SnowflakeMask : _generatedFlakeMask);
                renderer.SetPropertyBlock(_particleProperties);
            }
        }

        /// <summary>
        /// Builds a 32×32 white, linear texture with mipmaps whose alpha forms a six-armed flake.
        /// Pixel centres map to [-1,1], and the edge radius is 0.44 plus up to 0.32 along six
        /// directions, where |cos 3θ| peaks. Alpha smoothsteps over 0.22 inside that edge: the
        /// centre gives (0.44−0)/0.22 = 2, clamped to opaque.
        /// </summary>
        private static Texture2D CreateFlakeMask()
        {
            var pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    var p = new Vector2((x + 0.5f) / 32f * 2f - 1f, (y + 0.5f) / 32f * 2f - 1f);
                    float r = p.magnitude;
                    float angle = Mathf.Atan2(p.y, p.x);
                    float boundary = 0.44f + 0.32f * Mathf.Pow(Mathf.Abs(Mathf.Cos(3f * angle)), 9f);
                    float alpha = Mathf.SmoothStep(0f, 1f, (boundary - r) / 0.22f);
                    pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(255f * alpha));
                }
            var mask = new Texture2D(32, 32, TextureFormat.RGBA32, true, true)
            { name = "Blizzard flake", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Trilinear };
            mask.SetPixels32(pixels);
            // The second true makes the texture non-readable after upload.
            mask.Apply(true, true);
            return mask;
        }

        /// <summary>
        /// Keeps the drift emitter under the camera on the ground hit by a downward ray, ignoring
        /// triggers. If nothing is hit, it sits 1.5 units below the camera.
        /// </summary>
        private void UpdateGroundEmitter()
        {
            if (_groundEmitter == null) return;
            if (_playerCamera == null && Camera.main != null) _playerCamera = Camera.main.transform;
            if (_playerCamera == null) return;
            if (Physics.Raycast(_playerCamera.position + Vector3.up, Vector3.down, out var hit, _groundRayDistance, _groundMask, QueryTriggerInteraction.Ignore))
                _groundEmitter.position = new Vector3(_playerCamera.position.x, hit.point.y + _groundOffset, _playerCamera.position.z);
            else _groundEmitter.position = new Vector3(_playerCamera.position.x, _playerCamera.position.y - 1.5f, _playerCamera.position.z);
        }

        /// <summary>
        /// Shared with BlizzardLocalVortex; overwrites all three velocity-over-lifetime axes in
        /// world space on every call.
        /// </summary>
        internal static void ApplyWind(ParticleSystem system, Vector3 velocity)
        {
            if (system == null) return;
            var module = system.velocityOverLifetime;
            module.enabled = true;
            module.space = ParticleSystemSimulationSpace.World;
            module.x = velocity.x; module.y = velocity.y; module.z = velocity.z;
        }

        public void SetOutside(bool outside) { _outsideAllowed = outside; }
        /// <summary>
        /// SetIntensity and SetDay both overwrite _weatherIntensity, so the later call wins.
        /// </summary>
        public void SetIntensity(float intensity) { _weatherIntensity = Mathf.Clamp01(intensity); }
        public void SetWindDirection(Vector3 direction) { _windDirection = direction; }
        public void SetWindSpeed(float speed) { _windSpeed = Mathf.Max(0f, speed); }
        /// <summary>
        /// Start and stop only change the exposure target, so weather fades over the blend time
        /// instead of cutting.
        /// </summary>
        public void StartBlizzard() { _running = true; }
        public void StopBlizzard() { _running = false; }

        public void SetFollowTarget(Transform target)
        {
            _playerCamera = target;
            _rig?.SetFollowTarget(target);
        }

        /// <summary>
        /// Day 3 with a config intensity of 0.85 gives 0.82 × 0.85 ≈ 0.70.
        /// </summary>
        public void SetDay(int day)
        {
            _day = Mathf.Clamp(day, 1, 5);
            ApplyDayPreset(_day);
        }

        private void ApplyDayPreset(int day)
        {
            switch (day)
            {
                case 1: _weatherIntensity = 0.20f; break;
                case 2: _weatherIntensity = 0.58f; break;
                case 3: _weatherIntensity = 0.82f; break;
                case 4: _weatherIntensity = 0.95f; break;
                default: _weatherIntensity = 1f; break;
            }
            if (_config != null) _weatherIntensity *= _config.Intensity;
        }

        /// <summary>
        /// Only stores references. Particle limits and the renderer list used for opacity are built
        /// in Awake from the systems assigned at that time.
        /// </summary>
        public void Configure(BlizzardRig rig, ParticleSystem near, ParticleSystem far, ParticleSystem mist,
            ParticleSystem ground, Transform groundEmitter, BlizzardScreenFrost frost)
        {
            _rig = rig;
            _nearSnow = near;
            _farSnow = far;
            _snowMist = mist;
            _groundDrift = ground;
            _groundEmitter = groundEmitter;
            _screenFrost = frost;
        }

        private void OnValidate()
        {
            _day = Mathf.Clamp(_day, 1, 5);
            _windSpeed = Mathf.Max(0f, _windSpeed);
        }
    }
}
