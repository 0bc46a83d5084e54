// Stand-in for UnityEngine.Canvas, CanvasGroup (engine) and UnityEngine.UI.CanvasScaler: data only.
// Serialized fields: Canvas _renderMode, _sortingOrder, _worldCamera; CanvasGroup _alpha,
// _interactable, _blocksRaycasts; CanvasScaler _uiScaleMode, _referenceResolution,
// _matchWidthOrHeight.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode _renderMode;
        [SerializeField] private int _sortingOrder;
        [SerializeField] private Camera _worldCamera;

        public RenderMode renderMode { get => _renderMode; set => _renderMode = value; }
        public int sortingOrder { get => _sortingOrder; set => _sortingOrder = value; }
        public Camera worldCamera { get => _worldCamera; set => _worldCamera = value; }
    }

    // Its interactable reaches Selectable.IsInteractable; blocksRaycasts false stops pointers
    // (PointerSimulator) from reaching the objects below it.
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }

        // True when every enabled group from t up its parents passes the test.
        internal static bool GroupsAllow(Transform t, System.Func<CanvasGroup, bool> allows)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !allows(group))
                        return false;

            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        [SerializeField] private ScaleMode _uiScaleMode;
        [SerializeField] private Vector2 _referenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float _matchWidthOrHeight;

        public ScaleMode uiScaleMode { get => _uiScaleMode; set => _uiScaleMode = value; }
        public Vector2 referenceResolution { get => _referenceResolution; set => _referenceResolution = value; }
        public float matchWidthOrHeight { get => _matchWidthOrHeight; set => _matchWidthOrHeight = value; }
    }
}
