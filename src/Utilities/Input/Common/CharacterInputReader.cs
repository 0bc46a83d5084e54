/*
 * Turns the Global map of the shared input into a move vector, a look vector and a jump event.
 * Reads give Vector2.zero and jumps are dropped unless Initialize has run, Dispose has not, and
 * the common input is in Gameplay mode. Initialize subscribes to Jump once, and Dispose removes
 * that subscription and every JumpPressed handler.
 */
using System;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using UnityEngine;
using UnityEngine.InputSystem;
using CommonInputActions = _Project.Develop.Runtime.Utilities.Input.Unity.CommonInput;

namespace _Project.Develop.Runtime.Utilities.Input.Common
{
    /// <summary>
    /// Reads Move, Look and Jump from the Global map of the common actions, which CommonInputReader
    /// enables only in Gameplay mode. Like the scene bootstraps, it needs the common input to be a
    /// CommonInputReader.
    /// </summary>
    public sealed class CharacterInputReader : ICharacterInput, IInitializable, IDisposable
    {
        private readonly ICommonInput _commonInput;
        private readonly CommonInputActions.GlobalActions _global;
        private bool _initialized;
        private bool _disposed;

        public event Action JumpPressed;

        public CharacterInputReader(ICommonInput commonInput)
        {
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
            // The cast throws InvalidCastException for any other ICommonInput, so a wrong input
            // type fails at construction rather than on the first read.
            _global = ((CommonInputReader)commonInput).Actions.Global;
        }

        public CommonInputMode CurrentMode => _commonInput.CurrentMode;
        public Vector2 Move => CanRead ? _global.Move.ReadValue<Vector2>() : Vector2.zero;
        public Vector2 Look => CanRead ? _global.Look.ReadValue<Vector2>() : Vector2.zero;

        /// <summary>
        /// For example, after Initialize but in any mode other than Gameplay, Move reads
        /// Vector2.zero even while W is held.
        /// </summary>
        private bool CanRead => _initialized && !_disposed && CurrentMode == CommonInputMode.Gameplay;

        public void Initialize()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(CharacterInputReader));
            }

            if (_initialized)
            {
                return;
            }

            _initialized = true;
            _global.Jump.performed += OnJump;
        }

        private void OnJump(InputAction.CallbackContext context)
        {
            if (CanRead)
            {
                JumpPressed?.Invoke();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // Unsubscribe only if Initialize subscribed; disposing before Initialize leaves the
            // Jump action untouched.
            if (_initialized)
            {
                _global.Jump.performed -= OnJump;
            }

            JumpPressed = null;
        }
    }
}
