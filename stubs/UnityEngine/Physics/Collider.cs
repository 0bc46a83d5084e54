// Stand-in for UnityEngine.Collider and its shapes (engine): every shape is a world-space axis-aligned box.
using System;

namespace UnityEngine
{
    // Serialized state (asset JSON): "enabled", "isTrigger"; shapes add their own properties by name.
    public abstract class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }

        // The body and box resolved once per physics step.
        [NonSerialized] internal Rigidbody StepBody;
        [NonSerialized] internal Bounds StepBounds;

        protected Collider()
        {
            Physics.Register(this);
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds => WorldBox();

        // Enabled on an object active in the hierarchy: what queries see.
        internal bool IsLive => enabled && gameObject != null && gameObject.activeInHierarchy;

        // The shape as a box in this object's local space.
        internal abstract void LocalBox(out Vector3 center, out Vector3 size);

        internal virtual Bounds WorldBox()
        {
            LocalBox(out Vector3 center, out Vector3 size);
            return TransformBox(transform, center, size);
        }

        internal static Bounds TransformBox(Transform transform, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Vector3 extents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(center), extents * 2f);
        }

        // The point of the box nearest to position (the position itself when inside).
        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds box = bounds;
            Vector3 min = box.min, max = box.max;
            return new Vector3(
                Mathf.Clamp(position.x, min.x, max.x),
                Mathf.Clamp(position.y, min.y, max.y),
                Mathf.Clamp(position.z, min.z, max.z));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return IsLive && Physics.RayBox(this, bounds, ray.origin, ray.direction.normalized, maxDistance, out hitInfo);
        }
    }

    // Serialized: "center", "size".
    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = this.size;
        }
    }

    // Serialized: "center", "radius".
    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = Vector3.one * (radius * 2f);
        }

        // A sphere stays round: its radius scales with the largest axis of the scale.
        internal override Bounds WorldBox()
        {
            Vector3 scale = transform.lossyScale;
            float factor = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (radius * factor * 2f));
        }
    }

    // Serialized: "center", "radius", "height"; always along y.
    public class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            float length = Mathf.Max(height, radius * 2f);
            float width = radius * 2f;
            size = new Vector3(width, length, width);
        }
    }

    // Serialized: "sharedMesh" (an asset), "convex". The box is the mesh's bounds.
    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public bool convex { get; set; }

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            Mesh mesh = sharedMesh;
            Bounds box = mesh != null ? mesh.bounds : default;
            center = box.center;
            size = box.size;
        }
    }
}
