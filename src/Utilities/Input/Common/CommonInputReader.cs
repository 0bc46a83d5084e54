/*
 * Wraps one owned input-actions instance and switches which of its maps is live from a single mode
 * value. Initialize hooks the pause and cancel handlers with every map off, and SetMode turns all
 * maps off before enabling the one for the requested mode. ModeChanged fires only after the new
 * map is live. Initialize must run before SetMode, and both throw once Dispose has run.
 */
using _Project.Develop.Runtime.Infrastructure.DI;
using UnityEngine.InputSystem;
using CommonInputActions = _Project.Develop.Runtime.Utilities.Input.Unity.CommonInput;

namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    public class CommonInputReader :
        ICommonInput,
        IInitializable,
        System.IDisposable
    {
        /// <summary>
        /// Owned by this reader and disposed in Dispose; the UI binding reaches it through Actions.
        /// </summary>
        private readonly CommonInputActions _actions = new CommonInputActions();
        private bool _initialized;
        private bool _disposed;

        public CommonInputMode CurrentMode { get; private set; }

        public event System.Action ModeChanged;
        public event System.Action PausePressed;
        public event System.Action CancelPressed;

        internal CommonInputActions Actions => _actions;

        public void Initialize()
        {
            ThrowIfDisposed();

            if (_initialized)
            {
                return;
            }

            // All maps start off, so nothing is live until SetMode picks a mode.
            _actions.Disable();
            _actions.Global.Pause.performed += OnPause;
            _actions.UI.Cancel.performed += OnCancel;

            _initialized = true;
        }

        public void SetMode(CommonInputMode mode)
        {
            ThrowIfDisposed();

            if (!_initialized)
            {
                throw new System.InvalidOperationException("Common input must be initialized before use.");
            }

            if (!System.Enum.IsDefined(typeof(CommonInputMode), mode))
            {
                throw new System.ArgumentOutOfRangeException(nameof(mode));
            }

            // CurrentMode starts at the enum's default value, so asking for that value right after
            // Initialize returns here and enables no map.
            if (CurrentMode == mode)
            {
                return;
            }

            // Disabling everything first leaves at most one map enabled, and a mode with no case
            // below, such as Disabled, leaves all maps off.
            _actions.Disable();
            CurrentMode = mode;

            switch (mode)
            {
                case CommonInputMode.UI:
                    _actions.UI.Enable();
                    break;
                case CommonInputMode.Gameplay:
                    _actions.Global.Enable();
                    break;
            }

            ModeChanged?.Invoke();
        }

        private void OnPause(InputAction.CallbackContext context)
        {
            // Pause is passed on only in Gameplay and cancel only in UI, matching the map that
            // SetMode enabled.
            if (CurrentMode == CommonInputMode.Gameplay)
            {
                PausePressed?.Invoke();
            }
        }

        private void OnCancel(InputAction.CallbackContext context)
        {
            if (CurrentMode == CommonInputMode.UI)
            {
                CancelPressed?.Invoke();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // The handlers are attached only in Initialize, so they are removed only if it ran.
            if (_initialized)
            {
                _actions.Global.Pause.performed -= OnPause;
                _actions.UI.Cancel.performed -= OnCancel;
            }

            _actions.Disable();
            _actions.Dispose();
            // The mode is reset without raising ModeChanged, and the listeners are dropped so the
            // disposed reader keeps no references to them.
            CurrentMode = CommonInputMode.Disabled;
            ModeChanged = null;
            PausePressed = null;
            CancelPressed = null;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new System.ObjectDisposedException(nameof(CommonInputReader));
            }
        }
    }
}
