/*
 * Drives the main menu as a player would. Each test starts the game through the base class, finds
 * UI by name or type, clicks or taps keys, and checks selection, popups, saved settings and the
 * switch to gameplay. ArgsBootstrap is built for the gameplay scene, so the Play test can catch
 * the arguments passed to it.
 */
using System.Collections;
using System.Linq;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.UI.Confirm;
using _Project.Develop.Runtime.UI.LoadingScreen;
using _Project.Develop.Runtime.UI.Settings;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class MenuTests : EngineTest
    {
        [Fact]
        public void StartShowsLocalizedLoadingScreenThenMenu()
        {
            SceneManager.LoadSceneAsync(Scenes.GameEntryPoint, LoadSceneMode.Single);
            // Two steps let the loading screen appear before the menu is ready.
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.True(LoadingScreenShown());
            Assert.Equal("Загрузка...", Find<StandardLoadingScreen>().GetComponentInChildren<TMP_Text>().text);

            StartGame();
            // Buttons come back in no set order, so their names are sorted before comparing.
            Assert.Equal(new[] { "Exit", "Play", "Settings" }, Buttons().Select(b => b.name).OrderBy(n => n));
            // Play starts as the selected object for navigation.
            Assert.Equal("Play", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void ExitAsksForConfirmation()
        {
            StartGame();
            Click("Exit");
            Assert.NotNull(Find<ConfirmPopupView>());
            Assert.Equal("Выйти из игры?", Text("Message"));
            // While the popup is open, a click on Play must not get through.
            Assert.False(PointerSimulator.Click(Named("Play")));

            Click("Cancel");
            EngineLoop.Run(0.5f);
            Assert.True(Find<ConfirmPopupView>() == null);
            // Cancel returns the selection to the Exit button that opened the popup.
            Assert.Equal("Exit", EventSystem.current.currentSelectedGameObject.name);

            Click("Exit");
            // Escape also closes the popup.
            InputDevicesState.SetKey(Key.Escape, true);
            EngineLoop.Run(0.5f);
            InputDevicesState.SetKey(Key.Escape, false);
            Assert.True(Find<ConfirmPopupView>() == null);

            var quit = false;
            // Confirm quits the application, which the test sees through Application.quitting.
            Application.quitting += () => quit = true;
            Click("Exit");
            Click("Confirm");
            Assert.True(quit);
        }

        [Fact]
        public void SettingsPopupAppliesAndSavesChanges()
        {
            StartGame();
            Click("Settings");
            var view = Find<SettingsPopupView>();
            Assert.NotNull(view);
            // The menu's CanvasGroup stops being interactable while settings are open.
            Assert.False(Find<_Project.Develop.Runtime.UI.MainScene.MainSceneScreenView>().GetComponent<CanvasGroup>().interactable);
            Assert.Equal("Высокое", Control<TMP_Dropdown>("Quality").captionText.text);

            Click("AudioTab");
            Assert.Null(Named("GraphicsPanel"));
            // Down moves to the master volume slider, and Left lowers it by one step, expected to
            // leave 0.9.
            Tap(Key.DownArrow);
            Tap(Key.LeftArrow);
            Assert.Equal(0.9f, Control<Slider>("MasterVolume").value, 4);
            Assert.True(Resources.Load<AudioMixer>("Audio/MainMixer").GetFloat("MasterVolume", out float decibels));
            // The mixer receives the linear volume as decibels: 20 × log10(0.9) ≈ -0.92 dB.
            Assert.Equal(20f * System.MathF.Log10(0.9f), decibels, 3);
            // The change is already saved through ISaveLoadService and reads back with status
            // Success.
            var saved = Resolve<ISaveLoadService>().LoadAsync<SettingsData>().Result;
            Assert.Equal((LoadStatus.Success, 0.9f), (saved.Status, saved.Data.MasterVolume));

            Click("Close");
            EngineLoop.Run(0.5f);
            Assert.True(Find<SettingsPopupView>() == null);
            Assert.True(Find<_Project.Develop.Runtime.UI.MainScene.MainSceneScreenView>().GetComponent<CanvasGroup>().interactable);
            // Closing restores interactability and selects the Settings button again.
            Assert.Equal("Settings", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void HoverGrowsLabelAndPlaysSoundOncePerEntry()
        {
            StartGame();
            var play = Named("Play");
            var audio = Find<_Project.Develop.Runtime.UI.MainScene.MainSceneScreenView>().GetComponent<AudioSource>();
            var trigger = play.GetComponent<EventTrigger>();

            // Entering plays the hover sound, and half a second later the label has grown to 1.12.
            trigger.OnPointerEnter(new PointerEventData(EventSystem.current));
            EngineLoop.Step();
            Assert.True(audio.isPlaying);
            EngineLoop.Run(0.5f);
            Assert.Equal(1.12f, play.GetComponentInChildren<TMP_Text>().rectTransform.localScale.x, 3);

            // A second enter without an exit plays nothing.
            trigger.OnPointerEnter(new PointerEventData(EventSystem.current));
            EngineLoop.Step();
            Assert.False(audio.isPlaying);
            trigger.OnPointerExit(new PointerEventData(EventSystem.current));
            EngineLoop.Run(0.5f);
            Assert.Equal(1f, play.GetComponentInChildren<TMP_Text>().rectTransform.localScale.x, 3);
            // After an exit, the next enter plays again.
            trigger.OnPointerEnter(new PointerEventData(EventSystem.current));
            EngineLoop.Step();
            Assert.True(audio.isPlaying);
        }

        [Fact]
        public void PlaySwitchesToGameplaySceneWithIntro()
        {
            StartGame();
            IInputSceneArgs args = null;
            // The gameplay scene is defined to build an ArgsBootstrap whose callback stores the
            // args it receives.
            SceneManager.Define(Scenes.Gameplay, () => new GameObject("Gameplay").AddComponent<ArgsBootstrap>().Received = a => args = a);

            Assert.True(PointerSimulator.Click(Named("Play")));
            Assert.True(LoadingScreenShown());
            Assert.True(EngineLoop.RunUntil(() => args != null));
            // Play from the menu asks for the intro.
            Assert.True(((GameplayInputArgs)args).PlayIntro);
        }

        private static string Text(string name) => Named(name).GetComponent<TMP_Text>().text;

        private static T Control<T>(string name) where T : Component => Named(name).GetComponent<T>();

        private static Button[] Buttons() =>
            Object.FindObjectsByType<Button>(FindObjectsSortMode.None);

        /// <summary>
        /// ProcessRegistrations hands the scene args to Received, and the other steps do nothing.
        /// </summary>
        private class ArgsBootstrap : SceneBootstrap
        {
            public System.Action<IInputSceneArgs> Received;

            public override void ProcessRegistrations(DIContainer container, IInputSceneArgs sceneArgs = null) =>
                Received(sceneArgs);

            public override IEnumerator Initialize()
            {
                yield break;
            }

            public override void Run()
            {
            }
        }
    }
}
