/*
 * Starts the game against settings saves and checks that graphics, audio-mixer, locale and mouse
 * values reach the engine. A save is written either before the first StartGame, through a
 * SaveLoadService built here, or by the running game's own service, and it is read back at the
 * next StartGame after ResetEngine. Mixer parameters are compared in decibels, so a linear volume
 * v shows as 20·log10(v): a volume of 1 reads 0 dB and 0.8 reads about -1.94 dB. The popup test
 * drives the settings UI by clicking named objects and watches both the locale event and a
 * LocalizedString.
 */
using System.IO;
using _Project.Develop.Runtime.Utilities.DataManagement;
using _Project.Develop.Runtime.Utilities.DataManagement.DataRepository;
using _Project.Develop.Runtime.Utilities.DataManagement.KeysStorage;
using _Project.Develop.Runtime.Utilities.DataManagement.Serializers;
using _Project.Develop.Runtime.Utilities.Foundation.Text;
using _Project.Develop.Runtime.Utilities.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class SettingsTests : EngineTest
    {
        [Fact]
        public void FirstStartAppliesNormalizedDefaults()
        {
            StartGame();

            // With no save, the expected values are quality level 2, 1920×1080 borderless full
            // screen, vSync on and no frame cap (targetFrameRate -1). These are not the values
            // Defaults() builds.
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.Equal((1920, 1080, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal((1, -1), (QualitySettings.vSyncCount, Application.targetFrameRate));
            Assert.Equal(0f, Volume("MasterVolume"), 3);
            Assert.Equal(20f * System.MathF.Log10(0.8f), Volume("SoundVolume"), 3);
            Assert.Equal("ru", LocalizationSettings.SelectedLocale.Identifier.Code);
        }

        [Fact]
        public void SavedSettingsAreRestoredAndInvalidSaveFallsBackToDefaults()
        {
            SettingsData saved = Defaults();
            saved.IsVSyncEnabled = false;
            saved.FrameRateLimit = FrameRateLimit.FPS144;
            saved.MasterVolume = 0.5f;
            saved.LanguageCode = "en";
            // The save is written before StartGame, so the game finds it on its first load. vSync
            // off gives vSyncCount 0, which lets the 144 limit show in targetFrameRate.
            Save(saved);
            StartGame();
            Assert.Equal((0, 144), (QualitySettings.vSyncCount, Application.targetFrameRate));
            // A linear 0.5 is about -6.02 dB.
            Assert.Equal(20f * System.MathF.Log10(0.5f), Volume("MasterVolume"), 3);
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);

            // One NaN field makes the whole save be dropped. Master volume returns to 0 dB and the
            // language to ru, although the save still says en.
            saved.MasterVolume = float.NaN;
            Save(saved);
            ResetEngine();
            StartGame();
            Assert.Equal(0f, Volume("MasterVolume"), 3);
            Assert.Equal("ru", LocalizationSettings.SelectedLocale.Identifier.Code);
        }

        [Fact]
        public void WrittenBackSettingsAreReadAtNextStart()
        {
            StartGame();
            var settings = Resolve<SettingsService>();
            SettingsData changed = settings.GetSnapshot();
            // Quality 7 does not survive the round trip, because the next start shows level 2.
            // Sensitivity 2 is kept.
            changed.QualityIndex = 7;
            changed.MouseSensitivity = 2f;
            settings.UpdateSettings(changed);
            // WriteTo fills a fresh object from the service's current values, and SaveAsync must
            // finish within one second.
            var written = new SettingsData();
            settings.WriteTo(written);
            Assert.True(Resolve<ISaveLoadService>().SaveAsync(written).Wait(1000));

            ResetEngine();
            StartGame();
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Assert.Equal(2f, Resolve<SettingsService>().MouseSensitivity);
        }

        [Fact]
        public void LanguageChosenInSettingsPopupSwitchesLocalizedTexts()
        {
            StartGame();
            var localizer = Resolve<ITextLocalizer>();
            var loading = new LocalizedString("UI", "Loading");
            string shown = null;
            loading.StringChanged += text => shown = text;
            var localeChanges = 0;
            // Counts locale switches, so the click on English can be required to cause exactly
            // one.
            LocalizationSettings.SelectedLocaleChanged += _ => localeChanges++;
            // These are the texts before switching; the same keys are checked in English below.
            Assert.Equal("Низкое", localizer.Get("UI", "Low"));
            Assert.Equal("Играть", Label("Play"));

            // Opens the settings popup, its game tab and the language dropdown, then picks the
            // item labelled English.
            Click("Settings");
            Click("GameTab");
            Click("Language");
            Assert.Equal("Язык", Label("Language"));
            Click("Item 1: English");

            Assert.Equal(1, localeChanges);
            Assert.Equal("Low", localizer.Get("UI", "Low"));
            Assert.Equal("Loading...", shown);
            // A key missing from the table comes back unchanged.
            Assert.Equal("No such key", localizer.Get("UI", "No such key"));
            Assert.Equal("Language", Label("Language"));
            Assert.Equal("Play", Label("Play"));
        }

        [Fact]
        public void MouseSensitivityChangeIsClampedAndAnnounced()
        {
            StartGame();
            var settings = Resolve<SettingsService>();
            float announced = 0f;
            settings.MouseSensitivityChanged += value => announced = value;

            SettingsData data = settings.GetSnapshot();
            // 50 is above the allowed range, so both the stored value and the event argument are
            // clamped to 3.
            data.MouseSensitivity = 50f;
            settings.ReadFrom(data);

            Assert.Equal(3f, announced);
            Assert.Equal(3f, settings.MouseSensitivity);
        }

        /// <summary>
        /// Returns the text of the first TMP_Text under the object with that name.
        /// </summary>
        private static string Label(string name) => Named(name).GetComponentInChildren<TMP_Text>().text;

        private static SettingsData Defaults()
        {
            return new SettingsData
            {
                ScreenMode = FullScreenMode.Windowed, ResolutionWidth = 1280, ResolutionHeight = 720,
                IsVSyncEnabled = true, FrameRateLimit = FrameRateLimit.FPS60, QualityIndex = 1,
                MasterVolume = 1f, MusicVolume = 1f, SfxVolume = 1f, MouseSensitivity = 1f, LanguageCode = "ru",
            };
        }

        private static void Save(SettingsData data)
        {
            // The service is built here because the game is not running yet; the tests show the
            // game reads at start what this writes.
            var service = new SaveLoadService(new JsonDataSerializer(), new FileDataRepository(), new TypeNameKeysStorage());
            Assert.True(service.SaveAsync(data).Wait(1000));
        }

        private static float Volume(string parameter)
        {
            // GetFloat reports false for a parameter the mixer does not expose, and that fails the
            // test instead of yielding a value.
            Assert.True(Resources.Load<AudioMixer>("Audio/MainMixer").GetFloat(parameter, out float value));
            return value;
        }
    }
}
