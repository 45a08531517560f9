// Stand-in for UnityEngine.Camera, written from this project's calls; not Unity's code. No rendering: the settings keep their values, the point conversions are real.
namespace UnityEngine
{
    /// <summary>
    /// A camera looking along its transform's forward axis (+z with no rotation), orthographic with
    /// size 5 (half the view height in world units) by default.
    /// The view is the screen (Screen.width x Screen.height, 1280x800) or the target texture when one is set.
    /// Viewport z and world distance along forward are the same, as in Unity. Transform scale is ignored.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = orthographicSize, hw = hh * aspect;
            var local = new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = orthographicSize, hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2f * hw) + 0.5f, local.y / (2f * hh) + 0.5f, local.z);
        }
    }
}
