// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule: submit, cancel and navigation on the selection.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UIBehaviour
    {
        private const float MoveDeadZone = 0.6f;

        public InputActionAsset actionsAsset;
        /// <summary>
        /// None of the pointer or tracked-device actions are read; Unity's module drives pointer
        /// events from them.
        /// </summary>
        public InputActionReference point;
        public InputActionReference leftClick;
        public InputActionReference middleClick;
        public InputActionReference rightClick;
        public InputActionReference scrollWheel;
        public InputActionReference move;
        public InputActionReference submit;
        public InputActionReference cancel;
        public InputActionReference trackedDevicePosition;
        public InputActionReference trackedDeviceOrientation;

        private MoveDirection _lastMove = MoveDirection.None;

        // Runs only while enabled: a new move direction moves the selection, then Submit and Cancel
        // pressed this frame go to the selected object (a Button clicks if interactable).
        protected virtual void Update()
        {
            EventSystem system = EventSystem.current;
            MoveDirection direction = Direction(move != null && move.action != null
                ? move.action.ReadValue<Vector2>()
                : Vector2.zero);
            // A held direction moves once; Unity's module repeats the move after a delay and then
            // at a fixed rate while held.
            bool moved = direction != MoveDirection.None && direction != _lastMove;
            _lastMove = direction;

            if (system == null || system.currentSelectedGameObject == null)
                return;

            if (moved)
            {
                AxisEventData data = new AxisEventData(system) { moveDir = direction };
                ExecuteEvents.Execute<IMoveHandler>(system.currentSelectedGameObject, h => h.OnMove(data));
            }

            BaseEventData eventData = new BaseEventData(system);

            if (Pressed(submit))
                ExecuteEvents.Execute<ISubmitHandler>(system.currentSelectedGameObject, h => h.OnSubmit(eventData));

            if (Pressed(cancel))
                ExecuteEvents.Execute<ICancelHandler>(system.currentSelectedGameObject, h => h.OnCancel(eventData));
        }

        private static bool Pressed(InputActionReference reference) =>
            reference != null && reference.action != null && reference.action.WasPressedThisFrame();

        protected override void OnDisable()
        {
            _lastMove = MoveDirection.None;
            base.OnDisable();
        }

        private static MoveDirection Direction(Vector2 value)
        {
            if (value.sqrMagnitude < MoveDeadZone * MoveDeadZone)
                return MoveDirection.None;
            if (Mathf.Abs(value.x) > Mathf.Abs(value.y))
                return value.x > 0f ? MoveDirection.Right : MoveDirection.Left;
            return value.y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }
    }
}
