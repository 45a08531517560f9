/*
 * Animates a shield sprite by tweening the "_Scale" float on a per-instance copy of ShieldMat with
 * DOTween. In Start it watches PlayerManager.shieldAction and, one frame after it turns true,
 * kills any running tweens, enables the collider and plays ParieAction: grow from startScale to
 * matsScale, hold for interval, then shrink to resetScale. When inpactAttack is set, delay,
 * duration and interval are each cut to a third and the particle effect plays. Only instances with
 * parentScript set write shieldOn or clear shieldAction. A second subscription mirrors
 * shieldAction onto the collider.
 */
using System;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

public class ShieldAction : MonoBehaviour
{
    [SerializeField] Material ShieldMat;
    [SerializeField] SpriteRenderer shieldFrame;
    GameAction action;
    PlayerManager playerManager;
    [SerializeField] float resetScale;
    [SerializeField] float duration;
    [SerializeField] float startScale;
    [SerializeField] float delay;
    [SerializeField] float timer;
    float timered;

    [SerializeField] Ease ease;
    [SerializeField] ParticleSystem parieEffect;

    [SerializeField] bool parentScript;
    [SerializeField] CircleCollider2D shieldCollider;
    [SerializeField] float matsScale = 0.49f;

    Tween tween;
    Tween resetTween;
    Sequence sequence;
    public float interval;
    private void Awake()
    {
        if (ShieldMat != null)
        {
            // The copy gives this renderer its own material, so setting _Scale does not change the
            // shared asset or other renderers using it.
            shieldFrame.material = Instantiate(ShieldMat);
        }
    }
    void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        action = SingletonMonoBehaviour<GameAction>.Instance;
        // Where keeps only the switch to true; the subscription is disposed with this GameObject.
        this.ObserveEveryValueChanged(_ => playerManager.shieldAction.Value).DelayFrame(1).Where((a) => a).Subscribe(_ =>
        {
            // Killing all three tweens stops an earlier run from writing _Scale or clearing the
            // flags partway through the new one.
            if (tween != null) tween.Kill();
            if (sequence != null) sequence.Kill();
            if (resetTween != null) resetTween.Kill();
            float parieDuration = duration;
            float newinterval = interval;
            float parieDelay = delay;
            if (shieldCollider != null) shieldCollider.enabled = true;

            if (playerManager.inpactAttack.Value)
            {
                // An impact run is three times faster: a duration of 0.3 becomes 0.1.
                parieDuration = parieDuration / 3;
                parieDelay = parieDelay / 3;
                newinterval = interval / 3;
                if (parieEffect != null)
                {
                    parieEffect.Play();
                }
                ParieAction(parieDelay,parieDuration, newinterval);
                
               
            }
            else
            {
                ParieAction(parieDelay, parieDuration, newinterval);
            }
            if (parentScript)
            {
                playerManager.shieldOn.Value = true;
            }

        }).AddTo(this.gameObject);
        if (shieldCollider != null)
        {
            // This subscription has no filter, so the collider is also turned off when the flag
            // drops back to false.
            this.ObserveEveryValueChanged(_ => playerManager.shieldAction.Value).DelayFrame(1).Subscribe(a =>
            {
                if (a)
                {
                    shieldCollider.enabled = true;
                }
                else
                {
                    shieldCollider.enabled = false;
                }

            }).AddTo(this.gameObject);
        }
    }

    //盾ガチャ時間
    public void ShieldActionAnima()
    {
        // Jumps to startScale at once, then after delay eases toward matsScale over duration.
        float matsTime = startScale;
        shieldFrame.material.SetFloat("_Scale", matsTime);

        tween = DOTween.To(() => matsTime, (x) => matsTime = x, matsScale, duration).OnUpdate(() =>
        {
            shieldFrame.material.SetFloat("_Scale", matsTime);

        }).SetEase(ease).SetDelay(delay);

        timered = timer;
    }
    //リセット---------------------------
    public void ResetParieAction()
    {
        // Starts from matsScale whatever the material currently holds, and on completion the
        // parentScript instance clears shieldOn and shieldAction.
        float matsTime = matsScale;

        resetTween = DOTween.To(() => matsTime, x => matsTime = x, resetScale, duration).OnUpdate(() =>
        {
            shieldFrame.material.SetFloat("_Scale", matsTime);
        }).SetEase(Ease.Linear).OnComplete(() =>
        {
            if (parentScript)
            {
                playerManager.shieldOn.Value = false;
                playerManager.shieldAction.Value = false;
            }
        });
    }
    //盾負けたとき
    public void ParieAction(float delay  = 0 ,float duration = 0 ,float interval = 0)
    {
        // The parameters shadow the serialized fields, so the values passed in decide the timing;
        // the defaults of 0 give no delay, zero-length tweens and no hold.
        sequence = DOTween.Sequence();
        float matsTime = startScale;
        shieldFrame.material.SetFloat("_Scale", matsTime);

        // Both tweens write through the same captured matsTime, so the shrink starts from wherever
        // the grow ended.
        sequence.Append(DOTween.To(() => matsTime, (x) => matsTime = x, matsScale, duration).OnUpdate(() =>
        {
            shieldFrame.material.SetFloat("_Scale", matsTime);

        }).SetEase(ease).SetDelay(delay))
        .AppendInterval(interval)
        .Append(DOTween.To(() => matsTime, (x) => matsTime = x, resetScale, duration).OnUpdate(() =>
        {
            shieldFrame.material.SetFloat("_Scale", matsTime);
        }).SetEase(Ease.Linear)).OnComplete(() =>
        {
            if (parentScript)
            {
                playerManager.shieldOn.Value = false;
                playerManager.shieldAction.Value = false;
            }
        });
      
    }
}
