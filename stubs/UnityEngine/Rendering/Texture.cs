// Stand-in for UnityEngine.Texture, Texture2D and Sprite (engine): sizes and sampler settings; pixels are checked, not kept.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Trilinear = 2
    }

    // Placeholder asset fields: "_width", "_height" (pixels).
    public class Texture : Object
    {
        [SerializeField] protected int _width;
        [SerializeField] protected int _height;

        public virtual int width => _width;

        public virtual int height => _height;

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }
    }

    // Placeholder asset: {"type": "Texture2D", "fields": {"_width": 256, "_height": 256}}.
    public sealed class Texture2D : Texture
    {
        [NonSerialized] private bool _unreadable;

        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            _width = width;
            _height = height;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (_unreadable)
            {
                throw new InvalidOperationException($"Texture '{name}' is not readable.");
            }
            if (colors == null || colors.Length != _width * _height)
            {
                throw new ArgumentException("SetPixels32 needs width * height colours.");
            }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            _unreadable |= makeNoLongerReadable;
        }
    }

    // Placeholder asset: {"type": "Sprite", "fields": {"_width": 64, "_height": 64, "_texture": {"asset": "..."}}};
    // without a size the rect covers the texture.
    public sealed class Sprite : Object
    {
        [SerializeField] private float _width;
        [SerializeField] private float _height;
        [SerializeField] private Texture2D _texture;

        public Rect rect => _width > 0f || _texture == null
            ? new Rect(0f, 0f, _width, _height)
            : new Rect(0f, 0f, _texture.width, _texture.height);
    }
}
