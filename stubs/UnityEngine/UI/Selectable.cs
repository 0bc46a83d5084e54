// Stand-in for UnityEngine.UI Selectable, Navigation, Button, Slider and Toggle: state, events, pointer and keys.
// Serialized fields: Selectable _interactable, _navigation {mode, selectOnUp/Down/Left/Right};
// Button _onClick; Slider _minValue, _maxValue, _value, _onValueChanged;
// Toggle _isOn, _onValueChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler
    {
        internal static readonly List<Selectable> s_All = new List<Selectable>();

        [SerializeField] private bool _interactable = true;
        [SerializeField] private Navigation _navigation = Navigation.defaultNavigation;

        public bool interactable { get => _interactable; set => _interactable = value; }
        public Navigation navigation { get => _navigation; set => _navigation = value; }

        // Interactable, and every CanvasGroup up the parents allows interaction.
        public virtual bool IsInteractable() =>
            _interactable && CanvasGroup.GroupsAllow(transform, group => group.interactable);

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;

            if (system != null)
                system.SetSelectedGameObject(gameObject);
        }

        // A press selects it when it is interactable and navigable.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && _navigation.mode != Navigation.Mode.None)
                Select();
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = FindSelectableOn(eventData.moveDir);

            if (next != null && next.IsActive())
                eventData.selectedObject = next.gameObject;
        }

        // Explicit: the set neighbour. Automatic (per axis): the best interactable Selectable in
        // that direction by world position, or the next/previous in hierarchy order among those
        // at the same position.
        internal Selectable FindSelectableOn(MoveDirection direction)
        {
            bool horizontal = direction == MoveDirection.Left || direction == MoveDirection.Right;

            if (_navigation.mode == Navigation.Mode.Explicit)
            {
                return direction switch
                {
                    MoveDirection.Left => _navigation.selectOnLeft,
                    MoveDirection.Right => _navigation.selectOnRight,
                    MoveDirection.Up => _navigation.selectOnUp,
                    MoveDirection.Down => _navigation.selectOnDown,
                    _ => null
                };
            }

            Navigation.Mode axis = horizontal ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical;

            if (direction == MoveDirection.None || (_navigation.mode & axis) == 0)
                return null;

            Vector3 local = direction switch
            {
                MoveDirection.Left => Vector3.left,
                MoveDirection.Right => Vector3.right,
                MoveDirection.Up => Vector3.up,
                _ => Vector3.down
            };
            Vector3 dir = transform.rotation * local;
            // Measures from the pivot to each candidate's pivot; Unity measures from the point on
            // its rect edge facing the move to each candidate's rect centre, so large or offset
            // rects can rank differently.
            Vector3 position = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            List<Selectable> samePlace = new List<Selectable> { this };

            foreach (Selectable candidate in s_All)
            {
                if (candidate == this || candidate == null || !candidate.IsActive()
                    || !candidate.IsInteractable() || candidate._navigation.mode == Navigation.Mode.None)
                    continue;

                Vector3 offset = candidate.transform.position - position;

                if (offset.sqrMagnitude < 1e-8f)
                {
                    samePlace.Add(candidate);
                    continue;
                }

                float dot = Vector3.Dot(dir, offset);
                float score = dot / offset.sqrMagnitude;

                if (dot > 0f && score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }

            if (best != null)
                return best;

            // Unity has no such hierarchy-order step; there a search with no candidate ahead gives
            // null.
            List<Selectable> ordered = samePlace.OrderBy(HierarchyPath, PathComparer.Instance).ToList();
            int index = ordered.IndexOf(this)
                + (direction == MoveDirection.Right || direction == MoveDirection.Down ? 1 : -1);
            return index >= 0 && index < ordered.Count ? ordered[index] : null;
        }

        private static List<int> HierarchyPath(Selectable selectable)
        {
            List<int> path = new List<int>();

            for (Transform t = selectable.transform; t.parent != null; t = t.parent)
            {
                int index = 0;

                while (t.parent.GetChild(index) != t)
                    index++;

                path.Insert(0, index);
            }

            return path;
        }

        private sealed class PathComparer : IComparer<List<int>>
        {
            public static readonly PathComparer Instance = new PathComparer();

            public int Compare(List<int> a, List<int> b)
            {
                for (int i = 0; i < a.Count && i < b.Count; i++)
                    if (a[i] != b[i])
                        return a[i].CompareTo(b[i]);

                return a.Count.CompareTo(b.Count);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_All.Add(this);
        }

        protected override void OnDisable()
        {
            s_All.Remove(this);
            base.OnDisable();
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => _onClick ??= new ButtonClickedEvent();

        private void Press()
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Press();

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public float minValue { get => _minValue; set { _minValue = value; Set(_value, true); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value, true); } }
        public virtual float value { get => _value; set => Set(value, true); }
        public SliderEvent onValueChanged => _onValueChanged ??= new SliderEvent();

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        // Left/Right step the value by a tenth of its range when the navigation has no neighbour
        // that way; otherwise the selection moves.
        public override void OnMove(AxisEventData eventData)
        {
            MoveDirection direction = eventData.moveDir;

            // There is no slider direction or whole-number setting, so Left/Right step as in
            // Unity's default left-to-right slider, and Up/Down always move the selection, whereas
            // a vertical Unity slider steps with them.
            if (!IsActive() || !IsInteractable() || (direction != MoveDirection.Left && direction != MoveDirection.Right)
                || FindSelectableOn(direction) != null)
            {
                base.OnMove(eventData);
                return;
            }

            float step = (_maxValue - _minValue) * 0.1f;
            value = _value + (direction == MoveDirection.Right ? step : -step);
        }

        // Clamps to [minValue, maxValue]; raises onValueChanged on a change.
        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, _minValue, _maxValue);

            if (clamped == _value)
                return;

            _value = clamped;

            if (sendCallback)
                onValueChanged.Invoke(clamped);
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleEvent _onValueChanged = new ToggleEvent();

        public bool isOn { get => _isOn; set => Set(value, true); }
        public ToggleEvent onValueChanged => _onValueChanged ??= new ToggleEvent();

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>
        /// No ToggleGroup exists here, so turning one on leaves the others on, whereas Unity turns
        /// off the other members of its group.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
                return;

            _isOn = value;

            if (sendCallback)
                onValueChanged.Invoke(value);
        }

        // A click or Submit flips it when active and interactable.
        private void Flip()
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Flip();

        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }
}
