/*
 * Shows one baby expression on a mesh by pointing the material's _BaseMap scale and offset at a
 * cell of a texture atlas. It writes through a per-renderer property block, so the shared material
 * itself is left unchanged. During play BabyCare calls Show; in edit mode Update previews the
 * expression chosen in the inspector. Atlas positions are pixels from the top-left and are flipped
 * into texture space, which starts at the bottom.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class BabyFace : MonoBehaviour
    {
        [Header("Atlas coordinates in pixels from the upper left")]
        [SerializeField] private Vector2Int _frameSize = new(149, 161);
        [SerializeField] private Vector2Int _sleeping = new(897, 437);
        [SerializeField] private Vector2Int _awake = new(1381, 437);
        [SerializeField] private Vector2Int _blinking = new(1057, 437);
        [SerializeField] private Vector2Int[] _crying =
        {
            new(1058, 617),
            new(1220, 617),
            new(1381, 617)
        };
        [SerializeField] private PreviewExpression _scenePreview;

        private static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
        private static readonly int BaseMapTransform
            = Shader.PropertyToID("_BaseMap_ST");

        private enum PreviewExpression
        {
            Sleeping,
            Awake,
            Blinking,
            Crying
        }

        private MeshRenderer _renderer;
        private MaterialPropertyBlock _properties;
        private Vector4? _lastTransform;

        private void OnEnable()
        {
            _renderer = GetComponent<MeshRenderer>();
        }

        private void Update()
        {
            if (Application.IsPlaying(gameObject))
            {
                return;
            }

            // Edit-mode preview, where crying shows only the first frame.
            Vector2Int preview = _scenePreview switch
            {
                PreviewExpression.Awake => _awake,
                PreviewExpression.Blinking => _blinking,
                PreviewExpression.Crying => CryingFrame(0),
                _ => _sleeping
            };
            ApplyFrame(preview);
        }

        internal void Show(bool crying, bool sleeping, bool blinking)
        {
            // Crying cycles frames at 4 per second. Example: Time.time 1.3 gives index 5, and 5 %
            // 3 selects the third frame.
            Vector2Int frame = crying
                ? CryingFrame(Mathf.FloorToInt(Time.time * 4))
                : sleeping ? _sleeping : blinking ? _blinking : _awake;
            ApplyFrame(frame);
        }

        private Vector2Int CryingFrame(int index)
        {
            // A missing or empty crying list falls back to the awake frame.
            return _crying == null || _crying.Length <= 0
                ? _awake
                : _crying[index % _crying.Length];
        }

        private void ApplyFrame(Vector2Int frame)
        {
            Material material = _renderer != null
                ? _renderer.sharedMaterial
                : null;
            // Returns without changes when there is no renderer, material or base texture.
            if (material == null || !material.HasProperty(BaseMap)
                || material.GetTexture(BaseMap) is not Texture texture)
            {
                return;
            }

            // xy is the cell size as a fraction of the texture, and zw is its offset. Y is
            // flipped: on a 2048-high texture, a cell at y 437 with height 161 gives (2048 − 437 −
            // 161) / 2048 ≈ 0.708.
            Vector4 transform = new(
                (float)_frameSize.x / texture.width,
                (float)_frameSize.y / texture.height,
                (float)frame.x / texture.width,
                (texture.height - frame.y - _frameSize.y)
                    / (float)texture.height);
            // The cached transform skips rewriting the block when the frame hasn't changed, as
            // with a steady face.
            if (_lastTransform == transform)
            {
                return;
            }

            _properties ??= new MaterialPropertyBlock();
            // Reads the existing block first so that other per-renderer properties are kept.
            _renderer.GetPropertyBlock(_properties);
            _properties.SetVector(BaseMapTransform, transform);
            _renderer.SetPropertyBlock(_properties);
            _lastTransform = transform;
        }

        private void OnDisable()
        {
            if (_renderer != null && _properties != null)
            {
                // Clears the block and the cache, so the next enable writes the frame again.
                _renderer.SetPropertyBlock(null);
            }

            _lastTransform = null;
        }
    }
}
