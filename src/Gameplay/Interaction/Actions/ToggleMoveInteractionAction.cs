/*
 * Moves a target back and forth between its first-seen world position and that position plus an
 * offset, interpolating over a duration each time it runs. Endpoints are captured on the first
 * execution and kept afterwards; the _isMoved flag picks the destination and flips only after a
 * run completes.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class ToggleMoveInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private Transform _target;

        [SerializeField, Tooltip("World-space offset from the initial position to the moved position.")]
        private Vector3 _offset;

        [SerializeField] private float _duration = 1f;

        /// <summary>
        /// Set on the first run only; this is the world position the target had at that moment.
        /// </summary>
        private Vector3 _initialPosition;
        private Vector3 _movedPosition;
        private bool _isInitialized;
        private bool _isMoved;

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_target == null)
                throw new System.InvalidOperationException(
                    $"{nameof(ToggleMoveInteractionAction)} requires a target.");
            if (!IsFinite(_duration) || _duration < 0f)
                throw new System.InvalidOperationException(
                    $"{nameof(ToggleMoveInteractionAction)} duration must be finite and non-negative.");
            if (!IsFinite(_offset.x) || !IsFinite(_offset.y) || !IsFinite(_offset.z))
                throw new System.InvalidOperationException(
                    $"{nameof(ToggleMoveInteractionAction)} offset must be finite.");

            // Capturing once keeps both endpoints fixed even if the target is moved elsewhere
            // later.
            if (!_isInitialized)
            {
                _initialPosition = _target.position;
                _movedPosition = _initialPosition + _offset;
                _isInitialized = true;
            }

            // Starting from the current position means a run cancelled halfway continues from
            // there, and since _isMoved did not flip, it heads to the same endpoint.
            Vector3 startPosition = _target.position;
            Vector3 endPosition = _isMoved ? _initialPosition : _movedPosition;
            float elapsedTime = 0f;

            // Zero duration skips the loop and sets the end position directly, so the division
            // below never sees zero.
            while (elapsedTime < _duration)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (_target == null)
                    throw new System.OperationCanceledException(cancellationToken);

                elapsedTime += Time.deltaTime;
                // Example: with a duration of 2 and 1 second elapsed, t is 0.5, halfway to the
                // end.
                float t = Mathf.Clamp01(elapsedTime / _duration);
                _target.position = Vector3.Lerp(startPosition, endPosition, t);
                await Task.Yield();
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (_target == null)
                throw new System.OperationCanceledException(cancellationToken);

            _target.position = endPosition;
            _isMoved = !_isMoved;
            return InteractionResult.Success();
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }
    }
}
