// Stand-in for Unity's Input System package (UnityEngine.InputSystem), written for this project (not Unity's code).
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed }

    public enum InputDeviceChange { Added, Disconnected, Reconnected }

    public class InputAction
    {
        public InputAction() : this(null) { }
        public InputAction(string name) { this.name = name; }

        public string name { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public void Enable() { if (phase == InputActionPhase.Disabled) phase = InputActionPhase.Waiting; }

        // Driven by a host.
        public void SetPhase(InputActionPhase phase) { this.phase = phase; }

        public struct CallbackContext
        {
            readonly object _value;

            public CallbackContext(InputActionPhase phase, object value) { this.phase = phase; _value = value; }

            public InputActionPhase phase { get; }
            public bool performed => phase == InputActionPhase.Performed;

            /// <summary>
            /// A stored value of another type gives default in this stub, while Unity's ReadValue
            /// throws InvalidOperationException.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;
        }
    }

    public class InputDevice
    {
        static int _nextId = 1;

        public int deviceId { get; set; } = _nextId++;
    }

    public static class InputSystem
    {
        /// <summary>
        /// Nothing here raises this event, unlike Unity's Input System, which fires it as devices
        /// are added, disconnected or reconnected.
        /// </summary>
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; set; }
        public KeyControl escapeKey { get; } = new KeyControl();
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; set; }
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; set; }
        public TouchControl primaryTouch { get; } = new TouchControl();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; set; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // Set by a host each frame.
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; set; }
    }

    public class KeyControl : ButtonControl { }

    public class TouchControl
    {
        public bool isInProgress { get; set; }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}
