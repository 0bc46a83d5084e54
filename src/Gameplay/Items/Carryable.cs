/*
 * Makes a rigidbody item grabbable by one CarrySlot at a time, and a focus target whenever it can
 * be picked up. Pickup saves the body's gravity, interpolation and collision mode, then turns
 * gravity off and switches on interpolation and continuous collision for the carry spring. Release
 * puts the saved values back. An item can optionally stay frozen in its scene placement until its
 * first pickup.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody), typeof(WorldItem))]
    public sealed class Carryable : MonoBehaviour, IInteractionTarget
    {
        [SerializeField] Vector3 _heldEulerAngles;
        [SerializeField, Tooltip("Optional point the carry spring follows. Defaults to the center of mass.")] Transform _holdPoint;
        [SerializeField, Tooltip("Keep the scene placement until the first pickup, then restore normal physics.")] bool _keepPlacementUntilFirstPickup;

        Rigidbody _body;
        bool _placed;
        /// <summary>
        /// Constraints saved in Awake and restored on the first pickup.
        /// </summary>
        RigidbodyConstraints _placementConstraints;
        bool _usedGravity;
        RigidbodyInterpolation _interpolation;
        CollisionDetectionMode _collisionMode;
        public WorldItem Item => GetComponent<WorldItem>();
        /// <summary>
        /// Set by TryPickUp and cleared by Release; a CarrySlot treats itself as holding the item
        /// only while this names it.
        /// </summary>
        internal CarrySlot Holder { get; private set; }
        internal bool IsHeld => Holder != null;
        /// <summary>
        /// Null until the first successful pickup, which is when it is fetched.
        /// </summary>
        internal Rigidbody Body => _body;
        internal Quaternion HeldRotation =>
            Quaternion.Euler(_heldEulerAngles);

        internal Vector3 GetHoldPosition(Rigidbody body) =>
            _holdPoint != null ? _holdPoint.position : body.worldCenterOfMass;

        /// <summary>
        /// Kinematic or non-colliding bodies, and items without a non-blank TypeId, can never be
        /// picked up.
        /// </summary>
        public bool CanPickUp =>
            isActiveAndEnabled &&
            !IsHeld &&
            TryGetComponent(out Rigidbody body) &&
            !body.isKinematic &&
            body.detectCollisions &&
            TryGetComponent(out WorldItem item) &&
            !string.IsNullOrWhiteSpace(item.TypeId);

        bool IInteractionTarget.CanFocus => CanPickUp;

        void Awake()
        {
            // The body stays frozen in its scene placement until the first
            // carry takes over.
            if (!_keepPlacementUntilFirstPickup ||
                !TryGetComponent(out Rigidbody body) ||
                body.isKinematic)
            {
                return;
            }

            _placementConstraints = body.constraints;
            body.constraints = RigidbodyConstraints.FreezeAll;
            _placed = true;
        }

        internal bool TryPickUp(CarrySlot holder)
        {
            if (!CanPickUp || holder == null)
            {
                return false;
            }

            // A holder destroyed without Release is released first, so its carry settings are not
            // saved as the originals below.
            Release();
            _body = GetComponent<Rigidbody>();
            // The placement freeze ends on the first pickup and is not applied again.
            if (_placed)
            {
                _body.constraints = _placementConstraints;
                _placed = false;
            }

            _usedGravity = _body.useGravity;
            _interpolation = _body.interpolation;
            _collisionMode = _body.collisionDetectionMode;
            _body.useGravity = false;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            Holder = holder;
            _body.WakeUp();
            return true;
        }

        internal void Release()
        {
            // ReferenceEquals is used because Unity's == treats a destroyed holder as null; this
            // way the saved settings are still restored.
            if (ReferenceEquals(Holder, null))
            {
                return;
            }

            Holder = null;
            if (_body != null)
            {
                _body.useGravity = _usedGravity;
                _body.interpolation = _interpolation;
                _body.collisionDetectionMode = _collisionMode;
                _body.WakeUp();
            }
        }

        void OnDisable()
        {
            // Once Holder is cleared, the slot stops treating the item as held and its FixedUpdate
            // drops it.
            Release();
        }
    }
}
