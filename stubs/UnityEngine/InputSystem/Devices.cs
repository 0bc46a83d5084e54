// Stand-in for the Input System's devices (Keyboard, Mouse, Key); their state is set through InputDevicesState.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        internal abstract InputControl Find(string controlName);

        internal abstract void Update();

        internal abstract void Clear();

        // Resolves "<Keyboard>/e", "<Mouse>/scroll/y" and the like; null for other devices.
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<')
            {
                return null;
            }

            int close = path.IndexOf('>');

            if (close < 0 || close + 2 > path.Length)
            {
                return null;
            }

            string deviceName = path.Substring(1, close - 1);
            InputDevice device = string.Equals(deviceName, "Keyboard", StringComparison.OrdinalIgnoreCase)
                ? Keyboard.current
                : string.Equals(deviceName, "Mouse", StringComparison.OrdinalIgnoreCase) ? Mouse.current : null;
            string[] parts = path.Substring(close + 2).Split('/');
            InputControl control = device?.Find(parts[0]);

            for (int i = 1; control != null && i < parts.Length; i++)
            {
                control = control.Child(parts[i]);
            }

            return control;
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly KeyControl[] _keys;

        private Keyboard()
        {
            Key[] keys = (Key[])Enum.GetValues(typeof(Key));
            _keys = new KeyControl[keys.Length];

            foreach (Key key in keys)
            {
                // Unity's control names: "e", "space", "upArrow".
                string keyName = key.ToString();
                _keys[(int)key] = new KeyControl(char.ToLowerInvariant(keyName[0]) + keyName.Substring(1));
            }
        }

        /// <summary>
        /// Always a ready instance, never null, unlike Unity, where Keyboard.current is null while
        /// no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => _keys[(int)key];
        public KeyControl eKey => this[Key.E];

        internal override InputControl Find(string controlName)
        {
            for (int i = 1; i < _keys.Length; i++)
            {
                if (string.Equals(_keys[i].name, controlName, StringComparison.OrdinalIgnoreCase))
                {
                    return _keys[i];
                }
            }

            return null;
        }

        internal override void Update()
        {
            foreach (KeyControl key in _keys)
            {
                key.Update();
            }
        }

        internal override void Clear()
        {
            foreach (KeyControl key in _keys)
            {
                key.Clear();
            }
        }
    }

    public class Mouse : InputDevice
    {
        internal Vector2 _pendingDelta;
        internal Vector2 _pendingScroll;
        internal Vector2 _pendingPosition;

        private Mouse()
        {
            // Position starts at zero and moves only by the sums passed to
            // InputDevicesState.MoveMouse, with no screen behind it.
            position = new Vector2Control("position");
            delta = new Vector2Control("delta");
            scroll = new Vector2Control("scroll");
            leftButton = new ButtonControl("leftButton");
            rightButton = new ButtonControl("rightButton");
            middleButton = new ButtonControl("middleButton");
        }

        /// <summary>
        /// Always a ready instance, never null, unlike Unity, where Mouse.current is null while no
        /// mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        internal ButtonControl Button(int button) => button switch
        {
            0 => leftButton,
            1 => rightButton,
            2 => middleButton,
            _ => throw new ArgumentOutOfRangeException(nameof(button))
        };

        internal override InputControl Find(string controlName)
        {
            foreach (InputControl control in new InputControl[] { position, delta, scroll, leftButton, rightButton, middleButton })
            {
                if (string.Equals(control.name, controlName, StringComparison.OrdinalIgnoreCase))
                {
                    return control;
                }
            }

            return null;
        }

        internal override void Update()
        {
            // Delta and scroll hold what arrived since the last update, for one frame.
            position._value = _pendingPosition;
            delta._value = _pendingDelta;
            scroll._value = _pendingScroll;
            _pendingDelta = _pendingScroll = Vector2.zero;

            for (int i = 0; i < 3; i++)
            {
                Button(i).Update();
            }
        }

        internal override void Clear()
        {
            position._value = delta._value = scroll._value = Vector2.zero;
            _pendingPosition = _pendingDelta = _pendingScroll = Vector2.zero;

            for (int i = 0; i < 3; i++)
            {
                Button(i).Clear();
            }
        }
    }

    /// <summary>
    /// Drives the stand-in's devices (player and tests). Changes are seen from the next frame's
    /// input update on; a press and release between two frames still counts as a press.
    /// </summary>
    public static class InputDevicesState
    {
        public static void SetKey(Key key, bool down) => Keyboard.current[key].Set(down);

        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool down) => Mouse.current.Button(button).Set(down);

        /// <summary>Adds to the delta of the next frame (and moves the pointer).</summary>
        public static void MoveMouse(Vector2 delta)
        {
            Mouse.current._pendingDelta += delta;
            Mouse.current._pendingPosition += delta;
        }

        /// <summary>Adds to the vertical scroll of the next frame.</summary>
        public static void Scroll(float y) => Mouse.current._pendingScroll += new Vector2(0f, y);
    }

    /// <summary>
    /// Holds only a few of Unity's keys, so any other key name in a binding path resolves to no
    /// control.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, A, D, E, S, W, Escape, LeftArrow, RightArrow, UpArrow, DownArrow
    }
}
