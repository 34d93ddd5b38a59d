// A plain stand-in for Unity's Input System and cursor: actions the host presses, the mouse, and a
// gamepad or joystick only when the host connects one.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public enum CursorMode
    {
        ForceSoftware = 1
    }

    public static class Cursor
    {
        internal static Texture2D texture;

        public static CursorLockMode lockState { internal get; set; }

        public static bool visible { internal get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }
}

namespace UnityEngine.InputSystem
{
    public static partial class InputSystem
    {
        private static readonly AnyButtonPress presses = new();

        public static IObservable<InputControl> onAnyButtonPress => presses;

        /// <summary>
        /// Host: forgets devices, press listeners and the cursor state, so a test starts fresh.
        /// </summary>
        internal static void Reset()
        {
            Mouse.current = new Mouse();
            Gamepad.current = null;
            Joystick.current = null;
            presses.observers.Clear();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Cursor.texture = null;
        }

        internal static void Notify(InputControl control)
        {
            foreach (var o in presses.observers.ToArray()) o.OnNext(control);
        }

        /// <summary>
        /// The mouse delta of this frame is the movement since the last frame (none without a mouse).
        /// </summary>
        static partial void BeginFrame()
        {
            var m = Mouse.current;
            if (m == null) return;
            m.delta.value = m.position.value - m.last;
            m.last = m.position.value;
        }

        private sealed class AnyButtonPress : IObservable<InputControl>
        {
            internal readonly List<IObserver<InputControl>> observers = new();

            public IDisposable Subscribe(IObserver<InputControl> observer)
            {
                observers.Add(observer);
                return new Subscription(() => observers.Remove(observer));
            }
        }

        private sealed class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }

    /// <summary>
    /// Holds a value and a pressed state that the host sets; its edges read true in the next frame.
    /// </summary>
    public class InputAction
    {
        internal string name;
        private bool enabled = true, pressed;
        private int pressFrame = -1, releaseFrame = -1;
        private Vector2 value;
        private InputDevice device;

        internal InputAction(string name) => this.name = name;

        public InputControl activeControl => pressed ? device ?? Keyboard.current : null;

        public bool triggered => WasPressedThisFrame();

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        public bool IsPressed() => enabled && pressed;

        public TValue ReadValue<TValue>() where TValue : struct => enabled && value is TValue v ? v : default;

        public bool WasPressedThisFrame() => enabled && pressFrame == Time.frameCount;

        public bool WasReleasedThisFrame() => enabled && releaseFrame == Time.frameCount;

        /// <summary>
        /// Host: holds the action down (a button press of the device, default the keyboard).
        /// </summary>
        internal void Press(InputDevice device = null)
        {
            if (Set(true, device)) InputSystem.Notify(activeControl);
        }

        /// <summary>
        /// Host: lets go of the action.
        /// </summary>
        internal void Release() => Set(false, null);

        /// <summary>
        /// Host: a stick value; leaving or reaching zero presses or releases, as actuation does.
        /// </summary>
        internal void SetValue(Vector2 v, InputDevice device = null)
        {
            value = v;
            Set(v != Vector2.zero, device);
        }

        private bool Set(bool down, InputDevice device)
        {
            if (down) this.device = device;
            if (down == pressed) return false;
            pressed = down;
            if (down) pressFrame = Time.frameCount + 1;
            else releaseFrame = Time.frameCount + 1;
            return true;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        private InputAction _action;

        public InputAction action => _action ??= new InputAction(name);
    }

    public class InputControl
    {
        internal InputControl(InputDevice device = null) => this.device = device ?? this as InputDevice;

        public InputDevice device { get; }
    }

    public class InputControl<TValue> : InputControl
    {
        /// <summary>
        /// Host: the control's current value (stick values).
        /// </summary>
        internal TValue value;

        internal InputControl(InputDevice device) : base(device)
        {
        }

        public TValue ReadValue() => value;
    }

    /// <summary>
    /// A device is its own control, as in Unity.
    /// </summary>
    public class InputDevice : InputControl
    {
        internal InputDevice()
        {
        }
    }

    public class Keyboard : InputDevice
    {
        internal static readonly Keyboard current = new();
    }

    public class Mouse : InputDevice
    {
        internal Vector2 last;

        internal Mouse()
        {
            position = new Vector2Control(this);
            delta = new DeltaControl(this);
            leftButton = new ButtonControl(this);
        }

        public static Mouse current { get; internal set; } = new();

        public Vector2Control position { get; }

        public DeltaControl delta { get; }

        public ButtonControl leftButton { get; }

        /// <summary>
        /// Host: moves the cursor to a pixel position; the next frame's delta is the movement.
        /// </summary>
        internal void Move(Vector2 pixels) => position.value = pixels;

        /// <summary>
        /// Host: a left click, read in the next frame.
        /// </summary>
        internal void Click()
        {
            leftButton.pressFrame = Time.frameCount + 1;
            InputSystem.Notify(leftButton);
        }
    }

    public class Gamepad : InputDevice
    {
        internal Gamepad()
        {
            leftStick = new StickControl(this);
            rightStick = new StickControl(this);
        }

        public static Gamepad current { get; internal set; }

        public StickControl leftStick { get; }

        public StickControl rightStick { get; }

        /// <summary>
        /// Host: connects a gamepad.
        /// </summary>
        internal static Gamepad Connect() => current = new Gamepad();
    }

    public class Joystick : InputDevice
    {
        internal Joystick() => stick = new StickControl(this);

        public static Joystick current { get; internal set; }

        public StickControl stick { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal int pressFrame = -1;

        internal ButtonControl(InputDevice device) : base(device)
        {
        }

        public bool wasPressedThisFrame => pressFrame == Time.frameCount;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(InputDevice device) : base(device)
        {
        }
    }

    public class DeltaControl : Vector2Control
    {
        internal DeltaControl(InputDevice device) : base(device)
        {
        }
    }

    public class StickControl : Vector2Control
    {
        internal StickControl(InputDevice device) : base(device)
        {
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public static class Observable
    {
        public static IDisposable Call<TValue>(this IObservable<TValue> source, Action<TValue> action) =>
            source.Subscribe(new Observer<TValue>(action));

        private sealed class Observer<TValue>(Action<TValue> action) : IObserver<TValue>
        {
            public void OnNext(TValue value) => action(value);

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }
    }
}
