/*
 * Chooses what a first-person interactor is aiming at. It first casts from the screen centre
 * through both detection and obstacle layers and accepts the nearest hit if it lies on a detection
 * layer, resolves to an active target, and is within Radius of the reach origin. Failing that, it
 * gathers detection colliders around the reach origin and re-aims a camera ray at each collider's
 * surface near the crosshair. It keeps the candidate with the smallest angle from the crosshair
 * that has line of sight, breaking ties by distance. The current target is kept unless another
 * beats it by more than SwitchAngleAdvantage. Query buffers are instance state, grown by doubling
 * and reused across calls.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Items;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Scanning
{
    public class SphereInteractionScanner : IInteractionScanner
    {
        private readonly Transform _body;
        private readonly Transform _reachOrigin;
        private readonly Camera _camera;
        private readonly InteractionConfig _config;
        /// <summary>
        /// Both buffers start at 16 entries, double whenever a query fills them, and never shrink.
        /// </summary>
        private Collider[] _overlaps = new Collider[16];
        private RaycastHit[] _rayHits = new RaycastHit[16];

        public SphereInteractionScanner(
            IInteractor interactor, Transform reachOrigin, Camera camera, InteractionConfig config)
        {
            if (interactor == null || interactor.BodyTransform == null)
            {
                throw new ArgumentException("Interactor requires a body.", nameof(interactor));
            }

            if (reachOrigin == null)
            {
                throw new ArgumentNullException(nameof(reachOrigin));
            }

            if (camera == null)
            {
                throw new ArgumentNullException(nameof(camera));
            }

            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Radius is used as the overlap radius and squared for reach tests, so it must be
            // positive and finite.
            if (!float.IsFinite(config.Radius) || config.Radius <= 0f)
            {
                throw new ArgumentException("Interaction radius must be positive and finite.", nameof(config));
            }

            _body = interactor.BodyTransform;
            _reachOrigin = reachOrigin;
            _camera = camera;
            _config = config;
        }

        public IInteractionTarget FindTarget(IInteractionTarget currentTarget)
        {
            // Unity's overloaded equality makes destroyed transforms or cameras compare equal to
            // null here, even though the fields were non-null at construction.
            if (_body == null || _reachOrigin == null || _camera == null)
            {
                return null;
            }

            // The viewport centre (0.5, 0.5) is the crosshair.
            Ray aim = _camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            Vector3 reach = _reachOrigin.position;
            // The length covers the gap from camera to reach origin plus Radius. Reach is then
            // checked precisely on the hit point.
            float rayDistance = Vector3.Distance(aim.origin, reach) + _config.Radius;
            // Obstacle layers are included so that a wall in front becomes the nearest hit and
            // fails the detection-layer test below.
            int scanMask = _config.DetectionMask.value | _config.ObstacleMask.value;

            if (TryGetClosestHit(aim, rayDistance, scanMask, out RaycastHit hit)
                && (_config.DetectionMask.value & (1 << hit.collider.gameObject.layer)) != 0)
            {
                IInteractionTarget hitTarget = GetTarget(hit.collider);
                if (IsActive(hitTarget)
                    && IsWithinReach(hit.point, reach))
                {
                    return hitTarget;
                }
            }

            // Reached when the direct ray hits nothing, hits an obstacle or a non-target, or lands
            // outside reach.
            return FindNearAim(aim, reach, currentTarget);
        }

        private IInteractionTarget FindNearAim(Ray aim, Vector3 reach, IInteractionTarget currentTarget)
        {
            int count = CollectColliders(reach);
            IInteractionTarget best = null;
            float bestAngle = float.PositiveInfinity;
            float bestDistance = float.PositiveInfinity;
            // This stays infinite unless the current target passes every check this scan. Infinity
            // minus any finite best angle then exceeds the advantage, so best wins.
            float currentAngle = float.PositiveInfinity;

            for (int i = 0; i < count; i++)
            {
                Collider collider = _overlaps[i];
                if (collider == null || IsOwnCollider(collider))
                {
                    continue;
                }

                IInteractionTarget target = GetTarget(collider);
                if (!IsActive(target)
                    || !TryGetSurfaceHit(collider, aim, out Ray ray, out Vector3 point))
                {
                    continue;
                }

                // Squared distances avoid a square root and are compared with Radius squared.
                float distance = (point - reach).sqrMagnitude;
                float angle = Vector3.Angle(aim.direction, point - aim.origin);
                if (distance > _config.Radius * _config.Radius
                    || angle > _config.MaxViewAngle
                    || !HasLineOfSight(ray.origin, point, target))
                {
                    continue;
                }

                // A target with several colliders keeps its smallest angle.
                if (target == currentTarget)
                {
                    currentAngle = Mathf.Min(currentAngle, angle);
                }

                // && binds tighter than ||, so distance only decides exact angle ties.
                if (angle < bestAngle || angle == bestAngle && distance < bestDistance)
                {
                    best = target;
                    bestAngle = angle;
                    bestDistance = distance;
                }
            }

            // Hysteresis: with the current target at 6 degrees, best at 4, and an advantage of 3,
            // the difference of 2 keeps the current target. When best is the current target, the
            // difference is 0 and it is returned.
            if (best != null && currentAngle - bestAngle <= _config.SwitchAngleAdvantage)
            {
                return currentTarget;
            }

            return best;
        }

        private bool TryGetSurfaceHit(
            Collider collider, Ray aim, out Ray ray, out Vector3 point)
        {
            Bounds bounds = collider.bounds;
            // Projects the bounds centre onto the aim line, clamped at 0 so centres behind the
            // camera map to the ray origin.
            float projection = Mathf.Max(
                0f, Vector3.Dot(bounds.center - aim.origin, aim.direction));
            Vector3 aimPoint = aim.GetPoint(projection);
            // A panel slightly away from the crosshair still tilts the ray onto
            // its overlapping stacks. Convex colliders select only the nearest
            // edge of that union; exact collision remains the final rail.
            Vector3 contactPoint = collider is BoxCollider or SphereCollider or CapsuleCollider
                || collider is MeshCollider { convex: true }
                ? collider.ClosestPoint(aimPoint)
                : bounds.ClosestPoint(aimPoint);
            // The 1% nudge toward the bounds centre moves the re-aim point inside the silhouette,
            // so the ray does not graze the edge.
            Vector3 viewport = _camera.WorldToViewportPoint(
                Vector3.Lerp(contactPoint, bounds.center, 0.01f));
            if (!IsOnScreen(viewport))
            {
                ray = default;
                point = default;
                return false;
            }

            // The new ray starts at the camera, so angle and line of sight are measured from the
            // view rather than from the reach origin.
            ray = _camera.ViewportPointToRay(viewport);
            // Adding the bounds diagonal keeps the far side of the collider within range.
            float distance = Vector3.Distance(ray.origin, contactPoint) + bounds.size.magnitude;
            // Collider.Raycast tests only this collider, so other geometry cannot block this step;
            // occlusion is checked later.
            if (!collider.Raycast(ray, out RaycastHit hit, distance))
            {
                point = default;
                return false;
            }

            point = hit.point;
            return true;
        }

        private int CollectColliders(Vector3 reach)
        {
            while (true)
            {
                int count = Physics.OverlapSphereNonAlloc(
                    reach,
                    _config.Radius,
                    _overlaps,
                    _config.DetectionMask,
                    QueryTriggerInteraction.Ignore);
                // A full buffer may have truncated results, so the query is repeated with double
                // the capacity. checked throws rather than wrapping on overflow.
                if (count < _overlaps.Length)
                {
                    return count;
                }

                Array.Resize(ref _overlaps, checked(_overlaps.Length * 2));
            }
        }

        private bool HasLineOfSight(Vector3 origin, Vector3 point, IInteractionTarget target)
        {
            Vector3 offset = point - origin;
            float distance = offset.magnitude;
            // A zero-length segment is treated as clear and avoids dividing by zero.
            if (distance <= Mathf.Epsilon)
            {
                return true;
            }

            Ray ray = new Ray(origin, offset / distance);
            // Sight is clear when no obstacle lies in between, or when the first obstacle resolves
            // to the same target, such as the target's own collider on an obstacle layer.
            return !TryGetClosestHit(ray, distance, _config.ObstacleMask, out RaycastHit hit)
                || GetTarget(hit.collider) == target;
        }

        private bool TryGetClosestHit(
            Ray ray, float distance, int mask, out RaycastHit closest)
        {
            int count;
            while (true)
            {
                // Trigger colliders are ignored; a full buffer is resized and the cast is
                // repeated, as in CollectColliders.
                count = Physics.RaycastNonAlloc(
                    ray,
                    _rayHits,
                    distance,
                    mask,
                    QueryTriggerInteraction.Ignore);
                if (count < _rayHits.Length)
                {
                    break;
                }

                Array.Resize(ref _rayHits, checked(_rayHits.Length * 2));
            }

            closest = default;
            float bestDistance = float.PositiveInfinity;
            // RaycastNonAlloc results are unordered, so the minimum distance is picked by hand,
            // skipping the player's own colliders.
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _rayHits[i];
                if (hit.collider == null
                    || IsOwnCollider(hit.collider)
                    || hit.distance >= bestDistance)
                {
                    continue;
                }

                closest = hit;
                bestDistance = hit.distance;
            }

            // False when every hit was skipped or none occurred.
            return closest.collider != null;
        }

        private bool IsWithinReach(Vector3 point, Vector3 reach)
        {
            return (point - reach).sqrMagnitude
                   <= _config.Radius * _config.Radius;
        }

        private static bool IsOnScreen(Vector3 viewport)
        {
            return viewport.z > 0f
                   && viewport.x >= 0f && viewport.x <= 1f
                   && viewport.y >= 0f && viewport.y <= 1f;
        }

        private static bool IsActive(IInteractionTarget target)
        {
            // The Unity Object test catches destroyed components, and the Behaviour test catches
            // disabled ones, before CanFocus is read.
            return target != null
                && (target is not UnityEngine.Object targetObject || targetObject != null)
                && (target is not Behaviour behaviour || behaviour.isActiveAndEnabled)
                && target.CanFocus;
        }

        private static IInteractionTarget GetTarget(Collider collider)
        {
            // Walks from the collider up to the root. The first level holding an active
            // interactable or a pickable Carryable wins, so nearer ancestors take precedence.
            for (Transform current = collider.transform;
                 current != null;
                 current = current.parent)
            {
                if (current.TryGetComponent<IInteractable>(out var interactable)
                    && IsActive(interactable))
                {
                    return interactable;
                }

                // Legacy props stay physically grabbable until they are converted
                // to explicit action presets.
                if (current.TryGetComponent<Carryable>(out var carryable)
                    && carryable.CanPickUp)
                {
                    return carryable;
                }
            }

            return null;
        }

        private bool IsOwnCollider(Collider collider)
        {
            // Colliders under the player's body never count as hits or candidates.
            if (collider.transform.IsChildOf(_body))
            {
                return true;
            }

            // A Carryable found on the collider or a parent that is currently held is also
            // ignored, so the carried item does not block the view or target itself.
            Carryable carryable = collider.GetComponentInParent<Carryable>();
            return carryable != null && carryable.IsHeld;
        }
    }
}
