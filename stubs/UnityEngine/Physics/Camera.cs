// Stand-in for UnityEngine.Camera (engine): a perspective projection from the transform, field of view and screen aspect.
using System.Collections.Generic;

namespace UnityEngine
{
    // Serialized: "fieldOfView" (vertical degrees), "nearClipPlane" (plus Behaviour's state).
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> Cameras = new List<Camera>();

        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;

        public Camera()
        {
            Cameras.Add(this);
        }

        // The first enabled camera on an active object.
        public static Camera main
        {
            get
            {
                Cameras.RemoveAll(c => c == null);
                return Cameras.Find(c => c.enabled && c.gameObject.activeInHierarchy);
            }
        }

        // Width over height of the screen.
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;

        // From the near plane through the viewport point (0..1 across, 0..1 up).
        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((position.x * 2f - 1f) * tan * aspect, (position.y * 2f - 1f) * tan, 1f);
            Quaternion rotation = transform.rotation;
            return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local.normalized);
        }

        // x, y in viewport units, z the distance in front of the camera (negative behind it).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = Mathf.Abs(local.z) < 1e-6f ? (local.z < 0f ? -1e-6f : 1e-6f) : local.z;
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(
                (local.x / (depth * tan * aspect) + 1f) * 0.5f,
                (local.y / (depth * tan) + 1f) * 0.5f,
                local.z);
        }
    }
}
