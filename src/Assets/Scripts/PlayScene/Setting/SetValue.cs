/*
 * Drives the focus distance of the Depth of Field override in a Volume profile from a UI slider.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class SetValue : MonoBehaviour
{
    [SerializeField] Volume volume;
    [SerializeField] DepthOfField depthOf;
    [SerializeField] float postExpose;
    [SerializeField] float forcusDistance;

    [SerializeField] Slider slider;
    private void Awake()
    {
        // TryGet replaces the serialized depthOf with the profile's override, or null when it has
        // none, and SetValued then does nothing.
        volume.profile.TryGet(out depthOf);
        if (volume == null)
        {
            Debug.Log("nulll depth");
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        slider.onValueChanged.AddListener(SetValued);
    }

    public void SetValued(float value)
    {
        if (depthOf != null)
        {
            depthOf.focusDistance.value = value;

        }
    }
}
