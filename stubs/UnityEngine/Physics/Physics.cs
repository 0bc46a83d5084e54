// Stand-in for UnityEngine.Physics and its query types (engine): box queries, the fixed-step simulation and its messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Collide = 2, which makes a query hit triggers whatever the global setting.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1
    }

    // Serialized: "value" (the bit mask); an int converts to and from it.
    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Unity's LayerMask also offers GetMask, NameToLayer and LayerToName, but this stub has
        /// only the mask value and the int conversions.
        /// </summary>
        [field: SerializeField] public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    /// <summary>
    /// Unity's RaycastHit also exposes transform, triangleIndex, textureCoord and
    /// barycentricCoordinate, which this stub leaves out.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    /// <summary>
    /// Unity's Collision also gives gameObject, transform, impulse, contactCount, contacts and
    /// GetContact, but this stub carries only these three values, so no contact points are
    /// reported.
    /// </summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        const float Slop = 1e-4f;
        const float ContactDistance = 0.01f;
        /// <summary>
        /// One fixed friction value is used for every ground contact, while Unity takes friction
        /// and bounciness from the colliders' physic materials.
        /// </summary>
        const float Friction = 0.6f;

        static readonly List<Collider> _colliders = new List<Collider>();
        static readonly List<Rigidbody> _bodies = new List<Rigidbody>();
        static readonly List<Collider> _queryColliders = new List<Collider>();
        static readonly List<RaycastHit> _hits = new List<RaycastHit>();
        static readonly HashSet<Pair> _ignored = new HashSet<Pair>();
        static HashSet<Pair> _contacts = new HashSet<Pair>();
        static HashSet<Pair> _triggers = new HashSet<Pair>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        [ModuleInitializer]
        internal static void Initialize()
        {
            EngineLoop.PhysicsStep += Simulate;
            EngineLoop.Resetting += () =>
            {
                gravity = new Vector3(0f, -9.81f, 0f);
                _colliders.Clear();
                _bodies.Clear();
                _ignored.Clear();
                _contacts.Clear();
                _triggers.Clear();
                Camera.Cameras.Clear();
                Primitives.Meshes.Clear();
                Primitives.Material = null;
            };
        }

        internal static void Register(Collider collider) => _colliders.Add(collider);

        internal static void Register(Rigidbody body) => _bodies.Add(body);

        // Transforms are read live, so there is nothing to sync.
        public static void SyncTransforms()
        {
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                _ignored.Add(new Pair(collider1, collider2));
            }
            else
            {
                _ignored.Remove(new Pair(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            _ignored.Contains(new Pair(collider1, collider2));

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = _hits.Count > 0 ? _hits[0] : default;
            return _hits.Count > 0;
        }

        // Fills results nearest first (any order is allowed) and returns how many were written.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            int count = Math.Min(results.Length, _hits.Count);
            _hits.CopyTo(0, results, 0, count);
            return count;
        }

        // Colliders whose box comes within radius of position.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider collider in Live(_queryColliders, false))
            {
                if (count >= results.Length)
                {
                    break;
                }

                if (Accepts(collider, layerMask, queryTriggerInteraction)
                    && (collider.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    results[count++] = collider;
                }
            }

            return count;
        }

        static void CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            _hits.Clear();
            Vector3 unit = direction.normalized;
            foreach (Collider collider in Live(_queryColliders, false))
            {
                if (Accepts(collider, layerMask, query) && RayBox(collider, collider.bounds, origin, unit, maxDistance, out RaycastHit hit))
                {
                    _hits.Add(hit);
                }
            }

            _hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        }

        static bool Accepts(Collider collider, int layerMask, QueryTriggerInteraction query) =>
            (layerMask & (1 << collider.gameObject.layer)) != 0 && !(collider.isTrigger && query == QueryTriggerInteraction.Ignore);

        // Slab test of a ray (unit direction) against a box; a ray starting inside the box misses it.
        internal static bool RayBox(Collider collider, Bounds box, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float o = At(origin, i), d = At(direction, i), lo = At(box.min, i), hi = At(box.max, i);
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (lo - o) / d, t2 = (hi - o) / d, side = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    side = 1f;
                }

                if (t1 > near)
                {
                    near = t1;
                    normal = Axis(i) * side;
                }

                far = Mathf.Min(far, t2);
                if (near > far)
                {
                    return false;
                }
            }

            if (near < 0f || near > maxDistance)
            {
                return false;
            }

            hit = new RaycastHit { collider = collider, point = origin + direction * near, normal = normal, distance = near };
            return true;
        }

        internal static float At(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        internal static Vector3 Axis(int axis) => axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;

        // Live colliders; for the simulation also only those whose body detects collisions.
        static List<Collider> Live(List<Collider> into, bool simulated)
        {
            into.Clear();
            _colliders.RemoveAll(c => c == null);
            foreach (Collider collider in _colliders)
            {
                if (!collider.IsLive)
                {
                    continue;
                }

                Rigidbody body = collider.attachedRigidbody;
                if (simulated && body != null && !body.detectCollisions)
                {
                    continue;
                }

                collider.StepBody = body;
                into.Add(collider);
            }

            return into;
        }

        // The solid boxes a character controller moves among: not its own hierarchy, not ignored pairs.
        internal static void CollectObstacles(CharacterController controller, List<Bounds> into)
        {
            into.Clear();
            foreach (Collider collider in Live(_queryColliders, true))
            {
                if (!collider.isTrigger && !collider.transform.IsChildOf(controller.transform)
                    && !_ignored.Contains(new Pair(controller, collider)))
                {
                    into.Add(collider.bounds);
                }
            }
        }

        static bool Overlaps(Bounds a, Bounds b, float margin)
        {
            Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
            return aMin.x < bMax.x + margin && aMax.x > bMin.x - margin
                && aMin.y < bMax.y + margin && aMax.y > bMin.y - margin
                && aMin.z < bMax.z + margin && aMax.z > bMin.z - margin;
        }

        static bool Contains(Bounds outer, Bounds inner)
        {
            Vector3 oMin = outer.min, oMax = outer.max, iMin = inner.min, iMax = inner.max;
            return iMin.x >= oMin.x && iMin.y >= oMin.y && iMin.z >= oMin.z && iMax.x <= oMax.x && iMax.y <= oMax.y && iMax.z <= oMax.z;
        }

        // One fixed step: integrate bodies, push them out of what they overlap, then send collision and trigger messages.
        static void Simulate(float dt)
        {
            _ignored.RemoveWhere(p => p.A == null || p.B == null);
            List<Collider> all = Live(new List<Collider>(), true);
            _bodies.RemoveAll(b => b == null);
            List<Rigidbody> moving = new List<Rigidbody>();
            foreach (Rigidbody body in _bodies.ToArray())
            {
                if (body.isKinematic || !body.gameObject.activeInHierarchy)
                {
                    body.ClearForces();
                    continue;
                }

                body.Integrate(dt);
                if (body.detectCollisions)
                {
                    moving.Add(body);
                }
            }

            foreach (Collider collider in all)
            {
                collider.StepBounds = collider.bounds;
            }

            HashSet<Pair> contacts = new HashSet<Pair>();
            foreach (Rigidbody body in moving)
            {
                foreach (Collider own in all)
                {
                    if (!ReferenceEquals(own.StepBody, body) || own.isTrigger)
                    {
                        continue;
                    }

                    Bounds box = own.bounds;
                    foreach (Collider other in all)
                    {
                        // Layers play no part in the simulation here, while Unity also skips pairs
                        // whose layers are set not to collide in the layer collision matrix.
                        if (other.isTrigger || ReferenceEquals(other.StepBody, body) || !Overlaps(box, other.StepBounds, ContactDistance)
                            || _ignored.Contains(new Pair(own, other)))
                        {
                            continue;
                        }

                        // Inside a hollow (non-convex) mesh there is nothing to touch.
                        if (other is MeshCollider { convex: false } && Contains(other.StepBounds, box))
                        {
                            continue;
                        }

                        PushOut(body, ref box, other.StepBounds, dt);
                        contacts.Add(new Pair(own, other));
                    }
                }

                foreach (Collider own in all)
                {
                    if (ReferenceEquals(own.StepBody, body))
                    {
                        own.StepBounds = own.bounds;
                    }
                }
            }

            HashSet<Pair> triggers = new HashSet<Pair>();
            foreach (Collider trigger in all)
            {
                if (!trigger.isTrigger)
                {
                    continue;
                }

                Bounds box = trigger.StepBounds;
                foreach (Collider other in all)
                {
                    bool sensed = trigger.StepBody != null || other.StepBody != null
                        || trigger is CharacterController || other is CharacterController;
                    if (sensed && !ReferenceEquals(trigger, other)
                        && (trigger.StepBody == null || !ReferenceEquals(trigger.StepBody, other.StepBody))
                        && Overlaps(box, other.StepBounds, -Slop) && !_ignored.Contains(new Pair(trigger, other)))
                    {
                        triggers.Add(new Pair(trigger, other));
                    }
                }
            }

            // No Exit messages: the game handles none.
            HashSet<Pair> lastContacts = _contacts, lastTriggers = _triggers;
            _contacts = contacts;
            _triggers = triggers;
            foreach (Pair pair in contacts)
            {
                string message = lastContacts.Contains(pair) ? "OnCollisionStay" : "OnCollisionEnter";
                SendCollision(message, pair.A, pair.B);
                SendCollision(message, pair.B, pair.A);
            }

            foreach (Pair pair in triggers)
            {
                string message = lastTriggers.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(pair.A, message, pair.B);
                Send(pair.B, message, pair.A);
            }
        }

        // Moves the body out of other along the axis of least penetration; stops motion into it, with friction on the ground.
        static void PushOut(Rigidbody body, ref Bounds a, Bounds b, float dt)
        {
            if (!Overlaps(a, b, -Slop))
            {
                return;
            }

            Vector3 free = body.Constrain(Vector3.one, RigidbodyConstraints.FreezePositionX);
            float best = float.PositiveInfinity;
            Vector3 normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (At(free, i) == 0f)
                {
                    continue;
                }

                float up = At(b.max, i) - At(a.min, i), down = At(a.max, i) - At(b.min, i);
                if (up < best)
                {
                    best = up;
                    normal = Axis(i);
                }

                if (down < best)
                {
                    best = down;
                    normal = -Axis(i);
                }
            }

            if (normal == Vector3.zero)
            {
                return;
            }

            // Only the body being stepped is moved, by the whole overlap. Unlike Unity, mass plays
            // no part, and the other collider is never pushed, even when it belongs to another
            // dynamic body.
            body.transform.position += normal * best;
            a.center += normal * best;
            Vector3 v = body.linearVelocity;
            // All velocity into the surface is removed and none is reflected, so nothing bounces
            // as it would with a bouncy physic material in Unity.
            float into = Vector3.Dot(v, normal);
            if (into < 0f)
            {
                v -= normal * into;
            }

            if (normal.y > 0.5f)
            {
                Vector3 across = new Vector3(v.x, 0f, v.z);
                float speed = across.magnitude;
                // Each step on the ground removes up to 0.6 times the gravity magnitude times dt
                // of horizontal speed. For example, with gravity 9.81 and dt 0.02 that is about
                // 0.118, so a slide at 0.1 stops at once.
                float loss = Mathf.Min(speed, Friction * gravity.magnitude * dt);
                if (speed > 0f)
                {
                    v -= across * (loss / speed);
                }

                // Ground contact scales angular velocity by a fixed 1 − 10·dt, which is 0.8 at dt
                // 0.02 and zero from dt 0.1 up. Unity applies no such fixed factor.
                body.angularVelocity *= Mathf.Max(0f, 1f - 10f * dt);
            }

            body.linearVelocity = v;
        }

        static Vector3 StepVelocity(Collider collider)
        {
            Rigidbody body = collider.StepBody;
            return body == null ? Vector3.zero : body.isKinematic ? body.linearVelocity : body.StepVelocity;
        }

        static void SendCollision(string message, Collider self, Collider other)
        {
            if (self == null || other == null)
            {
                return;
            }

            Send(self, message, new Collision
            {
                collider = other,
                rigidbody = other.StepBody,
                relativeVelocity = StepVelocity(other) - StepVelocity(self)
            });
        }

        // To the collider's object and, when it is a child, to its body's object.
        static void Send(Collider self, string message, object value)
        {
            if (self == null || value is Collider other && other == null)
            {
                return;
            }

            GameObject target = self.gameObject;
            if (target != null && target.activeInHierarchy)
            {
                target.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            }

            Rigidbody body = self.StepBody;
            if (body != null && body.gameObject != target && body.gameObject.activeInHierarchy)
            {
                body.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider A, B;

            public Pair(Collider a, Collider b)
            {
                A = a;
                B = b;
            }

            public bool Equals(Pair other) =>
                ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B) || ReferenceEquals(A, other.B) && ReferenceEquals(B, other.A);

            public override bool Equals(object obj) => obj is Pair other && Equals(other);

            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
        }
    }
}
