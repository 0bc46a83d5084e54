// Stand-in for UnityEngine.InputSystem.InputAction (Input System package): bindings, phases and callbacks, updated once a frame.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public sealed class InputAction
    {
        /// <summary>
        /// Fixed here, unlike Unity, where the default press point comes from InputSettings and
        /// bindings or interactions can change it.
        /// </summary>
        private const float PressPoint = 0.5f;

        private readonly List<InputBinding> _bindings = new List<InputBinding>();
        private readonly List<Source> _sources = new List<Source>();
        private Vector2 _value;
        private bool _down;
        private bool _suppressed;
        private bool _pressedThisFrame;
        private bool _releasedThisFrame;

        internal InputAction(string name, InputActionType type, string expectedControlType, InputActionMap map)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            actionMap = map;
        }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; }
        public IReadOnlyList<InputBinding> bindings => _bindings;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; }

        private bool IsVector => expectedControlType == "Vector2" || _sources.Exists(source => source.IsVector);

        public override string ToString() => actionMap == null ? name : actionMap.name + "/" + name;

        public void Enable()
        {
            if (enabled)
            {
                return;
            }

            enabled = true;
            phase = InputActionPhase.Waiting;
            // Like Unity, only Value actions check the initial state: a button already held when
            // the action is enabled counts only after it is released.
            _suppressed = type != InputActionType.Value && Evaluate(out _).magnitude >= PressPoint;
            InputActionUpdate.Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }

            bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            enabled = false;
            InputActionUpdate.Enabled.Remove(this);
            ClearState();

            if (inProgress)
            {
                Fire(InputActionPhase.Canceled);
            }

            phase = InputActionPhase.Disabled;
        }

        public bool IsPressed() => enabled && _down;

        public bool WasPressedThisFrame() => enabled && _pressedThisFrame;

        /// <summary>float for buttons and axes, Vector2 for vectors; default while not actuated.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled || _value == Vector2.zero)
            {
                return default;
            }

            if (typeof(TValue) == typeof(Vector2) && IsVector)
            {
                return (TValue)(object)_value;
            }

            if (typeof(TValue) == typeof(float) && !IsVector)
            {
                return (TValue)(object)_value.x;
            }

            throw new InvalidOperationException(
                $"Cannot read value of type '{typeof(TValue).Name}' from action '{this}'");
        }

        internal void AddBinding(InputBinding binding)
        {
            _bindings.Add(binding);

            if (binding.isPartOfComposite)
            {
                if (_sources.Count > 0 && _sources[_sources.Count - 1].Parts != null)
                {
                    _sources[_sources.Count - 1].Parts.Add((binding.name, InputDevice.Resolve(binding.path)));
                }

                return;
            }

            // Every composite is read as a 2D vector of "up", "down", "left" and "right" parts,
            // whatever its path names, so a 1D axis or modifier composite reads zero here, unlike
            // Unity.
            _sources.Add(binding.isComposite ? new Source { Parts = new List<(string, InputControl)>() } : new Source { Control = InputDevice.Resolve(binding.path) });
        }

        // Silent stop for EngineLoop.Reset.
        internal void Drop()
        {
            enabled = false;
            phase = InputActionPhase.Disabled;
            ClearState();
        }

        internal void Update()
        {
            _pressedThisFrame = _releasedThisFrame = false;

            if (!enabled)
            {
                return;
            }

            if (actionMap?.asset is Object owner && owner == null)
            {
                Disable();
                return;
            }

            Vector2 value = Evaluate(out bool tap);
            bool down = value.magnitude >= PressPoint;

            if (_suppressed)
            {
                if (down)
                {
                    value = Vector2.zero;
                    down = tap = false;
                }
                else
                {
                    _suppressed = false;
                }
            }

            // A press and release between two frames.
            tap &= !down;
            Vector2 previous = _value;
            bool wasDown = _down;
            _value = value;
            _down = down;
            _pressedThisFrame = !wasDown && (down || tap);
            _releasedThisFrame = (wasDown || tap) && !down;

            switch (type)
            {
                case InputActionType.Button:
                    if (_pressedThisFrame)
                    {
                        Fire(InputActionPhase.Started);
                        Fire(InputActionPhase.Performed);
                    }

                    if (_releasedThisFrame && phase != InputActionPhase.Waiting)
                    {
                        Fire(InputActionPhase.Canceled);
                    }

                    break;
                case InputActionType.Value:
                    if (value == previous)
                    {
                        break;
                    }

                    if (value == Vector2.zero)
                    {
                        Fire(InputActionPhase.Canceled);
                        break;
                    }

                    if (phase == InputActionPhase.Waiting)
                    {
                        Fire(InputActionPhase.Started);
                    }

                    Fire(InputActionPhase.Performed);
                    break;
                default:
                    if (value != previous)
                    {
                        Fire(InputActionPhase.Performed);
                    }

                    break;
            }
        }

        // The actuated binding with the largest magnitude wins, as in Unity's conflict resolution.
        private Vector2 Evaluate(out bool tap)
        {
            Vector2 value = Vector2.zero;
            tap = false;

            foreach (Source source in _sources)
            {
                Vector2 sourceValue = source.Read();

                if (sourceValue.sqrMagnitude > value.sqrMagnitude)
                {
                    value = sourceValue;
                }

                tap |= source.Control is ButtonControl button && button.wasPressedThisFrame;
            }

            return value;
        }

        private void ClearState()
        {
            _value = Vector2.zero;
            _down = _suppressed = _pressedThisFrame = _releasedThisFrame = false;
        }

        private void Fire(InputActionPhase newPhase)
        {
            // A callback may have disabled the action; only its cancel still goes out.
            if (!enabled && newPhase != InputActionPhase.Canceled)
            {
                return;
            }

            phase = newPhase;
            // There is no started event, unlike Unity's InputAction, so the Started phase is set
            // but nothing is called for it.
            Action<CallbackContext> callback = newPhase == InputActionPhase.Performed ? performed
                : newPhase == InputActionPhase.Canceled ? canceled
                : null;

            try
            {
                // Callbacks get an empty context, unlike Unity, where CallbackContext carries the
                // action, control, phase and value.
                callback?.Invoke(default);
            }
            catch (Exception exception)
            {
                // Unity logs exceptions thrown by action callbacks and goes on.
                Debug.LogException(exception);
            }

            if (newPhase == InputActionPhase.Canceled && phase == InputActionPhase.Canceled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        public struct CallbackContext
        {
        }

        // One non-composite binding's control, or a 2D vector composite and its parts.
        private sealed class Source
        {
            public InputControl Control;
            public List<(string Name, InputControl Control)> Parts;

            public bool IsVector => Parts != null || (Control != null && Control.IsVector);

            public Vector2 Read()
            {
                if (Parts == null)
                {
                    return Control?.ReadVector() ?? Vector2.zero;
                }

                var value = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                return value != Vector2.zero ? value.normalized : value;
            }

            private float Part(string partName)
            {
                float value = 0f;

                foreach ((string name, InputControl control) in Parts)
                {
                    if (control != null && string.Equals(name, partName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = Mathf.Max(value, control.ReadVector().x);
                    }
                }

                return value >= PressPoint ? 1f : 0f;
            }
        }
    }
}
