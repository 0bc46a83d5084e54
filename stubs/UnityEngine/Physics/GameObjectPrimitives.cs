// Stand-in for UnityEngine.GameObject.CreatePrimitive and PrimitiveType (engine): unit meshes with a renderer and a collider.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also defines Capsule = 1, Plane = 4 and Quad = 5, so CreatePrimitive here can build
    /// only these three shapes.
    /// </summary>
    public enum PrimitiveType
    {
        Sphere = 0,
        Cylinder = 2,
        Cube = 3
    }

    public partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            Mesh mesh = PrimitiveMesh(type);
            primitive.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (Primitives.Material == null)
            {
                const string lit = "Universal Render Pipeline/Lit";
                Primitives.Material = new Material(Shader.Find(lit) ?? new Shader { name = lit }) { name = "Default-Material" };
            }

            primitive.AddComponent<MeshRenderer>().sharedMaterial = Primitives.Material;
            switch (type)
            {
                case PrimitiveType.Cube:
                    primitive.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    primitive.AddComponent<SphereCollider>();
                    break;
                default:
                    primitive.AddComponent<CapsuleCollider>();
                    break;
            }

            return primitive;
        }

        // Coarse shapes with the right extents: a cube, an octahedron for the sphere, a square prism
        // for the cylinder. Shared like Unity's.
        static Mesh PrimitiveMesh(PrimitiveType type)
        {
            if (Primitives.Meshes.TryGetValue(type, out Mesh cached) && cached != null)
            {
                return cached;
            }

            // Unity's built-in meshes also carry normals and UVs, but these meshes are given only
            // vertices and triangles.
            Mesh mesh = new Mesh { name = type.ToString() };
            switch (type)
            {
                case PrimitiveType.Sphere:
                    mesh.vertices = new[]
                    {
                        new Vector3(0.5f, 0f, 0f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0.5f, 0f),
                        new Vector3(0f, -0.5f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(0f, 0f, -0.5f)
                    };
                    mesh.triangles = new[] { 0, 2, 4, 0, 5, 2, 0, 4, 3, 0, 3, 5, 1, 4, 2, 1, 2, 5, 1, 3, 4, 1, 5, 3 };
                    break;
                default:
                    float y = type == PrimitiveType.Cylinder ? 1f : 0.5f;
                    Vector3[] corners = new Vector3[8];
                    for (int i = 0; i < 8; i++)
                    {
                        corners[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -y : y, (i & 4) == 0 ? -0.5f : 0.5f);
                    }

                    mesh.vertices = corners;
                    mesh.triangles = new[]
                    {
                        0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3, 0, 4, 5, 0, 5, 1,
                        2, 3, 7, 2, 7, 6, 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5
                    };
                    break;
            }

            Primitives.Meshes[type] = mesh;
            return mesh;
        }
    }

    // The shared unit meshes and default material; cleared when the engine resets.
    internal static class Primitives
    {
        internal static readonly Dictionary<PrimitiveType, Mesh> Meshes = new Dictionary<PrimitiveType, Mesh>();
        internal static Material Material;
    }
}
