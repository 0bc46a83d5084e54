/*
 * Moves a Transform by a fixed offset over a set duration, interpolating from the position it had
 * when the action started. It validates its settings first, then steps each iteration by
 * Time.deltaTime until the duration elapses. It ends by placing the target exactly at the end
 * point.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class MoveInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private Transform _target;
        [SerializeField] private Vector3 _offset;
        [SerializeField] private float _duration = 1f;

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_target == null)
                throw new System.InvalidOperationException("MoveInteractionAction requires a target.");

            // Zero duration is allowed: the loop is skipped and the target snaps straight to the
            // end position.
            if (float.IsNaN(_duration) || float.IsInfinity(_duration) || _duration < 0f)
            {
                throw new System.InvalidOperationException(
                    "MoveInteractionAction duration must be finite and non-negative.");
            }

            if (!IsFinite(_offset.x) || !IsFinite(_offset.y) || !IsFinite(_offset.z))
            {
                throw new System.InvalidOperationException(
                    "MoveInteractionAction offset must be finite.");
            }

            // Start and end are captured once, so other movement of the target during the action
            // is overwritten each step.
            Vector3 startPosition = _target.position;
            Vector3 endPosition = startPosition + _offset;
            float elapsedTime = 0f;

            while (elapsedTime < _duration)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The Unity null check catches a target destroyed mid-move, and that case is
                // reported as cancellation rather than an error.
                if (_target == null)
                    throw new System.OperationCanceledException(cancellationToken);

                elapsedTime += Time.deltaTime;
                // Clamp01 stops overshoot on the last step. Example: duration 1 and deltaTime 0.3
                // give 0.3, 0.6, 0.9 and then 1.2 clamped to 1.
                float normalizedTime = Mathf.Clamp01(elapsedTime / _duration);
                _target.position = Vector3.Lerp(startPosition, endPosition, normalizedTime);

                await Task.Yield();
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (_target == null)
                throw new System.OperationCanceledException(cancellationToken);

            // Setting the end point exactly removes any leftover interpolation error.
            _target.position = endPosition;
            return InteractionResult.Success();
        }

        private static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }
}
