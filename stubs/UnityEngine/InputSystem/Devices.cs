// Stand-in for UnityEngine.InputSystem's devices and controls: the host or a test sets their state
// through the stand-in-only calls (Press, Release, SetValue); the game reads it back.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        protected InputControl(string name, InputDevice device)
        {
            this.name = name;
            this.device = device ?? this as InputDevice;
        }

        public string name { get; }
        public virtual string displayName => name;
        public InputDevice device { get; }

        public string path => device == this ? "/" + name : device.path + "/" + name;

        public override string ToString()
        {
            return path;
        }
    }

    // Input given between frames belongs to the next frame, as the engine processes input events at a frame's start.
    internal static class InputFrame
    {
        internal static int Current => EngineLoop.s_inFrame ? Time.frameCount : Time.frameCount + 1;
    }

    public class InputDevice : InputControl
    {
        public InputDevice(string name = "Device") : base(name, null) { }
    }

    public abstract class Pointer : InputDevice
    {
        protected Pointer(string name) : base(name)
        {
            position = new Vector2Control("position", this, false);
            delta = new Vector2Control("delta", this, true);
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
    }

    public class Mouse : Pointer
    {
        private static Mouse _current;

        public Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
        }

        public static Mouse current => _current ?? (_current = new Mouse());

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        private bool _pressed;
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;

        public ButtonControl(string name, InputDevice device) : base(name, device) { }

        public float ReadValue()
        {
            return _pressed ? 1f : 0f;
        }

        // Stand-in-only.
        public void Press()
        {
            if (!_pressed)
            {
                _pressed = true;
                _pressedFrame = InputFrame.Current;
            }
        }

        // Stand-in-only.
        public void Release()
        {
            if (_pressed)
            {
                _pressed = false;
                _releasedFrame = InputFrame.Current;
            }
        }
    }

    // A control such as a pointer delta holds its value only for the frame in which it was set.
    public class Vector2Control : InputControl
    {
        private readonly bool _perFrame;
        private Vector2 _value;
        private int _frame = -1;

        public Vector2Control(string name, InputDevice device, bool perFrame) : base(name, device)
        {
            _perFrame = perFrame;
        }

        public Vector2 ReadValue()
        {
            return _perFrame && _frame != Time.frameCount ? Vector2.zero : _value;
        }

        // Stand-in-only.
        public void SetValue(Vector2 value)
        {
            _value = value;
            _frame = InputFrame.Current;
        }
    }
}
