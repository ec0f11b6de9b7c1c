/*
 * Stand-in for the Input System package: one keyboard and one mouse whose state the host sets,
 * controls found by path, and their readable names. RollOver ends a frame's input.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; internal set; }

        /// <summary>"leftButton" reads "Left Button", "e" reads "E".</summary>
        public string displayName => string.Concat(name.Select((c, i) => i == 0 ? char.ToUpperInvariant(c).ToString() : char.IsUpper(c) ? " " + c : c.ToString()));
    }

    public class InputDevice
    {
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>();

        internal T Control<T>(string name) where T : InputControl, new()
        {
            if (!controls.TryGetValue(name, out var c)) controls[name] = c = new T { name = name };
            return (T)c;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        /// <summary>The key with this Input System name ("e", "escape", "leftCtrl", "f5"...).</summary>
        public KeyControl this[string key] => Control<KeyControl>(key);

        public KeyControl escapeKey => this["escape"];
        public KeyControl leftCtrlKey => this["leftCtrl"];
        public KeyControl rightCtrlKey => this["rightCtrl"];
        public KeyControl zKey => this["z"];
        public KeyControl leftShiftKey => this["leftShift"];
        public KeyControl rightShiftKey => this["rightShift"];
        public KeyControl eKey => this["e"];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton => Control<ButtonControl>("leftButton");
        public Vector2Control position => Control<Vector2Control>("position");
        public Vector2Control scroll => Control<Vector2Control>("scroll");
    }

    public static class InputSystem
    {
        /// <summary>Finds "&lt;Keyboard&gt;/name" or "&lt;Mouse&gt;/name"; null for any other path.</summary>
        public static InputControl FindControl(string path)
        {
            int n = path.IndexOf('/');
            if (n < 0) return null;
            string device = path.Substring(0, n), control = path.Substring(n + 1);
            return device == "<Keyboard>" ? Keyboard.current[control]
                 : device == "<Mouse>" && control == "leftButton" ? Mouse.current.leftButton
                 : null;
        }

        /// <summary>Ends a frame: what is down now was down before, and the wheel stops.</summary>
        internal static void RollOver()
        {
            foreach (var c in Keyboard.current.controls.Values.Concat(Mouse.current.controls.Values))
                if (c is ButtonControl b) b.wasPressed = b.isPressed;
            Mouse.current.scroll.value = Vector2.zero;
        }
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions { None = 0, OmitDevice = 2 }

        public static string ToHumanReadableString(string path, HumanReadableStringOptions options)
        {
            // Only the control's own name is given, as with OmitDevice.
            var c = InputSystem.FindControl(path);
            return c != null ? c.displayName : path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal bool wasPressed;

        /// <summary>Set by the host: whether the control is down now.</summary>
        public bool isPressed { get; set; }
        public bool wasPressedThisFrame => isPressed && !wasPressed;
        public bool wasReleasedThisFrame => !isPressed && wasPressed;
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        /// <summary>Set by the host; the wheel's value lasts one frame.</summary>
        public Vector2 value { get; set; }
        public Vector2 ReadValue() => value;
    }
}
