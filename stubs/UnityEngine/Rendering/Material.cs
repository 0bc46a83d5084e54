// Stand-in for UnityEngine.Material and MaterialPropertyBlock (engine): shader property values kept by id.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Asset: {"type": "Material", "fields": {"_shader": {"asset": "Shaders/Universal Render Pipeline/Lit"},
    //   "_colors": [{"name": "_BaseColor", "value": [1, 1, 1, 1]}], "_floats": [{"name": "_Tiling", "value": 2}],
    //   "_textures": [{"name": "_BaseMap", "value": {"asset": "Story/Textures/Rug"}}]}}
    public class Material : Object
    {
        /// <summary>
        /// Keeps a material's shader property values in one dictionary keyed by Shader.PropertyToID
        /// ids, filled on first access from the serialized colour, float and texture arrays;
        /// nothing is rendered. The main colour and texture, and the texture's scale and offset,
        /// use the URP names when the shader declares them or a value is set under them, else the
        /// built-in names; scale is 1 and offset 0 until set. A getter whose id is missing or holds
        /// another type returns that type's default.
        /// </summary>
        [Serializable]
        private struct Saved<T>
        {
            public string name;
            public T value;
        }

        [SerializeField] private Shader _shader;
        [SerializeField] private Saved<Color>[] _colors;
        [SerializeField] private Saved<float>[] _floats;
        [SerializeField] private Saved<Texture>[] _textures;
        [NonSerialized] private Dictionary<int, object> _values;

        private Material()
        {
        }

        public Material(Shader shader)
        {
            _shader = shader ?? throw new ArgumentNullException(nameof(shader));
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            _shader = source._shader;
            _values = new Dictionary<int, object>(source.Values);
            name = source.name;
        }

        // The main colour and texture follow the shader: URP's _BaseColor/_BaseMap when declared.
        public Color color
        {
            get => GetColor(MainName("_BaseColor", "_Color"));
            set => SetColor(MainName("_BaseColor", "_Color"), value);
        }

        public Texture mainTexture
        {
            get => GetTexture(MainName("_BaseMap", "_MainTex"));
            set => SetTexture(MainName("_BaseMap", "_MainTex"), value);
        }

        public Vector2 mainTextureScale
        {
            get => new Vector2(MainST.x, MainST.y);
            set => MainST = new Vector4(value.x, value.y, MainST.z, MainST.w);
        }

        public Vector2 mainTextureOffset
        {
            get => new Vector2(MainST.z, MainST.w);
            set => MainST = new Vector4(MainST.x, MainST.y, value.x, value.y);
        }

        private Vector4 MainST
        {
            get
            {
                int id = Shader.PropertyToID(MainName("_BaseMap", "_MainTex") + "_ST");
                return Values.TryGetValue(id, out object v) ? (Vector4)v : new Vector4(1f, 1f, 0f, 0f);
            }
            set => SetVector(MainName("_BaseMap", "_MainTex") + "_ST", value);
        }

        private Dictionary<int, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<int, object>();
                    Load(_colors);
                    Load(_floats);
                    Load(_textures);
                }
                return _values;
            }
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public bool HasProperty(int nameID) => Values.ContainsKey(nameID) || (_shader != null && _shader.Declares(nameID));

        public void SetFloat(string name, float value) => Values[Shader.PropertyToID(name)] = value;

        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));

        public void SetColor(string name, Color value) => Values[Shader.PropertyToID(name)] = value;

        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => Get<Color>(nameID);

        public void SetVector(string name, Vector4 value) => Values[Shader.PropertyToID(name)] = value;

        public void SetTexture(string name, Texture value) => Values[Shader.PropertyToID(name)] = value;

        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));

        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        private T Get<T>(int nameID) => Values.TryGetValue(nameID, out object v) && v is T value ? value : default;

        private string MainName(string urp, string builtIn) => HasProperty(urp) ? urp : builtIn;

        private void Load<T>(Saved<T>[] saved)
        {
            foreach (Saved<T> property in saved ?? Array.Empty<Saved<T>>())
            {
                _values[Shader.PropertyToID(property.name)] = property.value;
            }
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new();

        public void Clear() => _values.Clear();

        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;

        public void SetFloat(int nameID, float value) => _values[nameID] = value;

        public float GetFloat(int nameID) => Get<float>(nameID);

        public void SetColor(int nameID, Color value) => _values[nameID] = value;

        public Color GetColor(int nameID) => Get<Color>(nameID);

        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;

        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);

        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;

        // Renderer.GetPropertyBlock/SetPropertyBlock copy values through this (null source clears).
        internal void CopyFrom(MaterialPropertyBlock source)
        {
            _values.Clear();
            if (source != null)
            {
                foreach (KeyValuePair<int, object> pair in source._values)
                {
                    _values[pair.Key] = pair.Value;
                }
            }
        }

        private T Get<T>(int nameID) => _values.TryGetValue(nameID, out object v) && v is T value ? value : default;
    }
}
