/*
 * Runs the gameplay scene through the scene switcher or the menu's Play button and drives it with
 * simulated keys, mouse and clicks. It checks the hero, HUD, intro, pause and settings popups, and
 * the way back to the main menu. StartGameplay skips the intro and waits for the switch coroutine,
 * so those tests begin in the Gameplay state. Hold keeps a key down across many frames, where Tap
 * lasts one frame. App state, time scale and cursor lock are checked together to confirm the state
 * each transition leaves.
 */
using System.Linq;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.UI.Gameplay.Pause;
using _Project.Develop.Runtime.UI.MainScene;
using _Project.Develop.Runtime.UI.Settings;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class GameplaySceneTests : EngineTest
    {
        [Fact]
        public void SceneStartsWithHeroAndHudThenGivesLiveControl()
        {
            StartGameplay(playIntro: false);

            var hero = Find<Character>();
            // The hero spawns within 0.1 of (0, 0.05, 0) with its camera as a child.
            Assert.True(Vector3.Distance(new Vector3(0f, 0.05f, 0f), hero.transform.position) < 0.1f);
            Assert.NotNull(hero.GetComponentInChildren<Camera>());
            Assert.True(Find<GameplayUIRoot>().Crosshair.activeInHierarchy);
            Assert.Equal(AppState.Gameplay, Resolve<AppStateService>().Current);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));

            float yaw = hero.transform.eulerAngles.y;
            // The mouse move is set before holding W, so that turning and walking are both checked
            // over the same half second.
            InputDevicesState.MoveMouse(new Vector2(100f, 0f));
            Hold(Key.W, 0.5f);
            Assert.True(hero.transform.position.magnitude > 0.5f);
            Assert.NotEqual(yaw, hero.transform.eulerAngles.y);
        }

        [Fact]
        public void PlayRunsIntroWithRadioSubtitlesAndHoldingESkipsIt()
        {
            StartGame();
            Assert.True(PointerSimulator.Click(Named("Play")));
            Assert.True(EngineLoop.RunUntil(() => Shown("Радио")), "no radio subtitles");
            // The intro runs in the DayTransition state with the hero already spawned.
            Assert.Equal(AppState.DayTransition, Resolve<AppStateService>().Current);
            Assert.NotNull(Find<Character>());

            // Holding E for 1.5 s skips the rest of the intro.
            Hold(Key.E, 1.5f);
            Assert.True(EngineLoop.RunUntil(() => Resolve<AppStateService>().Current == AppState.Gameplay, 2f));
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void HoldingEWhileTheEyesOpenSkipsTheRestAndLeavesNoEyelids()
        {
            StartGame();
            Assert.True(PointerSimulator.Click(Named("Play")));
            Assert.True(EngineLoop.RunUntil(() => Shown("ДЕНЬ 1"), 60f), "no day card");
            var eyelid = (RectTransform)Named("Top bar").transform;

            // The day card lasts 1.4 s and the eyes then open over 1.1 s; the 1.25 s hold ends between.
            EngineLoop.Run(0.55f);
            Hold(Key.E, 1.3f);
            Assert.Equal(AppState.Gameplay, Resolve<AppStateService>().Current);
            // A zero height means the top eyelid bar is fully open after the skip.
            Assert.Equal(0f, eyelid.sizeDelta.y);
        }

        [Fact]
        public void PauseStopsTimeAndResumeRestoresGameplay()
        {
            StartGameplay(playIntro: false);

            Tap(Key.Escape);
            Assert.NotNull(Find<PausePopupView>());
            // Pause sets time scale to 0, frees the cursor and selects the Resume button.
            Assert.Equal((0f, CursorLockMode.None, true), (Time.timeScale, Cursor.lockState, Cursor.visible));
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);

            // A second Escape closes the pause popup and restores time, state and cursor lock.
            Tap(Key.Escape);
            EngineLoop.Run(0.5f);
            Assert.True(Find<PausePopupView>() == null);
            Assert.Equal((1f, AppState.Gameplay), (Time.timeScale, Resolve<AppStateService>().Current));
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));

            // The popup is reopened to check that clicking Resume also returns to Gameplay.
            Tap(Key.Escape);
            Assert.True(PointerSimulator.Click(Named("Resume")));
            EngineLoop.Run(0.5f);
            Assert.Equal(AppState.Gameplay, Resolve<AppStateService>().Current);
        }

        [Fact]
        public void SettingsOverPauseLocksPauseButtonsUntilClosedAndItsSensitivitySliderTurnsTheHero()
        {
            StartGameplay(playIntro: false);
            Tap(Key.Escape);

            Assert.True(PointerSimulator.Click(Named("Settings")));
            EngineLoop.Run(0.5f);
            Assert.NotNull(Find<SettingsPopupView>());
            // Pause buttons stay non-interactable while settings are open over them.
            Assert.False(Named("Resume").GetComponent<Button>().IsInteractable());
            Click("GameTab");
            // Down and then Right move to the sensitivity control and raise it; the final yaw
            // check depends on this change.
            Tap(Key.DownArrow);
            Tap(Key.RightArrow);
            // Escape closes settings only, leaving the pause popup open.
            Tap(Key.Escape);
            Assert.NotNull(Find<PausePopupView>());

            EngineLoop.Run(0.5f);
            Assert.True(Find<SettingsPopupView>() == null);
            Assert.True(Named("Resume").GetComponent<Button>().IsInteractable());
            // Closing settings returns the selection to the Settings button.
            Assert.Equal("Settings", EventSystem.current.currentSelectedGameObject.name);

            Click("Resume");
            EngineLoop.Run(0.5f);
            Transform hero = Find<Character>().transform;
            float yaw = hero.eulerAngles.y;
            InputDevicesState.MoveMouse(new Vector2(100f, 0f));
            EngineLoop.Run(0.1f);
            // A 100-unit horizontal mouse move must turn the hero by 12.9 degrees, rounded to two
            // decimals, at the raised sensitivity.
            Assert.Equal(12.9f, Mathf.DeltaAngle(yaw, hero.eulerAngles.y), 2);
        }

        [Fact]
        public void MainMenuFromPauseDisposesTheSceneAndTheMenuWorks()
        {
            StartGameplay(playIntro: false);
            Tap(Key.Escape);

            Assert.True(PointerSimulator.Click(Named("MainMenu")));
            Assert.True(EngineLoop.RunUntil(() => Find<MainSceneScreenView>() != null && !LoadingScreenShown()));
            Assert.Equal((AppState.MainMenu, CursorLockMode.None, true),
                (Resolve<AppStateService>().Current, Cursor.lockState, Cursor.visible));
            Assert.True(Find<Character>() == null && Find<GameplayUIRoot>() == null);

            // The Gameplay state is forced inside the menu scene to show that Escape opens no
            // pause popup there.
            Resolve<AppStateService>().SetState(AppState.Gameplay);
            Tap(Key.Escape);
            Assert.True(Find<PausePopupView>() == null);
            Resolve<AppStateService>().SetState(AppState.MainMenu);
            // Exit asks for confirmation instead of quitting at once.
            Assert.True(PointerSimulator.Click(Named("Exit")));
            EngineLoop.Step();
            Assert.NotNull(Find<_Project.Develop.Runtime.UI.Confirm.ConfirmPopupView>());
        }

        private void StartGameplay(bool playIntro)
        {
            StartGame();
            // Run blocks until the switch coroutine ends, with the intro turned off.
            Run(Resolve<SceneSwitcherService>().ProcessSwitchTo(Scenes.Gameplay, new GameplayInputArgs(playIntro)));
            Assert.Equal(AppState.Gameplay, Resolve<AppStateService>().Current);
        }

        private static bool Shown(string text) => Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
            .Any(t => t.isActiveAndEnabled && t.text.Contains(text));

        /// <summary>
        /// The extra Step after release lets input see the key go up before the caller checks
        /// anything.
        /// </summary>
        private static void Hold(Key key, float seconds)
        {
            InputDevicesState.SetKey(key, true);
            EngineLoop.Run(seconds);
            InputDevicesState.SetKey(key, false);
            EngineLoop.Step();
        }
    }
}
