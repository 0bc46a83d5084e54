/*
 * Tracks a swing angle for a carried axe and supplies the spring settings CarrySlot uses to turn
 * it. Vertical mouse movement with the modifier held raises or lowers the angle. When the modifier
 * is released, the angle eases back to zero at a fixed rate each physics step. Whether the axe is
 * lowering, being raised or returning selects one of three spring setting groups. While the axe is
 * held, contacts with an AxeHitTarget report a hit with the impact speed.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Carryable))]
    public sealed class SpringAxeController : MonoBehaviour
    {
        [Header("Swing")]
        [SerializeField, Range(0f, 90f)] float _raiseAngle = 65f;
        [SerializeField, Range(0f, 90f)] float _strikeAngle = 65f;
        [SerializeField, Min(0f)] float _degreesPerPixel = 0.8f;
        [SerializeField, Min(1f), Tooltip("Multiplies the angle change from downward mouse movement.")] float _downwardMultiplier = 4f;
        [SerializeField, Min(0f)] float _returnSpeed = 95f;

        [Header("Raise Spring")]
        [SerializeField, Min(0f)] float _raiseRotationStrength = 300f;
        [SerializeField, Min(0f)] float _raiseRotationDamping = 19f;
        [SerializeField, Min(0f)] float _raiseMaxAngularAcceleration = 180f;

        [Header("Return Spring")]
        [SerializeField, Min(0f)] float _rotationStrength = 85f;
        [SerializeField, Min(0f)] float _rotationDamping = 20f;
        [SerializeField, Min(0f)] float _maxAngularAcceleration = 65f;

        [Header("Strike Spring")]
        [SerializeField, Min(0f)] float _strikeRotationStrength = 425f;
        [SerializeField, Min(0f)] float _strikeRotationDamping = 11f;
        [SerializeField, Min(0f)] float _strikeMaxAngularAcceleration = 150f;

        Carryable _carryable;
        bool _modifierHeld;
        /// <summary>
        /// Direction of the last nonzero vertical movement while the modifier is held; cleared when
        /// the modifier is released.
        /// </summary>
        bool _isLowering;
        internal float SwingAngle { get; private set; }

        /// <summary>
        /// Lowering uses the strike spring, the modifier alone uses the raise spring, and otherwise
        /// the return spring applies.
        /// </summary>
        internal float RotationStrength =>
            !_isLowering
                ? _modifierHeld ? _raiseRotationStrength : _rotationStrength
                : _strikeRotationStrength;

        internal float RotationDamping =>
            !_isLowering
                ? _modifierHeld ? _raiseRotationDamping : _rotationDamping
                : _strikeRotationDamping;

        internal float MaxAngularAcceleration =>
            !_isLowering
                ? _modifierHeld ? _raiseMaxAngularAcceleration : _maxAngularAcceleration
                : _strikeMaxAngularAcceleration;

        void Awake()
        {
            _carryable = GetComponent<Carryable>();
        }

        internal void UpdateSwing(bool modifierHeld, float mouseY)
        {
            _modifierHeld = modifierHeld;
            if (!modifierHeld)
            {
                _isLowering = false;
                return;
            }

            if (mouseY == 0f)
            {
                return;
            }

            // Upward movement lowers the angle toward -_raiseAngle, and downward movement raises
            // it toward _strikeAngle, scaled by the multiplier. With 0.8 degrees per pixel and a
            // multiplier of 4, a move of -5 adds 16 degrees, while +10 takes away 8.
            _isLowering = mouseY < 0f;
            var step = _degreesPerPixel * (_isLowering ? _downwardMultiplier : 1f);
            SwingAngle = Mathf.Clamp(
                SwingAngle - mouseY * step,
                -_raiseAngle,
                _strikeAngle);
        }

        internal void AdvanceSwing(float step)
        {
            if (!_modifierHeld)
            {
                // At 95 degrees per second and a 0.02 step, the angle moves 1.9 degrees toward
                // zero.
                SwingAngle = Mathf.MoveTowards(
                    SwingAngle,
                    0f,
                    _returnSpeed * step);
            }
        }

        internal void ResetSwing()
        {
            SwingAngle = 0f;
            _modifierHeld = false;
            _isLowering = false;
        }

        void OnCollisionEnter(Collision collision)
        {
            HitContact(collision, false);
        }

        void OnCollisionStay(Collision collision)
        {
            HitContact(collision, true);
        }

        void HitContact(Collision collision, bool breakableOnly)
        {
            if (!isActiveAndEnabled || !_carryable.IsHeld)
            {
                return;
            }

            var hitTarget = collision.collider.GetComponentInParent<AxeHitTarget>();
            if (hitTarget == null || !hitTarget.isActiveAndEnabled)
            {
                return;
            }

            // Stay contacts only count against targets with fragments; enter contacts count
            // against any target.
            if (breakableOnly && !hitTarget.HasFragments)
            {
                return;
            }

            hitTarget.Hit(collision.relativeVelocity.magnitude);
        }
    }
}
