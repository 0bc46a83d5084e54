// Stand-in for UnityEngine.InputSystem.InputControl and the controls in UnityEngine.InputSystem.Controls (Input System package).
using System;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device;
        }

        public string name { get; }
        public InputDevice device { get; }

        internal virtual bool IsVector => false;

        // Value as a vector (x alone for axes and buttons), for actions and composites.
        internal abstract Vector2 ReadVector();

        internal virtual InputControl Child(string childName) => null;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, InputDevice device) : base(name, device)
        {
        }

        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        private readonly Func<float> _read;

        internal AxisControl(string name, InputDevice device, Func<float> read) : base(name, device)
        {
            _read = read;
        }

        public override float ReadValue() => _read();

        internal override Vector2 ReadVector() => new Vector2(ReadValue(), 0f);
    }

    // The state set between frames takes effect at the next input update.
    public class ButtonControl : AxisControl
    {
        private bool _down;
        private bool _wentDown;
        private bool _wentUp;

        internal ButtonControl(string name, InputDevice device) : base(name, device, null)
        {
        }

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        public override float ReadValue() => isPressed ? 1f : 0f;

        internal void Set(bool down)
        {
            if (down == _down)
            {
                return;
            }

            _down = down;

            if (down)
            {
                _wentDown = true;
            }
            else
            {
                _wentUp = true;
            }
        }

        internal void Update()
        {
            isPressed = _down;
            wasPressedThisFrame = _wentDown;
            wasReleasedThisFrame = _wentUp;
            _wentDown = _wentUp = false;
        }

        internal void Clear()
        {
            _down = _wentDown = _wentUp = false;
            isPressed = wasPressedThisFrame = wasReleasedThisFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name, InputDevice device, Key key) : base(name, device)
        {
            keyCode = key;
        }

        public Key keyCode { get; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 _value;

        internal Vector2Control(string name, InputDevice device) : base(name, device)
        {
            x = new AxisControl("x", device, () => _value.x);
            y = new AxisControl("y", device, () => _value.y);
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        internal override bool IsVector => true;

        public override Vector2 ReadValue() => _value;

        internal override Vector2 ReadVector() => _value;

        internal override InputControl Child(string childName) =>
            string.Equals(childName, "x", StringComparison.OrdinalIgnoreCase) ? x
            : string.Equals(childName, "y", StringComparison.OrdinalIgnoreCase) ? y
            : null;
    }
}
