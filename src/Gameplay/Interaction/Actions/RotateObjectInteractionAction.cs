/*
 * Turns a target's local rotation over several frames, either by an offset applied on top of its
 * current rotation within a set duration, or to an absolute local rotation at a set angular speed.
 * Invalid settings throw InvalidOperationException, and losing the target during the turn throws
 * OperationCanceledException.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class RotateObjectInteractionAction : MonoBehaviour, IInteractionAction
    {
        public enum RotationMode
        {
            Relative,
            LocalTarget
        }

        [SerializeField] private Transform _target;
        [SerializeField] private RotationMode _rotationMode;

        [SerializeField] private Vector3 _rotationOffset;

        [SerializeField, Tooltip("The destination rotation in the target's local space.")]
        private Vector3 _targetLocalEulerAngles;

        [SerializeField] private float _duration = 1f;
        [SerializeField, Min(0.1f)] private float _degreesPerSecond = 90f;

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_target == null)
                throw new System.InvalidOperationException(
                    $"{nameof(RotateObjectInteractionAction)} requires a target.");

            bool useLocalTarget = _rotationMode == RotationMode.LocalTarget;
            Vector3 authoredAngles = useLocalTarget ? _targetLocalEulerAngles : _rotationOffset;
            if (!float.IsFinite(authoredAngles.x) ||
                !float.IsFinite(authoredAngles.y) ||
                !float.IsFinite(authoredAngles.z))
                throw new System.InvalidOperationException(
                    $"{nameof(RotateObjectInteractionAction)} angles must be finite.");

            Quaternion startRotation = _target.localRotation;
            Quaternion offset = Quaternion.Euler(authoredAngles);
            // Relative mode multiplies the offset after the start rotation, so the turn is about
            // the target's own local axes.
            Quaternion endRotation = useLocalTarget ? offset : startRotation * offset;

            float duration;
            if (useLocalTarget)
            {
                if (!float.IsFinite(_degreesPerSecond) || _degreesPerSecond <= 0f)
                    throw new System.InvalidOperationException(
                        $"{nameof(RotateObjectInteractionAction)} speed must be positive and finite.");
                // Example: a 90 degree gap at 90 degrees per second gives 1 second; a target
                // already in place gives 0, the loop is skipped and the rotation is set directly.
                duration = Quaternion.Angle(startRotation, endRotation) / _degreesPerSecond;
            }
            else
            {
                if (!float.IsFinite(_duration) || _duration < 0f)
                    throw new System.InvalidOperationException(
                        $"{nameof(RotateObjectInteractionAction)} duration must be finite and non-negative.");
                duration = _duration;
            }
            float elapsed = 0f;
            // With zero duration the loop never runs, so the division inside it never sees zero.
            while (elapsed < duration)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A destroyed target compares equal to null in Unity, so this catches destruction
                // between frames.
                if (_target == null)
                    throw new System.OperationCanceledException(cancellationToken);

                elapsed += Time.deltaTime;
                // Clamp01 stops the last frame from overshooting when deltaTime pushes elapsed
                // past duration.
                _target.localRotation = Quaternion.Slerp(
                    startRotation,
                    endRotation,
                    Mathf.Clamp01(elapsed / duration));
                // Yields so each step runs in a later continuation instead of spinning within one
                // frame.
                await Task.Yield();
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (_target == null)
                throw new System.OperationCanceledException(cancellationToken);
            // Needed for zero duration, where the loop never set any rotation.
            _target.localRotation = endRotation;
            return InteractionResult.Success();
        }
    }
}
