/*
 * Drives the dialogue service through the running game. Each test starts the game, builds a
 * gameplay container on top of the scene container and plays a node. It then checks the dialogue
 * view's window, line text, typing reveal, input mode and the task's result. StartDialogues must
 * run first, because Window, Line, Text and Choices all read the view it stores and tests resolve
 * input from the container it builds. Time moves only through EngineLoop, so every check on
 * typing, line changes or completion follows an explicit Run, Step, RunUntil or Tap.
 */
using System.Threading.Tasks;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class DialogueTests : EngineTest
    {
        /// <summary>
        /// Gameplay-level container built by StartDialogues for each test; it is null until that
        /// call.
        /// </summary>
        private DIContainer _container;
        /// <summary>
        /// Dialogue view found after the gameplay container is initialized; all view helpers below
        /// read their children from it.
        /// </summary>
        private DialogueView _view;

        [Fact]
        public void TimedNodeTypesEachLineForItsTimeAndCompletes()
        {
            IDialogueService dialogues = StartDialogues();
            // Timed mode at 1 s per line: the first line is expected partly typed at 0.3 s, fully
            // shown at 1.6 s and replaced by the second line at 1.9 s.
            Task<DialogueResult> play = dialogues.PlayAsync("StoryWake1", DialogueAdvanceMode.Timed, 1f);
            EngineLoop.Run(0.3f);
            Assert.True(Window.activeSelf);
            Assert.Equal("Дом занесло снегом по самые окна.", Line.text);
            // At 0.3 s into a 1 s line only part of the text is revealed, so the limit must sit
            // between 5 and 20 characters.
            Assert.InRange(Line.maxVisibleCharacters, 5, 20);
            // Timed playback leaves input in Gameplay mode, unlike manual playback in the next
            // test, which switches to UI.
            Assert.Equal(CommonInputMode.Gameplay, _container.Resolve<ICommonInput>().CurrentMode);

            // At 1.6 s in total the line is fully revealed but still on screen, so typing finishes
            // before the line's time runs out.
            EngineLoop.Run(1.3f);
            // A limit far above the line's length shows that the reveal limit has been lifted
            // rather than counted up to the last character.
            Assert.True(Line.maxVisibleCharacters > 1000);
            Assert.Equal("Дом занесло снегом по самые окна.", Line.text);
            EngineLoop.Run(0.3f);
            Assert.Equal("Надо растопить печь, пока малыш не замёрз.", Line.text);
            // RunUntil returns false when its time limit passes first, hence the Assert.True
            // around it.
            Assert.True(EngineLoop.RunUntil(() => play.IsCompleted, 3f));
            Assert.Equal(DialogueResult.Completed, play.Result);
            Assert.False(Window.activeSelf);
        }

        [Fact]
        public void ManualNodeTakesUIInputAndConfirmFinishesTypingThenAdvances()
        {
            IDialogueService dialogues = StartDialogues();
            var input = _container.Resolve<ICommonInput>();
            // The cursor is locked and hidden first, so the test can see manual playback free it
            // and then restore exactly this state when it ends.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            Task<DialogueResult> play = dialogues.PlayAsync("StoryWake1");
            EngineLoop.Run(0.2f);
            // Manual playback switches input to UI mode, unlocks the cursor and shows it.
            Assert.Equal((CommonInputMode.UI, CursorLockMode.None, true), (input.CurrentMode, Cursor.lockState, Cursor.visible));
            // While a line is still typing, the advance prompt shows the skip caption and the
            // Space key label.
            Assert.Equal(("Пропустить", "SPACE"), (Text("Window/Advance/Caption").text, Text("Window/Advance/Key/Text").text));
            Assert.True(Line.maxVisibleCharacters < 15);

            // The first Space finishes typing instead of advancing, and the caption changes to the
            // continue wording.
            Tap(Key.Space);
            Assert.True(Line.maxVisibleCharacters > 1000);
            Assert.Equal("Далее", Text("Window/Advance/Caption").text);
            // Three seconds without input do not advance a manual line.
            EngineLoop.Run(3f);
            Assert.Equal("Дом занесло снегом по самые окна.", Line.text);

            Tap(Key.Space);
            Assert.Equal("Надо растопить печь, пока малыш не замёрз.", Line.text);
            // Two taps per line: the first completes typing of the second line and the second
            // moves past the last line, which ends the node.
            Tap(Key.Space);
            Tap(Key.Space);
            Assert.True(EngineLoop.RunUntil(() => play.IsCompleted, 1f));
            Assert.Equal(DialogueResult.Completed, play.Result);
            Assert.Equal((CommonInputMode.Gameplay, CursorLockMode.Locked, false), (input.CurrentMode, Cursor.lockState, Cursor.visible));
        }

        [Fact]
        public void VoicedNodePlaysItsClipAndShowsEachLineWithinItsCue()
        {
            IDialogueService dialogues = StartDialogues();
            var source = new GameObject("Radio").AddComponent<AudioSource>();
            var clip = Resources.Load<AudioClip>("Audio/Radio/IntroRadioVoice");
            var amber = new Color(1f, 0.8f, 0.3f);
            // Checkpoints at 1, 2.1 and 5.9 s are measured from this mark, taken 0.1 s after the
            // current DSP time.
            double start = AudioSettings.dspTime + 0.1;
            // The colour passed here is the tint expected on the subtitle text.
            Task<DialogueResult> play = dialogues.PlayVoicedAsync("IntroRadioBroadcast", source, clip, default, amber);

            EngineLoop.RunUntil(() => AudioSettings.dspTime >= start + 1);
            Assert.True(source.isPlaying);
            Assert.Same(clip, source.clip);
            Assert.Equal(("Радио", "Штормовое предупреждение. Метель продлится не меньше пяти дней."), (Text("Window/Speaker").text, Line.text));
            // Half a second into its cue the voiced line is already fully revealed.
            Assert.True(Line.maxVisibleCharacters > 1000);
            Assert.Equal(amber, Line.color);
            // Voiced playback places the window at these anchor values.
            Assert.Equal(new Vector2(.14f, .065f), ((RectTransform)Window.transform).anchorMin);
            EngineLoop.RunUntil(() => AudioSettings.dspTime >= start + 2.1);
            Assert.StartsWith("Дороги занесены", Line.text);
            EngineLoop.RunUntil(() => AudioSettings.dspTime >= start + 5.9);
            Assert.Equal("Оставайтесь дома и берегите тепло.", Line.text);
            // The last line is on screen but the task is still running; completion waits for the
            // clip, as the later clip-length check shows.
            Assert.False(play.IsCompleted);

            Assert.True(EngineLoop.RunUntil(() => play.IsCompleted, 1f));
            Assert.Equal(DialogueResult.Completed, play.Result);
            Assert.True(AudioSettings.dspTime >= start + clip.length);
            Assert.False(Window.activeSelf);
            // After completion the service leaves the audio source without a clip.
            Assert.Null(source.clip);
        }

        [Fact]
        public void SecondRequestIsBusyMissingNodeFailsAndEscapeOrModeChangeCancels()
        {
            IDialogueService dialogues = StartDialogues();
            var input = _container.Resolve<ICommonInput>();
            Task<DialogueResult> timed = dialogues.PlayAsync("StoryWake1", DialogueAdvanceMode.Timed, 1f);
            // One frame lets the timed dialogue become active before the second request.
            EngineLoop.Step();
            // Result is read without running any frames, so a Busy answer must come back as an
            // already completed task.
            Assert.Equal(DialogueResult.Busy, dialogues.PlayAsync("SootheBaby").Result);
            // Pausing the app cancels the running dialogue.
            Resolve<AppStateService>().SetState(AppState.Paused);
            Assert.True(EngineLoop.RunUntil(() => timed.IsCompleted, 0.5f));
            Assert.Equal(DialogueResult.Cancelled, timed.Result);
            Assert.False(Window.activeSelf);
            // While paused, a new request is answered at once with Unavailable.
            Assert.Equal(DialogueResult.Unavailable, dialogues.PlayAsync("SootheBaby", DialogueAdvanceMode.Timed, 1f).Result);

            Resolve<AppStateService>().SetState(AppState.Gameplay);
            // A node name the project lacks is answered at once with Failed.
            Assert.Equal(DialogueResult.Failed, dialogues.PlayAsync("NoSuchNode").Result);
            Task<DialogueResult> manual = dialogues.PlayAsync("StoryWake1");
            EngineLoop.Run(0.2f);
            // Escape during manual playback cancels the dialogue and returns input to Gameplay
            // mode.
            Tap(Key.Escape);
            Assert.True(EngineLoop.RunUntil(() => manual.IsCompleted, 0.5f));
            Assert.Equal(DialogueResult.Cancelled, manual.Result);
            Assert.Equal(CommonInputMode.Gameplay, input.CurrentMode);
            Assert.False(Window.activeSelf);
        }

        [Fact]
        public void IntroRadioWithoutItsNodePlaysTheBareClipWithoutSubtitles()
        {
            StartGame();
            // The runner resource gets a project whose program defines only a node titled Other,
            // so the intro radio node cannot be found.
            var project = ScriptableObject.CreateInstance<YarnProject>();
            project.compiledYarnProgram = System.Text.Encoding.UTF8.GetBytes("title: Other\n---\nТишина.\n===\n");
            Resources.Load<DialogueRunner>("Dialogues/DialogueRunner").YarnProject = project;
            Assert.True(PointerSimulator.Click(Named("Play")));
            // Cinematic returns null before the gameplay bootstrap exists, and the property
            // pattern treats that as not playing.
            Assert.True(EngineLoop.RunUntil(() => Cinematic() is { isPlaying: true }));

            double start = AudioSettings.dspTime;
            EngineLoop.RunUntil(() => AudioSettings.dspTime >= start + 4);
            Assert.True(Cinematic().isPlaying);
            // The bootstrap's source is expected to report playing while it has no clip assigned.
            Assert.Null(Cinematic().clip);
            // No active text may carry the radio speaker label, so no subtitles were shown.
            Assert.DoesNotContain(Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None), t => t.isActiveAndEnabled && t.text.Contains("Радио"));
            // The intro still reaches Gameplay, within 15 s.
            Assert.True(EngineLoop.RunUntil(() => Resolve<AppStateService>().Current == AppState.Gameplay, 15f));
        }

        [Fact]
        public void ChoiceKeysMoveTheSelectionAndConfirmFollowsThePickedOption()
        {
            IDialogueService dialogues = StartDialogues();
            Task<DialogueResult> play = dialogues.PlayAsync("OldRadio");
            EngineLoop.Run(0.2f);
            // The first Space completes typing of the opening line and the second advances to the
            // choice.
            Tap(Key.Space);
            Tap(Key.Space);
            Button[] choices = Choices();
            Assert.Equal(new[] { "Покрутить ручку", "Выключить" }, System.Array.ConvertAll(choices, c => c.GetComponentInChildren<TMP_Text>().text));
            // The first option starts out selected.
            Assert.Same(choices[0].gameObject, EventSystem.current.currentSelectedGameObject);

            // S and the down arrow both move the selection down, and the up arrow moves it back.
            Tap(Key.S);
            Assert.Same(choices[1].gameObject, EventSystem.current.currentSelectedGameObject);
            Tap(Key.UpArrow);
            Assert.Same(choices[0].gameObject, EventSystem.current.currentSelectedGameObject);
            Tap(Key.DownArrow);
            // Down selects the second option and Enter confirms it, so the line that follows that
            // option appears.
            Tap(Key.Enter);
            Assert.Equal("Тишина. Только ветер за стеной.", Line.text);
            // Option buttons are hidden once a choice is made.
            Assert.Empty(Choices());
            Assert.True(EngineLoop.RunUntil(() => play.IsCompleted, 1.5f));
            Assert.Equal(DialogueResult.Completed, play.Result);
        }

        [Fact]
        public void UsingAnInteractableWithStartDialogueActionPlaysItsNodeAndAnInterruptRestartsIt()
        {
            IDialogueService dialogues = StartDialogues();
            // A 20 x 1 x 20 cube centred at y = -0.5 has its top face at y = 0, so the hero
            // spawned at 0.05 stands on it.
            GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(20f, 1f, 20f);
            var config = _container.Resolve<ConfigsProviderService>().GetConfig<HeroConfig>();
            _container.Resolve<HeroFactory>().Create(config, new Vector3(0f, 0.05f, 0f)).EnableControl();
            // Nothing else updates the controllers in this setup, so the Ticker drives the hero
            // each frame.
            new GameObject("Ticker").AddComponent<Ticker>().Service = _container.Resolve<ControllersUpdateService>();
            GameObject radio = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The radio sits 1.2 m ahead of the hero's start on +z and 1.5 m up.
            radio.transform.position = new Vector3(0f, 1.5f, 1.2f);
            radio.transform.localScale = Vector3.one * 0.4f;
            // The object stays inactive while components are added and fields set, so their Awake
            // and OnEnable run only after activation, with the fields already filled.
            radio.SetActive(false);
            var action = radio.AddComponent<StartDialogueAction>();
            SerializedFields.Set(action, "_nodeId", "StoryWake1");
            SerializedFields.Set(action, "_advanceMode", DialogueAdvanceMode.Timed);
            SerializedFields.Set(action, "_secondsPerLine", 0.5f);
            var use = radio.AddComponent<InteractableObject>();
            SerializedFields.Set(use, "_successActions", new MonoBehaviour[] { action });
            radio.SetActive(true);
            // Binding hands the dialogue service to the scene's dialogue actions, including the
            // one just added.
            DialogueModule.BindSceneActions(radio.scene, dialogues);
            EngineLoop.Run(0.1f);

            // Using the radio starts its node, and the interactable stays busy while the dialogue
            // runs.
            Tap(Key.E);
            Assert.True(use.IsBusy);
            Assert.True(EngineLoop.RunUntil(() => Line.text.StartsWith("Надо"), 3f));
            // Using it again during the second line restarts the node from its first line.
            Tap(Key.E);
            EngineLoop.Step();
            Assert.Equal("Дом занесло снегом по самые окна.", Line.text);
            // Busy clears only when the restarted dialogue ends.
            Assert.True(EngineLoop.RunUntil(() => !use.IsBusy, 5f));
            Assert.False(Window.activeSelf);
        }

        /// <summary>
        /// Starts the game, then builds a gameplay container as a child of the scene container and
        /// registers and initializes the gameplay services. It sets the Gameplay state, because
        /// dialogues are refused while Paused. Finally it finds the view that the helpers read.
        /// </summary>
        private IDialogueService StartDialogues()
        {
            StartGame();
            _container = new DIContainer(SceneContainer());
            GameplayContextRegistrations.Process(_container);
            _container.Initialize();
            Resolve<AppStateService>().SetState(AppState.Gameplay);
            IDialogueService dialogues = _container.Resolve<IDialogueService>();
            _view = Find<DialogueView>();
            return dialogues;
        }

        /// <summary>
        /// Null until the gameplay bootstrap exists; callers must allow for that.
        /// </summary>
        private static AudioSource Cinematic() => Find<GameplaySceneBootstrap>()?.GetComponent<AudioSource>();

        private GameObject Window => _view.transform.Find("Window").gameObject;

        private TMP_Text Line => Text("Window/Line");

        private TMP_Text Text(string path) => _view.transform.Find(path).GetComponent<TMP_Text>();

        /// <summary>
        /// Only active buttons are kept, so an empty array means no choice is on screen.
        /// </summary>
        private Button[] Choices() => System.Array.FindAll(
            _view.transform.Find("Window/Choices").GetComponentsInChildren<Button>(), b => b.gameObject.activeInHierarchy);
    }
}
