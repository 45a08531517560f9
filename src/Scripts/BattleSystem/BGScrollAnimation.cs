/*
 * Scrolls a material's texture by tweening rateX and rateY and writing them into the shader's
 * _RollX and _RollY properties on every tween update, in a sequence that loops forever. Awake
 * gives the assigned UI image its own material copy, so the scrolling doesn't change other objects
 * that share the source material. OnEnable builds the sequence, and OnDisable kills it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BGScrollAnimation : MonoBehaviour
{
    [SerializeField]
    private Material material;
    [SerializeField]
    private Image image;
    [SerializeField]
    RawImage rawImage;

    public float durationX;
    public float durationY;
    public float interval;
    public float SlideCountX;
    public float SlideCountY;
    public float rateX;
    public float rateY;
    public float alpha;
    public float minAlpha;
    public float resetY;

    private Sequence sequence,tween;
    public Ease ease;
    public bool alphaFlash;

    /// <summary>
    /// The tweens drive whichever material the field holds once Awake ends.
    /// </summary>
    private void Awake()
    {
        if(rawImage != null)
        {
            material = Instantiate(material);
            rawImage.material = material;
        }
        if (image != null)
        {
            material = Instantiate(material);
            image.material = material;
        }

    }

    private void OnEnable()
    {
      
        // Steps run one after another: Y to 0 in half durationY, X to SlideCountX, Y to
        // SlideCountY+resetY, pause, Y to SlideCountY*2, X back to 0, Y to SlideCountY*3+resetY,
        // pause, then repeat. For example, with SlideCountY 1 and resetY 0, Y goes 0, 1, 2, 3.
        sequence = DOTween.Sequence()
            .Append(
                DOTween.To(() => rateY, x => rateY = x, 0, durationY/2f)
                    .SetEase(this.ease)
                    .OnUpdate(() => this.material.SetFloat("_RollY", rateY))

            )
            .Append(
                DOTween.To(() => rateX, x => rateX = x, SlideCountX, durationX)
                    .SetEase(this.ease)
                    .OnUpdate(() => this.material.SetFloat("_RollX", rateX))
            )
            .Append(
                DOTween.To(() => rateY, x => rateY = x, SlideCountY + resetY, durationY)
                    .SetEase(this.ease)
                    .OnUpdate(() => this.material.SetFloat("_RollY", rateY))

            )
            .AppendInterval(interval)
            .Append(
                DOTween.To(() => rateY, x => rateY = x, SlideCountY*2, durationY/2f)
                    .SetEase(this.ease)
                    .OnUpdate(() => this.material.SetFloat("_RollY", rateY))
            )
            .Append(
                DOTween.To(() => rateX, x => rateX = x, 0, durationX)
                    .SetEase(this.ease)
                    .OnUpdate(() => this.material.SetFloat("_RollX", rateX))

            )
            .Append(
                DOTween.To(() => rateY, x => rateY = x, SlideCountY*3+resetY, durationY)
                    .SetEase(this.ease)
                    .OnUpdate(() => this.material.SetFloat("_RollY", rateY))
            )

            .AppendInterval(interval).SetLoops(-1);
      
    }
  
    /// <summary>
    /// Killing stops the endless loop. The tweens have changed rateX and rateY, so re-enabling
    /// starts the new sequence from where they were left.
    /// </summary>
    private void OnDisable()
    {
        if (sequence != null)
        {
            sequence.Kill();
        }
    }
}
