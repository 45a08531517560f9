// Stand-in for the Input System package's devices and controls (Keyboard, Mouse, Gamepad, XInputController, ButtonControl, KeyControl, Vector2Control, ReadOnlyArray, InputControlPath), written from this project's calls; not the package's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of an array (device lists, bindings, actions).</summary>
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] m_Array;
        public ReadOnlyArray(TValue[] array) { m_Array = array ?? Array.Empty<TValue>(); }
        TValue[] Items => m_Array ?? Array.Empty<TValue>();
        public int Count => Items.Length;
        public TValue this[int index] => Items[index];
        public TValue[] ToArray() => (TValue[])Items.Clone();
        public int IndexOf(Predicate<TValue> predicate) => Array.FindIndex(Items, predicate);
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)Items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>One control of a device, addressed by its path below the device ("w", "leftButton", "dpad/up").</summary>
    public abstract class InputControl
    {
        internal readonly string localPath;
        protected InputControl(InputDevice device, string localPath) { this.device = device; this.localPath = localPath; }
        public InputDevice device { get; }
        public string name => localPath.Substring(localPath.LastIndexOf('/') + 1);
        public string path => "/" + device.name + "/" + localPath;
        /// <summary>How far the control is actuated in the input update now running (0..1 for buttons).</summary>
        internal abstract float Magnitude();
        public override string ToString() => path;
    }

    public class InputDevice
    {
        readonly List<InputControl> m_Controls = new List<InputControl>();
        readonly Dictionary<string, InputControl> m_ByPath = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public string name { get; internal set; }
        /// <summary>True while the device is connected (in InputSystem.devices).</summary>
        public bool enabled => InputSystem.s_Devices.Contains(this);
        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(m_Controls.ToArray());
        internal IEnumerable<ButtonControl> buttons => m_Controls.OfType<ButtonControl>();

        internal InputControl Find(string localPath) => localPath != null && m_ByPath.TryGetValue(localPath, out var c) ? c : null;

        /// <summary>The layout a binding names this device by: the class name, or a base class's ("&lt;Gamepad&gt;" matches an XInputController).</summary>
        internal bool IsLayout(string layout)
        {
            for (var t = GetType(); t != null && t != typeof(object); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        /// <summary>The most general layout below InputDevice (Keyboard, Mouse, Gamepad): what rebinding writes into paths.</summary>
        internal string baseLayout
        {
            get { var t = GetType(); while (t.BaseType != typeof(InputDevice)) t = t.BaseType; return t.Name; }
        }

        internal T Add<T>(T control) where T : InputControl
        {
            m_Controls.Add(control);
            m_ByPath[control.localPath] = control;
            return control;
        }
        protected void AddButtons(string names) { foreach (var n in names.Split(' ')) Add(new ButtonControl(this, n)); }
        /// <summary>A stick or d-pad: a Vector2 control with up/down/left/right buttons below it.</summary>
        protected Vector2Control AddStick(string name)
        {
            var v = Add(new Vector2Control(this, name));
            v.up = Add(new ButtonControl(this, name + "/up"));
            v.down = Add(new ButtonControl(this, name + "/down"));
            v.left = Add(new ButtonControl(this, name + "/left"));
            v.right = Add(new ButtonControl(this, name + "/right"));
            return v;
        }
        public override string ToString() => name;
    }

    public class Keyboard : InputDevice
    {
        const string Keys =
            "a b c d e f g h i j k l m n o p q r s t u v w x y z digit0 digit1 digit2 digit3 digit4 digit5 digit6 digit7 digit8 digit9 " +
            "space enter escape tab backspace delete insert home end pageUp pageDown capsLock " +
            "leftShift rightShift leftCtrl rightCtrl leftAlt rightAlt upArrow downArrow leftArrow rightArrow " +
            "minus equals comma period slash backslash semicolon quote backquote leftBracket rightBracket numpadEnter " +
            "f1 f2 f3 f4 f5 f6 f7 f8 f9 f10 f11 f12";
        public Keyboard() { foreach (var k in Keys.Split(' ')) Add(new KeyControl(this, k)); }
        public static Keyboard current => InputSystem.s_Keyboard;
    }

    public class Mouse : InputDevice
    {
        internal Vector2 lastPosition, delta;
        public Mouse()
        {
            position = Add(new Vector2Control(this, "position"));
            AddButtons("leftButton rightButton middleButton forwardButton backButton");
        }
        public Vector2Control position { get; }
        public static Mouse current => InputSystem.s_Mouse;
    }

    public class Gamepad : InputDevice
    {
        public Gamepad()
        {
            AddButtons("buttonSouth buttonEast buttonWest buttonNorth leftShoulder rightShoulder leftTrigger rightTrigger start select leftStickPress rightStickPress");
            AddStick("dpad"); AddStick("leftStick"); AddStick("rightStick");
        }
        /// <summary>The gamepad last added or pressed.</summary>
        public static Gamepad current => InputSystem.s_Gamepad;
        public static ReadOnlyArray<Gamepad> all => new ReadOnlyArray<Gamepad>(InputSystem.s_Devices.OfType<Gamepad>().ToArray());
    }

    public static class InputControlPath
    {
        [Flags]
        public enum HumanReadableStringOptions { None = 0, OmitDevice = 1 << 1, UseShortNames = 1 << 2 }

        /// <summary>"&lt;Keyboard&gt;/w" → "W [Keyboard]", "&lt;Mouse&gt;/leftButton" with OmitDevice → "Left Button".</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            if (!Split(path, out var layout, out var rest)) return path;
            var text = string.Join("/", rest.Split('/').Select(Display));
            if ((options & HumanReadableStringOptions.OmitDevice) == 0) text += " [" + layout + "]";
            return text;
        }

        // "leftButton" → "Left Button", "w" → "W", "digit1" → "1", "dpad" → "D-Pad".
        static string Display(string part)
        {
            if (part.Equals("dpad", StringComparison.OrdinalIgnoreCase)) return "D-Pad";
            if (part.StartsWith("digit") && part.Length == 6) return part.Substring(5);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < part.Length; i++)
            {
                char c = part[i];
                if (i == 0) sb.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(part[i - 1]))) sb.Append(' ').Append(c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>"&lt;Gamepad&gt;/dpad/up" → layout "Gamepad", rest "dpad/up".</summary>
        internal static bool Split(string path, out string layout, out string rest)
        {
            layout = rest = null;
            if (string.IsNullOrEmpty(path) || path[0] != '<') return false;
            int close = path.IndexOf('>');
            if (close < 0) return false;
            layout = path.Substring(1, close - 1);
            rest = path.Substring(close + 1).TrimStart('/');
            return true;
        }

        /// <summary>Whether the path names this control; with prefix, also any control below it ("&lt;Gamepad&gt;" matches every pad control).</summary>
        internal static bool Matches(string path, InputControl control, bool prefix)
        {
            if (!Split(path, out var layout, out var rest) || !control.device.IsLayout(layout)) return false;
            if (string.Equals(control.localPath, rest, StringComparison.OrdinalIgnoreCase)) return true;
            return prefix && (rest.Length == 0 || control.localPath.StartsWith(rest + "/", StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal bool down, downSeen;   // live state, and a press seen since the last input update
        internal int pressUpdate = -1;
        public ButtonControl(InputDevice device, string localPath) : base(device, localPath) { }
        public bool isPressed => down;
        public bool wasPressedThisFrame => pressUpdate == InputSystem.s_UpdateCount;
        // In the first pass of an update a press that was already released again (a tap) still counts.
        internal override float Magnitude() => down || (InputSystem.s_TapPass && downSeen) ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(InputDevice device, string localPath) : base(device, localPath) { }
    }

    /// <summary>A 2D value: the mouse position, or a stick / d-pad made of four direction buttons.</summary>
    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        internal ButtonControl up, down, left, right;
        public Vector2Control(InputDevice device, string localPath) : base(device, localPath) { }
        public Vector2 ReadValue() => up == null ? value : Digital(false);
        internal Vector2 Current() => up == null ? value : Digital(InputSystem.s_TapPass);
        Vector2 Digital(bool tap)
        {
            float B(ButtonControl b) => b.down || (tap && b.downSeen) ? 1f : 0f;
            var v = new Vector2(B(right) - B(left), B(up) - B(down));
            return v.magnitude > 1f ? v.normalized : v;
        }
        internal override float Magnitude() => Current().magnitude;
    }
}
