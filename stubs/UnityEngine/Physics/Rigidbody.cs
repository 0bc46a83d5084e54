// Stand-in for UnityEngine.Rigidbody and its enums (engine): a body integrated by the physics step.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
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

        // Accumulated since the last step: acceleration and velocity change, linear and angular.
        [NonSerialized] private Vector3 _acceleration, _velocityChange, _angularAcceleration, _angularVelocityChange;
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

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _acceleration += force / mass; break;
                case ForceMode.Acceleration: _acceleration += force; break;
                case ForceMode.Impulse: _velocityChange += force / mass; break;
                default: _velocityChange += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 inertia = Inertia();
            Vector3 perMass = new Vector3(torque.x / inertia.x, torque.y / inertia.y, torque.z / inertia.z);
            switch (mode)
            {
                case ForceMode.Force: _angularAcceleration += perMass; break;
                case ForceMode.Acceleration: _angularAcceleration += torque; break;
                case ForceMode.Impulse: _angularVelocityChange += perMass; break;
                default: _angularVelocityChange += torque; break;
            }
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        // Bodies never sleep here, so there is nothing to wake.
        public void WakeUp()
        {
        }

        // Principal inertia of a solid box the size of the body's collider bounds.
        Vector3 Inertia()
        {
            bool found = false;
            Bounds all = default;
            foreach (Collider collider in GetComponentsInChildren<Collider>())
            {
                if (collider.isTrigger || collider.attachedRigidbody != this)
                {
                    continue;
                }

                if (found)
                {
                    all.Encapsulate(collider.bounds);
                }
                else
                {
                    all = collider.bounds;
                    found = true;
                }
            }

            Vector3 s = found ? all.size : Vector3.one;
            float k = mass / 12f;
            return new Vector3(
                Mathf.Max(1e-4f, k * (s.y * s.y + s.z * s.z)),
                Mathf.Max(1e-4f, k * (s.x * s.x + s.z * s.z)),
                Mathf.Max(1e-4f, k * (s.x * s.x + s.y * s.y)));
        }

        // Applies gravity, forces and damping, then moves and turns the body (about its centre of mass).
        internal void Integrate(float dt)
        {
            Vector3 gravity = useGravity ? Physics.gravity : Vector3.zero;
            Vector3 v = linearVelocity + (gravity + _acceleration) * dt + _velocityChange;
            Vector3 w = angularVelocity + _angularAcceleration * dt + _angularVelocityChange;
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
            _acceleration = _velocityChange = _angularAcceleration = _angularVelocityChange = Vector3.zero;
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
