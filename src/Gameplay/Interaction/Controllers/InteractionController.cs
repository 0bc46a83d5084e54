/*
 * Controls player interaction each frame. It keeps a focused target from the scanner and acts on
 * input: it picks items up into the carry slot, drags doors, and handles single-hand crawling,
 * which grabs, pulls and releases. It also starts hold-to-interact or immediate interactions. Only
 * one async interaction runs at a time, tracked by _operation and _operationTarget. _version is
 * bumped on enable, disable and disabled input mode, so completions from older operations are
 * ignored. HUD-facing state is published through TargetChanged, ProgressChanged and
 * InteractionFinished.
 */
using System;
using System.Threading;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Controllers
{
    public class InteractionController : Controller
    {
        private readonly IInteractor _interactor;
        private readonly IInteractionScanner _scanner;
        private readonly IInteractionInput _input;
        private readonly ICommonInput _commonInput;
        private readonly float _holdDuration;
        private readonly CarrySlot _carrySlot;
        private readonly Character _character;
        private readonly SingleHandCrawl _crawl;
        /// <summary>
        /// Non-null exactly while ExecuteInteraction is awaiting, which is what IsBusy reports.
        /// </summary>
        private CancellationTokenSource _operation;
        private IInteractable _operationTarget;
        private IInteractable _holdTarget;
        private DragDoor _draggedDoor;
        private float _holdElapsed;
        /// <summary>
        /// Remembers last frame's "carrying and rotate held" state while crawling, so grabs and
        /// releases happen only on the edges.
        /// </summary>
        private bool _crawlButtonWasHeld;
        /// <summary>
        /// Compared against a captured copy in ExecuteInteraction to drop results of operations
        /// started before a disable or input shutdown.
        /// </summary>
        private int _version;

        public IInteractionTarget CurrentTarget { get; private set; }
        public bool CanPickUpTarget
        {
            get
            {
                // Picking up needs an idle controller, a carry slot that can take an item, and a
                // focused object with a Carryable the slot allows.
                if (IsBusy ||
                    _carrySlot == null ||
                    !_carrySlot.CanPickUp)
                    return false;

                Carryable carryable = FindCarryable();
                return carryable != null &&
                       carryable.CanPickUp &&
                       _carrySlot.Allows(carryable);
            }
        }
        public bool IsBusy => _operation != null;
        /// <summary>
        /// _holdDuration is at least 0.1, so this never divides by zero; e.g. 0.3 elapsed of 0.6
        /// gives 0.5.
        /// </summary>
        public float HoldProgress => Mathf.Clamp01(_holdElapsed / _holdDuration);
        private bool IsCrawling => _crawl != null && _character != null && _character.IsCrawling;
        private bool IsCarrying => _carrySlot != null && _carrySlot.HeldItem != null;

        /// <summary>
        /// True while a crawl grip, a door drag, or rotation of a carried item (when not crawling)
        /// is using PointerDelta.
        /// </summary>
        public bool BlocksLook => CanRun && ((_crawl?.HasGrip == true && IsCrawling) ||
                                             (_input.IsInteractHeld &&
                                              ((_draggedDoor != null && _draggedDoor.CanDrag) ||
                                               (IsCarrying && _input.IsRotateHeld && !IsCrawling))));

        public event Action<IInteractionTarget> TargetChanged;
        public event Action<InteractionResult> InteractionFinished;
        public event Action<float> ProgressChanged;
        private bool CanRun => IsEnabled &&
                               _commonInput.CurrentMode == CommonInputMode.Gameplay &&
                               _interactor.BodyTransform != null;

        public InteractionController(
            IInteractor interactor,
            IInteractionScanner scanner,
            IInteractionInput input,
            ICommonInput commonInput,
            float holdDuration,
            CarrySlot carrySlot = null,
            Camera camera = null)
        {
            _interactor = interactor ?? throw new ArgumentNullException(nameof(interactor));
            _scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));
            _input = input ?? throw new ArgumentNullException(nameof(input));
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
            _holdDuration = Mathf.Max(0.1f, holdDuration);
            _carrySlot = carrySlot;
            // Crawling is only set up when the body has a Character and a camera is given;
            // otherwise _crawl stays null and IsCrawling is false.
            _character = interactor.BodyTransform != null
                ? interactor.BodyTransform.GetComponent<Character>()
                : null;
            if (_character != null && camera != null)
                _crawl = new SingleHandCrawl(_character, camera);
        }

        protected override void OnEnable()
        {
            _version++;
            _input.InteractPressed += OnInteractPressed;
            _input.InteractReleased += ReleaseGrip;
            _commonInput.ModeChanged += OnModeChanged;
        }

        protected override void OnDisable()
        {
            _version++;
            _input.InteractPressed -= OnInteractPressed;
            _input.InteractReleased -= ReleaseGrip;
            _commonInput.ModeChanged -= OnModeChanged;
            // Disabling cancels any running interaction and drops grips and focus. The version
            // bump above keeps a late result from being reported.
            _operation?.Cancel();
            ReleaseGrip();
            SetTarget(null);
        }

        protected override void UpdateLogic(float deltaTime)
        {
            // A scripted carry grip keeps the item held even without the interact button.
            // Otherwise, releasing the button or losing CanRun drops everything.
            if (!CanRun || (!_input.IsInteractHeld && _carrySlot?.HasScriptedGrip != true))
            {
                ReleaseGrip();
            }
            else if (_draggedDoor != null)
            {
                if (_draggedDoor.CanDrag)
                    _draggedDoor.Drag(_input.PointerDelta);
                else
                    ReleaseGrip();
            }
            else if (_carrySlot != null && _carrySlot.HeldItem != null)
            {
                float delta = _input.ScrollDelta;
                if (delta != 0f)
                    _carrySlot.AdjustDistance(delta);
                // Rotation is suppressed while crawling because the pointer then drives the crawl
                // pull.
                _carrySlot.UpdateHeldRotation(_input.IsRotateHeld && !IsCrawling, _input.PointerDelta);
            }
            UpdateCrawl(deltaTime);

            // The target is refreshed before UpdateHold so the hold check compares against this
            // frame's focus.
            RefreshTarget();
            UpdateHold(deltaTime);
        }

        private void RefreshTarget()
        {
            // No focus while gripping, dragging, carrying, or running an interaction that cannot
            // be interrupted.
            if (!CanRun || _crawl?.HasGrip == true || _draggedDoor != null || IsCarrying ||
                (IsBusy && !CanInterruptCurrentOperation()))
            {
                SetTarget(null);
                return;
            }

            IInteractionTarget target = _scanner.FindTarget(CurrentTarget);
            // While busy, only the running operation's own target may stay focused, so pressing
            // again can interrupt it.
            if (IsBusy && target != _operationTarget)
                target = null;
            SetTarget(IsAlive(target) ? target : null);
        }

        private void OnInteractPressed()
        {
            if (!CanRun)
                return;
            // With a scripted grip, a press only releases that grip and starts nothing else.
            if (_carrySlot?.HasScriptedGrip == true)
            {
                _carrySlot.ReleaseScriptedGrip();
                RefreshTarget();
                return;
            }

            RefreshTarget();
            if (!CanRun || !IsAlive(CurrentTarget))
            {
                // Pressing with no focus while crawling tries a crawl grab with no carried body.
                if (CanRun && IsCrawling && !IsBusy && !IsCarrying)
                    _crawl.TryGrab(null);
                return;
            }

            ResetHold();
            // Order of precedence: pick up, then door drag, then hold-to-interact, then immediate
            // activation.
            if (CanPickUpTarget)
            {
                if (_carrySlot.TryPickUp(FindCarryable()))
                    SetTarget(null);
                return;
            }

            if (CurrentTarget is DragDoor door && !IsBusy &&
                door.CanDrag && door.CanInteract(_interactor))
            {
                _draggedDoor = door;
                SetTarget(null);
                return;
            }

            if (!(CurrentTarget is IInteractable interactable))
                return;

            if (interactable.HoldToInteract)
            {
                // Hold targets only start timing here. UpdateHold activates them once the duration
                // is reached.
                _holdTarget = interactable;
                return;
            }

            Activate(interactable);
        }

        private void UpdateHold(float deltaTime)
        {
            IInteractable target = _holdTarget;
            if (target == null)
                return;
            // Losing focus, a destroyed target or a released button cancels the hold and resets
            // progress to 0.
            if (target != CurrentTarget || !IsAlive(target) || !_input.IsInteractHeld)
            {
                ResetHold();
                return;
            }

            // Example: duration 1 and deltaTime 0.25 report 0.25, 0.5 and 0.75, then activate on
            // the fourth frame.
            _holdElapsed += deltaTime;
            ProgressChanged?.Invoke(HoldProgress);
            if (_holdElapsed < _holdDuration)
                return;

            ResetHold();
            Activate(target);
        }

        private void ResetHold()
        {
            if (_holdTarget == null)
                return;
            _holdTarget = null;
            _holdElapsed = 0f;
            ProgressChanged?.Invoke(0f);
        }

        private bool CanInterruptCurrentOperation() => _operation?.IsCancellationRequested == false &&
                                                       IsAlive(_operationTarget) &&
                                                       _operationTarget.CanInterrupt(_interactor);

        private void Activate(IInteractable target)
        {
            if (!CanRun || target != CurrentTarget || !IsAlive(target))
                return;

            // A second activation on the running target becomes an interrupt request. Any other
            // target is ignored.
            if (IsBusy)
            {
                if (target == _operationTarget && CanInterruptCurrentOperation())
                    target.RequestInterrupt(_interactor);
                return;
            }

            ExecuteInteraction(target);
        }

        /// <summary>
        /// As an async void method, it must catch every exception itself. Unhandled ones would
        /// escape to the synchronization context.
        /// </summary>
        private async void ExecuteInteraction(IInteractable target)
        {
            int version = _version;
            using CancellationTokenSource operation = new CancellationTokenSource();
            try
            {
                _operation = operation;
                _operationTarget = target;
                // Focus is cleared as the operation starts. RefreshTarget restores it only if the
                // operation can be interrupted.
                SetTarget(null);
                InteractionResult result =
                    await target.InteractAsync(_interactor, operation.Token);
                // A result is reported only if the controller can still run, was not disabled or
                // shut down in between, and this operation was not cancelled.
                if (CanRun && version == _version && !operation.IsCancellationRequested)
                    InteractionFinished?.Invoke(result);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Failures are logged and reported as a failed result under the same conditions as
                // a normal result.
                Debug.LogException(exception);
                if (CanRun && version == _version)
                    InteractionFinished?.Invoke(InteractionResult.Failed(exception.Message));
            }
            finally
            {
                // Clearing these ends IsBusy, so a new interaction can start.
                _operationTarget = null;
                _operation = null;
            }
        }

        private void OnModeChanged()
        {
            CommonInputMode mode = _commonInput.CurrentMode;
            // Any non-gameplay mode drops grips and focus.
            if (mode != CommonInputMode.Gameplay)
            {
                ReleaseGrip();
                SetTarget(null);
            }

            // Only disabled input cancels the running interaction. UI mode (cutscenes, dialogue,
            // pause) just drops grips and focus.
            if (mode == CommonInputMode.Disabled)
            {
                // The version bump comes before cancelling, so a result finishing in between is
                // not reported.
                _version++;
                _operation?.Cancel();
            }
        }

        private void SetTarget(IInteractionTarget target)
        {
            // TargetChanged fires only on an actual change.
            if (CurrentTarget == target)
                return;
            CurrentTarget = target;
            TargetChanged?.Invoke(target);
        }

        /// <summary>
        /// The Unity object comparison catches destroyed components still referenced through the
        /// interface.
        /// </summary>
        private static bool IsAlive(IInteractionTarget target) => target != null && !(target is UnityEngine.Object obj && obj == null);

        private Carryable FindCarryable()
        {
            return CurrentTarget is Component component && component != null
                ? component.GetComponent<Carryable>()
                : null;
        }

        private void ReleaseGrip()
        {
            ReleaseCrawl();
            _crawlButtonWasHeld = false;
            _draggedDoor = null;
            // Items held by a scripted grip are never dropped here.
            if (_carrySlot != null && !_carrySlot.HasScriptedGrip && _carrySlot.HeldItem != null)
                _carrySlot.Drop();
            ResetHold();
        }

        private void UpdateCrawl(float deltaTime)
        {
            if (!CanRun || !IsCrawling || !_input.IsInteractHeld)
            {
                ReleaseCrawl();
                _crawlButtonWasHeld = false;
                return;
            }

            // A rising edge grabs the carried body and a falling edge releases it. Without
            // carrying or rotate held, the crawl still pulls.
            bool rotationHeld = IsCarrying && _input.IsRotateHeld;
            if (rotationHeld && !_crawlButtonWasHeld)
                _crawl.TryGrab(_carrySlot.HeldBody);
            else if (!rotationHeld && _crawlButtonWasHeld)
                ReleaseCrawl();
            _crawlButtonWasHeld = rotationHeld;
            // The vertical pointer delta is negated before Pull, and the result becomes the crawl
            // velocity every frame.
            _character.SetCrawlVelocity(
                _crawl.Pull(-_input.PointerDelta.y, deltaTime));
        }

        private void ReleaseCrawl()
        {
            _crawl?.Release();
            // Velocity is zeroed whenever the crawl releases, so the character does not keep
            // sliding.
            if (_character != null)
                _character.SetCrawlVelocity(Vector3.zero);
        }
    }
}
