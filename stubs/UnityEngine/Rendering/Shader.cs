// Stand-in for UnityEngine.Shader (engine): property ids, global values and placeholder shader assets.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Placeholder asset: {"type": "Shader", "fields": {"_properties": ["_BaseColor", "_BaseMap"]}},
    // found by Shader.Find(name) at Resources/Shaders/<name>.
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new();
        private static readonly Dictionary<int, object> Globals = new();

        [SerializeField] private string[] _properties;
        [System.NonSerialized] private HashSet<int> _declared;

        public bool isSupported => true;

        // Ids stay stable for the whole process: the game caches them in static fields.
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    id = Ids.Count + 1;
                    Ids.Add(name, id);
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            Shader shader = Resources.Load<Shader>("Shaders/" + name);
            if (shader != null)
            {
                shader.name = name;
            }
            return shader;
        }

        public static void SetGlobalInteger(int nameID, int value) => Globals[nameID] = value;

        public static int GetGlobalInteger(int nameID) => Globals.TryGetValue(nameID, out object v) && v is int i ? i : 0;

        public static void SetGlobalMatrixArray(int nameID, Matrix4x4[] values) => Globals[nameID] = values.Clone();

        // Whether the shader's property list declares the property.
        internal bool Declares(int nameID)
        {
            if (_declared == null)
            {
                _declared = new HashSet<int>();
                foreach (string property in _properties ?? System.Array.Empty<string>())
                {
                    _declared.Add(PropertyToID(property));
                }
            }
            return _declared.Contains(nameID);
        }

        [ModuleInitializer]
        internal static void Register() => EngineLoop.Resetting += Globals.Clear;
    }
}
