// Stand-in for the Input System package's InputSystem class (device list, device changes, the per-frame input update) and for UnityEngine.Input (legacy mouse reads), written from this project's calls; not the package's code.
// The device is the run file: play/ calls InputSystem.Press / Release / AddDevice / RemoveDevice / SetMousePosition between frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> s_Rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        internal static Keyboard s_Keyboard;
        internal static Mouse s_Mouse;
        internal static Gamepad s_Gamepad;
        internal static int s_UpdateCount;   // number of input updates (one per frame); "this frame" = this update
        internal static bool s_TapPass;       // first pass of an update: presses already released again still count

        static InputSystem()
        {
            Engine.EarlyTick += Update;
            Engine.Resetting += Reset;
            Reset();
        }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());

        // ---------- the simulated device: called by the start (play/) and tests ----------

        /// <summary>Presses a button by path, e.g. "&lt;Keyboard&gt;/z", "&lt;Mouse&gt;/leftButton", "&lt;Gamepad&gt;/buttonSouth", "&lt;Gamepad&gt;/dpad/up".
        /// A gamepad path with no gamepad connected connects one first.</summary>
        public static void Press(string controlPath)
        {
            var b = Button(controlPath, true);
            if (b.device is Gamepad g) s_Gamepad = g;
            if (b.down) return;
            b.down = true;
            b.downSeen = true;
        }

        /// <summary>Releases a button pressed with Press.</summary>
        public static void Release(string controlPath)
        {
            var b = Button(controlPath, false);
            if (b == null || !b.down) return;
            b.down = false;
        }

        /// <summary>Moves the mouse pointer to a screen position in pixels (origin bottom-left).</summary>
        public static void SetMousePosition(Vector2 position)
        {
            if (s_Mouse != null) s_Mouse.position.value = position;
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            var baseName = name ?? typeof(TDevice).Name;
            device.name = baseName;
            for (int i = 1; s_Devices.Any(d => d.name == device.name); i++) device.name = baseName + i;
            s_Devices.Add(device);
            MakeCurrent(device);
            Notify(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !s_Devices.Remove(device)) return;
            foreach (var b in device.buttons) b.down = false;
            if (s_Keyboard == device) s_Keyboard = s_Devices.OfType<Keyboard>().LastOrDefault();
            if (s_Mouse == device) s_Mouse = s_Devices.OfType<Mouse>().LastOrDefault();
            if (s_Gamepad == device) s_Gamepad = s_Devices.OfType<Gamepad>().LastOrDefault();
            foreach (var p in PlayerInput.s_Active.ToArray()) p.OnDeviceRemoved(device);
            Notify(device, InputDeviceChange.Removed);
        }

        static void MakeCurrent(InputDevice device)
        {
            if (device is Keyboard k) s_Keyboard = k;
            else if (device is Mouse m) s_Mouse = m;
            else if (device is Gamepad g) s_Gamepad = g;
        }

        static void Notify(InputDevice device, InputDeviceChange change)
        {
            if (onDeviceChange == null) return;
            foreach (Action<InputDevice, InputDeviceChange> h in onDeviceChange.GetInvocationList())
            {
                try { h(device, change); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static ButtonControl Button(string path, bool connect)
        {
            if (!InputControlPath.Split(path, out var layout, out var rest))
                throw new ArgumentException($"Not a control path: '{path}' (expected e.g. <Keyboard>/z)");
            var device = (s_Gamepad != null && s_Gamepad.IsLayout(layout) ? s_Gamepad : null)
                         ?? s_Devices.LastOrDefault(d => d.IsLayout(layout));
            if (device == null)
            {
                if (!connect) return null;
                device = layout.ToLowerInvariant() switch
                {
                    "gamepad" => AddDevice<Gamepad>(),
                    "xinputcontroller" => AddDevice<XInput.XInputController>(),
                    "keyboard" => AddDevice<Keyboard>(),
                    "mouse" => AddDevice<Mouse>(),
                    _ => throw new ArgumentException($"Unknown device layout in '{path}'"),
                };
            }
            return device.Find(rest) as ButtonControl
                   ?? throw new ArgumentException($"'{path}' is not a button of {device.name}");
        }

        // ---------- per frame ----------

        /// <summary>The input update, first thing each frame: button edges, mouse delta, scheme auto-switch, rebinding, then actions.</summary>
        static void Update()
        {
            s_UpdateCount++;
            if (s_Mouse != null)
            {
                s_Mouse.delta = s_Mouse.position.value - s_Mouse.lastPosition;
                s_Mouse.lastPosition = s_Mouse.position.value;
            }
            var pressed = new List<ButtonControl>();
            foreach (var d in s_Devices)
                foreach (var b in d.buttons)
                    if (b.downSeen) { b.pressUpdate = s_UpdateCount; pressed.Add(b); }

            foreach (var device in pressed.Select(b => b.device).Distinct().ToList())
                foreach (var p in PlayerInput.s_Active.ToArray()) p.OnDeviceUsed(device);
            foreach (var op in s_Rebinds.ToArray())
            {
                try { op.OnInput(pressed); }
                catch (Exception e) { Debug.LogException(e); }
            }

            // Two passes: taps (pressed and released between two frames) are seen pressed, then released.
            for (int pass = 0; pass < 2; pass++)
            {
                s_TapPass = pass == 0;
                foreach (var action in s_EnabledActions.ToArray()) if (action.enabled) action.Tick(s_UpdateCount);
            }
            s_TapPass = false;
            foreach (var d in s_Devices)
                foreach (var b in d.buttons) b.downSeen = false;
        }

        /// <summary>Scene teardown: all buttons up, keyboard and mouse only, no callbacks, actions and rebinds dropped.</summary>
        static void Reset()
        {
            onDeviceChange = null;
            foreach (var a in s_EnabledActions.ToArray()) a.ResetState();
            s_EnabledActions.Clear();
            s_Rebinds.Clear();
            PlayerInput.s_Active.Clear();
            s_Devices.Clear();
            s_Gamepad = null;
            s_Keyboard = new Keyboard { name = "Keyboard" };
            s_Mouse = new Mouse { name = "Mouse" };
            s_Devices.Add(s_Keyboard);
            s_Devices.Add(s_Mouse);
        }
    }
}

namespace UnityEngine
{
    /// <summary>The legacy input class: the scripts read only the mouse through it.</summary>
    public static class Input
    {
        const float MouseSensitivity = 0.1f;   // the default Input Manager sensitivity of the "Mouse X/Y" axes

        public static Vector3 mousePosition => InputSystem.Mouse.current != null ? (Vector3)InputSystem.Mouse.current.position.ReadValue() : Vector3.zero;

        /// <summary>"Mouse X" / "Mouse Y": the pointer movement of this frame (pixels × sensitivity).</summary>
        public static float GetAxisRaw(string axisName)
        {
            var mouse = InputSystem.Mouse.current;
            switch (axisName)
            {
                case "Mouse X": return mouse == null ? 0f : mouse.delta.x * MouseSensitivity;
                case "Mouse Y": return mouse == null ? 0f : mouse.delta.y * MouseSensitivity;
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }
    }
}
