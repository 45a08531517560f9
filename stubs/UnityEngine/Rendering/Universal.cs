// Stand-in for URP's 2D light and camera data (UnityEngine.Rendering.Universal), written from this project's calls; not Unity's code.
// No renderer: these components keep their values only.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    /// <summary>A 2D light; its intensity is kept (switching it off is Behaviour.enabled).</summary>
    public class Light2D : MonoBehaviour
    {
        float intensityValue = 1f;
        public float intensity { get => intensityValue; set => intensityValue = value; }
    }

    /// <summary>URP's per-camera data: the overlay cameras stacked on a base camera.</summary>
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        List<Camera> stack = new List<Camera>();
        public List<Camera> cameraStack => stack;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added if the camera has none.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (data == null) data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }
}
