/*
 * Holds at most one Carryable at a grip transform and moves it with physics rather than by
 * parenting. Each FixedUpdate pushes the item's hold point toward the grip with a damped spring
 * acceleration and turns the body toward the grip rotation times a held rotation. The item is
 * dropped if the two drift past BreakDistance. Initialize must run first, since CanPickUp needs a
 * grip and a config. LateUpdate samples how fast the grip moves so the spring can match that
 * velocity. While an item is held, its colliders ignore the owner's colliders; those pairs are
 * recorded and turned back on once they stop overlapping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(100)]
    public sealed class CarrySlot : MonoBehaviour
    {
        /// <summary>
        /// Moved along local z by scrolling; its world position is the target the hold point is
        /// pulled toward.
        /// </summary>
        Transform _grip;
        /// <summary>
        /// Its axes orient mouse rotation and axe swings; when null, mouse rotation is ignored and
        /// throws use the grip's forward instead.
        /// </summary>
        Transform _view;
        Configs.Gameplay.Items.CarryConfig _config;
        /// <summary>
        /// Not cleared when another holder takes the item; HasItem checks the item's Holder before
        /// this is trusted.
        /// </summary>
        Carryable _held;
        /// <summary>
        /// Set only when the held item has a SpringAxeController, which then drives rotation in
        /// place of the mouse.
        /// </summary>
        SpringAxeController _heldAxe;
        /// <summary>
        /// Grip world position at the last LateUpdate, used to derive _gripVelocity.
        /// </summary>
        Vector3 _previousGripPosition;
        Vector3 _gripVelocity;
        /// <summary>
        /// Grip local position that Drop returns to: the standing position with its y scaled by
        /// SetGripHeight.
        /// </summary>
        Vector3 _restGripPosition;
        Vector3 _standingGripPosition;
        /// <summary>
        /// Item orientation relative to the grip, seeded from the item's HeldRotation on pickup and
        /// then turned by mouse input.
        /// </summary>
        Quaternion _heldRotation;
        /// <summary>
        /// Marks an item placed by PlaceInHand, so only such an item is thrown by
        /// ReleaseScriptedGrip.
        /// </summary>
        bool _scriptedGrip;

        public WorldItem HeldItem => HasItem ? _held.Item : null;
        internal bool HasScriptedGrip => _scriptedGrip && HasItem;
        internal Rigidbody HeldBody => HasItem ? _held.Body : null;
        /// <summary>
        /// When false, Allows rejects any item that has a SpringAxeController.
        /// </summary>
        internal bool CanCarryAxe { get; set; } = true;
        /// <summary>
        /// Raised only after the item is claimed and its collisions with the owner are turned off.
        /// </summary>
        internal event Action<Carryable> ItemPickedUp;

        public bool CanPickUp =>
            isActiveAndEnabled &&
            _config != null &&
            _grip != null &&
            !HasItem;

        internal bool Allows(Carryable item) =>
            CanCarryAxe || !item.TryGetComponent<SpringAxeController>(out _);

        // A slot is busy only while the held item still names this slot as
        // its holder.
        bool HasItem => _grip != null && _held != null && _held.Holder == this;

        internal void Initialize(
            Transform grip,
            Transform view,
            Configs.Gameplay.Items.CarryConfig config)
        {
            _grip = grip;
            _view = view;
            _config = config;
            // Both start at the authored local position; SetGripHeight scales from the standing
            // one so repeated calls don't compound.
            _standingGripPosition = _restGripPosition = grip.localPosition;
        }

        internal void SetGripHeight(float heightMultiplier)
        {
            if (_grip == null)
            {
                return;
            }

            _restGripPosition = _standingGripPosition;
            // For example, a standing y of 1.2 and a multiplier of 0.5 give a rest y of 0.6.
            _restGripPosition.y *= heightMultiplier;
            // The carry distance set by scrolling is kept.
            _grip.localPosition = new Vector3(_restGripPosition.x, _restGripPosition.y, _grip.localPosition.z);
        }

        // An item is picked up only when this slot is free and the item's
        // hold point lies within BreakDistance of the grip.
        public bool TryPickUp(Carryable item)
        {
            if (!CanPickUp ||
                item == null ||
                !Allows(item) ||
                !item.TryGetComponent(out Rigidbody body))
            {
                return false;
            }

            var holdPoint = item.GetHoldPosition(body);
            var breakDistance = _config.BreakDistance;
            var offset = holdPoint - _grip.position;
            // The item's own TryPickUp is asked last, so it only switches its body to carry
            // settings after the distance test has passed.
            if (offset.sqrMagnitude > breakDistance * breakDistance ||
                !item.TryPickUp(this))
            {
                return false;
            }

            _held = item;
            // Leaves _heldAxe null when the item has no axe component.
            item.TryGetComponent(out _heldAxe);
            _heldRotation = item.HeldRotation;
            // A scroll of zero only clamps the current carry distance into the configured min and
            // max range.
            AdjustDistance(0f);
            // Resetting the sample here keeps the first LateUpdate from reading the gap since the
            // last carry as grip speed.
            _previousGripPosition = _grip.position;
            _gripVelocity = Vector3.zero;
            IgnoreOwnerCollisions(item.Body);
            ItemPickedUp?.Invoke(item);
            return true;
        }

        public void Drop()
        {
            _scriptedGrip = false;
            // The release is skipped when another slot has since claimed the item, so that slot's
            // carry settings stay intact.
            if (_held != null && _held.Holder == this)
            {
                _held.Release();
            }

            _held = null;
            if (_heldAxe != null)
            {
                _heldAxe.ResetSwing();
            }

            _heldAxe = null;
            _gripVelocity = Vector3.zero;
            if (_grip != null)
            {
                // This also undoes the scrolled carry distance, because the rest position keeps
                // the standing z.
                _grip.localPosition = _restGripPosition;
            }
        }

        internal bool PlaceInHand(Carryable item)
        {
            if (!CanPickUp ||
                item == null ||
                !item.TryGetComponent(out Rigidbody body))
            {
                return false;
            }

            // Orients the body as it would be held, then shifts it by the grip-to-hold-point
            // offset so the hold point lands near the grip and TryPickUp's distance test can pass.
            body.rotation = _grip.rotation * item.HeldRotation;
            body.position = _grip.position;
            body.position += _grip.position - item.GetHoldPosition(body);
            if (!TryPickUp(item))
            {
                return false;
            }

            // Set only after a successful pickup; Drop clears it.
            _scriptedGrip = true;
            return true;
        }

        internal void ReleaseScriptedGrip()
        {
            if (!HasScriptedGrip)
            {
                return;
            }

            // The body is read before Drop, which clears _held.
            var body = _held.Body;
            var direction = _view != null ? _view.forward : _grip.forward;
            Drop();
            // Applied after Drop, once Release has restored the body's own gravity: 1.8 units per
            // second along the view or grip forward.
            body.linearVelocity = direction * 1.8f;
        }

        internal void AdjustDistance(float scroll)
        {
            if (!HasItem)
            {
                return;
            }

            var localPosition = _grip.localPosition;
            // For example, z 1.5, scroll 2 and DistancePerScroll 0.25 give 2.0, which is then
            // clamped into the min–max range.
            localPosition.z = Mathf.Clamp(
                localPosition.z + scroll * _config.DistancePerScroll,
                _config.MinCarryDistance,
                _config.MaxCarryDistance);
            var previous = _grip.position;
            _grip.localPosition = localPosition;
            // Moving the previous sample by the same world offset keeps LateUpdate from reading
            // the scroll as grip velocity for the spring to chase.
            _previousGripPosition += _grip.position - previous;
        }

        internal void UpdateHeldRotation(
            bool modifierHeld,
            Vector2 mouseDelta)
        {
            if (!HasItem || _view == null)
            {
                return;
            }

            if (_heldAxe != null && _heldAxe.isActiveAndEnabled)
            {
                // The hands do not steer the axe; its swing controller handles
                // raising and lowering.
                _heldAxe.UpdateSwing(modifierHeld, mouseDelta.y);
                return;
            }

            if (!modifierHeld || mouseDelta == Vector2.zero)
            {
                return;
            }

            // Positive mouse y pitches with a negative x angle and mouse x yaws, both scaled by
            // DegreesPerPixel.
            var screenSpin = Quaternion.Euler(
                -mouseDelta.y * _config.DegreesPerPixel,
                mouseDelta.x * _config.DegreesPerPixel,
                0f);

            // Apply the gesture around the camera axes, expressed in the
            // grip's space, so mouse x turns around the view's up axis and
            // mouse y around its right axis.
            var viewInGrip = Quaternion.Inverse(_grip.rotation) * _view.rotation;
            var gripSpin = viewInGrip * screenSpin * Quaternion.Inverse(viewInGrip);
            // Premultiplying applies the spin in grip space on top of the current held rotation.
            _heldRotation = gripSpin * _heldRotation;
        }

        void LateUpdate()
        {
            if (_config == null || !HasItem || Time.deltaTime <= 0f)
            {
                return;
            }

            // Sample the grip's motion after the hands have moved this frame.
            var displacement = _grip.position - _previousGripPosition;
            _previousGripPosition = _grip.position;
            var breakDistance = _config.BreakDistance;
            // A jump longer than BreakDistance in one frame gives zero velocity; with
            // BreakDistance 2, a 3-unit jump leaves the spring without a velocity target for that
            // frame.
            _gripVelocity = displacement.sqrMagnitude <=
                breakDistance * breakDistance
                ? displacement / Time.deltaTime
                : Vector3.zero;
        }

        void FixedUpdate()
        {
            // Runs every step, even with nothing held, so pairs left by a dropped item are turned
            // back on once they stop overlapping.
            RestoreOwnerCollisions(false);
            if (_held == null)
            {
                return;
            }

            var body = _held.Body;
            // A held item that became kinematic, lost its body or was claimed by another holder is
            // let go here.
            if (_config == null || !HasItem || body == null || body.isKinematic)
            {
                Drop();
                return;
            }

            var holdPoint = _held.GetHoldPosition(body);
            Vector3 positionError = _grip.position - holdPoint;
            var breakDistance = _config.BreakDistance;
            if (positionError.sqrMagnitude > breakDistance * breakDistance)
            {
                // Too far from the grip to be carried: drop it.
                Drop();
                return;
            }

            var step = Time.fixedDeltaTime;
            var bodyPointVelocity = body.GetPointVelocity(holdPoint);
            // The error is relative to the grip's motion, so a still grip damps the item to rest
            // and a moving grip damps it into moving along.
            var velocityError = bodyPointVelocity - _gripVelocity;
            var acceleration = Damp(
                positionError,
                velocityError,
                _config.PositionStrength,
                _config.PositionDamping,
                step);
            // Acceleration mode makes the pull independent of the item's mass; the clamp limits
            // how hard a large error yanks it.
            body.AddForce(
                Vector3.ClampMagnitude(
                    acceleration,
                    _config.MaxAcceleration),
                ForceMode.Acceleration);

            var targetRotation = _grip.rotation * _heldRotation;
            var rotationStrength = _config.RotationStrength;
            var rotationDamping = _config.RotationDamping;
            var maxAngular = _config.MaxAngularAcceleration;
            if (_heldAxe != null && _heldAxe.isActiveAndEnabled && _view != null)
            {
                _heldAxe.AdvanceSwing(step);
                // The swing turns the target around the view's right axis in world space, on top
                // of the grip and held rotation.
                targetRotation =
                    Quaternion.AngleAxis(_heldAxe.SwingAngle, _view.right) *
                    targetRotation;
                rotationStrength = _heldAxe.RotationStrength;
                rotationDamping = _heldAxe.RotationDamping;
                maxAngular = _heldAxe.MaxAngularAcceleration;
            }

            var rotationError = targetRotation *
                Quaternion.Inverse(body.rotation);
            // q and -q are the same rotation; flipping to a non-negative w makes the error take
            // the shorter arc instead of turning nearly 360 degrees.
            if (rotationError.w < 0f)
            {
                rotationError = new Quaternion(
                    -rotationError.x,
                    -rotationError.y,
                    -rotationError.z,
                    -rotationError.w);
            }

            rotationError.ToAngleAxis(out var angle, out var axis);
            // ToAngleAxis returns degrees, so the axis is scaled by the angle in radians to form
            // an error vector; tiny angles give zero rather than an ill-defined axis.
            var scaledAxis = angle > 0.001f
                ? axis.normalized * (angle * Mathf.Deg2Rad)
                : Vector3.zero;
            var angularAcceleration = Damp(
                scaledAxis,
                body.angularVelocity,
                rotationStrength,
                rotationDamping,
                step);
            body.AddTorque(
                Vector3.ClampMagnitude(
                    angularAcceleration,
                    maxAngular),
                ForceMode.Acceleration);
        }

        /// <summary>
        /// Backward-Euler spring-damper that returns the acceleration needed over one step of
        /// length step. Example: strength 100, damping 10, step 0.02, error 1 and velocity 0 give
        /// 100 / (1 + 0.2 + 0.04) ≈ 80.6.
        /// </summary>
        static Vector3 Damp(
            Vector3 error,
            Vector3 velocity,
            float strength,
            float damping,
            float step) =>
            (strength * error - (damping + strength * step) * velocity) /
            (1f + damping * step + strength * step * step);

        void IgnoreOwnerCollisions(Rigidbody body)
        {
            // Owner colliders are those in this object's hierarchy.
            var ownerColliders = GetComponentsInChildren<Collider>();
            var itemColliders = body.GetComponentsInChildren<Collider>();
            foreach (var itemCollider in itemColliders)
            {
                // Only solid colliders that move with the item's own body are paired; triggers and
                // colliders of other bodies are skipped.
                if (itemCollider.isTrigger ||
                    itemCollider.attachedRigidbody != body)
                {
                    continue;
                }

                foreach (var ownerCollider in ownerColliders)
                {
                    // Pairs already ignored are skipped, so the list holds only pairs this slot
                    // turned off, and restoring them leaves other ignore settings untouched.
                    if (ownerCollider == itemCollider ||
                        ownerCollider.isTrigger ||
                        ownerCollider.attachedRigidbody == body ||
                        Physics.GetIgnoreCollision(itemCollider, ownerCollider))
                    {
                        continue;
                    }

                    Physics.IgnoreCollision(itemCollider, ownerCollider, true);
                    _ignoredCollisions.Add(
                        (itemCollider, ownerCollider));
                }
            }
        }

        void RestoreOwnerCollisions(bool force)
        {
            var heldBody = HasItem ? _held.Body : null;
            // Walks backward so RemoveAt does not shift entries that are still to be visited.
            for (var i = _ignoredCollisions.Count - 1; i >= 0; i--)
            {
                var (itemCollider, ownerCollider) = _ignoredCollisions[i];
                // Pairs with a destroyed collider are just removed from the list.
                if (itemCollider != null && ownerCollider != null)
                {
                    if (!force)
                    {
                        // Pairs for the body that is still held stay ignored.
                        if (heldBody != null &&
                            itemCollider.attachedRigidbody == heldBody)
                        {
                            continue;
                        }

                        // Pairs whose bounding boxes still overlap stay ignored so the dropped
                        // item is not shoved out of the owner; they are retried on the next step.
                        if (itemCollider.enabled &&
                            ownerCollider.enabled &&
                            itemCollider.bounds.Intersects(
                                ownerCollider.bounds))
                        {
                            continue;
                        }
                    }

                    Physics.IgnoreCollision(
                        itemCollider,
                        ownerCollider,
                        false);
                }

                // Reached both after restoring a pair and for pairs with destroyed colliders;
                // skipped pairs stay listed.
                _ignoredCollisions.RemoveAt(i);
            }
        }

        void OnDisable()
        {
            // Force restores every pair, because FixedUpdate will not run again to retry them.
            Drop();
            RestoreOwnerCollisions(true);
        }

        /// <summary>
        /// Item–owner collider pairs whose collisions this slot turned off.
        /// </summary>
        readonly List<(Collider, Collider)> _ignoredCollisions = new List<(Collider, Collider)>();
    }
}
