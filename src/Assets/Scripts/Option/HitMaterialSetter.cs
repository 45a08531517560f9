/*
 * Swaps the sprite's material with playerHit: hitEffect while it is true, a base material when it
 * is false, and the first observed value also applies. HitAnimation starts a 0.75 second unscaled
 * tween with an empty callback, which is completed when the component is disabled.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

public class HitMaterialSetter : MonoBehaviour
{
    public Material baseMat;
    public Material hitEffect;
    public SpriteRenderer sprite;
    private PlayerManager playerManager;
    private float rate = 0;
    private Tween hitAnimation;

    void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        this.ObserveEveryValueChanged(_ => playerManager.playerHit.Value)
                   .Subscribe(a =>
                  {
                      if (a)
                      {
                          // With no hitEffect assigned, the current material is kept during a hit.
                          if (hitEffect != null)
                          {
                              sprite.material = hitEffect;
                          }

                      }
                      else
                      {
                          // The manager's BaseMat is used only when this component's baseMat is
                          // unset; otherwise baseMat is applied, even if both are unset.
                          if (playerManager.BaseMat != null && baseMat == null)
                          {
                              sprite.material = playerManager.BaseMat;
                          }
                          else
                          {
                              sprite.material = baseMat;
                          }

                      }



                  })
                  .AddTo(this.gameObject);
    }

    public void HitAnimation()
    {
         // SetLink ties the tween's life to this GameObject, and SetUpdate(true) runs it
         // independently of timeScale.
         hitAnimation =  DOVirtual.DelayedCall(0.75f, () =>
          {
              return;
          }, true).SetEase(Ease.Linear).SetUpdate(true).SetLink(this.gameObject);
    }

    private void OnDisable()
    {
        // Kill(true) completes before killing, which runs the empty callback.
        hitAnimation?.Kill(true);
    }
}
