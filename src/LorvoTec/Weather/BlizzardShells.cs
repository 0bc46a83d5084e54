/*
 * Builds two sphere shells, an outer and an inner one, that share one material textured with a
 * generated snow mask, plus a whiteout sphere when a whiteout shader is given. Each Update call
 * moves wrapped scroll offsets along the wind and sizes the shells around a center. It also writes
 * opacity, veil and offset through one reused MaterialPropertyBlock and hides any shell whose
 * values are near zero. Shells start hidden until Update enables them. The class is not a
 * component, so its owner must call Dispose to destroy the spheres, materials and mask.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace LorvoTec.Weather
{
    internal sealed class BlizzardShells : IDisposable
    {
        public BlizzardShells(
            Transform parent,
            Shader shader,
            Shader whiteoutShader,
            BlizzardConfig config)
        {
            // The mask is built first because the shared material is bound to it right away.
            _mask = CreateMask();
            _material = new Material(shader);
            _material.SetTexture("_Snow", _mask);
            // Without a mist mask, the veil passed to the inner shell is forced to zero in Update.
            if (config.MistMask != null)
            {
                _material.SetTexture("_Mist", config.MistMask);
            }

            // Both shells share one material, so their different tilings are written once into
            // each renderer's property block. The outer shell repeats the pattern twice as often.
            _outer = CreateShell(parent, "Outer Snow Shell", _material, 3.6f);
            _inner = CreateShell(parent, "Inner Snow Shell", _material, 1.8f);
            // The whiteout sphere exists only when a shader is given, which is why Update and
            // Dispose check it for null.
            if (whiteoutShader != null)
            {
                _whiteoutMaterial = new Material(whiteoutShader);
                _whiteout = CreateShell(parent, "Whiteout Horizon", _whiteoutMaterial);
            }
        }

        public void Update(
            BlizzardConfig config,
            Vector3 center,
            Vector3 wind,
            float intensity,
            float gust,
            float whiteout,
            float delta)
        {
            // Example: a wind of (10,0,0) with a delta of 0.02 gives a drift of (0.015,0,0) before
            // each shell's scroll factor is applied.
            Vector3 drift = wind * (delta * 0.075f);
            _innerOffset = Wrap(_innerOffset + drift * config.InnerScroll);
            _outerOffset = Wrap(_outerOffset + drift * config.OuterScroll);

            // Infinity lets Min fall back to the configured radii when the whiteout is off or was
            // never built.
            float whiteoutRadius = config.EnableWhiteout && _whiteout != null
                ? config.WhiteoutRadius
                : float.PositiveInfinity;
            // Example: a whiteout radius of 100 caps the outer shell at 93 and the inner shell at
            // 63, keeping both inside the whiteout sphere.
            Apply(
                _outer,
                center,
                Mathf.Min(config.OuterRadius, whiteoutRadius * 0.93f),
                config.OuterOpacity * intensity,
                0f,
                _outerOffset);
            Apply(
                _inner,
                center,
                Mathf.Min(config.InnerRadius, whiteoutRadius * 0.63f),
                config.InnerOpacity * intensity,
                config.MistMask != null ? config.GustVeil * gust * intensity : 0f,
                _innerOffset);

            if (_whiteout != null)
            {
                // The whiteout uses a material of its own, so its tint and coverage are set on the
                // material directly and not through a property block.
                _whiteout.enabled = whiteout > 0.001f;
                if (_whiteout.enabled)
                {
                    SetShellTransform(_whiteout, center, config.WhiteoutRadius);
                    _whiteoutMaterial.SetColor("_Tint", config.FogColor);
                    _whiteoutMaterial.SetFloat("_Coverage", whiteout);
                }
            }
        }

        /// <summary>
        /// The default tiling of 0 skips the property block, so the whiteout sphere keeps its
        /// material's own tiling.
        /// </summary>
        private Renderer CreateShell(Transform parent, string name, Material material, float tiling = 0f)
        {
            GameObject shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            shell.name = name;
            shell.transform.SetParent(parent, false);
            shell.layer = 0;

            Collider collider = shell.GetComponent<Collider>();
            // Destroy takes effect only later in the frame, so the collider is disabled first to
            // keep it out of physics until then.
            collider.enabled = false;
            UnityEngine.Object.Destroy(collider);

            var renderer = shell.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            if (tiling > 0f)
            {
                // The block is reused, so it is cleared to stop the previous shell's values from
                // being copied onto this one.
                _properties.Clear();
                _properties.SetFloat("_Tiling", tiling);
                renderer.SetPropertyBlock(_properties);
            }
            // The shell stays hidden until Apply or the whiteout check enables it.
            renderer.enabled = false;
            return renderer;
        }

        private void Apply(
            Renderer renderer,
            Vector3 center,
            float radius,
            float opacity,
            float veil,
            Vector3 offset)
        {
            // A shell with both opacity and veil below 0.001 is hidden, and its transform and
            // properties are left unchanged.
            renderer.enabled = opacity > 0.001f || veil > 0.001f;
            if (!renderer.enabled)
            {
                return;
            }

            SetShellTransform(renderer, center, radius);
            // Reading the renderer's current block first keeps the _Tiling value written at
            // creation; setting a fresh block would drop it.
            renderer.GetPropertyBlock(_properties);
            _properties.SetFloat(Opacity, opacity);
            _properties.SetFloat(Veil, veil);
            _properties.SetVector(Offset, new Vector4(offset.x, offset.y, offset.z, 0f));
            renderer.SetPropertyBlock(_properties);
        }

        private static void SetShellTransform(Renderer shell, Vector3 center, float radius)
        {
            shell.transform.SetPositionAndRotation(center, Quaternion.identity);
            // Unity's sphere primitive has a diameter of 1, so a scale of twice the radius gives
            // the wanted radius.
            shell.transform.localScale = Vector3.one * (radius * 2f);
        }

        /// <summary>
        /// Keeps each axis in [0,5) as drift builds up. For example, 5.2 becomes 0.2 and -0.3
        /// becomes 4.7.
        /// </summary>
        private static Vector3 Wrap(Vector3 value)
        {
            return new Vector3(
                Mathf.Repeat(value.x, 5f),
                Mathf.Repeat(value.y, 5f),
                Mathf.Repeat(value.z, 5f));
        }

        /// <summary>
        /// The fixed seed produces the same 128×128 pattern on every run: 140 dots, each with a
        /// radius of 1 or 2 and a strength from 100 to 254.
        /// </summary>
        private static Texture2D CreateMask()
        {
            const int size = 128;
            Color32[] pixels = new Color32[size * size];
            var random = new System.Random(3419);
            for (int point = 0; point < 140; point++)
            {
                int cx = random.Next(size), cy = random.Next(size);
                int radius = random.Next(1, 3);
                byte strength = (byte)random.Next(100, 255);
                for (int y = -radius; y <= radius; y++)
                for (int x = -radius; x <= radius; x++)
                {
                    // Example: for a radius of 2, the center has a falloff of 1, the pixel at
                    // (1,0) has 1 − 1/2.5 = 0.6, and the pixel at (2,2) falls past the edge and
                    // clamps to 0.
                    float falloff = Mathf.Clamp01(1f - Mathf.Sqrt(x * x + y * y) / (radius + 0.5f));
                    // Coordinates wrap around the texture, so a dot crossing one edge continues on
                    // the opposite side. This matches the Repeat wrap mode.
                    int index = ((cy + y + size) % size) * size + ((cx + x + size) % size);
                    // Where dots overlap, the stronger alpha is kept and the two are not added.
                    if (falloff * strength > pixels[index].a)
                    {
                        pixels[index] = new Color32(255, 255, 255, (byte)(strength * falloff));
                    }
                }
            }

            // The last argument marks the texture as linear, so its values are not treated as
            // sRGB.
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, true, true)
            {
                name = "Blizzard snow mask",
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Trilinear,
            };
            texture.SetPixels32(pixels);
            // Making the texture non-readable frees its CPU copy, so its pixels cannot be read
            // back afterward.
            texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
            return texture;
        }

        public void Dispose()
        {
            // The shared material and the mask are destroyed after the spheres that use them.
            UnityEngine.Object.Destroy(_inner.gameObject);
            UnityEngine.Object.Destroy(_outer.gameObject);
            if (_whiteout != null)
            {
                UnityEngine.Object.Destroy(_whiteout.gameObject);
            }

            if (_whiteoutMaterial != null)
            {
                UnityEngine.Object.Destroy(_whiteoutMaterial);
            }
            UnityEngine.Object.Destroy(_material);
            UnityEngine.Object.Destroy(_mask);
        }

        /// <summary>
        /// Property IDs are cached once to avoid looking up names on each Apply.
        /// </summary>
        private static readonly int Opacity = Shader.PropertyToID("_Opacity");
        private static readonly int Veil = Shader.PropertyToID("_Veil");
        private static readonly int Offset = Shader.PropertyToID("_Offset");

        private readonly Renderer _inner;
        private readonly Renderer _outer;
        private readonly Material _material;
        private readonly Renderer _whiteout;
        private readonly Material _whiteoutMaterial;
        private readonly Texture2D _mask;
        private readonly MaterialPropertyBlock _properties = new();
        /// <summary>
        /// Offsets carry over between Update calls and always stay within [0,5).
        /// </summary>
        private Vector3 _innerOffset;
        private Vector3 _outerOffset;
    }
}
