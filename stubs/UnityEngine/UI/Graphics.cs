// Stand-in for Unity UI graphics (com.unity.ugui: Graphic, Image, RawImage, Mask, GridLayoutGroup; Canvas, CanvasGroup), written from this project's calls; not Unity's code.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the UI visuals. Nothing is drawn: colour, material and the like keep their values.</summary>
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultUIMaterial;
        static Graphic() { Engine.Resetting += () => defaultUIMaterial = null; }

        /// <summary>The shared material of graphics that have none assigned.</summary>
        public static Material defaultGraphicMaterial => defaultUIMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        Material assignedMaterial;
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        /// <summary>The assigned material, else the default one (shared, not copied); null reverts to the default.</summary>
        public virtual Material material { get => assignedMaterial != null ? assignedMaterial : defaultMaterial; set => assignedMaterial = value; }
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest enabled Canvas on this object or a parent.</summary>
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }

        float fill = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        /// <summary>Shown part of a Filled image, clamped to 0..1.</summary>
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    /// <summary>Clips its children to its rectangle: graphics under it are hit by raycasts only inside it.</summary>
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>Grid layout settings; no layout pass is run, the values are kept.</summary>
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    /// <summary>Screen-space geometry of RectTransforms (an overlay canvas puts world space in screen pixels).</summary>
    internal static class UIRects
    {
        public static Vector3 Center(Transform t) => t is RectTransform rt ? rt.TransformPoint(rt.rect.center) : t.position;

        /// <summary>The point of the rectangle's edge in the given local direction.</summary>
        public static Vector3 Edge(Transform t, Vector3 localDir)
        {
            if (!(t is RectTransform rt)) return t.position;
            var r = rt.rect;
            return rt.TransformPoint(r.center + Vector2.Scale(r.size * 0.5f, localDir));
        }

        public static bool Contains(RectTransform rt, Vector2 p)
        {
            var c = new Vector3[4];
            rt.GetWorldCorners(c);
            float area = (c[2].x - c[0].x) * (c[1].y - c[3].y) - (c[2].y - c[0].y) * (c[1].x - c[3].x);
            if (Math.Abs(area) < 1e-6f) return false;
            int sign = 0;
            for (int i = 0; i < 4; i++)
            {
                Vector3 a = c[i], b = c[(i + 1) % 4];
                int s = Math.Sign((b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x));
                if (s == 0) continue;
                if (sign == 0) sign = s;
                else if (s != sign) return false;
            }
            return true;
        }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>
    /// A root screen-space overlay canvas covers the screen: its RectTransform is driven to the screen rectangle
    /// (0,0)-(Screen.width,Screen.height) in pixels, when enabled and every frame before rendering.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }

        Canvas ParentCanvas => transform.parent != null ? transform.parent.gameObject.GetComponentInParent<Canvas>() : null;
        public bool isRootCanvas => ParentCanvas == null;
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var c = ParentCanvas; c != null; c = c.ParentCanvas) root = c;
                return root;
            }
        }

        /// <summary>Brings every enabled canvas up to date now (their screen rectangles).</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (var c in FindObjectsOfType<Canvas>()) if (c.isActiveAndEnabled) c.FitScreen();
        }

        void OnEnable() => FitScreen();
        void LateUpdate() => FitScreen();

        void FitScreen()
        {
            if (renderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas || !(transform is RectTransform rt)) return;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.localScale = Vector3.one;
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        }
    }

    /// <summary>Groups UI under it: alpha (kept value), interactable and blocksRaycasts apply to the children.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        /// <summary>False if an enabled group on t or its parents (up to one that ignores parent groups) has the flag off.</summary>
        internal static bool Allows(Transform t, Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!flag(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }
}
