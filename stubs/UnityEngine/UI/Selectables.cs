// Stand-in for Unity UI selectables (com.unity.ugui: Navigation, Selectable, Button, Slider), written from this project's calls; not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// A UI control the event system can select and move between. Explicit navigation goes to the set targets;
    /// Horizontal/Vertical/Automatic go to the nearest other active, interactable, navigable Selectable in that
    /// direction by screen position.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler
    {
        bool interactableValue = true;
        bool isPointerDown;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;

        /// <summary>Turning it off drops the selection if this object is selected, as Unity does.</summary>
        public bool interactable
        {
            get => interactableValue;
            set
            {
                if (interactableValue == value) return;
                interactableValue = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>interactable, and no enabled parent CanvasGroup forbids interaction.</summary>
        public virtual bool IsInteractable() => interactableValue && CanvasGroup.Allows(transform, g => g.interactable);

        protected bool IsPressed() => IsActive() && IsInteractable() && isPointerDown;

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>The best other Selectable in direction dir (world space): far along dir and close, from this rectangle's edge.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var from = UIRects.Edge(transform, Quaternion.Inverse(transform.rotation) * dir);
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (var s in FindObjectsOfType<Selectable>())
            {
                if (s == this || !s.IsActive() || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                var v = UIRects.Center(s.transform) - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }

        Selectable FindOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            var nav = navigation;
            if (nav.mode == Navigation.Mode.Explicit) return explicitTarget;
            return (nav.mode & axis) != 0 ? FindSelectable(dir) : null;
        }
        public virtual Selectable FindSelectableOnLeft() => FindOn(navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        public virtual Selectable FindSelectableOnRight() => FindOn(navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => FindOn(navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => FindOn(navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        /// <summary>Selects the neighbour in the move direction, if any.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectableOnLeft(),
                MoveDirection.Right => FindSelectableOnRight(),
                MoveDirection.Up => FindSelectableOnUp(),
                MoveDirection.Down => FindSelectableOnDown(),
                _ => null,
            };
            if (target != null && target.IsActive()) eventData.selectedObject = target.gameObject;
        }

        /// <summary>A left press selects this control (when it can be navigated to).</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            var es = EventSystem.current;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) isPointerDown = false;
        }
    }

    /// <summary>Invokes onClick on a left click or a submit, when active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>
    /// A horizontal left-to-right slider: value clamped to minValue..maxValue;
    /// onValueChanged fires on each change. Left/right moves step the value unless navigation leads elsewhere.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        float minimum, maximum = 1f, current;

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => minimum; set { if (minimum == value) return; minimum = value; Set(current); } }
        public float maxValue { get => maximum; set { if (maximum == value) return; maximum = value; Set(current); } }
        public virtual float value { get => current; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minimum, maximum) ? 0 : Mathf.InverseLerp(minimum, maximum, value);
            set => this.value = Mathf.Lerp(minimum, maximum, value);
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, minimum, maximum);
            if (current == v) return;
            current = v;
            onValueChanged.Invoke(v);
        }

        float StepSize => (maximum - minimum) * 0.1f;

        public override Selectable FindSelectableOnLeft() =>
            navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
        public override Selectable FindSelectableOnRight() =>
            navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();

        public override void OnMove(AxisEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                if (eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null) { Set(value - StepSize); return; }
                if (eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null) { Set(value + StepSize); return; }
            }
            base.OnMove(eventData);
        }
    }
}
