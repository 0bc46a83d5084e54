// Stand-in for UnityEngine.EventSystems (uGUI): EventSystem selection, event data, handlers, EventTrigger.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private GameObject _selected;
        private bool _selecting;

        // The first enabled EventSystem.
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(system => system == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject => _selected;
        public bool alreadySelecting => _selecting;

        public void SetSelectedGameObject(GameObject selected) =>
            SetSelectedGameObject(selected, new BaseEventData(this));

        // Sends OnDeselect to the old selection and OnSelect to the new one.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            _selecting = true;

            if (selected != _selected)
            {
                ExecuteEvents.Execute<IDeselectHandler>(_selected, h => h.OnDeselect(pointer));
                _selected = selected;
                ExecuteEvents.Execute<ISelectHandler>(_selected, h => h.OnSelect(pointer));
            }

            _selecting = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        [ModuleInitializer]
        internal static void Subscribe() => EngineLoop.Resetting += () =>
        {
            s_Systems.Clear();
            UI.Selectable.s_All.Clear();
        };
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class BaseEventData
    {
        private readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem) => _eventSystem = eventSystem;

        public GameObject selectedObject
        {
            get => _eventSystem != null ? _eventSystem.currentSelectedGameObject : null;
            set
            {
                if (_eventSystem != null)
                    _eventSystem.SetSelectedGameObject(value, this);
            }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }

    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    internal static class ExecuteEvents
    {
        // Calls every active and enabled component of the object that implements T.
        internal static bool Execute<T>(GameObject target, Action<T> call) where T : class
        {
            if (target == null)
                return false;

            List<T> handlers = new List<T>();

            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
                if (behaviour is T handler && behaviour.isActiveAndEnabled)
                    handlers.Add(handler);

            foreach (T handler in handlers)
                call(handler);

            return handlers.Count > 0;
        }

        // The object itself or its nearest parent that handles T.
        internal static GameObject GetEventHandler<T>(GameObject root) where T : class
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                foreach (MonoBehaviour behaviour in t.GetComponents<MonoBehaviour>())
                    if (behaviour is T && behaviour.isActiveAndEnabled)
                        return t.gameObject;

            return null;
        }
    }

    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown,
        PointerUp,
        PointerClick,
        Drag,
        Drop,
        Scroll,
        UpdateSelected,
        Select,
        Deselect,
        Move,
        InitializePotentialDrag,
        BeginDrag,
        EndDrag,
        Submit,
        Cancel
    }

    // Serialized field: _triggers (list of {eventID, callback}).
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
        IPointerClickHandler, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> _triggers = new List<Entry>();

        public List<Entry> triggers { get => _triggers ??= new List<Entry>(); set => _triggers = value; }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id)
                    entry.callback?.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
    }

    // Driver for the player and tests: a left click by a pointer, without raycasting geometry.
    public static class PointerSimulator
    {
        // Active in the hierarchy, and no enabled CanvasGroup up its parents blocks raycasts.
        public static bool CanReach(GameObject target) =>
            target != null && target.activeInHierarchy
            && CanvasGroup.GroupsAllow(target.transform, group => group.blocksRaycasts);

        // Pointer enter (the target and its parents), click (the nearest click handler up from
        // the target), then exit. Returns whether the pointer reached the target.
        public static bool Click(GameObject target)
        {
            if (!CanReach(target))
                return false;

            PointerEventData data = new PointerEventData(EventSystem.current);
            List<GameObject> path = new List<GameObject>();

            for (Transform t = target.transform; t != null; t = t.parent)
                path.Add(t.gameObject);

            foreach (GameObject go in path)
                ExecuteEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));

            GameObject clicked = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            ExecuteEvents.Execute<IPointerClickHandler>(clicked, h => h.OnPointerClick(data));

            foreach (GameObject go in path)
                ExecuteEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));

            return true;
        }
    }
}
