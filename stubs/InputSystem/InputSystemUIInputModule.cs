// Stand-in for the Input System package's InputSystemUIInputModule (UI navigation and submit from actions), written from this project's calls; not the package's code.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Each frame (Process, called by the EventSystem): the submit action pressed sends Submit to the selected object;
    /// otherwise the move action sends Move to it (up/down/left/right, the dominant axis), once on the press, then
    /// again after 0.5 s and every 0.1 s while held. Selectables move the selection along their navigation.
    /// Its actions are the defaults: move = WASD, arrows, d-pad, left stick; submit = Enter, Space,
    /// buttonSouth; point (unless assigned) = mouse position. The module enables its actions while it is enabled.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        const float MoveRepeatDelay = 0.5f, MoveRepeatRate = 0.1f, MoveDeadzone = 0.6f;

        InputActionReference m_Point, m_Move, m_Submit;
        readonly List<InputAction> m_EnabledHere = new List<InputAction>();
        MoveDirection m_LastDirection = MoveDirection.None;
        int m_MoveCount;
        float m_LastMoveTime;
        int m_ProcessedFrame = -1;

        public InputActionReference point { get { Defaults(); return m_Point; } set => m_Point = value; }

        void Defaults()
        {
            if (m_Point == null)
                m_Point = InputActionReference.Create(new InputAction("Point", InputActionType.PassThrough, "<Mouse>/position"));
            if (m_Move == null)
            {
                var a = new InputAction("Navigate", InputActionType.PassThrough);
                a.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
                a.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow").With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
                a.AddBinding("<Gamepad>/dpad");
                a.AddBinding("<Gamepad>/leftStick");
                m_Move = InputActionReference.Create(a);
            }
            if (m_Submit == null)
            {
                var a = new InputAction("Submit", InputActionType.Button);
                a.AddBinding("<Keyboard>/enter");
                a.AddBinding("<Keyboard>/space");
                a.AddBinding("<Gamepad>/buttonSouth");
                m_Submit = InputActionReference.Create(a);
            }
        }

        // Enables the actions that were not enabled yet, and disables again only those.
        void OnEnable()
        {
            Defaults();
            foreach (var r in new[] { m_Point, m_Move, m_Submit })
            {
                var a = r?.action;
                if (a == null || a.enabled) continue;
                a.Enable();
                m_EnabledHere.Add(a);
            }
        }

        void OnDisable()
        {
            foreach (var a in m_EnabledHere) a.Disable();
            m_EnabledHere.Clear();
            m_MoveCount = 0;
            m_LastDirection = MoveDirection.None;
        }

        /// <summary>Navigation and submit for this frame (a second call in the same frame does nothing).</summary>
        public override void Process()
        {
            if (m_ProcessedFrame == Time.frameCount) return;
            m_ProcessedFrame = Time.frameCount;
            var es = eventSystem;
            if (es == null || !es.sendNavigationEvents) return;
            Defaults();
            var selected = es.currentSelectedGameObject;

            if (selected != null && m_Submit.action != null && m_Submit.action.WasPressedThisFrame())
            {
                ExecuteEvents.Execute(selected, new BaseEventData(es), ExecuteEvents.submitHandler);
                return;
            }

            var vector = m_Move.action != null ? m_Move.action.ReadValue<Vector2>() : Vector2.zero;
            var direction = Direction(vector);
            if (direction == MoveDirection.None) { m_MoveCount = 0; m_LastDirection = MoveDirection.None; return; }
            if (direction != m_LastDirection) m_MoveCount = 0;
            float now = Time.unscaledTime;
            if (m_MoveCount > 0 && now - m_LastMoveTime < (m_MoveCount == 1 ? MoveRepeatDelay : MoveRepeatRate)) return;
            m_LastDirection = direction;
            m_MoveCount++;
            m_LastMoveTime = now;
            if (selected != null)
                ExecuteEvents.Execute(selected, new AxisEventData(es) { moveVector = vector, moveDir = direction }, ExecuteEvents.moveHandler);
        }

        static MoveDirection Direction(Vector2 v)
        {
            if (v.sqrMagnitude < MoveDeadzone * MoveDeadzone) return MoveDirection.None;
            if (Mathf.Abs(v.x) > Mathf.Abs(v.y)) return v.x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return v.y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }
    }
}
