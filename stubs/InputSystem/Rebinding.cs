// Stand-in for the Input System package's interactive rebinding (InputActionRebindingExtensions, RebindingOperation), written from this project's calls; not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>Sets the binding's override path (the path the action then uses in place of its own).</summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var b = action.m_Bindings[bindingIndex];
            b.overridePath = path;
            action.m_Bindings[bindingIndex] = b;
        }

        /// <summary>Waits for the next control pressed after Start that passes the filters, and makes it the binding's override path.</summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (bindingIndex >= action.m_Bindings.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            if (bindingIndex >= 0 && action.m_Bindings[bindingIndex].isComposite)
                throw new InvalidOperationException($"Binding {bindingIndex} of '{action}' is a composite; rebind its parts");
            return new RebindingOperation(action, bindingIndex);
        }

        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction m_Action;
            readonly int m_BindingIndex;
            readonly List<string> m_Excluded = new List<string>();
            string m_CancelPath;
            Type m_ExpectedType;
            float m_WaitSeconds;
            float m_CompleteAt = float.MaxValue;
            bool m_Running;
            Action<RebindingOperation> m_OnComplete, m_OnCancel, m_OnPotentialMatch;

            internal RebindingOperation(InputAction action, int bindingIndex) { m_Action = action; m_BindingIndex = bindingIndex; }

            public InputAction action => m_Action;
            /// <summary>The best candidate so far.</summary>
            public InputControl selectedControl { get; private set; }

            /// <summary>Ignores controls at or below the path ("&lt;Gamepad&gt;" ignores the whole pad).</summary>
            public RebindingOperation WithControlsExcluding(string path) { m_Excluded.Add(path); return this; }
            public RebindingOperation WithExpectedControlType<TControl>() where TControl : InputControl { m_ExpectedType = typeof(TControl); return this; }
            /// <summary>The control that cancels the operation (one; a later call replaces it).</summary>
            public RebindingOperation WithCancelingThrough(string binding) { m_CancelPath = binding; return this; }
            /// <summary>After a candidate, waits this long for a further one before completing.</summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) { m_WaitSeconds = seconds; return this; }
            public RebindingOperation OnPotentialMatch(Action<RebindingOperation> callback) { m_OnPotentialMatch = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (m_Running) return this;
                if (m_Action.enabled) throw new InvalidOperationException($"Cannot rebind action '{m_Action}' while it is enabled");
                m_Running = true;
                selectedControl = null;
                m_CompleteAt = float.MaxValue;
                InputSystem.s_Rebinds.Add(this);
                return this;
            }

            /// <summary>Writes the selected control as override path ("&lt;Keyboard&gt;/q") and calls OnComplete; without a candidate it cancels.</summary>
            public void Complete()
            {
                if (!m_Running) return;
                if (selectedControl == null) { Cancel(); return; }
                Stop();
                var path = "<" + selectedControl.device.baseLayout + ">/" + selectedControl.localPath;
                int index = m_BindingIndex >= 0 ? m_BindingIndex : m_Action.m_Bindings.FindIndex(b => !b.isComposite && !b.isPartOfComposite);
                if (index < 0) m_Action.AddBinding(path);
                else m_Action.ApplyBindingOverride(index, path);
                m_OnComplete?.Invoke(this);
            }

            public void Cancel()
            {
                if (!m_Running) return;
                Stop();
                m_OnCancel?.Invoke(this);
            }

            public void Dispose() => Stop();

            void Stop()
            {
                m_Running = false;
                InputSystem.s_Rebinds.Remove(this);
            }

            /// <summary>Called by the input update with the buttons pressed since the last update.</summary>
            internal void OnInput(List<ButtonControl> pressed)
            {
                foreach (var c in pressed)
                {
                    if (!m_Running) return;
                    if (m_CancelPath != null && InputControlPath.Matches(m_CancelPath, c, false)) { Cancel(); return; }
                    if (m_Excluded.Any(p => InputControlPath.Matches(p, c, true))) continue;
                    if (m_ExpectedType != null && !m_ExpectedType.IsInstanceOfType(c)) continue;
                    selectedControl = c;
                    m_OnPotentialMatch?.Invoke(this);
                    if (!m_Running) return;
                    if (m_WaitSeconds <= 0f) { Complete(); return; }
                    m_CompleteAt = Time.unscaledTime + m_WaitSeconds;
                }
                if (m_Running && Time.unscaledTime >= m_CompleteAt) Complete();
            }
        }
    }
}
