// Stand-in for UnityEngine's Collider2D, CircleCollider2D, BoxCollider2D, ContactFilter2D and LayerMask, written from this project's calls; not Unity's code. Overlap queries are real; there is no physics simulation.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new LayerMask { mask = v };
    }

    /// <summary>Which colliders a query reports. The default filter drops triggers and uses no layer mask.</summary>
    [Serializable]
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        /// <summary>Turns every filter off (triggers included, all layers) and returns the result.</summary>
        public ContactFilter2D NoFilter()
        {
            useTriggers = true;
            useLayerMask = false;
            layerMask = -1;
            return this;
        }

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }

        internal bool Accepts(Collider2D c) =>
            (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    /// <summary>
    /// A collider's world shape: its offset goes through the transform (TransformPoint), its size is scaled by
    /// the transform's lossyScale, and it turns with the transform's rotation about z (as 2D physics does;
    /// rotation about x and y only moves the offset). Touching shapes count as overlapping.
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        internal struct Shape
        {
            public Vector2 center, u, v;   // u, v: the shape's x and y axes in the world (unit length)
            public float hx, hy;           // box half extents along u and v
            public float radius;           // > 0 for a circle
            public bool circle;
        }

        internal abstract Shape WorldShape();

        internal Shape Place(float hx, float hy, float radius, bool circle)
        {
            var t = transform;
            float angle = t.rotation.eulerAngles.z * Mathf.Deg2Rad;
            return new Shape
            {
                center = t.TransformPoint(offset),
                u = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)),
                v = new Vector2(-Mathf.Sin(angle), Mathf.Cos(angle)),
                hx = hx, hy = hy, radius = radius, circle = circle,
            };
        }

        /// <summary>The world axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                float ex = s.circle ? s.radius : Mathf.Abs(s.u.x) * s.hx + Mathf.Abs(s.v.x) * s.hy;
                float ey = s.circle ? s.radius : Mathf.Abs(s.u.y) * s.hx + Mathf.Abs(s.v.y) * s.hy;
                return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), new Vector3(ex * 2f, ey * 2f, 0f));
            }
        }

        /// <summary>
        /// Fills results with the enabled colliders on other active objects that pass the filter and overlap this
        /// one, in the order the scene holds them, up to results.Length; returns how many it wrote. A disabled or
        /// inactive collider finds nothing.
        /// </summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (results == null || !isActiveAndEnabled) return 0;
            var me = WorldShape();
            int count = 0;
            foreach (var other in FindObjectsOfType<Collider2D>())
            {
                if (count >= results.Length) break;
                if (other.gameObject == gameObject || !other.enabled || !contactFilter.Accepts(other)) continue;
                if (Overlap(me, other.WorldShape())) results[count++] = other;
            }
            return count;
        }

        internal static bool Overlap(Shape a, Shape b)
        {
            if (a.circle && b.circle)
            {
                float r = a.radius + b.radius;
                return (a.center - b.center).sqrMagnitude <= r * r;
            }
            if (a.circle) return CircleBox(a, b);
            if (b.circle) return CircleBox(b, a);
            return BoxBox(a, b);
        }

        static bool CircleBox(Shape c, Shape box)
        {
            var d = c.center - box.center;
            float lx = Mathf.Clamp(Vector2.Dot(d, box.u), -box.hx, box.hx);
            float ly = Mathf.Clamp(Vector2.Dot(d, box.v), -box.hy, box.hy);
            var closest = box.center + box.u * lx + box.v * ly;
            return (c.center - closest).sqrMagnitude <= c.radius * c.radius;
        }

        // separating axis test over the four box axes
        static bool BoxBox(Shape a, Shape b)
        {
            var d = b.center - a.center;
            foreach (var axis in new[] { a.u, a.v, b.u, b.v })
            {
                float ra = a.hx * Mathf.Abs(Vector2.Dot(a.u, axis)) + a.hy * Mathf.Abs(Vector2.Dot(a.v, axis));
                float rb = b.hx * Mathf.Abs(Vector2.Dot(b.u, axis)) + b.hy * Mathf.Abs(Vector2.Dot(b.v, axis));
                if (Mathf.Abs(Vector2.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
    }

    /// <summary>World radius = radius x the larger of |lossyScale.x|, |lossyScale.y|.</summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape WorldShape()
        {
            var s = transform.lossyScale;
            return Place(0f, 0f, radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), true);
        }
    }

    /// <summary>A box of size x lossyScale, turned with the transform about z.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape WorldShape()
        {
            var s = transform.lossyScale;
            return Place(size.x * 0.5f * Mathf.Abs(s.x), size.y * 0.5f * Mathf.Abs(s.y), 0f, false);
        }
    }
}
