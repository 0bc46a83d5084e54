// Stand-in for UnityEngine.Rigidbody and its enums (engine): a body integrated by the physics step.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2,
        FreezeRotationX = 16,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        Interpolate = 1
    }

    public enum CollisionDetectionMode
    {
        ContinuousDynamic = 2
    }

    // Serialized: "mass", "linearDamping", "angularDamping", "useGravity", "isKinematic", "detectCollisions",
    // "constraints", "interpolation", "collisionDetectionMode".
    public class Rigidbody : Component
    {
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float linearDamping { get; set; }
        [field: SerializeField] public float angularDamping { get; set; } = 0.05f;
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public bool detectCollisions { get; set; } = true;
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        [field: SerializeField] public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        // Accumulated since the last step: linear and angular acceleration.
        [NonSerialized] private Vector3 _acceleration, _angularAcceleration;
        // The velocity after integration and before contacts, for Collision.relativeVelocity.
        [NonSerialized] internal Vector3 StepVelocity;

        public Rigidbody()
        {
            Physics.Register(this);
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        // The volume-weighted centre of the body's solid colliders, or its position without any.
        public Vector3 worldCenterOfMass
        {
            get
            {
                Vector3 sum = Vector3.zero;
                float total = 0f;
                foreach (Collider collider in GetComponentsInChildren<Collider>())
                {
                    if (collider.isTrigger || !collider.enabled || collider.attachedRigidbody != this)
                    {
                        continue;
                    }

                    Bounds box = collider.bounds;
                    float volume = Mathf.Max(1e-6f, box.size.x * box.size.y * box.size.z);
                    sum += box.center * volume;
                    total += volume;
                }

                return total > 0f ? sum / total : transform.position;
            }
        }

        // ForceMode.Acceleration, the only mode: mass plays no part.
        public void AddForce(Vector3 force, ForceMode mode) => _acceleration += force;

        public void AddTorque(Vector3 torque, ForceMode mode) => _angularAcceleration += torque;

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        // Bodies never sleep here, so there is nothing to wake.
        public void WakeUp()
        {
        }

        // Applies gravity, forces and damping, then moves and turns the body (about its centre of mass).
        internal void Integrate(float dt)
        {
            Vector3 gravity = useGravity ? Physics.gravity : Vector3.zero;
            Vector3 v = linearVelocity + (gravity + _acceleration) * dt;
            Vector3 w = angularVelocity + _angularAcceleration * dt;
            ClearForces();
            v *= 1f / (1f + linearDamping * dt);
            w *= 1f / (1f + angularDamping * dt);
            linearVelocity = v = Constrain(v, RigidbodyConstraints.FreezePositionX);
            angularVelocity = w = Constrain(w, RigidbodyConstraints.FreezeRotationX);
            if (w.sqrMagnitude > 1e-12f)
            {
                Vector3 center = worldCenterOfMass;
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
                transform.position += center - worldCenterOfMass;
            }

            transform.position += v * dt;
            StepVelocity = v;
        }

        internal void ClearForces()
        {
            _acceleration = _angularAcceleration = Vector3.zero;
        }

        // Zeroes the world axes frozen by the constraints; first is the X flag of the group.
        internal Vector3 Constrain(Vector3 value, RigidbodyConstraints first)
        {
            int x = (int)first;
            if (((int)constraints & x) != 0) value.x = 0f;
            if (((int)constraints & (x << 1)) != 0) value.y = 0f;
            if (((int)constraints & (x << 2)) != 0) value.z = 0f;
            return value;
        }
    }
}
