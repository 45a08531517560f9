// Stand-in for UnityEngine's Renderer, SpriteRenderer, MeshRenderer, SpriteMask and TrailRenderer, written from this project's calls; not Unity's code. Nothing is drawn: the settings keep their values.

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

    /// <summary>Keeps its settings; the trail's points are what it would draw, so none are kept.</summary>
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;

        /// <summary>Removes the points drawn so far: there are none to remove, as nothing is drawn.</summary>
        public void Clear() { }
    }
}
