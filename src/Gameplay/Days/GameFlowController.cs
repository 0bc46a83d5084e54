/*
 * Runs a five-day story in one scene. Initialize wires the hero, app state, dialogue service and
 * world events, then StartDay builds that day's scenario object and applies the world layout.
 * Player actions (sleep, stay with the baby, give warmth, enter the stove) check the matching Can*
 * property and then run through DayTransitionService, while _transitioning blocks overlapping
 * transitions. Baby-fed, fuel-burned and pickup events queue story dialogue nodes, which Update
 * plays one at a time. On days 3 and 4 a sacrifice prop is put in the hero's hand, and burning it
 * makes Update move to the next day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using _Project.Develop.Runtime.Configs.Gameplay;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Hero;

using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.Infrastructure.AppStates;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    /// <summary>The scene-level spine: configures one baby/stove/scenario for each day and moves on to the next day.</summary>
    [DisallowMultipleComponent]
    public sealed class GameFlowController : MonoBehaviour
    {
        /// <summary>
        /// Supplies the baby, stove, doors and per-day config. IsConfigured(day) gates the first
        /// day, every later day change and the sleep and warmth actions.
        /// </summary>
        [SerializeField] private DayWorldState _world;
        [SerializeField] private AudioSource _dayFourBranchSound;
        [Header("Day 3 · Sacrifice")]
        [SerializeField] private Carryable _sacrificeHandPrefab;
        [SerializeField] private AudioSource _sacrificeImpact;
        
        /// <summary>
        /// FuelItem of the sacrifice prop in play: a hand on day 3, legs on day 4. It is null while
        /// no prop exists. A non-null value blocks CanGiveWarmth and switches ObjectiveIndex to 9
        /// or 10.
        /// </summary>
        private FuelItem _sacrificeHand;
        /// <summary>
        /// Set by OnFuelBurned when the prop burns on day 3 or 4. Update then requests the next
        /// day, and MoveToDayAsync treats that move as a sacrifice transition. ClearSacrifice
        /// resets it.
        /// </summary>
        private bool _sacrificeBurned;
        /// <summary>
        /// Day 4 supplies. StartDay resets both for days 1 to 4.
        /// </summary>
        private bool _hasSaw;
        private bool _hasBandage;
        /// <summary>
        /// Set through BindSaw and passed as the tool transform to the day 4 sacrifice animation.
        /// </summary>
        private Transform _saw;
        
        [Tooltip("Day to start in the editor and development builds.")]
        [SerializeField, Range(1, 5)] private int _startDay = 1;
        /// <summary>
        /// Sleep heat used only when the day has no DayConfig.
        /// </summary>
        [SerializeField, HideInInspector] private float _sleepHeat = 25f;
        [SerializeField, Min(0)] private float _fadeDuration = 0.6f;
        [SerializeField, HideInInspector] private bool _requireAxeOnDayTwo = true;
        /// <summary>
        /// Passed to the sacrifice animation and to the sacrifice variant of the day transition.
        /// </summary>
        [SerializeField] private DayTransitionService.SacrificeTiming _sacrificeTiming = new DayTransitionService.SacrificeTiming();

        /// <summary>
        /// Dialogue nodes waiting to play, in order. _queuedLines keeps each node from being queued
        /// twice in the same day, even after it has played. StartDay clears both.
        /// </summary>
        private readonly Queue<string> _lines = new();
        private readonly HashSet<string> _queuedLines = new();
        private IDialogueService _dialogues;
        /// <summary>
        /// True while PlayNextLineAsync awaits a line, so that Update cannot start a second line.
        /// </summary>
        private bool _speaking;
        
        private CarrySlot _carry;
        private ItemDefinition _handDefinition;
        private Material _handMaterial;
        private IDayScenario _scenario;
        private AudioSource _painSource;
        private Hero.Hero _hero;
        private Transform _fallbackSpawn;
        private AppStateService _appState;
        private DayTransitionService _transition;
        /// <summary>
        /// Set during the sacrifice, the ending and day moves. While it is set, every Can* property
        /// except CanPullBranch is false, MoveToDayAsync refuses, and Update holds both the
        /// dialogue queue and the burn-driven day request.
        /// </summary>
        private bool _transitioning;
        private Func<CancellationToken, Task> _playEndingRadio;
        private Action _returnToMenu;

        public int CurrentDay { get; private set; }
        internal StoveController Stove => _world != null ? _world.Stove : null;
        public event Action<int> DayChanged;
        internal event Action EnteringFinalStove;
        internal event Action HandCut;
        /// <summary>
        /// Also needs the next day to be configured, so sleep is never offered on the last
        /// configured day.
        /// </summary>
        public bool CanSleep => isActiveAndEnabled && !_transitioning &&
                                (_scenario?.CanSleep ?? false) && _world != null &&
                                _world.IsConfigured(CurrentDay + 1);
        public bool CanStayWithBaby => isActiveAndEnabled && !_transitioning &&
                                       _scenario is ThirdDayScenario { CanStayWithBaby: true };

        /// <summary>
        /// Covers two cases: day 3 after staying with the baby when day 4 is configured, or day 4
        /// when its scenario allows it and day 5 is configured. Both cases also need no sacrifice
        /// prop to exist and none to have burned.
        /// </summary>
        public bool CanGiveWarmth =>
            isActiveAndEnabled
            && !_transitioning
            && (_scenario is ThirdDayScenario scenario
                && scenario.StayedWithBaby
                && _world.IsConfigured(4)
                && _sacrificeHand == null
                && !_sacrificeBurned
        || _scenario is FourthDayScenario fourth
                && fourth.CanGiveWarmth
                && _world.IsConfigured(5)
                && _sacrificeHand == null
                && !_sacrificeBurned);
        public bool CanPullBranch => false;
        public bool CanEnterStove => isActiveAndEnabled && !_transitioning && _scenario is FifthDayScenario { CanEnterStove: true };
        
        internal void Initialize(
            Hero.Hero hero,
            Transform fallbackSpawn,
            AppStateService appState,
            Func<CancellationToken, Task> playEndingRadio,
            Action returnToMenu,
            bool newGame,
            UnityEngine.Audio.AudioMixerGroup mixer,
            IDialogueService dialogues)
        {
            // Editor and development builds that are not a new game start at _startDay (1 to 5);
            // every other case starts at day 1. For example, continuing in the editor with
            // _startDay 3 starts day 3.
            int day = !newGame && (Application.isEditor || Debug.isDebugBuild) ? _startDay : 1;
            // Returns before any reference is stored or any event subscribed. _transition then
            // stays null, so MoveToDayAsync always reports Unavailable.
            if (_world == null || !_world.IsConfigured(day))
            {
                Debug.LogError("Assign the day world state, stove and feeding zone before starting Game Flow.", this);
                return;
            }

            _hero = hero;
            _fallbackSpawn = fallbackSpawn;
            _appState = appState;
            _dialogues = dialogues;
            _playEndingRadio = playEndingRadio;
            _returnToMenu = returnToMenu;
            _transition = new DayTransitionService(appState, transform, _fadeDuration, short.MaxValue);
            // Pain audio is routed to the given mixer group and shared by the sacrifice and ending
            // sequences.
            _painSource = gameObject.AddComponent<AudioSource>();
            _painSource.playOnAwake = false;
            _painSource.outputAudioMixerGroup = mixer;
            // Both subscriptions are undone in OnDestroy.
            _world.Baby.Fed += OnBabyFed;
            _world.Stove.FuelItemBurned += OnFuelBurned;
            // Pickup story lines only work when the hero's character has a CarrySlot.
            _carry = hero.Character.GetComponent<CarrySlot>();
            if (_carry != null)
            {
                _carry.ItemPickedUp += OnItemPickedUp;
            }

            // Runs last because StartDay reads _hero, _fallbackSpawn and the world.
            StartDay(day);
        }

        internal async Task<InteractionResult> SleepAsync(CancellationToken token)
        {
            if (!CanSleep)
            {
                return InteractionResult.Unavailable("Сначала нужно покормить ребёнка и растопить печь.");
            }

            // Day 1 has its own sleep line and later days share one. The line is awaited in full
            // before the transition starts.
            await SpeakAsync(CurrentDay == 1 ? "StorySleep1" : "StorySleep2", token);
            return await MoveToDayAsync(CurrentDay + 1, token);
        }

        internal InteractionResult StayWithBaby()
        {
            if (!CanStayWithBaby)
            {
                return InteractionResult.Unavailable("Сейчас это действие недоступно.");
            }

            ((ThirdDayScenario)_scenario).StayWithBaby();
            // Queued instead of spoken, so Update plays it once no transition is running.
            QueueLine("StoryBabySilence");
            
            return InteractionResult.Success();
        }

        internal async Task<InteractionResult> GiveWarmthAsync(CancellationToken token)
        {
            if (!CanGiveWarmth)
            {
                return InteractionResult.Unavailable("Сейчас это действие недоступно.");
            }

            // Day 4 needs both supplies. Day 3 does not check them.
            if (CurrentDay == 4 && (!_hasSaw || !_hasBandage))
            {
                await SpeakAsync("NeedSawAndBandage", token);
                return InteractionResult.Rejected("Нужны пила и бинт.");
            }
            return await BeginSacrificeAsync(token);
        }

        internal void BindSaw(Transform saw)
        {
            _saw = saw;
        }

        internal bool NeedsSaw => CurrentDay == 4 && !_hasSaw;
        internal bool NeedsBandage => CurrentDay == 4 && !_hasBandage;

        /// <summary>
        /// True marks the saw and false marks the bandage. Repeated calls change nothing further,
        /// and the result is always Success.
        /// </summary>
        internal InteractionResult CollectSupplies(bool saw)
        {
            if (saw)
            {
                _hasSaw = true;
            }
            else
            {
                _hasBandage = true;
            }
            return InteractionResult.Success();
        }

        /// <summary>
        /// Plays the node at once and waits for it, bypassing the queue, with a 2.5 second timed
        /// advance. Does nothing when there is no dialogue service.
        /// </summary>
        internal async Task SpeakAsync(string node, CancellationToken token)
        {
            if (_dialogues != null)
            {
                await _dialogues.PlayAsync(node, DialogueAdvanceMode.Timed, 2.5f, token);
            }
        }

        /// <summary>
        /// HashSet.Add returns false for a node already queued that day, so duplicates are dropped.
        /// </summary>
        internal void QueueLine(string node)
        {
            if (_queuedLines.Add(node))
            {
                _lines.Enqueue(node);
            }
        }

        /// <summary>
        /// Called every frame from Update without being awaited; _speaking keeps the calls from
        /// overlapping. The head is peeked rather than dequeued, so a Busy result leaves it to
        /// retry on a later frame. It is dequeued only if it is still at the head, because StartDay
        /// may have cleared the queue during playback.
        /// </summary>
        private async Task PlayNextLineAsync()
        {
            if (_speaking || _dialogues == null || _lines.Count == 0)
            {
                return;
            }
            _speaking = true;
            try
            {
                string node = _lines.Peek();
                // The destroy token stops playback when this component is destroyed.
                var result = await _dialogues.PlayAsync(node, DialogueAdvanceMode.Timed, 2.55f, destroyCancellationToken);
                if (result != DialogueResult.Busy && _lines.Count > 0 && _lines.Peek() == node)
                {
                    _lines.Dequeue();
                }
            }
            finally
            {
                // Clears the flag even after cancellation or an exception. Without it, no later
                // line would play.
                _speaking = false;
            }
        }

        private void OnItemPickedUp(Carryable item)
        {
            if (item.TryGetComponent<SpringAxeController>(out _) && CurrentDay == 2)
            {
                QueueLine("StoryAxeFound");
            }
            // Matches any item whose type id contains "baby", ignoring case, and queues the food
            // line for days 1, 4 and 5.
            if (item.Item.TypeId.Contains("baby", StringComparison.OrdinalIgnoreCase))
            {
                if (CurrentDay == 1)
                {
                    QueueLine("StoryFood1");
                }
                if (CurrentDay == 4)
                {
                    QueueLine("StoryFood4");
                }
                if (CurrentDay == 5)
                {
                    QueueLine("StoryFood5");
                }
            }
        }

        /// <summary>
        /// Needs a camera, a CarrySlot that can pick something up, and the gameplay state. Day 4
        /// cuts the legs with the bound saw. Day 3 cuts the hand with whatever axe
        /// FindAnyObjectByType returns, which may be none.
        /// </summary>
        private async Task<InteractionResult> BeginSacrificeAsync(CancellationToken token)
        {
            Camera camera = _hero.Character.GetComponentInChildren<Camera>();
            CarrySlot carry = _hero.Character.GetComponent<CarrySlot>();
            if (camera == null || carry == null || !carry.CanPickUp || _appState.Current != AppState.Gameplay)
            {
                return InteractionResult.Unavailable("Сейчас это действие недоступно.");
            }
            _transitioning = true;
            try
            {
                // Cancels when either the caller's token fires or this object is destroyed.
                using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, destroyCancellationToken);
                bool legs = CurrentDay == 4;
                var axe = legs ? null : FindAnyObjectByType<SpringAxeController>();
                await _transition.PlaySacrificeAsync(camera, legs ? _saw : axe != null ? axe.transform : null,
                    _sacrificeImpact, _sacrificeTiming, lifetime.Token,
                    null, _painSource, legs);
                // A cancellation that arrives as the animation ends throws here, before any prop
                // exists, so the catch block only clears the blur.
                lifetime.Token.ThrowIfCancellationRequested();
                // CreateSacrificeLegs and CreateSacrificeHand share one ItemDefinition and one
                // Material; each call re-initialises the definition and recolours the material.
                Carryable prop = legs ? CreateSacrificeLegs() : CreateSacrificeHand();
                _sacrificeHand = prop.GetComponent<FuelItem>();
                _sacrificeHand.RequiresRelease = true;
                // If the prop cannot be placed in the hand, this throws so that the catch block
                // destroys it.
                if (!carry.PlaceInHand(prop))
                {
                    throw new InvalidOperationException("Could not place the sacrifice prop in the player's grip.");
                }
                HandCut?.Invoke();
                carry.CanCarryAxe = false;
                _world.FinalStoveDoor?.Open();
                return InteractionResult.Success();
            }
            catch
            {
                // Any failure or cancellation destroys the prop, resets the burn flag and clears
                // the blur, then rethrows. The finally block still releases _transitioning.
                ClearSacrifice(true);
                throw;
            }
            finally
            {
                _transitioning = false;
            }
        }

        private Carryable CreateSacrificeLegs()
        {
            var root = new GameObject("Sacrifice Legs");
            root.transform.SetParent(transform, false);
            if (_handMaterial == null)
            {
                // One material is shared by both props and created only once; each prop sets its
                // own colour when it is built.
                _handMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            }
            // The colour is set on every call because the hand prop recolours the same material.
            _handMaterial.color = new Color(0.27f, 0.17f, 0.14f);

            // Runs for side -1 and then 1, mirroring each part to x = -0.095 and 0.095.
            for (int side = -1; side <= 1; side += 2)
            {
                AddHandPart(root.transform, "Trouser Leg", new Vector3(side * 0.095f, 0, -0.04f), new Vector3(0.17f, 0.16f, 0.55f));
                AddHandPart(root.transform, "Boot", new Vector3(side * 0.095f, 0.045f, 0.22f), new Vector3(0.18f, 0.25f, 0.23f));
            }

            var box = root.AddComponent<BoxCollider>();
            box.size = new Vector3(0.36f, 0.26f, 0.64f);
            root.AddComponent<FuelItem>();

            // Created once and re-initialised with the legs' id and name each time.
            if (_handDefinition == null)
            {
                _handDefinition = ScriptableObject.CreateInstance<ItemDefinition>();
            }
            _handDefinition.InitializeRuntime("story.sacrifice-legs", "Ноги");
            root.GetComponent<WorldItem>().SetDefinition(_handDefinition);

            return root.GetComponent<Carryable>();
        }

        private Carryable CreateSacrificeHand()
        {
            // The prefab is kept only if it has a FuelItem and CanPickUp is true; otherwise it is
            // destroyed and the procedural hand is built.
            if (_sacrificeHandPrefab != null)
            {
                Carryable prefabInstance = Instantiate(_sacrificeHandPrefab, transform);
                if (prefabInstance.TryGetComponent<FuelItem>(out _) && prefabInstance.CanPickUp)
                {
                    return prefabInstance;
                }
                Destroy(prefabInstance.gameObject);
                Debug.LogWarning("The sacrifice hand needs Carryable, WorldItem and FuelItem. Using the prototype.", this);
            }

            var root = new GameObject("Sacrifice Hand");
            root.transform.SetParent(transform, false);
            if (_handDefinition == null)
            {
                _handDefinition = ScriptableObject.CreateInstance<ItemDefinition>();
            }
            _handDefinition.InitializeRuntime("story.sacrifice-hand", "Рука");
            if (_handMaterial == null)
            {
                _handMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            }
            _handMaterial.color = new Color(0.57f, 0.35f, 0.28f);

            // The procedural fallback still reads as a hand: forearm, palm, four fingers and thumb.
            AddHandPart(root.transform, "Forearm", new Vector3(0, 0, -0.11f), new Vector3(0.087f, 0.08f, 0.25f));
            AddHandPart(root.transform, "Palm", new Vector3(0, 0, 0.06f), new Vector3(0.1f, 0.065f, 0.14f));
            for (int finger = 0; finger < 4; finger++)
            {
                // The offsets put the four fingers at x = -0.036, -0.012, 0.012 and 0.036, 0.024
                // apart.
                AddHandPart(root.transform, "Finger", new Vector3(-0.036f + finger * 0.024f, -0.005f, 0.15f), new Vector3(0.023f, 0.032f, 0.09f));
            }
            AddHandPart(root.transform, "Thumb", new Vector3(0.061f, 0, 0.07f), new Vector3(0.04f, 0.045f, 0.085f));

            var box = root.AddComponent<BoxCollider>();
            box.center = new Vector3(0.008f, 0, -0.02f);
            box.size = new Vector3(0.15f, 0.08f, 0.44f);
            root.AddComponent<FuelItem>();
            root.GetComponent<WorldItem>().SetDefinition(_handDefinition);
            return root.GetComponent<Carryable>();
        }

        /// <summary>
        /// Disables each cube's own collider so only the root BoxCollider is used, and gives every
        /// part the one shared material.
        /// </summary>
        private void AddHandPart(Transform parent, string name, Vector3 position, Vector3 size)
        {
            var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = name;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = position;
            part.transform.localScale = size;
            part.GetComponent<Renderer>().sharedMaterial = _handMaterial;
            part.GetComponent<Collider>().enabled = false;
        }

        private void OnFuelBurned(FuelItem fuel)
        {
            // The sacrifice check runs first, so burning the prop never also queues a stove line.
            if (CurrentDay is 3 or 4 && fuel == _sacrificeHand)
            {
                _sacrificeBurned = true;
            }
            else if (CurrentDay == 1 && _world.Stove.Heat >= 25f)
            {
                QueueLine("StoryStove1");
            }
            else if (CurrentDay == 2 && _world.Stove.Heat >= 25f)
            {
                QueueLine("StoryStove2");
            } 
            else if (CurrentDay == 3)
            {
                // On day 3 any other burned fuel queues this line. The dedup set lets it play only
                // once per day.
                QueueLine("StoryLastWood");
            }
        }

        private void ClearSacrifice(bool clearBlur = true)
        {
            if (_sacrificeHand != null)
            {
                var carryable = _sacrificeHand.GetComponent<Carryable>();
                // The prop is dropped from its holder before the GameObject is destroyed.
                if (carryable != null && carryable.Holder != null)
                {
                    carryable.Holder.Drop();
                }
                Destroy(_sacrificeHand.gameObject);
            }
            _sacrificeHand = null;
            _sacrificeBurned = false;
            if (clearBlur)
            {
                // _transition is null when Initialize returned early.
                _transition?.ClearBlur();
            }
        }

        internal InteractionResult PullBranch() => InteractionResult.Unavailable("Сейчас это действие недоступно.");

        /// <summary>
        /// Plays the ending and then returns to the menu. A cancellation propagates out of the
        /// await, and the menu callback is then skipped.
        /// </summary>
        internal async Task<InteractionResult> EnterStoveAsync(CancellationToken token)
        {
            if (!CanEnterStove || _appState.Current != AppState.Gameplay) return InteractionResult.Unavailable("Сейчас это действие недоступно.");
            _transitioning = true;
            try
            {
                using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, destroyCancellationToken);
                Camera camera = _hero.Character.GetComponentInChildren<Camera>();
                EnteringFinalStove?.Invoke();
                await _transition.PlayEndingAsync(camera != null ? camera.transform : null, _world.FinalStoveDestination, _playEndingRadio, lifetime.Token, _painSource);
                _returnToMenu();
                return InteractionResult.Success();
            }
            finally { _transitioning = false; }
        }

        private void OnBabyFed()
        {
            if (CurrentDay == 1)
            {
                QueueLine("StoryFed1");
            }
            if (CurrentDay == 4)
            {
                QueueLine("StoryFed4");
            }
            if (CurrentDay == 5)
            {
                QueueLine("StoryFed5");   
            }
        }
        
        private void Update()
        {
            // _appState is read without a null check. This branch is reached only once
            // _sacrificeBurned is set, which needs the stove subscription made in Initialize. It
            // returns so that nothing else runs on that frame.
            if (_sacrificeBurned && !_transitioning && _appState.Current == AppState.Gameplay)
            {
                // Not awaited. MoveToDayAsync sets _transitioning before its first await, so later
                // frames skip this branch, and StartDay's ClearSacrifice resets the burn flag.
                RequestDayAsync(CurrentDay + 1);
                return;
            }
            if (_appState?.Current == AppState.Gameplay && _scenario is FourthDayScenario fourthScenario)
            {
                // The day 4 scenario advances only during gameplay.
                fourthScenario.Update(Time.deltaTime);
            }
            if (_appState?.Current == AppState.Gameplay && !_transitioning)
            {
                // Dialogue waits while a transition is running.
                PlayNextLineAsync();
            }
        }

        public async void CompleteStoryDay()
        {
            // Day 4 always advances; day 3 advances only after the sacrifice has burned.
            if (CurrentDay == 4 || CurrentDay is 3 && _sacrificeBurned)
            {
                await RequestDayAsync(CurrentDay + 1);
            }
        }

        [ContextMenu("Debug / Start Selected Day")]
        private async void DebugStartDay()
        {
            if (Application.isPlaying && (Application.isEditor || Debug.isDebugBuild))
            {
                await RequestDayAsync(_startDay);
            }
        }

        /// <summary>
        /// Catches cancellation without logging and logs any other exception, so the callers that
        /// do not await it never miss an error.
        /// </summary>
        private async Task RequestDayAsync(int day)
        {
            try
            {
                await MoveToDayAsync(day, destroyCancellationToken);
            }
            catch (OperationCanceledException)
            {
                // The object or app left gameplay before the transaction reached its destination.
            }
            catch (Exception exception)
            {
                Debug.LogException(exception, this);
            }
        }

        private async Task<InteractionResult> MoveToDayAsync(int day, CancellationToken token)
        {
            // Refuses when Initialize did not finish, when outside gameplay, during another
            // transition, or when the target day is not configured.
            if (_transition == null || _appState.Current != AppState.Gameplay || _transitioning
                || _world == null || !_world.IsConfigured(day))
            {
                return InteractionResult.Unavailable("Переход между днями недоступен.");
            }
            _transitioning = true;
            try
            {
                using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(token, destroyCancellationToken);
                // A burned sacrifice followed by a move to the very next day counts as a sacrifice
                // transition. For example, a burn on day 3 followed by a request for day 4 passes
                // the camera, timing and CharacterController, and StartDay keeps the hero in
                // place. A debug jump to day 1 gets a plain transition.
                bool isSacrifice = _sacrificeBurned && day == CurrentDay + 1;
                Camera camera = isSacrifice ? _hero.Character.GetComponentInChildren<Camera>() : null;
                // StartDay runs as a callback inside the transition rather than after it.
                await _transition.RunAsync(
                    () => StartDay(day, isSacrifice),
                    lifetime.Token,
                    camera != null ? camera.transform : null,
                    isSacrifice ? _sacrificeTiming : null,
                    isSacrifice ? _hero.Character.GetComponent<CharacterController>() : null,
                    day);
                return InteractionResult.Success();
            }
            finally
            {
                _transitioning = false;
            }
        }

        private void StartDay(int day, bool stayInPlace = false)
        {
            // Clears the old day's prop, dialogue and scenario before CurrentDay changes.
            ClearSacrifice(true);
            _lines.Clear();
            _queuedLines.Clear();
            _scenario?.Dispose();
            CurrentDay = day;
            DayConfig config = _world.GetConfig(day);
            // Any day of 5 or above builds the final scenario. Without a config, the fallbacks are
            // _sleepHeat, 4 seconds of branch cooling and a 0.65 door fraction.
            _scenario = day switch
            {
                1 or 2 => new OrdinaryDayScenario(
                    _world.Baby, _world.Stove,
                    config != null ? config.SleepHeat : _sleepHeat,
                    _hero.Character.GetComponent<CarrySlot>(),
                    config != null ? config.RequireAxe : day == 2 && _requireAxeOnDayTwo),
                3 => new ThirdDayScenario(_world.Baby, _world.Stove, _world.DayThreeFuelSources),
                4 => new FourthDayScenario(_world.Baby, _world.Stove, config != null ? config.BranchCoolingSeconds : 4f),
                _ => new FifthDayScenario(_world.Baby, _world.FinalStoveDoor, config != null ? config.FinalDoorOpenFraction : 0.65f)
            };
            // Day 5 keeps whatever supplies day 4 collected.
            if (day <= 4)
            {
                _hasSaw = _hasBandage = false;
            }
            _world.Apply(day, _hero, _fallbackSpawn, stayInPlace);
            if (day is >= 1 and <= 4)
            {
                // Queued after the queue was cleared, so the wake line plays first. Day 5 has no
                // wake line.
                QueueLine("StoryWake" + day);
            }
            
            DayChanged?.Invoke(day);
        }

        /// <summary>
        /// Returns -1 before any scenario exists. A sacrifice prop gives 9, or 10 on day 4. On day
        /// 1 or 2, a missing axe on day 2 gives 2 and missing heat on day 2 gives 3. Otherwise an
        /// unfed baby gives 0, fed with the heat goal met gives 4, and fed without it gives 1. For
        /// example, day 1 with the baby fed and the stove cold gives 1.
        /// </summary>
        internal int ObjectiveIndex
        {
            get
            {
                if (_scenario == null)
                {
                    return -1;
                }
                if (_sacrificeHand != null)
                {
                    return CurrentDay != 4 ? 9 : 10;
                }
                if (_scenario is OrdinaryDayScenario ordinary)
                {
                    if (CurrentDay == 2 && ordinary.RequiresAxe && !ordinary.HasAxe)
                    {
                        return 2;
                    }
                    if (CurrentDay == 2 && !ordinary.HeatGoalMet)
                    {
                        return 3;
                    }
                    return !_world.Baby.IsFed ? 0 : ordinary.HeatGoalMet ? 4 : 1;
                }
                if (!_world.Baby.IsFed)
                {
                    return 0;
                }
                if (_scenario is ThirdDayScenario third)
                {
                    // Order of checks: 5 when nothing is chopped, 6 while boards remain, 8 after
                    // staying with the baby, 11 while the stove is not critical, otherwise 7.
                    return !third.HasChoppedSource ? 5 : third.BoardsRemaining > 0 ? 6 :
                        third.StayedWithBaby ? 8 :
                        !_world.Stove.IsCritical ? 11 : 7;
                }
                if (_scenario is FourthDayScenario)
                {
                    // 12 while a supply is missing, then 8 if the stove is critical, else 11.
                    return !_hasSaw || !_hasBandage ? 12 : _world.Stove.IsCritical ? 8 : 11;
                }
                if (_scenario is FifthDayScenario final)
                {
                    // 13 until the final door is open, then 14.
                    return !final.DoorOpen ? 13 : 14;
                }
                return -1;
            }
        }

        /// <summary>
        /// Disposes the scenario and removes the subscriptions. It also destroys the ItemDefinition
        /// and Material created at runtime, because destroying the GameObject does not free them.
        /// </summary>
        private void OnDestroy()
        {
            _scenario?.Dispose();
            if (_carry != null)
            {
                _carry.ItemPickedUp -= OnItemPickedUp;
            }
            ClearSacrifice(true);
            if (_handDefinition != null)
            {
                Destroy(_handDefinition);
            }
            if (_handMaterial != null)
            {
                Destroy(_handMaterial);
            }
            if (_world != null && _world.Baby != null)
            {
                _world.Baby.Fed -= OnBabyFed;
            }
            if (_world != null && _world.Stove != null)
            {
                _world.Stove.FuelItemBurned -= OnFuelBurned;
            }
            
        }
    }
}
