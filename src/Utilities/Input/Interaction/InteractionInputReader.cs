/*
 * Exposes interact, rotate, pointer and scroll input from a private copy of an action asset, and
 * reads it only while the common input is in Gameplay mode. The constructor clones the asset and
 * looks up the map and its actions by name. Initialize hooks the interact callbacks and
 * ModeChanged, and UpdateMode enables or disables the map on each mode change. Outside Gameplay,
 * before Initialize or after Dispose, the held flags read false, the deltas read zero and presses
 * are not raised.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input.Interaction
{
    public sealed class InteractionInputReader : IInteractionInput, IInitializable, IDisposable
    {
        private readonly ICommonInput _commonInput;

        private readonly InputActionAsset _actions;
        private readonly InputAction _interact;
        private readonly InputActionMap _interaction;
        private readonly InputAction _rotate;
        private readonly InputAction _pointerDelta;
        private readonly InputAction _scroll;

        private bool _initialized;
        private bool _disposed;

        public event Action InteractPressed;
        public event Action InteractReleased;

        /// <summary>
        /// Shared gate for every read and for the pressed event: it needs Initialize to have run,
        /// Dispose not to have run, and Gameplay mode.
        /// </summary>
        private bool CanRead => _initialized && !_disposed && _commonInput.CurrentMode == CommonInputMode.Gameplay;
        public bool IsInteractHeld => CanRead && _interact.IsPressed();
        public bool IsRotateHeld => CanRead && _rotate.IsPressed();
        public Vector2 PointerDelta => CanRead ? _pointerDelta.ReadValue<Vector2>() : Vector2.zero;
        public float ScrollDelta => CanRead ? _scroll.ReadValue<float>() : 0f;
        /// <summary>
        /// Gives the first binding, or a default binding if the action has none; unlike the other
        /// reads it ignores CanRead.
        /// </summary>
        public InputBinding InteractBinding => _interact.bindings.Count > 0 ? _interact.bindings[0] : default;

        public InteractionInputReader(ICommonInput commonInput, InputActionAsset actions)
        {
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));

            // Works on a clone so enabling and disabling here do not change the asset passed in;
            // the clone is destroyed in Dispose.
            _actions = UnityEngine.Object.Instantiate(actions);
            // A missing map or action name throws here at construction instead of on first use.
            _interaction = _actions.FindActionMap("Interaction", throwIfNotFound: true);
            _interact = _interaction.FindAction("Interact", throwIfNotFound: true);
            _rotate = _interaction.FindAction("RotateHeld", throwIfNotFound: true);
            _pointerDelta= _interaction.FindAction("PointerDelta", throwIfNotFound: true);
            _scroll= _interaction.FindAction("CarryDistance", throwIfNotFound: true);
        }

        public void Initialize()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(InteractionInputReader));
            }

            if (_initialized)
            {
                return;
            }

            // Set before UpdateMode, since CanRead would otherwise be false and the map would stay
            // disabled.
            _initialized = true;
            _interact.performed += OnInteract;
            _interact.canceled += OnInteractReleased;
            _commonInput.ModeChanged += UpdateMode;
            // Brings the map in line with the mode that is current at startup.
            UpdateMode();
        }

        private void UpdateMode()
        {
            if (CanRead)
            {
                _interaction.Enable();
            }
            else
            {
                _interaction.Disable();
            }
        }

        private void OnInteract(InputAction.CallbackContext context)
        {
            if (CanRead)
            {
                InteractPressed?.Invoke();
            }
        }

        private void OnInteractReleased(InputAction.CallbackContext context)
        {
            // Not gated by CanRead, so a release is passed on in any mode.
            InteractReleased?.Invoke();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Setting the flag first makes CanRead false for everything that follows.
            _disposed = true;
            _commonInput.ModeChanged -= UpdateMode;
            _interact.performed -= OnInteract;
            _interact.canceled -= OnInteractReleased;
            _interaction.Disable();
            UnityEngine.Object.Destroy(_actions);
            InteractPressed = null;
            InteractReleased = null;
        }
    }
}
