// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter and Mesh (engine): data and bounds, no drawing.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Serialized: "enabled", "_materials" (assets), "shadowCastingMode", "receiveShadows", "lightProbeUsage".
    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        // Never read back: no defaults needed.
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; }
        [field: SerializeField] public bool receiveShadows { get; set; }
        [field: SerializeField] public LightProbeUsage lightProbeUsage { get; set; }
        [SerializeField] private Material[] _materials = Array.Empty<Material>();

        [NonSerialized] private Material _instance;
        [NonSerialized] private MaterialPropertyBlock _properties;

        public Material sharedMaterial
        {
            get => _materials != null && _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials == null || _materials.Length == 0)
                {
                    _materials = new Material[1];
                }

                _materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => _materials != null ? (Material[])_materials.Clone() : Array.Empty<Material>();
            set => _materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
        }

        // This renderer's own copy of its first material, made on first use.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null || ReferenceEquals(shared, _instance))
                {
                    return shared;
                }

                _instance = new Material(shared);
                sharedMaterial = _instance;
                return _instance;
            }
        }

        // The mesh bounds in world space, or a unit box without a mesh.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh();
                Bounds local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return Collider.TransformBox(transform, local.center, local.size);
            }
        }

        internal virtual Mesh BoundsMesh() => TryGetComponent(out MeshFilter filter) ? filter.sharedMesh : null;

        // Fills properties with this renderer's values (empty when none are set).
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_properties);

        // Keeps a copy of the values; null clears them.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                _properties = null;
                return;
            }

            _properties ??= new MaterialPropertyBlock();
            _properties.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    // Serialized: "sharedMesh" (an asset), plus Renderer's fields.
    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        internal override Mesh BoundsMesh() => sharedMesh;
    }

    // Serialized: "sharedMesh" (an asset).
    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    // Asset JSON: {"type": "Mesh", "fields": {"_vertices": [[x, y, z], ...], "_triangles": [...], "_uv": [[u, v], ...]}}.
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] _vertices = Array.Empty<Vector3>();
        [SerializeField] private int[] _triangles = Array.Empty<int>();
        [SerializeField] private Vector2[] _uv = Array.Empty<Vector2>();

        [NonSerialized] private Bounds _bounds;
        [NonSerialized] private bool _hasBounds;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>();
                _hasBounds = false;
            }
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => _triangles = value != null ? (int[])value.Clone() : Array.Empty<int>();
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set => _uv = value != null ? (Vector2[])value.Clone() : Array.Empty<Vector2>();
        }

        // Follows the vertices unless set.
        public Bounds bounds
        {
            get
            {
                if (!_hasBounds)
                {
                    RecalculateBounds();
                }

                return _bounds;
            }
            set
            {
                _bounds = value;
                _hasBounds = true;
            }
        }

        public void RecalculateBounds()
        {
            Vector3[] points = _vertices ?? Array.Empty<Vector3>();
            Bounds box = new Bounds(points.Length > 0 ? points[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 point in points)
            {
                box.Encapsulate(point);
            }

            bounds = box;
        }
    }
}
