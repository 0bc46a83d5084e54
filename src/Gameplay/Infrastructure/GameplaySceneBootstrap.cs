/*
 * Sets up the gameplay scene in three phases driven by the SceneBootstrap base.
 * ProcessRegistrations stores the scene arguments and registers gameplay services. Initialize
 * spawns the hero and wires the weather, story flow, feedback, objectives and baby care found
 * among the scene roots. Run then either plays the new-game introduction or starts gameplay at
 * once, and StartGameplay is the shared end point that sets the Gameplay state, enables hero
 * control and locks the cursor. The component's own Update drives all registered controllers each
 * frame, and the ending radio and return-to-menu callbacks are handed to the game flow controller.
 */
using System;
using System.Threading;
using _Project.Develop.Runtime.Configs.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.ConfigsManagement;
using _Project.Develop.Runtime.Utilities.CoroutinesManagement;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    /// <summary>Точка входа gameplay-сцены.</summary>
    public class GameplaySceneBootstrap : SceneBootstrap
    {
        [SerializeField] private CommonInputUIBinding _uiInput;
        [SerializeField] private Transform _spawnPosition;
        [Header("New Game Intro")]
        [SerializeField] private AudioClip _introStaticBefore;
        [SerializeField] private AudioClip _introRadioVoice;
        [SerializeField] private AudioClip _introStaticAfter;
        [FormerlySerializedAs("_introMixer")]
        [SerializeField] private AudioMixerGroup _cinematicMixer;
        /// <summary>
        /// Noise level for the intro radio, limited by the inspector to 0 through 1.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _introRadioNoise = 0.22f;
        [SerializeField, Min(0f)] private float _introEyeOpeningSeconds = 1.1f;
        [SerializeField, Min(0f)] private float _introBlurSeconds = 1f;
        /// <summary>
        /// How long the skip input must be held during the intro; the inspector keeps it at 0.1
        /// seconds or more.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _introSkipHoldSeconds = 1.25f;
        [Header("Ending")]
        [SerializeField] private AudioClip _endingRadioVoice;
        [SerializeField] private Color _endingSubtitleColor = new Color32(244, 229, 174, 255);

        private DIContainer _container;
        private GameplayInputArgs _inputArgs;
        private AppStateService _appState;
        private ICommonInput _input;
        private ControllersUpdateService _controllersUpdateService;
        private MainHeroHolderService _heroHolderService;
        private IDialogueService _dialogues;
        private Camera _heroCamera;
        private HeroStoryFeedback _storyFeedback;
        /// <summary>
        /// Stove whose cooling is paused for the intro; the intro's finally block resumes it and
        /// clears this field.
        /// </summary>
        private StoveController _introStove;

        /// <inheritdoc />
        public override void ProcessRegistrations(DIContainer container, IInputSceneArgs sceneArgs = null)
        {
            // Null arguments are allowed, but any other argument type is rejected.
            if (sceneArgs != null && sceneArgs is not GameplayInputArgs)
            {
                throw new ArgumentException("Expected GameplayInputArgs.", nameof(sceneArgs));
            }
            // Stays null when no arguments are passed; every PlayIntro check uses ?. so this case
            // starts gameplay without the intro.
            _inputArgs = sceneArgs as GameplayInputArgs;
            _container = container;
            _appState = _container.Resolve<AppStateService>();
            _input = _container.Resolve<ICommonInput>();
            GameplayContextRegistrations.Process(_container);
        }

        /// <inheritdoc />
        public override System.Collections.IEnumerator Initialize()
        {
            Debug.Log($"Инициализация игровой сцены");
            // The UI binding needs the concrete reader; the cast throws InvalidCastException if
            // the resolved ICommonInput is of another type.
            _uiInput.Initialize((CommonInputReader)_input);
            _dialogues = _container.Resolve<IDialogueService>();
            DialogueModule.BindSceneActions(gameObject.scene, _dialogues);
            _controllersUpdateService = _container.Resolve<ControllersUpdateService>();
            var provider = _container.Resolve<ConfigsProviderService>();
            var heroConfig = provider.GetConfig<HeroConfig>();
            var factory = _container.Resolve<HeroFactory>();

            var hero = factory.Create(heroConfig, _spawnPosition.position);
            // Registers the character body with the scene's object owner so its lifetime follows
            // the scene rather than the Hero wrapper.
            _container.Resolve<SceneUnityObjects>().Own(hero.Character);
            _heroHolderService = _container.Resolve<MainHeroHolderService>();
            _heroHolderService.SetHero(hero);
            var scene = gameObject.scene;
            var roots = scene.GetRootGameObjects();
            LorvoTec.Weather.BlizzardAtmosphereController blizzard = null;
            // Only the first root that contains a blizzard controller is used; the search stops
            // there.
            foreach (var root in roots)
            {
                blizzard = root.GetComponentInChildren<LorvoTec.Weather.BlizzardAtmosphereController>();
                if (blizzard != null)
                {
                    break;
                }
            }
            // Takes the first Camera under the character, which may be null; weather following and
            // story feedback then receive that null.
            _heroCamera = hero.Character.GetComponentInChildren<Camera>();
            if (blizzard != null && _heroCamera != null)
            {
                blizzard.SetFollowTarget(_heroCamera.transform);
            }

            // Story setup may return no flow; in that case the first GameFlowController found
            // under the scene roots is used instead.
            var gameFlow = HouseStorySetup.Install(roots, _dialogues, out var dragDoor,
                out var babyCare);
            if (gameFlow == null)
            {
                foreach (var root in roots)
                {
                    gameFlow = root.GetComponentInChildren<GameFlowController>();
                    if (gameFlow != null)
                    {
                        break;
                    }
                }
            }

            if (gameFlow != null)
            {
                if (blizzard != null)
                {
                    // Forwards each day change to the blizzard so the weather follows the story.
                    gameFlow.DayChanged += blizzard.SetDay;
                }
                // The bootstrap's ending radio and menu-return methods become callbacks of the
                // flow, which decides when to call them.
                gameFlow.Initialize(hero, _spawnPosition, _appState, PlayEndingRadioAsync,
                    ReturnToMenu, _inputArgs?.PlayIntro == true, _cinematicMixer, _dialogues);
                if (_inputArgs?.PlayIntro == true)
                {
                    _introStove = gameFlow.Stove;
                    // Cooling is paused only when the intro will play, and RunIntroductionAsync
                    // resumes it when the intro ends.
                    _introStove?.SuspendCooling(true);
                }
                if (blizzard != null && blizzard.ScreenFrost != null)
                {
                    blizzard.ScreenFrost.Bind(gameFlow.Stove, _appState);
                }
                _storyFeedback = gameObject.AddComponent<HeroStoryFeedback>();
                _storyFeedback.Configure(hero.Character, _heroCamera, gameFlow, dragDoor, _appState,
                    _cinematicMixer, blizzard, _dialogues);
                // Objectives are optional: without the resource at this path no objectives object
                // is created.
                var objectivesPrefab = Resources.Load<StoryObjectives>("Story/StoryObjectives");
                if (objectivesPrefab != null)
                {
                    Instantiate(objectivesPrefab, transform).Bind(gameFlow, _appState);
                }
                gameFlow.EnteringFinalStove += _storyFeedback.BeginFinale;
                if (babyCare != null)
                {
                    babyCare.BindPlayback(_appState, _heroCamera, _cinematicMixer);
                }
            }

            // All setup happens synchronously, so the coroutine finishes in its first step.
            yield break;
        }

        /// <inheritdoc />
        public override void Run()
        {
            if (_inputArgs?.PlayIntro == true)
            {
                // The task is not awaited: Run returns at once, and the introduction starts
                // gameplay itself when it finishes. Destroying the component cancels it.
                RunIntroductionAsync(destroyCancellationToken);
                return;
            }
            StartGameplay();
        }

        private async System.Threading.Tasks.Task RunIntroductionAsync(CancellationToken token)
        {
            // Missing static clips count as 0.35 seconds each, and the voice adds 0.1 seconds of
            // padding. With no clips at all this gives 0.7 seconds; adding the default eye opening
            // and blur plus 4.6 gives 7.4 seconds for the feedback intro.
            float narrationDuration = (_introStaticBefore != null ? _introStaticBefore.length : 0.35f)
                + (_introStaticAfter != null ? _introStaticAfter.length : 0.35f)
                + (_introRadioVoice != null ? _introRadioVoice.length + 0.1f : 0f);
            _storyFeedback?.BeginIntroduction(narrationDuration + _introEyeOpeningSeconds
                + _introBlurSeconds + 4.6f);
            // The cursor is hidden for the intro; StartGameplay later locks it as well.
            Cursor.visible = false;
            var source = CreateCinematicAudioSource();
            // The transition service is created only for this intro and is parented to this
            // transform.
            var transition = new DayTransitionService(_appState, transform, 0f);
            try
            {
                // Looks up the input hint icon for that binding path from the icons config, to
                // show as the skip prompt.
                var skipIcon = _container.Resolve<ConfigsProviderService>()
                    .GetConfig<_Project.Develop.Runtime.Configs.UI.Interaction.InputHintIconsConfig>()
                    .Find("<Keyboard>/e");

                // The radio sequence runs as a callback with its own token: static, voiced
                // broadcast, then static again.
                await transition.PlayIntroductionAsync(_heroCamera,
                    async radioToken =>
                    {
                        await PlayIntroClipAsync(source, _introStaticBefore, radioToken);
                        await PlayCinematicVoiceAsync("IntroRadioBroadcast", source,
                            _introRadioVoice, radioToken);
                        await PlayIntroClipAsync(source, _introStaticAfter, radioToken);
                    }, _introEyeOpeningSeconds, _introBlurSeconds, _introRadioNoise,
                    skipIcon, _introSkipHoldSeconds, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { }
            catch (Exception exception)
            {
                // Any failure other than cancellation is logged and swallowed, so the finally
                // block still starts gameplay.
                Debug.LogException(exception, this);
            }
            finally
            {
                // The audio source and stove are cleaned up on every exit, including skip, failure
                // and cancellation.
                ReleaseCinematicAudioSource(source);
                if (_introStove != null)
                {
                    _introStove.SuspendCooling(false);
                }
                _introStove = null;
                // Gameplay starts only if the component was not destroyed and is still active, so
                // a torn-down scene is not switched back into Gameplay.
                if (!token.IsCancellationRequested && isActiveAndEnabled)
                {
                    StartGameplay();
                }
            }
        }

        private async System.Threading.Tasks.Task PlayEndingRadioAsync(CancellationToken token)
        {
            // Without an ending clip the callback completes at once, so the flow continues
            // immediately.
            if (_endingRadioVoice == null)
            {
                return;
            }
            var source = CreateCinematicAudioSource();
            try
            {
                await PlayCinematicVoiceAsync("EndingRadioBroadcast", source,
                    _endingRadioVoice, token, _endingSubtitleColor);
            }
            finally
            {
                ReleaseCinematicAudioSource(source);
            }
        }

        private async System.Threading.Tasks.Task PlayCinematicVoiceAsync(string node,
            AudioSource source, AudioClip clip, CancellationToken token,
            Color? subtitleColor = null)
        {
            if (clip == null)
            {
                return;
            }
            var result = await _dialogues.PlayVoicedAsync(node, source, clip, token, subtitleColor);
            // Cancellation is checked after the dialogue returns, so a cancelled broadcast does
            // not fall back to plain playback.
            token.ThrowIfCancellationRequested();
            // When the dialogue system cannot voice the node, the clip still plays on its own
            // without subtitles.
            if (result is DialogueResult.Unavailable or DialogueResult.Failed)
            {
                await PlayIntroClipAsync(source, clip, token);
            }
        }

        /// <summary>
        /// Each call adds a new 2D source routed to the cinematic mixer; the caller must release it
        /// with ReleaseCinematicAudioSource.
        /// </summary>
        private AudioSource CreateCinematicAudioSource()
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.outputAudioMixerGroup = _cinematicMixer;
            source.spatialBlend = 0f;
            return source;
        }

        /// <summary>
        /// Stops playback before destroying, so the sound ends with the component; a null or
        /// already destroyed source is ignored.
        /// </summary>
        private static void ReleaseCinematicAudioSource(AudioSource source)
        {
            if (source == null)
            {
                return;
            }
            source.Stop();
            Destroy(source);
        }

        /// <summary>
        /// Waits on the audio DSP clock rather than frame time, so the wait tracks actual audio
        /// playback.
        /// </summary>
        private static async System.Threading.Tasks.Task PlayIntroClipAsync(AudioSource source,
            AudioClip clip, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (clip != null)
            {
                source.PlayOneShot(clip);
            }
            // A missing clip is replaced by 0.35 seconds of waiting, keeping the same pacing as
            // the narration estimate above.
            double end = AudioSettings.dspTime + (clip != null ? clip.length : 0.35f);
            while (AudioSettings.dspTime < end)
            {
                // Checks once per frame, and the token cancels the wait between frames.
                await UnityEngine.Awaitable.NextFrameAsync(token);
            }
        }

        private void StartGameplay()
        {
            _appState.SetState(AppState.Gameplay);
            _storyFeedback?.FinishIntroduction();
            // Assumes a hero was set in Initialize; control is enabled only here, after the intro
            // if one played.
            _heroHolderService.Hero.EnableControl();
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            Debug.Log("Игровая сцена запущена");
        }

        private void Update()
        {
            // The service is null until Initialize resolves it, so frames before that do nothing.
            _controllersUpdateService?.Update(Time.deltaTime);
        }

        /// <summary>
        /// Resolves the switcher and performer on each call, so the scene switch runs on the shared
        /// coroutine performer.
        /// </summary>
        private void ReturnToMenu()
        {
            var switcher = _container.Resolve<SceneSwitcherService>();
            var coroutines = _container.Resolve<ICoroutinesPerformer>();
            coroutines.StartPerform(switcher.ProcessSwitchTo(Scenes.MainScene));
        }
    }
}
