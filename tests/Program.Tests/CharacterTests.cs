/*
 * Drives a character through engine frames with simulated keyboard and mouse input. The tests
 * cover walking speed, look and pitch limits, jumps pressed early or after leaving an edge,
 * disabled or blocked control, orbit cameras, a ceiling and a rejected gravity config. Each test
 * starts with Build, or with StartGame alone for the gravity case. Build fills the shared _body,
 * _camera and _controller fields, which Pitch and Jump then read. Input goes in through
 * InputDevicesState and time moves through EngineLoop's Run, Step and RunUntil calls, so each
 * assert reads the state after a known span of frames.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Gameplay.Cameras;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Factories;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.AssetsManagement;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class CharacterTests : EngineTest
    {
        /// <summary>
        /// The same asset is loaded by Build and by the tests that copy its body or gravity part.
        /// </summary>
        private const string ConfigPath = "Configs/Gameplay/Characters/ControlledCharacterConfig";

        private Character _body;
        private Camera _camera;
        private CompositeController _controller;
        /// <summary>
        /// The look-blocking callback that Build passes to the first- and third-person controllers
        /// reads this field on each call, so a test can flip it after Build.
        /// </summary>
        private bool _lookBlocked;

        [Fact]
        public void WKeyWalksAlongFacingAtConfiguredSpeedOnlyInGameplay()
        {
            Build(PlayerCharacterType.FirstPerson);
            // Yaw 90 turns the facing to +x, so the walk should show up in x with z unchanged.
            _body.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            InputDevicesState.SetKey(Key.W, true);
            EngineLoop.Run(0.1f);
            // Taking the start after 0.1 s of holding W keeps the first part of the hold out of
            // the measured half second.
            Vector3 start = _body.Position;
            EngineLoop.Run(0.5f);

            Vector3 moved = _body.Position - start;
            // 1.9 to 2.1 units over 0.5 s expects a speed of about 4 units per second.
            Assert.InRange(moved.x, 1.9f, 2.1f);
            Assert.Equal(0f, moved.z, 3);
            Assert.Equal(0f, _body.Position.y, 2);

            // W is still held, so the body staying put after the switch to DayTransition shows
            // that movement is gated by the app state.
            Resolve<AppStateService>().SetState(AppState.DayTransition);
            EngineLoop.Step();
            start = _body.Position;
            EngineLoop.Run(0.3f);
            Assert.True((_body.Position - start).magnitude < 1e-4f);
        }

        [Fact]
        public void MouseTurnsBodyAndTiltsCameraWithinLimitsAndSensitivityAppliesAtOnce()
        {
            Build(PlayerCharacterType.FirstPerson);
            Look(new Vector2(100f, 0f));
            // 100 units of mouse x giving 10 degrees sets the expected rate at 0.1 degree per unit
            // at the starting sensitivity.
            Assert.Equal(10f, _body.transform.eulerAngles.y, 2);

            Look(new Vector2(0f, 300f));
            // Mouse y is expected to tilt up as negative pitch: 300 units give -30, 5000 more stop
            // at the -80 limit, and 10000 down swing it to the +80 limit.
            Assert.Equal(-30f, Pitch(), 2);
            Look(new Vector2(0f, 5000f));
            Assert.Equal(-80f, Pitch(), 2);
            Look(new Vector2(0f, -10000f));
            Assert.Equal(80f, Pitch(), 2);

            // Doubling MouseSensitivity through the settings service must reach the running
            // rotator at once: 50 units now add 10 degrees, taking yaw from 10 to 20.
            var settings = Resolve<SettingsService>();
            var data = settings.GetSnapshot();
            data.MouseSensitivity = 2f;
            settings.UpdateSettings(data);
            settings.ApplySettings();
            Look(new Vector2(50f, 0f));
            Assert.Equal(20f, _body.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void SpaceJumpsToConfiguredHeightAndGravityBringsBodyBack()
        {
            Build(PlayerCharacterType.FirstPerson);
            float top = Jump();
            // The floor's top is at y 0, so the peak is the jump height itself.
            Assert.InRange(top, 1.05f, 1.25f);
            Assert.True(EngineLoop.RunUntil(() => _body.GetComponent<CharacterController>().isGrounded, 1f));
            Assert.Equal(0f, _body.Position.y, 2);
        }

        [Fact]
        public void PressJustBeforeLandingOrJustAfterLeavingAnEdgeStillJumps()
        {
            Build(PlayerCharacterType.FirstPerson);
            PressForOneFrame(Key.Space);
            // Waits until the first jump is falling below 0.5 but still above 0.1, so the next
            // press comes before touchdown.
            Assert.True(EngineLoop.RunUntil(() => _body.CurrentVelocity.y < 0f && _body.Position.y < 0.5f, 2f));
            Assert.True(_body.Position.y > 0.1f);
            // Jump() starts sampling below 0.5, so a top above 0.9 means the early press produced
            // a new jump after landing.
            Assert.True(Jump() > 0.9f);

            // Walk off the floor's edge, then press within the coyote time.
            EngineLoop.RunUntil(() => _body.GetComponent<CharacterController>().isGrounded, 2f);
            // The floor spans z from -30 to 30, so 29.9 puts the body 0.1 from the edge, and
            // holding W until it is no longer grounded walks it off.
            _body.transform.position = new Vector3(0f, 0f, 29.9f);
            InputDevicesState.SetKey(Key.W, true);
            Assert.True(EngineLoop.RunUntil(() => !_body.GetComponent<CharacterController>().isGrounded, 1f));
            InputDevicesState.SetKey(Key.W, false);
            // This jump starts at or below floor height, so a top above 0.9 can only come from a
            // press accepted after leaving the ground.
            Assert.True(Jump() > 0.9f);
        }

        [Fact]
        public void NoJumpWhileControlDisabledOrInAirOrWithJumpOffInConfig()
        {
            Build(PlayerCharacterType.FirstPerson);
            _controller.Disable();
            Assert.True(Jump() < 0.01f);
            _controller.Enable();
            PressForOneFrame(Key.Space);
            // 0.33 s after the press the body is expected near its top, above 1.
            EngineLoop.Run(0.33f);
            float peak = _body.Position.y;
            Assert.True(peak > 1f);
            // A second press near the top neither lifts the body again nor is kept for landing.
            Assert.True(Jump(0.5f) < peak + 0.02f);
            Assert.Equal(0f, _body.Position.y, 2);

            var config = Resources.Load<ControlledCharacterConfig>(ConfigPath);
            // Instantiate gives a copy, so turning _enableJump off leaves the loaded config asset
            // unchanged.
            var body = Object.Instantiate(config.BodyConfig);
            SerializedFields.Set(body, "_enableJump", false);
            // This second body stands at x 5 on Build's floor, clear of the first; with jumping
            // off it gets no JumpAbility, and calling Jump directly must still leave it on the
            // floor.
            Character character = new CharacterFactory().Create(body, config.GravityConfig, new Vector3(5f, 0f, 0f));
            Assert.Null(character.JumpAbility);
            character.Jump();
            EngineLoop.Run(0.3f);
            Assert.Equal(0f, character.Position.y, 2);
        }

        /// <summary>
        /// The inline data expect 900 units of mouse x to turn the third-person orbit to yaw 90 but
        /// leave the top-down orbit at yaw 0, at distances 4 and 10 from their pivots.
        /// </summary>
        [Theory]
        [InlineData(PlayerCharacterType.ThirdPerson, 90f, 4f)]
        [InlineData(PlayerCharacterType.TopDown, 0f, 10f)]
        public void OrbitCameraCirclesBodyAndMovementFollowsCameraYaw(PlayerCharacterType type, float yaw, float distance)
        {
            Build(type);
            Look(new Vector2(900f, 0f));
            Quaternion orbit = _camera.transform.rotation;
            Assert.Equal(0f, Mathf.DeltaAngle(yaw, orbit.eulerAngles.y), 1);
            // The pivot is 1.5 above the body for third person and 1 for top-down; the zero cross
            // product then checks that the camera looks straight at it.
            Vector3 pivot = _body.Position + Vector3.up * (type == PlayerCharacterType.TopDown ? 1f : 1.5f);
            Assert.Equal(distance, Vector3.Distance(pivot, _camera.transform.position), 2);
            Assert.Equal(0f, Vector3.Cross(orbit * Vector3.forward, pivot - _camera.transform.position).magnitude, 2);

            // The body started near the origin, so its flat position after 0.3 s of W is the move:
            // it must point along the camera yaw, exceed 0.8, and the body must face the same way.
            InputDevicesState.SetKey(Key.W, true);
            EngineLoop.Run(0.3f);
            Vector3 heading = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            Vector3 moved = _body.Position;
            moved.y = 0f;
            Assert.True(Vector3.Dot(moved.normalized, heading) > 0.999f && moved.magnitude > 0.8f);
            Assert.True(Vector3.Dot(_body.transform.forward, heading) > 0.999f);
            // The camera follows the body it circles.
            pivot = _body.Position + Vector3.up * (type == PlayerCharacterType.TopDown ? 1f : 1.5f);
            Assert.Equal(distance, Vector3.Distance(pivot, _camera.transform.position), 2);
        }

        [Fact]
        public void LookIsBlockedInUIModeAndByTheInteractionCallback()
        {
            Build(PlayerCharacterType.FirstPerson);
            // Look is blocked first by the callback, then by DayTransition with the callback
            // cleared; both times yaw and pitch must stay at 0.
            _lookBlocked = true;
            Look(new Vector2(100f, 100f));
            Assert.Equal((0f, 0f), (_body.transform.eulerAngles.y, Pitch()));
            _lookBlocked = false;
            Resolve<AppStateService>().SetState(AppState.DayTransition);
            Look(new Vector2(100f, 100f));
            Assert.Equal((0f, 0f), (_body.transform.eulerAngles.y, Pitch()));
        }

        [Fact]
        public void CeilingStopsTheRiseAndGravityStillBringsBodyDown()
        {
            Build(PlayerCharacterType.FirstPerson);
            // A 4 by 4 slab centred at y 2.5 with height 1 has its underside at y 2, above the
            // spawn point.
            GameObject ceiling = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ceiling.transform.position = new Vector3(0f, 2.5f, 0f);
            ceiling.transform.localScale = new Vector3(4f, 1f, 4f);
            // A peak of 0.2 within 0.15 s, with vertical velocity no longer upward, shows the rise
            // cut short; landing must then follow within 0.5 s.
            Assert.Equal(0.2f, Jump(0.15f), 2);
            Assert.True(_body.CurrentVelocity.y <= 0f);
            Assert.True(EngineLoop.RunUntil(() => _body.GetComponent<CharacterController>().isGrounded, 0.5f));
        }

        [Fact]
        public void PositiveGravityFailsCreationAndLeavesNoBody()
        {
            // Only the game is started here, with no hero built, so any Character found afterwards
            // would come from the failed Create call.
            StartGame();
            var config = Resources.Load<ControlledCharacterConfig>(ConfigPath);
            var gravity = Object.Instantiate(config.GravityConfig);
            // A copy with gravity +20 is expected to be rejected by the factory with
            // ArgumentOutOfRangeException.
            SerializedFields.Set(gravity, "_gravity", 20f);
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                new CharacterFactory().Create(config.BodyConfig, gravity, Vector3.zero));
            EngineLoop.Step();
            Assert.Null(Find<Character>());
        }

        /// <summary>Builds the hero's body, camera and controllers as HeroFactory does, on the gameplay floor.</summary>
        private void Build(PlayerCharacterType type)
        {
            StartGame();
            DIContainer container = SceneContainer();
            var input = new CharacterInputReader(container.Resolve<ICommonInput>());
            input.Initialize();
            var settings = container.Resolve<SettingsService>();
            var controllers = new CharacterControllerFactory(input, settings);
            var cameras = new CameraFactory(container.Resolve<ResourcesAssetsLoader>());
            // The floor is 60 by 60 with its top face at y 0 (centre -0.5, height 1), so the body
            // spawned at y 0.05 starts just above it.
            GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(60f, 1f, 60f);

            var config = Resources.Load<ControlledCharacterConfig>(ConfigPath);
            _body = new CharacterFactory().Create(config.BodyConfig, config.GravityConfig, new Vector3(0f, 0.05f, 0f));
            // The top-down controller is not given this callback, so only the first- and
            // third-person builds can be blocked through _lookBlocked.
            Func<bool> blocksLook = () => _lookBlocked;
            if (type == PlayerCharacterType.FirstPerson)
            {
                _camera = cameras.CreateFirstPersonCamera(_body.EyesPoint);
                var look = new FirstPersonRotator(_body, _camera.transform, config.FirstPersonConfig.BaseLookSensitivity,
                    settings.MouseSensitivity, config.FirstPersonConfig.MinPitch, config.FirstPersonConfig.MaxPitch);
                _controller = controllers.CreateFPSCompositeController(_body, look, _body.JumpAbility, blocksLook);
            }
            else
            {
                bool topDown = type == PlayerCharacterType.TopDown;
                OrbitCameraRotator rotator = cameras.CreateOrbitCamera(_body.BodyTransform,
                    topDown ? config.TopDownConfig : config.ThirdPersonConfig, settings.MouseSensitivity, out _camera);
                _controller = topDown
                    ? controllers.CreateTopDownCompositeController(_body, _body, rotator, _body.JumpAbility)
                    : controllers.CreateTPSCompositeController(_body, _body, rotator, rotator, _body.JumpAbility, blocksLook);
            }

            // The update service drops the controller once the captured body is null or destroyed;
            // the local keeps this predicate tied to this body even if _body is set again.
            var updates = new ControllersUpdateService();
            Character body = _body;
            updates.Add(_controller, () => body == null || body.IsDestroyed);
            new GameObject("ControllersUpdate").AddComponent<Ticker>().Service = updates;
            // Tests count from here: the controller is enabled, the app state is Gameplay, and 0.1
            // s of frames have run.
            _controller.Enable();
            container.Resolve<AppStateService>().SetState(AppState.Gameplay);
            EngineLoop.Run(0.1f);
        }

        /// <summary>
        /// DeltaAngle maps the 0 to 360 euler reading into -180 to 180, so a camera tilted up to
        /// 330 reads -30.
        /// </summary>
        private float Pitch() => Mathf.DeltaAngle(0f, _camera.transform.localEulerAngles.x);

        /// <summary>Taps Space and returns the body's highest point over the next seconds.</summary>
        private float Jump(float seconds = 0.6f)
        {
            // Heights are sampled before each 1/60 s step, about 36 frames for the default 0.6 s,
            // starting after the press frame; float.MinValue makes the first sample the top.
            float top = float.MinValue;
            PressForOneFrame(Key.Space);
            for (float t = 0f; t < seconds; t += 1f / 60f)
            {
                top = Mathf.Max(top, _body.Position.y);
                EngineLoop.Step();
            }

            return top;
        }

        private static void PressForOneFrame(Key key)
        {
            // The key is held for exactly one EngineLoop.Step and then released, so the game sees
            // a tap, not a hold.
            InputDevicesState.SetKey(key, true);
            EngineLoop.Step();
            InputDevicesState.SetKey(key, false);
        }
    }
}
