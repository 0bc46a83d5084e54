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

        /// <summary>
        /// Only stores the object; Unity's version also sends deselect to the old selection and
        /// select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => _selected = selected;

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
                    _eventSystem.SetSelectedGameObject(value);
            }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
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

        public MoveDirection moveDir { get; set; }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IMoveHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public interface ISubmitHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    internal static class ExecuteEvents
    {
        // Calls every active and enabled component of the object that implements T.
        internal static void Execute<T>(GameObject target, Action<T> call) where T : class
        {
            if (target == null)
                return;

            List<T> handlers = new List<T>();

            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
                if (behaviour is T handler && behaviour.isActiveAndEnabled)
                    handlers.Add(handler);

            foreach (T handler in handlers)
                call(handler);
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

    /// <summary>
    /// Only enter and exit exist, with Unity's values 0 and 1, so no trigger here answers press,
    /// click, drag, select or submit.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit
    }

    // Serialized field: _triggers (list of {eventID, callback}).
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> _triggers = new List<Entry>();

        public List<Entry> triggers => _triggers ??= new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id)
                    entry.callback?.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
    }

    // Driver for the player and tests: a left click by a pointer, without raycasting geometry.
    public static class PointerSimulator
    {
        // Active in the hierarchy, and no enabled CanvasGroup up its parents blocks raycasts.
        public static bool CanReach(GameObject target) =>
            target != null && target.activeInHierarchy
            && CanvasGroup.GroupsAllow(target.transform, group => group.blocksRaycasts);

        // Pointer enter (the target and its parents), press and click (the nearest press and click
        // handlers up from the target), then exit. Returns whether the pointer reached the target.
        public static bool Click(GameObject target)
        {
            // Reach ignores Graphics and raycastTarget, while Unity's GraphicRaycaster skips a
            // Graphic whose raycastTarget is false; only hierarchy activity and CanvasGroup
            // blocking count here.
            if (!CanReach(target))
                return false;

            PointerEventData data = new PointerEventData(EventSystem.current);
            List<GameObject> path = new List<GameObject>();

            for (Transform t = target.transform; t != null; t = t.parent)
                path.Add(t.gameObject);

            foreach (GameObject go in path)
                ExecuteEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));

            GameObject pressed = ExecuteEvents.GetEventHandler<IPointerDownHandler>(target);
            ExecuteEvents.Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            GameObject clicked = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            ExecuteEvents.Execute<IPointerClickHandler>(clicked, h => h.OnPointerClick(data));

            // Unlike a real pointer, this one leaves at once, so exit handlers run within the same
            // call as the click.
            foreach (GameObject go in path)
                ExecuteEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));

            return true;
        }
    }
}
