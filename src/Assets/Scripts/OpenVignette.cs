/*
 * Animates URP post-processing around a battle. Awake pulls the Vignette, ColorAdjustments and
 * DepthOfField overrides out of the Volume profile. Start watches PlayerManager's game state. On
 * battleStart, a rate tweens linearly from 0 to 1 over 1.5 seconds. On battleEnd, it tweens from 1
 * to 0 over 0.5 seconds. Every tween step sets vignette intensity to the rate and lerps focus
 * distance and post exposure between 0 and their serialized targets.
 */
using System;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;



//ビネットのドリーム
public class OpenVignette: MonoBehaviour {

    [SerializeField] Volume volume;
    [SerializeField] Vignette vignette;
    [SerializeField] ColorAdjustments colorAdjustments;
    [SerializeField] DepthOfField depthOf;
    [SerializeField] float postExpose;
    [SerializeField] float forcusDistance;

    private void Awake()
    {
        // TryGet replaces whatever was serialized in these fields with the profile's overrides. A
        // missing override only logs a message.
        volume.profile.TryGet<Vignette>(out vignette);
        if (vignette == null) {
            Debug.Log("nulll vignette");
        }
        volume.profile.TryGet<ColorAdjustments>(out colorAdjustments);
        if (colorAdjustments == null) {
            Debug.Log("nulll color");
        }
        volume.profile.TryGet<DepthOfField>(out depthOf);
        if (depthOf == null) {
            Debug.Log("nulll depth");
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
           .Where(a => a == PlayerManager.GameState.battleStart)
           .Subscribe(_=> {
               // Each state change creates its own local rate, which the getter, setter and
               // OnUpdate closure share.
               var rate = 0f;
               DOTween.To(() => rate, x => rate = x, 1f, 1.5f)
               .SetEase(Ease.Linear)
               .OnUpdate(()=> {
                   // For example, a forcusDistance of 10 at rate 0.5 gives a focus distance of 5.
                   depthOf.focusDistance.value = Mathf.Lerp(0,forcusDistance,rate);
                   vignette.intensity.value= rate;
                   colorAdjustments.postExposure.value= Mathf.Lerp(0,postExpose,rate);
               });
           }).AddTo(gameObject);

         this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
          .Where(a => a == PlayerManager.GameState.battleEnd)
          .Subscribe(_ => {
              var rate = 1f;
              DOTween.To(() => rate, x => rate = x, 0f, 0.5f)
              .SetEase(Ease.Linear).
              OnUpdate(()=> {
                  depthOf.focusDistance.value = Mathf.Lerp(0,forcusDistance,rate);
                  vignette.intensity.value= rate;
                  colorAdjustments.postExposure.value= Mathf.Lerp(0,postExpose,rate);
              });
          }).AddTo(gameObject);
       
    }


}
