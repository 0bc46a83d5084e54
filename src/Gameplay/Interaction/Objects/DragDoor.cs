/*
 * A door or sliding panel driven by mouse drags. Awake records the pivot's closed pose and applies
 * the start fraction. Drag projects each mouse delta onto the configured direction and turns it
 * into degrees. SetAngle clamps the result between closed and fully open, then either rotates the
 * pivot about the axis or slides it along that axis. Configure can set everything at runtime,
 * including an optional lock check and a callback for locked attempts. Both interaction and
 * dragging refuse while the lock check returns true.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    [AddComponentMenu("Interaction/Drag Door")]
    [DisallowMultipleComponent]
    public sealed class DragDoor : InteractableObject
    {
        [SerializeField]
        private Transform _hinge;

        [SerializeField]
        private Vector3 _localAxis = Vector3.up;

        [SerializeField]
        [Range(0f, 1f)]
        private float _startOpenFraction;

        [SerializeField]
        [Tooltip("Mouse movement that opens the door. The opposite direction closes it.")]
        private Vector2 _mouseDirection = Vector2.right;

        [SerializeField]
        [Range(-180f, 180f)]
        private float _openAngle = 110f;

        [SerializeField]
        [Min(0f)]
        private float _degreesPerPixel = 0.5f;

        [SerializeField]
        [Min(0f)]
        private float _slideDistance;

        /// <summary>
        /// Closed pose captured in Awake; every angle is applied relative to it, not accumulated.
        /// </summary>
        private Quaternion _closedRotation;
        private Vector3 _closedPosition;
        private System.Func<bool> _isLocked;
        private System.Func<CancellationToken, Task> _onLocked;
        /// <summary>
        /// Current opening in degrees, always kept between 0 and _openAngle, whichever sign
        /// _openAngle has.
        /// </summary>
        private float _angle;

        /// <summary>
        /// The guard avoids dividing by a zero open angle. Example: _angle -55 with _openAngle -110
        /// gives 0.5.
        /// </summary>
        public float OpenFraction => Mathf.Approximately(_openAngle, 0f)
            ? 0f : Mathf.Abs(_angle / _openAngle);

        public override bool CanFocus
        {
            get
            {
                // These checks keep SetAngle and Drag from normalizing a zero vector or dividing
                // by a zero angle.
                return base.CanFocus
                       && _hinge != null
                       && _localAxis.sqrMagnitude > 0f
                       && _mouseDirection.sqrMagnitude > 0f
                       && !Mathf.Approximately(_openAngle, 0f);
            }
        }

        internal bool CanDrag
        {
            // A missing lock check counts as unlocked.
            get { return CanFocus && _isLocked?.Invoke() != true; }
        }

        private void Awake()
        {
            // Without a pivot there is no pose to capture; CanFocus also stays false.
            if (_hinge == null)
            {
                return;
            }

            _closedRotation = _hinge.localRotation;
            _closedPosition = _hinge.localPosition;
            SetAngle(_openAngle * _startOpenFraction);
        }

        /// <summary>
        /// _degreesPerPixel and _startOpenFraction are not overwritten and keep their serialized
        /// values.
        /// </summary>
        internal void Configure(
            Transform pivot, Vector3 axis, Vector2 mouse, float angle,
            string prompt, float slideDistance = 0f,
            System.Func<bool> isLocked = null,
            System.Func<CancellationToken, Task> onLocked = null)
        {
            _hinge = pivot;
            _localAxis = axis;
            _mouseDirection = mouse;
            _openAngle = angle;
            _slideDistance = slideDistance;
            _isLocked = isLocked;
            _onLocked = onLocked;
            SetInteractionText(prompt);
            // Rerunning Awake re-reads the closed pose from the pivot's current local transform.
            // Call this while the pivot is in its closed pose.
            Awake();
        }

        public override async Task<InteractionResult> InteractAsync(
            IInteractor interactor, CancellationToken cancellationToken)
        {
            if (_isLocked?.Invoke() == true)
            {
                if (_onLocked != null)
                {
                    // The locked callback is awaited to completion before the rejection is
                    // returned.
                    await _onLocked(cancellationToken);
                }

                return InteractionResult.Rejected("Без ключа не открыть.");
            }

            return await base.InteractAsync(interactor, cancellationToken);
        }

        internal void Drag(Vector2 mouseDelta)
        {
            float before = OpenFraction;
            // Only motion along _mouseDirection counts; perpendicular motion adds nothing.
            // Example: delta (10, 0), direction right, 0.5 degrees per pixel gives 5 degrees.
            float projected = Vector2.Dot(
                mouseDelta, _mouseDirection.normalized) * _degreesPerPixel;
            // Multiplying by the sign lets a negative _openAngle open with the same mouse
            // direction. With -110, the 5 degrees above become -5.
            SetAngle(_angle + projected * Mathf.Sign(_openAngle));
            // The creak plays once each time the door crosses 7% open, in either direction.
            // Example: moving from 0.05 to 0.09 plays it, and moving from 0.09 back to 0.05 plays
            // it again.
            if ((before < 0.07f && OpenFraction >= 0.07f)
                || (before >= 0.07f && OpenFraction < 0.07f))
            {
                // The clip is loaded from Resources on each crossing; if it is missing, nothing
                // plays.
                AudioClip creak = Resources.Load<AudioClip>(
                    "Story/Audio/DoorCreak");
                if (creak != null)
                {
                    AudioSource.PlayClipAtPoint(
                        creak, _hinge.position, 0.26f);
                }
            }
        }

        internal void Open()
        {
            SetAngle(_openAngle);
        }

        private void SetAngle(float angle)
        {
            // Clamping to [min(0, open), max(0, open)] supports both signs of _openAngle.
            _angle = Mathf.Clamp(
                angle,
                Mathf.Min(0f, _openAngle),
                Mathf.Max(0f, _openAngle));

            // In slide mode the angle only tracks progress. Example: slide 0.8 at fraction 0.5
            // moves the pivot 0.4 units along the axis.
            if (_slideDistance > 0f)
            {
                _hinge.localPosition = _closedPosition
                    + _localAxis.normalized * (_slideDistance * OpenFraction);
                return;
            }

            _hinge.localRotation = _closedRotation
                * Quaternion.AngleAxis(_angle, _localAxis.normalized);
        }
    }
}
