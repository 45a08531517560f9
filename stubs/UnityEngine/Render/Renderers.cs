// Stand-in for UnityEngine's Renderer, SpriteRenderer, MeshRenderer, SpriteMask and TrailRenderer, written from this project's calls; not Unity's code. Nothing is drawn: the settings keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of the renderers. Like Unity's, it is a Component with its own enabled flag (not a Behaviour).
    /// material and sharedMaterial are one stored value here: reading material returns what was set,
    /// it does not make a per-renderer copy (scripts that need a copy Instantiate one themselves).
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Masks sprites by the alpha of its sprite: pixels with alpha below alphaCutoff are cut out.</summary>
    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; } = 0.2f;
    }

    /// <summary>
    /// Keeps the trail's points: while enabled and emitting it adds the transform's position each frame (after
    /// LateUpdate, when it has moved at least minVertexDistance) and drops points older than <see cref="time"/> seconds.
    /// </summary>
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float minVertexDistance { get; set; } = 0.1f;

        [NonSerialized] List<Vector3> points = new List<Vector3>();
        [NonSerialized] List<float> stamps = new List<float>();

        public int positionCount => points.Count;
        public Vector3 GetPosition(int index) => points[index];

        /// <summary>Removes every point of the trail.</summary>
        public void Clear()
        {
            points.Clear();
            stamps.Clear();
        }

        // called by the player loop like a script's LateUpdate
        void LateUpdate()
        {
            float now = Time.time;
            while (stamps.Count > 0 && now - stamps[0] > time) { stamps.RemoveAt(0); points.RemoveAt(0); }
            if (!enabled || !emitting) return;
            var p = transform.position;
            if (points.Count == 0 || Vector3.Distance(points[points.Count - 1], p) >= minVertexDistance)
            {
                points.Add(p);
                stamps.Add(now);
            }
        }
    }
}
