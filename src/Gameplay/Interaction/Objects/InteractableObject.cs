/*
 * Interactable component that checks a list of requirement components, then runs either the
 * success or the rejection action list through InteractionActionsRunner. Only one interaction runs
 * at a time: InteractAsync sets the busy flag, active interactor, interrupt channel and a
 * cancellation source, and clears them all in finally. That source links the caller's token with
 * the destroy token, and disabling the component or turning interaction off cancels it. Interrupts
 * reach the running interaction only when the same interactor asks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;
using UnityEngine.Serialization;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    public class InteractableObject : MonoBehaviour, IInteractable, IInteractionTarget
    {
        [SerializeField] private string _interactionText = "Взаимодействовать";
        [SerializeField] private bool _interactionEnabled = true;
        [SerializeField] private bool _holdToInteract;

        [Header("Feedback")]
        [SerializeField] private bool _showOutline = true;
        [SerializeField] private InteractionPromptMode _promptMode;

        [Tooltip("Optional position for the world prompt.")]
        [FormerlySerializedAs("_interactionPoint")]
        [SerializeField] private Transform _promptAnchor;

        [SerializeField] private MonoBehaviour[] _requirements = Array.Empty<MonoBehaviour>();
        [SerializeField] private MonoBehaviour[] _successActions = Array.Empty<MonoBehaviour>();
        [SerializeField] private MonoBehaviour[] _rejectedActions = Array.Empty<MonoBehaviour>();

        private CancellationTokenSource _operation;
        private InteractionInterrupts _interrupts;
        private IInteractor _activeInteractor;
        private bool _isBusy;
        private Collider[] _promptColliders;

        public string InteractionText => _interactionText;
        public bool IsBusy => _isBusy;
        public virtual bool CanFocus => isActiveAndEnabled && _interactionEnabled;
        public bool HoldToInteract => _holdToInteract;
        public bool ShowOutline => _showOutline;
        public InteractionPromptMode PromptMode => _promptMode;

        /// <summary>
        /// Uses the anchor if set; otherwise joins the bounds of enabled colliders on active
        /// objects and places the point 0.12 above the top at the horizontal center. Example:
        /// combined bounds centered at (1, 0.5, 2) with max y 1.5 give (1, 1.62, 2). With no usable
        /// collider it returns the object's position.
        /// </summary>
        public Vector3 GetPromptPosition()
        {
            if (_promptAnchor != null)
            {
                return _promptAnchor.position;
            }

            if (_promptColliders == null)
            {
                // Collected once, inactive children included, and reused; the enabled and active
                // filter below runs on every call.
                _promptColliders = GetComponentsInChildren<Collider>(true);
            }

            // A default Bounds sits at the origin, so the first usable collider replaces it
            // instead of being encapsulated, which would stretch the result to the origin.
            var bounds = new Bounds();
            var initialized = false;

            foreach (var collider in _promptColliders)
            {
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (initialized)
                {
                    bounds.Encapsulate(collider.bounds);
                }
                else
                {
                    bounds = collider.bounds;
                    initialized = true;
                }
            }

            if (!initialized)
            {
                return transform.position;
            }

            return new Vector3(bounds.center.x, bounds.max.y + 0.12f, bounds.center.z);
        }

        /// <summary>
        /// The context here has no interrupt channel, so requirements checked from this path see
        /// Interrupts as null.
        /// </summary>
        public bool CanInteract(IInteractor interactor)
        {
            if (!IsAvailable(interactor))
            {
                return false;
            }

            var context = new InteractionContext(interactor, this);
            return CheckRequirements(context).IsSuccess;
        }

        public virtual async Task<InteractionResult> InteractAsync(IInteractor interactor, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!IsAvailable(interactor))
            {
                return InteractionResult.Unavailable("Объект недоступен или взаимодействие уже выполняется.");
            }

            // Linking with destroyCancellationToken also cancels the interaction when the object
            // is destroyed.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken,
                destroyCancellationToken);

            _interrupts = new InteractionInterrupts();
            _activeInteractor = interactor;

            var context = new InteractionContext(interactor, this, _interrupts);
            _operation = linked;
            // The busy state is set just before the try, so every way out of it, exceptions and
            // cancellation included, runs the finally that resets it; _operation is cleared there
            // before the using declaration disposes the linked source.
            _isBusy = true;

            try
            {
                var token = linked.Token;
                token.ThrowIfCancellationRequested();

                var requirements = CheckRequirements(context);

                if (!requirements.IsSuccess)
                {
                    // Only Rejected runs the rejected actions; Failed or Unavailable from a broken
                    // or disabled requirement is returned at once.
                    if (requirements.Status != InteractionStatus.Rejected)
                    {
                        return requirements;
                    }

                    var rejectCleanup = await InteractionActionsRunner
                        .ExecuteAsync(_rejectedActions, context, token);

                    // When the cleanup actions succeed the caller gets the rejection and its
                    // message; a failing cleanup replaces it.
                    return rejectCleanup.IsSuccess ? requirements : rejectCleanup;
                }

                return await InteractionActionsRunner.ExecuteAsync(_successActions, context, token);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Cancellation is rethrown above; any other exception is logged against this
                // object and reported as Failed with its message.
                Debug.LogException(exception, this);
                return InteractionResult.Failed(exception.Message);
            }
            finally
            {
                _operation = null;
                _interrupts = null;
                _activeInteractor = null;
                _isBusy = false;
            }
        }

        /// <summary>
        /// True only while an interaction started by this same interactor is running, not
        /// cancelled, and has an interrupt subscriber. When idle, _operation is null, so the check
        /// is false before _interrupts is read.
        /// </summary>
        public bool CanInterrupt(IInteractor interactor)
        {
            return isActiveAndEnabled &&
                   _interactionEnabled &&
                   ReferenceEquals(_activeInteractor, interactor) &&
                   _operation?.IsCancellationRequested == false &&
                   _interrupts.CanRequest;
        }

        public void RequestInterrupt(IInteractor interactor)
        {
            if (CanInterrupt(interactor))
            {
                _interrupts.Request();
            }
        }

        public void SetInteractionEnabled(bool enabled)
        {
            _interactionEnabled = enabled;
            if (!enabled)
            {
                _operation?.Cancel();
            }
        }

        internal void SetInteractionText(string text)
        {
            _interactionText = text;
        }

        /// <summary>
        /// The busy flag makes a second call unavailable while one is in progress.
        /// </summary>
        private bool IsAvailable(IInteractor interactor)
        {
            return isActiveAndEnabled &&
                   _interactionEnabled &&
                   !_isBusy &&
                   interactor != null &&
                   interactor.BodyTransform != null;
        }

        /// <summary>
        /// Checked in order and the first problem wins: an empty or wrong slot gives Failed, a
        /// disabled component Unavailable, an unmet condition Rejected with its message or a
        /// default when blank. An empty list is Success.
        /// </summary>
        private InteractionResult CheckRequirements(InteractionContext context)
        {
            foreach (var component in _requirements)
            {
                if (component == null || component is not IInteractionRequirement requirement)
                {
                    return InteractionResult.Failed("В списке условий есть пустой или неподходящий компонент.");
                }

                if (!component.isActiveAndEnabled)
                {
                    return InteractionResult.Unavailable("Компонент условия отключён.");
                }

                if (!requirement.IsSatisfied(context, out var message))
                {
                    return InteractionResult.Rejected(
                        string.IsNullOrWhiteSpace(message) ? "Условия взаимодействия не выполнены." : message);
                }
            }

            return InteractionResult.Success();
        }

        private void OnDisable()
        {
            _operation?.Cancel();
        }
    }
}
