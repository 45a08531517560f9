// Stand-in for Unity's EventSystem (com.unity.ugui: UnityEngine.EventSystems), written from this project's calls; not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public enum MoveDirection { Left, Up, Right, Down, None }

    /// <summary>
    /// Keeps the selected object and hands it the select/deselect events; each frame the current event system
    /// runs the enabled input module on its GameObject. Raycasts go against the UI Graphics: every canvas is a
    /// screen-space overlay, so a RectTransform's world corners are screen pixels.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        GameObject selectedObject;
        bool selecting;

        public bool sendNavigationEvents { get; set; } = true;

        /// <summary>The first enabled event system, as Unity's (null when none is enabled).</summary>
        public static EventSystem current => FindObjectsOfType<EventSystem>().FirstOrDefault(e => e.isActiveAndEnabled);

        public GameObject currentSelectedGameObject => selectedObject;
        public bool alreadySelecting => selecting;

        /// <summary>The first enabled input module on this GameObject.</summary>
        public BaseInputModule currentInputModule => GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == selectedObject) return;
            selecting = true;
            try
            {
                ExecuteEvents.Execute(selectedObject, pointer, ExecuteEvents.deselectHandler);
                selectedObject = selected;
                ExecuteEvents.Execute(selectedObject, pointer, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }

        /// <summary>
        /// The active Graphics with raycastTarget whose rectangle holds eventData.position (inside every enabled
        /// parent Mask, no parent CanvasGroup blocking raycasts), topmost first: higher canvas sortingOrder, then
        /// later in hierarchy order (drawn over the earlier ones).
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var p = eventData.position;
            var hits = new List<(Graphic g, int order, List<int> path)>();
            foreach (var g in FindObjectsOfType<Graphic>())
            {
                if (!g.isActiveAndEnabled || !g.raycastTarget || g.rectTransform == null) continue;
                if (!UIRects.Contains(g.rectTransform, p) || !CanvasGroup.Allows(g.transform, cg => cg.blocksRaycasts)) continue;
                bool masked = false;
                for (var t = g.transform; t != null && !masked; t = t.parent)
                {
                    var m = t.GetComponent<Mask>();
                    masked = m != null && m.isActiveAndEnabled && !UIRects.Contains(m.rectTransform, p);
                }
                if (masked) continue;
                var root = g.canvas != null ? g.canvas.rootCanvas : null;
                hits.Add((g, root != null ? root.sortingOrder : 0, HierarchyPath(g.transform)));
            }
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : ComparePaths(b.path, a.path));
            for (int i = 0; i < hits.Count; i++)
                raycastResults.Add(new RaycastResult
                {
                    gameObject = hits[i].g.gameObject,
                    index = i,
                    screenPosition = p,
                });
        }

        static List<int> HierarchyPath(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        // preorder: a parent before its children, earlier siblings before later ones
        static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        void Update()
        {
            if (current != this) return;
            var module = currentInputModule;
            if (module != null) module.Process();
        }
    }

    /// <summary>Base of the input modules (InputSystemUIInputModule): the event system calls Process once a frame.</summary>
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public int index;
        public Vector2 screenPosition;
    }

    public class BaseEventData
    {
        readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        public GameObject selectedObject
        {
            get => eventSystem.currentSelectedGameObject;
            set => eventSystem.SetSelectedGameObject(value, this);
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public InputButton button { get; set; } = InputButton.Left;
    }
}
