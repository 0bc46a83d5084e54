/*
 * Checks how app state drives the common input mode and time scale, and how the input readers and
 * UI module respond in each mode. Tests change state through the app state service and use
 * simulated keys and mouse. Readers are built directly, and Initialize is called on them before
 * their events are used.
 */
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class InputTests : EngineTest
    {
        [Fact]
        public void AppStateSetsInputModeAndTime()
        {
            StartGame();
            var appState = Resolve<AppStateService>();
            var input = Resolve<ICommonInput>();
            // The main menu, reached right after start, runs in UI mode.
            Assert.Equal(CommonInputMode.UI, input.CurrentMode);

            appState.SetState(AppState.Gameplay);
            Assert.Equal(CommonInputMode.Gameplay, input.CurrentMode);
            appState.SetState(AppState.Paused);
            // Paused means UI input with time stopped, while DayTransition is UI input with time
            // running.
            Assert.Equal((CommonInputMode.UI, 0f), (input.CurrentMode, Time.timeScale));
            appState.SetState(AppState.DayTransition);
            Assert.Equal((CommonInputMode.UI, 1f), (input.CurrentMode, Time.timeScale));
            appState.SetState(AppState.Loading);
            // Loading turns common input off entirely.
            Assert.Equal(CommonInputMode.Disabled, input.CurrentMode);
        }

        [Fact]
        public void EscapeRaisesPauseInGameplayAndCancelInUI()
        {
            StartGame();
            var appState = Resolve<AppStateService>();
            var input = Resolve<ICommonInput>();
            int pauses = 0, cancels = 0;
            input.PausePressed += () => pauses++;
            input.CancelPressed += () => cancels++;

            Tap(Key.Escape);
            // In UI mode Escape counts as cancel, in Gameplay as pause, and while Loading as
            // neither.
            Assert.Equal((0, 1), (pauses, cancels));
            appState.SetState(AppState.Gameplay);
            Tap(Key.Escape);
            Assert.Equal((1, 1), (pauses, cancels));
            appState.SetState(AppState.Loading);
            Tap(Key.Escape);
            Assert.Equal((1, 1), (pauses, cancels));
        }

        [Fact]
        public void UIModuleWorksOnlyInUIModeAndSubmitClicksSelection()
        {
            StartGame();
            var module = Find<InputSystemUIInputModule>();
            var clicks = 0;
            var exit = Named("Exit").GetComponent<UnityEngine.UI.Button>();
            exit.onClick.AddListener(() => clicks++);
            // Exit is selected so that Enter, as submit, clicks it.
            EventSystem.current.SetSelectedGameObject(exit.gameObject);

            Resolve<AppStateService>().SetState(AppState.Gameplay);
            Tap(Key.Enter);
            // In Gameplay the UI module is disabled, so Enter clicks nothing.
            Assert.False(module.enabled);
            Assert.Equal(0, clicks);

            Resolve<AppStateService>().SetState(AppState.MainMenu);
            Tap(Key.Enter);
            Assert.True(module.enabled);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void InteractionInputIsReadOnlyInGameplay()
        {
            StartGame();
            var reader = new InteractionInputReader(Resolve<ICommonInput>(),
                Resources.Load<InputActionAsset>("Inputs/GameplayActions"));
            reader.Initialize();
            int pressed = 0, released = 0;
            reader.InteractPressed += () => pressed++;
            reader.InteractReleased += () => released++;

            // Before Gameplay, E raises no press.
            Tap(Key.E);
            Assert.Equal(0, pressed);

            Resolve<AppStateService>().SetState(AppState.Gameplay);
            InputDevicesState.SetKey(Key.E, true);
            // Holding mouse button 1 counts as rotate.
            InputDevicesState.SetMouseButton(1, true);
            InputDevicesState.MoveMouse(new Vector2(3f, -2f));
            InputDevicesState.Scroll(1f);
            EngineLoop.Step();
            Assert.True(reader.IsInteractHeld && reader.IsRotateHeld);
            // Pointer delta equals the mouse move of that frame.
            Assert.Equal(new Vector2(3f, -2f), reader.PointerDelta);
            Assert.True(reader.ScrollDelta > 0f);
            Assert.Equal("<Keyboard>/e", reader.InteractBinding.path);

            InputDevicesState.SetKey(Key.E, false);
            EngineLoop.Step();
            // One press and one release are counted.
            Assert.Equal((1, 1), (pressed, released));
            // With no movement in the next frame, the delta falls back to zero.
            Assert.Equal(Vector2.zero, reader.PointerDelta);
        }

        [Fact]
        public void CharacterInputReadsWasdMouseAndJumpOnlyInGameplay()
        {
            StartGame();
            var reader = new CharacterInputReader(Resolve<ICommonInput>());
            reader.Initialize();
            var jumps = 0;
            reader.JumpPressed += () => jumps++;

            // Loading is set so that held W and a tapped Space yield no move and no jump.
            Resolve<AppStateService>().SetState(AppState.Loading);
            InputDevicesState.SetKey(Key.W, true);
            Tap(Key.Space);
            Assert.Equal((Vector2.zero, 0), (reader.Move, jumps));

            Resolve<AppStateService>().SetState(AppState.Gameplay);
            // W is still held from before, so W plus D gives (1, 1) normalized, about (0.707,
            // 0.707).
            InputDevicesState.SetKey(Key.D, true);
            InputDevicesState.MoveMouse(new Vector2(5f, 1f));
            EngineLoop.Step();
            Assert.Equal(new Vector2(1f, 1f).normalized, reader.Move);
            // Look gives the raw mouse delta.
            Assert.Equal(new Vector2(5f, 1f), reader.Look);
            Tap(Key.Space);
            Assert.Equal(1, jumps);
        }
    }
}
