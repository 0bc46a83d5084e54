// Stand-in for UnityEngine.InputSystem.InputControl and the controls in UnityEngine.InputSystem.Controls (Input System package).
using System;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputControl(string name) => this.name = name;

        public string name { get; }

        internal virtual bool IsVector => false;

        // Value as a vector (x alone for axes and buttons), for actions and composites.
        internal abstract Vector2 ReadVector();

        internal virtual InputControl Child(string childName) => null;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// Unlike Unity's controls, these have no ReadValue; values are read only through ReadVector.
    /// </summary>
    public class AxisControl : InputControl
    {
        private readonly Func<float> _read;

        internal AxisControl(string name, Func<float> read) : base(name)
        {
            _read = read;
        }

        internal override Vector2 ReadVector() => new Vector2(_read(), 0f);
    }

    // The state set between frames takes effect at the next input update.
    public class ButtonControl : AxisControl
    {
        private bool _down;
        private bool _wentDown;

        internal ButtonControl(string name) : base(name, null)
        {
        }

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        internal override Vector2 ReadVector() => new Vector2(isPressed ? 1f : 0f, 0f);

        internal void Set(bool down)
        {
            if (down == _down)
            {
                return;
            }

            _down = down;
            _wentDown |= down;
        }

        internal void Update()
        {
            isPressed = _down;
            wasPressedThisFrame = _wentDown;
            _wentDown = false;
        }

        internal void Clear()
        {
            _down = _wentDown = false;
            isPressed = wasPressedThisFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name) : base(name)
        {
        }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 _value;

        internal Vector2Control(string name) : base(name)
        {
            x = new AxisControl("x", () => _value.x);
            y = new AxisControl("y", () => _value.y);
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        internal override bool IsVector => true;

        internal override Vector2 ReadVector() => _value;

        internal override InputControl Child(string childName) =>
            string.Equals(childName, "x", StringComparison.OrdinalIgnoreCase) ? x
            : string.Equals(childName, "y", StringComparison.OrdinalIgnoreCase) ? y
            : null;
    }
}
