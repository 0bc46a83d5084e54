/*
 * Checks the blizzard controller, rig, screen frost and vortex, either on hand-built weather
 * objects or inside the gameplay scene. The tests step the engine loop in fixed time and read back
 * what the components wrote into particle modules, property blocks, render settings and GUI draws.
 * StartWeather builds the objects with an 8 × 8 m shelter at the origin and a 6 × 6 × 3 m
 * fog-exclusion cellar at x 20, then gives the controller a camera to follow. The tests move that
 * camera between Outdoors, InHouse and InCellar. Most expected values are a figure multiplied by
 * the 0.85 Intensity.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using LorvoTec.Weather;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    public class WeatherTests : EngineTest
    {
        /// <summary>
        /// Multiplies the storm figures below; for example, day 1 wind is 0.20 × 0.85 = 0.17.
        /// </summary>
        private const float Intensity = 0.85f;
        /// <summary>
        /// Outside both the shelter footprint (|x| and |z| up to 4) and the cellar.
        /// </summary>
        private static readonly Vector3 Outdoors = new Vector3(10f, 1.6f, 10f);
        private static readonly Vector3 InHouse = new Vector3(0f, 1.6f, 0f);
        /// <summary>
        /// Inside the Cellar box (x 17 to 23, y 0 to 3) and away from the house shelter.
        /// </summary>
        private static readonly Vector3 InCellar = new Vector3(20f, 1.6f, 0f);
        /// <summary>
        /// Scene fog that one test sets before the weather starts, so it can check that the fog is
        /// restored.
        /// </summary>
        private static readonly Color SceneFog = new Color(0.3f, 0.35f, 0.4f);

        /// <summary>
        /// Set by StartWeather or found in the scene. xUnit makes a new class instance for each
        /// test, so these never carry over between tests.
        /// </summary>
        private BlizzardAtmosphereController _atmosphere;
        private Transform _camera;

        [Fact]
        public void GameplaySceneTiesWeatherToHeroCameraAndDay()
        {
            StartGameplayScene();
            _atmosphere = Find<BlizzardAtmosphereController>();
            Transform camera = Find<Character>().GetComponentInChildren<Camera>().transform;
            Assert.Equal(1, _atmosphere.Day);
            EngineLoop.Run(1f);
            // The hero starts inside the house shelter, so after a second the wind is zero.
            Assert.Equal(0f, _atmosphere.CurrentWindStrength);

            InputDevicesState.SetKey(Key.W, true);
            // Holds W until the camera passes z 5, beyond the shelter's 4 m half-width, and gives
            // up after 3 s.
            Assert.True(EngineLoop.RunUntil(() => camera.position.z > 5f, 3f), "the hero did not leave the house");
            InputDevicesState.SetKey(Key.W, false);
            EngineLoop.Run(1f);
            // After a second outdoors, the rig sits exactly on the hero camera and day 1's 0.20 ×
            // 0.85 wind applies.
            Assert.Equal(camera.position, Rig().transform.position);
            Assert.Equal(0.2f * Intensity, _atmosphere.CurrentWindStrength, 3);
        }

        [Fact]
        public void ScreenFrostGrowsAsStoveCoolsInGameplayAndPauseOnly()
        {
            StartGameplayScene();
            var stove = Find<StoveController>();
            // Cooling is turned off so the heat stays where the test sets it.
            stove.SetCoolingEnabled(false);
            stove.SetHeat(100f);
            EngineLoop.Run(0.5f);
            // At full heat no frost is drawn at all.
            Assert.Empty(GUI.DrawnThisFrame);

            stove.SetHeat(0f);
            EngineLoop.Run(1f);
            // After one second at zero heat the alpha is 30 % of its 0.38 peak; after 3.5 s in
            // total it has reached the peak.
            Assert.Equal(0.3f * 0.38f, Frost().Color.a, 3);
            EngineLoop.Run(2.5f);
            Assert.Equal(0.38f, Frost().Color.a, 3);
            // The frost texture is drawn over the whole screen.
            Assert.Equal((Resources.Load<Texture2D>("Weather/ScreenFrost"), new Rect(0f, 0f, Screen.width, Screen.height)), (Frost().Texture, Frost().Position));
            stove.SetHeat(75f);
            EngineLoop.Run(3f);
            // Heat 75 settles at 25 % of the peak, which is 0.095.
            Assert.Equal(0.25f * 0.38f, Frost().Color.a, 3);

            // Pressing and releasing Escape over two steps pauses the game.
            InputDevicesState.SetKey(Key.Escape, true);
            EngineLoop.Step();
            InputDevicesState.SetKey(Key.Escape, false);
            EngineLoop.Step();
            Assert.Equal(AppState.Paused, Resolve<AppStateService>().Current);
            // While paused, the frost stays drawn at the same level.
            Assert.Equal(0.25f * 0.38f, Frost().Color.a, 3);

            Resolve<AppStateService>().SetState(AppState.DayTransition);
            EngineLoop.Step();
            // During a day transition no frost is drawn.
            Assert.Empty(GUI.DrawnThisFrame);
            Resolve<AppStateService>().SetState(AppState.Gameplay);
            EngineLoop.Run(0.5f);
            // Half a second after gameplay resumes, the alpha is 0.15 × 0.38 = 0.057, not the
            // 0.095 shown before.
            Assert.Equal(0.15f * 0.38f, Frost().Color.a, 3);
        }

        [Fact]
        public void RigFollowsCameraAndShelterFadesEmitters()
        {
            StartWeather();
            EngineLoop.Run(1f);
            // With no SetDay call, this weather shows the full-strength values that day 5 reaches
            // later: near and far rates of 153 and 272 per second, a near tint alpha of 0.8 and
            // wind audio of 0.75 × 0.85 ≈ 0.64.
            Assert.Equal(Outdoors, Rig().transform.position);
            Assert.Equal(180f * Intensity, Rate("NearSnow"), 2);
            Assert.Equal(320f * Intensity, Rate("FarSnow"), 2);
            Assert.Equal(0.8f, Tint("NearSnow").a, 3);
            Assert.Equal(0.75f * Intensity, _atmosphere.GetComponent<AudioSource>().volume, 3);

            _camera.position = InHouse;
            EngineLoop.Step();
            // The rig moves to the camera within one step.
            Assert.Equal(InHouse, Rig().transform.position);
            EngineLoop.Run(1f);
            // A second under the shelter silences the wind, near snow, mist and swirl, hides far
            // snow by its alpha and mutes the audio.
            Assert.Equal((0f, 0f, 0f, 0f), (_atmosphere.CurrentWindStrength, Rate("NearSnow"), Rate("SnowMist"), Rate("SnowSwirl")));
            Assert.Equal(0f, Tint("FarSnow").a);
            Assert.Equal(0f, _atmosphere.GetComponent<AudioSource>().volume);

            _camera.position = Outdoors;
            EngineLoop.Run(1f);
            // Leaving the shelter brings the near rate back within a second.
            Assert.Equal(180f * Intensity, Rate("NearSnow"), 2);
        }

        [Fact]
        public void StormGrowsByDayAndBlendsIn()
        {
            StartWeather();
            _atmosphere.SetDay(2);
            EngineLoop.Run(0.4f);
            // 0.4 s after the weather starts, day 2 wind is half of 0.58 × 0.85 ≈ 0.493, about
            // 0.247. By 0.9 s it has the full value.
            Assert.Equal(0.58f * Intensity * 0.5f, _atmosphere.CurrentWindStrength, 2);
            EngineLoop.Run(0.5f);
            Assert.Equal(0.58f * Intensity, _atmosphere.CurrentWindStrength, 3);

            float[] presets = { 0.20f, 0.58f, 0.82f, 0.95f, 1f };
            for (int day = 1; day <= 5; day++)
            {
                // After that first blend, a day change shows its preset after a single step.
                _atmosphere.SetDay(day);
                EngineLoop.Step();
                Assert.Equal(presets[day - 1] * Intensity, _atmosphere.CurrentWindStrength, 3);
            }

            _atmosphere.SetDay(1);
            EngineLoop.Run(0.6f);
            // Days above 5 are clamped to 5.
            _atmosphere.SetDay(9);
            Assert.Equal(5, _atmosphere.Day);
            EngineLoop.Run(0.2f);
            // 0.2 s after the jump the near rate lies strictly between the two bounds. 0.6 s after
            // the jump it is at 180 × 0.85 = 153.
            Assert.InRange(Rate("NearSnow"), 180f * 0.2f * Intensity + 1f, 180f * Intensity - 1f);
            EngineLoop.Run(0.4f);
            Assert.Equal(180f * Intensity, Rate("NearSnow"), 2);
        }

        [Fact]
        public void GustRaisesWindAndVeilsTheView()
        {
            StartWeather();
            _atmosphere.SetDay(2);
            EngineLoop.Run(1f);
            float calm = _atmosphere.CurrentWindStrength;
            Vector3 calmWind = Wind("NearSnow");
            // The inner shell has no veil while the wind is calm.
            Assert.Equal(0f, Block("Inner Snow Shell").GetFloat(Shader.PropertyToID("_Veil")));

            // Waits up to 13 s for a gust of more than 1.5 times the calm wind. Particle velocity,
            // the inner shell's veil and the near rate must all rise with it.
            Assert.True(EngineLoop.RunUntil(() => _atmosphere.CurrentWindStrength > calm * 1.5f, 13f), "no gust came");
            Assert.True(Wind("NearSnow").magnitude > calmWind.magnitude * 1.5f);
            Assert.True(Block("Inner Snow Shell").GetFloat(Shader.PropertyToID("_Veil")) > 0.05f);
            Assert.True(Rate("NearSnow") > 180f * calm);

            // Exact equality: the wind must return to precisely the calm value within 4 s.
            Assert.True(EngineLoop.RunUntil(() => _atmosphere.CurrentWindStrength == calm, 4f), "the gust did not end");
        }

        [Fact]
        public void FogAndWhiteoutFollowStormAndExclusionRestoresSceneFog()
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = SceneFog;
            RenderSettings.fogDensity = 0.02f;
            StartWeather();
            EngineLoop.Run(0.4f);
            // At 0.4 s the whiteout coverage is 0.5, and the fog density is halfway between the
            // storm veil and 2.1/5 = 0.42. The veil lerps from 0.02 towards 1.5/28 ≈ 0.0536 by
            // 0.425, giving about 0.0343, so the density is about 0.227.
            Assert.Equal(0.5f, Whiteout().GetFloat("_Coverage"), 3);
            float veil = Mathf.Lerp(0.02f, 1.5f / 28f, Intensity * 0.5f);
            Assert.Equal(Mathf.Lerp(veil, 2.1f / 5f, 0.5f), RenderSettings.fogDensity, 3);

            EngineLoop.Run(0.5f);
            // Once fully in, the fog is exponential squared with density 0.42 and colour (0.75,
            // 0.81, 0.87), whiteout coverage is 1 and the horizon scale is 10.
            Assert.Equal((true, FogMode.ExponentialSquared), (RenderSettings.fog, RenderSettings.fogMode));
            Near(new Vector4(0.75f, 0.81f, 0.87f, 1f), RenderSettings.fogColor);
            Assert.Equal(0.42f, RenderSettings.fogDensity, 3);
            Assert.Equal((1f, new Color(0.75f, 0.81f, 0.87f)), (Whiteout().GetFloat("_Coverage"), Whiteout().GetColor("_Tint")));
            Assert.Equal(Vector3.one * 10f, Named("Whiteout Horizon").transform.localScale);

            _camera.position = InCellar;
            // After one step inside the exclusion volume, one volume is published to shaders and
            // the scene's own fog settings are back exactly.
            EngineLoop.Step();
            Assert.Equal(1, Shader.GetGlobalInteger(Shader.PropertyToID("_BlizzardFogVolumeCount")));
            Assert.Equal((true, FogMode.Linear, SceneFog, 0.02f), (RenderSettings.fog, RenderSettings.fogMode, RenderSettings.fogColor, RenderSettings.fogDensity));

            _camera.position = Outdoors;
            EngineLoop.Step();
            // Back outdoors, the storm density returns within a single step.
            Assert.Equal(0.42f, RenderSettings.fogDensity, 3);

            _atmosphere.gameObject.SetActive(false);
            // Deactivating the controller restores scene fog and clears the volume count at once,
            // before any step.
            Assert.Equal((true, FogMode.Linear, 0.02f), (RenderSettings.fog, RenderSettings.fogMode, RenderSettings.fogDensity));
            Assert.Equal(0, Shader.GetGlobalInteger(Shader.PropertyToID("_BlizzardFogVolumeCount")));
            EngineLoop.Step();
            // The root holds exactly the five children that BuildWeather parented to it: the frost
            // and the four emitters.
            Assert.Equal(5, _atmosphere.transform.childCount);
        }

        [Fact]
        public void ShellsScrollWithWindAndVortexTurnsWithIt()
        {
            StartWeather();
            EngineLoop.Run(1f);
            // The shells centre on the camera. The outer scale is 2 × 5 × 0.93 = 9.3 and the inner
            // scale 2 × 5 × 0.63 = 6.3.
            Assert.Equal(Outdoors, Named("Outer Snow Shell").transform.position);
            Near(Vector3.one * (2f * 5f * 0.93f), Named("Outer Snow Shell").transform.localScale);
            Near(Vector3.one * (2f * 5f * 0.63f), Named("Inner Snow Shell").transform.localScale);
            Assert.Equal(1.8f, Block("Inner Snow Shell").GetFloat(Shader.PropertyToID("_Tiling")));
            // Inner opacity is 0.24 × 0.85 = 0.204.
            Assert.Equal(0.24f * Intensity, Block("Inner Snow Shell").GetFloat(Shader.PropertyToID("_Opacity")), 3);

            Vector4 inner = Offset("Inner Snow Shell"), outer = Offset("Outer Snow Shell");
            EngineLoop.Step();
            // The near-snow velocity is the wind scaled by 0.65, so dividing by 0.65 recovers the
            // wind.
            Vector3 wind = Wind("NearSnow") / 0.65f;
            Assert.True(wind.x > 3f && wind.y < 0f && wind.z > 0f);
            // One step is 1/60 s. The inner shell's x offset advances by wind.x × dt × 0.075 ×
            // 0.85, and the outer shell's z offset by wind.z × dt × 0.075 × 0.28.
            Assert.Equal(wind.x / 60f * 0.075f * 0.85f, Offset("Inner Snow Shell").x - inner.x, 4);
            Assert.Equal(wind.z / 60f * 0.075f * 0.28f, Offset("Outer Snow Shell").z - outer.z, 4);
            // The vortex particles move at 0.75 of the wind and emit 18 per second per unit of
            // wind strength.
            Near(wind * 0.75f, Wind("SnowSwirl"));
            Assert.Equal(18f * _atmosphere.CurrentWindStrength, Rate("SnowSwirl"), 3);

            // The wind is turned to +z. Two steps later the swirl has no x velocity and more than
            // 2 along z, and the inner shell scrolls along z.
            _atmosphere.SetWindDirection(Vector3.forward);
            EngineLoop.Step();
            EngineLoop.Step();
            Vector3 swirl = Wind("SnowSwirl");
            Assert.True(swirl.x == 0f && swirl.z > 2f);
            Assert.True(Offset("Inner Snow Shell").z > inner.z);
        }

        [Fact]
        public void ShelterCoversFootprintUpToItsHeightAndOldSceneExclusionBoxStillWorks()
        {
            StartWeather(legacyExclusion: true);
            // The shelter box is 8 × 0.2 × 8 at the origin. A corner just inside the footprint is
            // sheltered at 3.15 m but not at 3.25 m. A point at x 4.1 is outside, and a point 0.25
            // m below the box is still covered.
            var spots = new[] { (new Vector3(3.9f, 3.15f, -3.9f), true), (new Vector3(3.9f, 3.25f, -3.9f), false),
                (new Vector3(4.1f, 1.6f, 0f), false), (new Vector3(0f, -0.25f, 0f), true) };
            foreach (var (position, sheltered) in spots)
            {
                _camera.position = position;
                EngineLoop.Run(1f);
                // Exposed spots get the full 0.85 of this weather, which has no day set; sheltered
                // spots get none.
                Assert.Equal(sheltered ? 0f : Intensity, _atmosphere.CurrentWindStrength, 3);
            }

            _camera.position = InCellar;
            EngineLoop.Run(1f);
            Assert.Equal(1, Shader.GetGlobalInteger(Shader.PropertyToID("_BlizzardFogVolumeCount")));
            // Inside the exclusion volume, the volume is counted and fog is off.
            Assert.False(RenderSettings.fog);
            // A volume flattened to zero height no longer counts, and the blizzard fog comes back.
            Named("Cellar").GetComponent<BoxCollider>().size = new Vector3(6f, 0f, 6f);
            EngineLoop.Step();
            Assert.Equal(0, Shader.GetGlobalInteger(Shader.PropertyToID("_BlizzardFogVolumeCount")));
            Assert.True(RenderSettings.fog);
        }

        // The gameplay scene of example/Scenes.cs with the weather and a plain day flow (stove and
        // baby) that the bootstrap finds among the roots; started as the program does.
        private void StartGameplayScene()
        {
            // Replaces the gameplay scene's factory for this test with the base scene, the weather
            // and a minimal day flow that has bare stove and baby components.
            SceneManager.Define(Scenes.Gameplay, () =>
            {
                GameScenes.BuildGameplayScene();
                BuildWeather();
                var world = new GameObject("GameFlow").AddComponent<DayWorldState>();
                SerializedFields.Set(world, "_stove", new GameObject("Stove").AddComponent<StoveController>());
                SerializedFields.Set(world, "_baby", new GameObject("Baby").AddComponent<BabyFeedingIntake>());
                SerializedFields.Set(world.gameObject.AddComponent<GameFlowController>(), "_world", world);
            });
            StartGame();
            // The switch coroutine runs to its end before the test goes on.
            Run(Resolve<SceneSwitcherService>().ProcessSwitchTo(Scenes.Gameplay, new GameplayInputArgs(false)));
        }

        /// <summary>
        /// Fails unless exactly one GUI draw happened this frame, and returns that draw.
        /// </summary>
        private static GUI.DrawCall Frost() => Assert.Single(GUI.DrawnThisFrame);

        // The weather objects as the gameplay scene holds them, then the hero camera handed over
        // as GameplaySceneBootstrap does.
        private void StartWeather(bool legacyExclusion = false)
        {
            _atmosphere = BuildWeather(legacyExclusion);
            _camera = new GameObject("HeroCamera", typeof(Camera)).transform;
            // The camera starts outdoors, outside both trigger volumes.
            _camera.position = Outdoors;
            _atmosphere.SetFollowTarget(_camera);
        }

        private static BlizzardAtmosphereController BuildWeather(bool legacyExclusion = false)
        {
            var shelter = new GameObject("HouseFloor").AddComponent<BoxCollider>();
            shelter.isTrigger = true;
            shelter.size = new Vector3(8f, 0.2f, 8f);
            var cellar = new GameObject("Cellar").AddComponent<BoxCollider>();
            cellar.isTrigger = true;
            cellar.transform.position = new Vector3(20f, 1.5f, 0f);
            cellar.size = new Vector3(6f, 3f, 6f);

            var root = new GameObject("Blizzard");
            // The root stays inactive while it is wired, so the controller and rig wake only after
            // every field below is set.
            root.SetActive(false);
            var atmosphere = root.AddComponent<BlizzardAtmosphereController>();
            var rig = root.AddComponent<BlizzardRig>();
            var frost = new GameObject("ScreenFrost").AddComponent<BlizzardScreenFrost>();
            frost.transform.SetParent(root.transform, false);
            SerializedFields.Set(frost, "_frostTexture", Resources.Load<Texture2D>("Weather/ScreenFrost"));
            foreach (string name in new[] { "NearSnow", "FarSnow", "SnowMist", "GroundDrift" })
            {
                var emitter = new GameObject(name).AddComponent<ParticleSystem>();
                emitter.transform.SetParent(root.transform, false);
                emitter.GetComponent<ParticleSystemRenderer>().sharedMaterial = Resources.Load<Material>("Weather/BlizzardSnow");
                // Field names are built from the object name, so NearSnow gives _nearSnow.
                // GroundDrift reaches the controller both as an emitter and, as a transform, as
                // _groundEmitter, and it never reaches the rig.
                SerializedFields.Set(atmosphere, "_" + char.ToLower(name[0]) + name.Substring(1), emitter);
                if (name != "GroundDrift") SerializedFields.Set(rig, "_" + char.ToLower(name[0]) + name.Substring(1), emitter);
                else SerializedFields.Set(atmosphere, "_groundEmitter", emitter.transform);
            }
            SerializedFields.Set(atmosphere, "_config", Resources.Load<BlizzardConfig>("Configs/Gameplay/BlizzardConfig"));
            SerializedFields.Set(atmosphere, "_shelters", new[] { shelter });
            // Sets either the single legacy field or the array form of the exclusion volume.
            if (legacyExclusion) SerializedFields.Set(atmosphere, "_fogExclusionVolume", cellar);
            else SerializedFields.Set(atmosphere, "_fogExclusionVolumes", new[] { cellar });
            SerializedFields.Set(atmosphere, "_windAudio", root.AddComponent<AudioSource>());
            SerializedFields.Set(atmosphere, "_screenFrost", frost);
            root.SetActive(true);
            // The vortex is created after activation and outside the root, so it is not among the
            // root's children.
            new GameObject("SnowSwirl").AddComponent<BlizzardLocalVortex>();
            return atmosphere;
        }

        private static BlizzardRig Rig() => Find<BlizzardRig>();

        /// <summary>
        /// The constant emission rate per second.
        /// </summary>
        private static float Rate(string emitter) => Named(emitter).GetComponent<ParticleSystem>().emission.rateOverTime.constant;

        private static Vector3 Wind(string emitter)
        {
            // Reads the velocity-over-lifetime constants, where the wind shows up.
            var velocity = Named(emitter).GetComponent<ParticleSystem>().velocityOverLifetime;
            return new Vector3(velocity.x.constant, velocity.y.constant, velocity.z.constant);
        }

        private static Color Tint(string emitter) => Block(emitter).GetColor(Shader.PropertyToID("_BaseColor"));

        private static Vector4 Offset(string shell) => Block(shell).GetVector(Shader.PropertyToID("_Offset"));

        private static MaterialPropertyBlock Block(string name)
        {
            var block = new MaterialPropertyBlock();
            // Copies the renderer's property block, which holds the per-object values read by the
            // tests.
            Named(name).GetComponent<Renderer>().GetPropertyBlock(block);
            return block;
        }

        private static Material Whiteout() => Named("Whiteout Horizon").GetComponent<Renderer>().sharedMaterial;

        /// <summary>
        /// Passes when the sum of absolute component differences is below 0.001. Vector3 and Color
        /// arguments reach it through Unity's implicit conversions to Vector4.
        /// </summary>
        private static void Near(Vector4 expected, Vector4 actual) => Assert.True(Mathf.Abs(expected.x - actual.x) + Mathf.Abs(expected.y - actual.y)
            + Mathf.Abs(expected.z - actual.z) + Mathf.Abs(expected.w - actual.w) < 1e-3f, $"{actual} is not {expected}");
    }
}
