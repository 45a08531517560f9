// Stand-in for the Input System package's PlayerInput component (single player: device pairing, control schemes, current action map), written from this project's calls; not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
        internal InputUser(bool valid) { this.valid = valid; }
        /// <summary>True once the PlayerInput has devices paired (it is enabled and has actions).</summary>
        public bool valid { get; }
    }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        internal static readonly List<PlayerInput> s_Active = new List<PlayerInput>();

        InputActionAsset m_Actions;
        InputActionMap m_Map;
        string m_Scheme;
        bool m_Paired;
        readonly List<InputDevice> m_Devices = new List<InputDevice>();

        public Camera camera { get; set; }
        /// <summary>The map made current on enable (when unset, the asset's first map).</summary>
        public string defaultActionMap { get; set; }
        public string defaultControlScheme { get; set; }
        public bool neverAutoSwitchControlSchemes { get; set; }
        public event Action<PlayerInput> onControlsChanged;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (m_Actions == value) return;
                m_Map?.Disable();
                if (m_Actions != null) { m_Actions.m_MaskGroup = null; m_Actions.m_MaskDevices = null; }
                m_Actions = value; m_Map = null; m_Scheme = null; m_Paired = false; m_Devices.Clear();
                if (isActiveAndEnabled) Pair();
            }
        }

        public string currentControlScheme { get { if (isActiveAndEnabled) Pair(); return m_Scheme; } }
        public InputUser user { get { if (isActiveAndEnabled) Pair(); return new InputUser(m_Paired); } }

        /// <summary>The map the player's input goes to; setting it disables the old map and enables the new one.</summary>
        public InputActionMap currentActionMap
        {
            get
            {
                if (m_Map == null && m_Actions != null)
                {
                    m_Map = (string.IsNullOrEmpty(defaultActionMap) ? null : m_Actions.FindActionMap(defaultActionMap)) ?? m_Actions.m_Maps.FirstOrDefault();
                    if (isActiveAndEnabled) m_Map?.Enable();
                }
                return m_Map;
            }
            set
            {
                if (m_Map == value) return;
                m_Map?.Disable();
                m_Map = value;
                if (isActiveAndEnabled) m_Map?.Enable();
            }
        }

        /// <summary>Switches to the named scheme of the asset, pairing the given devices and any other present device the scheme uses.</summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (string.IsNullOrEmpty(controlScheme)) throw new ArgumentNullException(nameof(controlScheme));
            if (m_Actions == null) throw new InvalidOperationException("PlayerInput has no actions");
            int i = m_Actions.FindScheme(controlScheme);
            if (i < 0) throw new ArgumentException($"Cannot find control scheme '{controlScheme}' in actions '{m_Actions.name}'");
            Apply(m_Actions.m_Schemes[i], devices ?? Array.Empty<InputDevice>());
            return true;
        }

        void OnEnable()
        {
            if (!s_Active.Contains(this)) s_Active.Add(this);
            Pair();
            currentActionMap?.Enable();
        }

        void OnDisable()
        {
            s_Active.Remove(this);
            m_Map?.Disable();
            m_Paired = false;
        }

        // Pairs devices on first use: the current or default scheme, else the scheme that uses the most present devices.
        void Pair()
        {
            if (m_Paired || m_Actions == null) return;
            var schemes = m_Actions.m_Schemes;
            if (schemes.Count == 0)
            {
                m_Paired = true;
                m_Actions.m_MaskGroup = null;
                m_Actions.m_MaskDevices = null;
                return;
            }
            int i = m_Actions.FindScheme(m_Scheme ?? defaultControlScheme ?? "");
            if (i < 0)
                i = schemes.Select((s, k) => (k, n: InputSystem.s_Devices.Count(d => m_Actions.Supports(s, d))))
                           .OrderByDescending(t => t.n).ThenBy(t => t.k).First().k;
            Apply(schemes[i], Array.Empty<InputDevice>());
        }

        void Apply(InputControlScheme scheme, InputDevice[] devices)
        {
            var paired = devices.Where(d => d != null).Concat(InputSystem.s_Devices.Where(d => m_Actions.Supports(scheme, d))).Distinct().ToList();
            bool changed = m_Scheme != scheme.name || !paired.ToHashSet().SetEquals(m_Devices);
            m_Scheme = scheme.name;
            m_Devices.Clear();
            m_Devices.AddRange(paired);
            m_Actions.m_MaskGroup = scheme.bindingGroup;
            m_Actions.m_MaskDevices = m_Devices;
            bool first = !m_Paired;
            m_Paired = true;
            if (changed && !first && onControlsChanged != null)
                foreach (Action<PlayerInput> h in onControlsChanged.GetInvocationList())
                {
                    try { h(this); }
                    catch (Exception e) { Debug.LogException(e); }
                }
        }

        /// <summary>Input from a device not paired: unless auto-switching is off, switch to the first scheme that uses it.</summary>
        internal void OnDeviceUsed(InputDevice device)
        {
            if (!m_Paired || neverAutoSwitchControlSchemes || m_Actions == null || m_Devices.Contains(device)) return;
            foreach (var s in m_Actions.m_Schemes)
                if (m_Actions.Supports(s, device)) { Apply(s, new[] { device }); return; }
        }

        internal void OnDeviceRemoved(InputDevice device) => m_Devices.Remove(device);
    }
}
