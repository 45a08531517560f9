// Stand-in for the Input System package's actions (InputActionAsset, InputActionMap, InputAction, InputBinding, control schemes, binding setup syntax, InputActionReference), written from this project's calls; not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Imitates the Input System's action model in memory: assets hold maps, maps hold actions, and
    /// actions hold flat binding lists in which a composite is followed by its part bindings.
    /// Enabling an action adds it to InputSystem's enabled list. Its Tick reads the strongest
    /// control allowed by the asset's scheme-group and paired-device masks, which PlayerInput sets,
    /// and raises performed. The setup extensions build maps, actions, schemes and bindings by
    /// editing these lists directly.
    /// </summary>
    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        string m_Groups;
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        /// <summary>The override if there is one, else the path.</summary>
        public string effectivePath => overridePath ?? path;
        /// <summary>Control scheme groups separated by ';' ("" when none, as in a loaded asset).</summary>
        public string groups { get => m_Groups ?? ""; set => m_Groups = value; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        internal bool InGroup(string group) =>
            groups.Split(';').Any(g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase));
        public override string ToString() => $"{name}:{effectivePath} [{groups}]";
    }

    /// <summary>A control scheme of an asset; its devices are the ones its bindings name.</summary>
    public struct InputControlScheme
    {
        public string name { get; internal set; }
        public string bindingGroup { get; internal set; }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        internal readonly List<InputControlScheme> m_Schemes = new List<InputControlScheme>();
        internal string m_MaskGroup;                 // set by PlayerInput: the current scheme's binding group
        internal List<InputDevice> m_MaskDevices;    // set by PlayerInput: the paired devices (null = all)

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Maps are found by name only here; the package's FindActionMap also accepts a map ID.
            var map = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return map;
        }

        /// <summary>"Move" (first map that has it) or "Player/Move".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            // Only names and "map/action" paths are matched here; the package's FindAction also
            // accepts action IDs.
            if (slash > 0) action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else if (actionNameOrId != null) action = m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }

        internal bool Allows(InputBinding b) => m_MaskGroup == null || b.groups.Length == 0 || b.InGroup(m_MaskGroup);
        internal bool Allows(InputDevice d) => m_MaskDevices == null || m_MaskDevices.Contains(d);

        internal int FindScheme(string schemeName) =>
            m_Schemes.FindIndex(s => string.Equals(s.name, schemeName, StringComparison.OrdinalIgnoreCase));

        internal bool Supports(InputControlScheme scheme, InputDevice device)
        {
            return m_Maps.SelectMany(m => m.m_Actions).SelectMany(a => a.m_Bindings)
                .Any(b => b.InGroup(scheme.bindingGroup) && InputControlPath.Split(b.effectivePath, out var layout, out _) && device.IsLayout(layout));
        }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;

        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public InputActionAsset asset => m_Asset;
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());
        public bool enabled => m_Actions.Any(a => a.enabled);

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in map '{name}'");

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return action;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public override string ToString() => name;
    }

    public sealed class InputAction
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_Map;
        Vector2 m_Vector;           // value of the strongest bound control (zero for a button)
        float m_Magnitude;          // its actuation (1 for a pressed button)
        bool m_Pressed;             // actuation at or past the press point
        int m_PressUpdate = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (!string.IsNullOrEmpty(binding)) m_Bindings.Add(new InputBinding { path = binding });
        }

        public string name { get; }
        public InputActionType type { get; }
        public InputActionMap actionMap => m_Map;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());
        public bool enabled { get; private set; }

        /// <summary>
        /// Only performed exists here; the package's InputAction also raises started and canceled.
        /// </summary>
        public event Action<CallbackContext> performed;

        public bool IsPressed() => enabled && m_Pressed;
        public bool WasPressedThisFrame() => enabled && m_PressUpdate == InputSystem.s_UpdateCount;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Any action gives both Vector2 and float here, the float being the actuation, whereas
            // the package throws InvalidOperationException when the type does not match the active
            // control's value type.
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)m_Vector;
            if (typeof(TValue) == typeof(float)) return (TValue)(object)m_Magnitude;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.s_EnabledActions.Add(this);
            // A button action does not fire for a control already held when it is enabled;
            // a value action picks up the current value in the next update (as the initial state check does).
            if (type == InputActionType.Button) { Read(out m_Vector, out m_Magnitude); m_Pressed = m_Magnitude >= PressPoint; }
        }

        public void Disable()
        {
            if (!enabled) return;
            InputSystem.s_EnabledActions.Remove(this);
            ResetState();
        }

        internal void ResetState()
        {
            enabled = false;
            m_Vector = Vector2.zero;
            m_Magnitude = 0f;
            m_Pressed = false;
        }

        const float PressPoint = 0.5f;

        /// <summary>One pass of the input update: reads the bound controls and fires performed where the change calls for it
        /// (a button pressed, a value changed while actuated, any change of a pass-through).</summary>
        internal void Tick(int update)
        {
            Read(out var vector, out var magnitude);
            bool changed = vector != m_Vector || magnitude != m_Magnitude;
            bool wasPressed = m_Pressed;
            m_Vector = vector; m_Magnitude = magnitude; m_Pressed = magnitude >= PressPoint;
            if (m_Pressed && !wasPressed) m_PressUpdate = update;

            bool perform = type == InputActionType.Button ? m_Pressed && !wasPressed
                         : type == InputActionType.Value ? changed && magnitude > 0
                         : changed;
            if (perform && performed != null)
            {
                // Unity logs exceptions from callbacks and goes on.
                foreach (Action<CallbackContext> h in performed.GetInvocationList())
                {
                    try { h(new CallbackContext()); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        /// <summary>The strongest of the bindings allowed by the asset's scheme and paired devices (override path first).</summary>
        void Read(out Vector2 vector, out float magnitude)
        {
            vector = Vector2.zero; magnitude = 0f;
            var asset = m_Map?.m_Asset;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                if (b.isPartOfComposite || (asset != null && !asset.Allows(b))) continue;
                Vector2 v; float m;
                if (b.isComposite) { v = Composite(i, asset); m = v.magnitude; }
                else ReadPath(b.effectivePath, asset, out v, out m);
                if (m > magnitude) { vector = v; magnitude = m; }
            }
        }

        // 2DVector / Dpad: (right - left, up - down) from the part bindings after the composite, normalized.
        Vector2 Composite(int index, InputActionAsset asset)
        {
            float up = 0, down = 0, left = 0, right = 0;
            for (int j = index + 1; j < m_Bindings.Count && m_Bindings[j].isPartOfComposite; j++)
            {
                var part = m_Bindings[j];
                if (asset != null && !asset.Allows(part)) continue;
                ReadPath(part.effectivePath, asset, out _, out var m);
                float p = m >= PressPoint ? 1f : 0f;
                switch (part.name?.ToLowerInvariant())
                {
                    case "up": up = Math.Max(up, p); break;
                    case "down": down = Math.Max(down, p); break;
                    case "left": left = Math.Max(left, p); break;
                    case "right": right = Math.Max(right, p); break;
                }
            }
            var v = new Vector2(right - left, up - down);
            return v.magnitude > 1f ? v.normalized : v;
        }

        static void ReadPath(string path, InputActionAsset asset, out Vector2 vector, out float magnitude)
        {
            vector = Vector2.zero; magnitude = 0f;
            if (!InputControlPath.Split(path, out var layout, out var rest)) return;
            foreach (var device in InputSystem.s_Devices)
            {
                if (!device.IsLayout(layout) || (asset != null && !asset.Allows(device))) continue;
                var control = device.Find(rest);
                if (control == null) continue;
                float m = control.Magnitude();
                if (m <= magnitude) continue;
                magnitude = m;
                vector = control is Vector2Control v2 ? v2.Current() : Vector2.zero;
            }
        }

        public override string ToString() => m_Map != null ? m_Map.name + "/" + name : name;

        /// <summary>What a callback gets: the stand-in fires performed only.</summary>
        public struct CallbackContext
        {
            /// <summary>
            /// The package's context also carries the action, the control and the value, which this
            /// struct lacks.
            /// </summary>
            public bool performed => true;
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.action = action;
            r.name = action?.name;
            return r;
        }
    }

    /// <summary>Building and editing actions and bindings in code.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset.FindActionMap(name) != null) throw new InvalidOperationException($"Asset already has a map '{name}'");
            var map = new InputActionMap(name) { m_Asset = asset };
            asset.m_Maps.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Map '{map.name}' already has an action '{name}'");
            var action = new InputAction(name, type, binding) { m_Map = map };
            map.m_Actions.Add(action);
            return action;
        }

        /// <summary>
        /// AddControlScheme returns nothing here, whereas the package's returns a syntax object for
        /// adding device requirements.
        /// </summary>
        public static void AddControlScheme(this InputActionAsset asset, string name)
        {
            if (asset.FindScheme(name) >= 0) throw new InvalidOperationException($"Asset already has a control scheme '{name}'");
            asset.m_Schemes.Add(new InputControlScheme { name = name, bindingGroup = name });
        }

        /// <summary>
        /// Only a path is taken here; the package's AddBinding also takes interactions, processors
        /// and groups.
        /// </summary>
        public static BindingSyntax AddBinding(this InputAction action, string path)
        {
            action.m_Bindings.Add(new InputBinding { path = path });
            return new BindingSyntax(action, action.m_Bindings.Count - 1);
        }

        /// <summary>Adds a composite ("2DVector" or "Dpad"); its parts follow with CompositeSyntax.With.</summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            // Only 2DVector and its Dpad alias are accepted here; the package also knows
            // composites such as 1DAxis, 3DVector and ButtonWithOneModifier.
            if (!string.Equals(composite, "2DVector", StringComparison.OrdinalIgnoreCase) && !string.Equals(composite, "Dpad", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"Unknown composite '{composite}'");
            action.m_Bindings.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(action, action.m_Bindings.Count - 1);
        }

        public static BindingSyntax ChangeBinding(this InputAction action, int index)
        {
            if (index < 0 || index >= action.m_Bindings.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return new BindingSyntax(action, index);
        }

        public readonly struct BindingSyntax
        {
            readonly InputAction m_Action;
            readonly int m_Index;
            internal BindingSyntax(InputAction action, int index) { m_Action = action; m_Index = index; }

            /// <summary>Adds a control scheme group to the binding.</summary>
            public BindingSyntax WithGroup(string group)
            {
                var b = m_Action.m_Bindings[m_Index];
                if (!b.InGroup(group)) b.groups = b.groups.Length == 0 ? group : b.groups + ";" + group;
                m_Action.m_Bindings[m_Index] = b;
                return this;
            }

            /// <summary>Removes the binding (a composite together with its parts).</summary>
            public void Erase()
            {
                int count = 1;
                if (m_Action.m_Bindings[m_Index].isComposite)
                    while (m_Index + count < m_Action.m_Bindings.Count && m_Action.m_Bindings[m_Index + count].isPartOfComposite) count++;
                m_Action.m_Bindings.RemoveRange(m_Index, count);
            }
        }

        public readonly struct CompositeSyntax
        {
            readonly InputAction m_Action;
            readonly int m_Index;
            internal CompositeSyntax(InputAction action, int index) { m_Action = action; m_Index = index; }

            /// <summary>Adds a part ("Up", "Down", "Left", "Right") right after the composite's other parts.</summary>
            public CompositeSyntax With(string name, string binding, string groups = null)
            {
                int at = m_Index + 1;
                while (at < m_Action.m_Bindings.Count && m_Action.m_Bindings[at].isPartOfComposite) at++;
                m_Action.m_Bindings.Insert(at, new InputBinding { name = name, path = binding, groups = groups, isPartOfComposite = true });
                return this;
            }
        }
    }
}
