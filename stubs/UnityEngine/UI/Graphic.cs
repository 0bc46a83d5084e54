// Stand-in for UnityEngine.UI Graphic, Image and RawImage: data, no drawing.
// Serialized fields: Graphic _color, _raycastTarget, _material; Image _sprite, _type,
// _fillMethod, _fillAmount, _fillOrigin.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _raycastTarget = true;
        [SerializeField] private Material _material;

        public virtual Color color { get => _color; set => _color = value; }
        public virtual bool raycastTarget { get => _raycastTarget; set => _raycastTarget = value; }
        public virtual Material material { get => _material; set => _material = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        /// <summary>
        /// Filled is 1 here but 3 in Unity, so numbers taken from Unity data mean other types.
        /// </summary>
        public enum Type
        {
            Simple,
            Filled
        }

        /// <summary>
        /// Vertical is 0 and Radial360 is 1 here, against Unity's 1 and 4.
        /// </summary>
        public enum FillMethod
        {
            Vertical,
            Radial360
        }

        public enum OriginVertical
        {
            Bottom
        }

        [SerializeField] private Sprite _sprite;
        [SerializeField] private Type _type;
        [SerializeField] private FillMethod _fillMethod = FillMethod.Radial360;
        [SerializeField] private float _fillAmount = 1f;
        [SerializeField] private int _fillOrigin;

        public Sprite sprite { get => _sprite; set => _sprite = value; }
        public Type type { get => _type; set => _type = value; }
        public FillMethod fillMethod { get => _fillMethod; set => _fillMethod = value; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
        public int fillOrigin { get => _fillOrigin; set => _fillOrigin = value; }
    }

    public class RawImage : Graphic
    {
    }
}
