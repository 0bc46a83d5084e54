using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    /// <summary>
    /// Outlines the renderers under a root through their property blocks. Other values in the
    /// blocks are kept, so hiding sets the width to 0 instead of dropping the block.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class InteractionOutlineTarget : MonoBehaviour
    {
        private static readonly int OutlineColor = Shader.PropertyToID("_OutlineColor");
        private static readonly int OutlineWidth = Shader.PropertyToID("_OutlineWidth");

        private Renderer[] _renderers;
        private MaterialPropertyBlock _properties;
        private Color _color;
        private float _width;
        private bool _shown;

        public void RefreshRenderers(Transform root)
        {
            bool shown = _shown;
            Hide();
            _renderers = root != null ? root.GetComponentsInChildren<Renderer>(true) : new Renderer[0];

            if (shown)
                Show(_color, _width);
        }

        /// <summary>
        /// Without RefreshRenderers, the renderers under this object are used.
        /// </summary>
        public void Show(Color color, float width)
        {
            if (_renderers == null)
                RefreshRenderers(transform);

            _color = color;
            _width = width;
            _shown = true;
            Apply(color, width);
        }

        public void Hide()
        {
            if (_shown == false)
                return;

            _shown = false;
            Apply(Color.clear, 0f);
        }

        private void Apply(Color color, float width)
        {
            _properties ??= new MaterialPropertyBlock();

            foreach (Renderer target in _renderers)
            {
                if (target == null)
                    continue;

                target.GetPropertyBlock(_properties);
                _properties.SetColor(OutlineColor, color);
                _properties.SetFloat(OutlineWidth, width);
                target.SetPropertyBlock(_properties);
            }
        }

        private void OnDisable() =>
            Hide();
    }
}
