/*
 * Makes each sibling slider one 100-unit segment of a shared shield gauge: the slider at sibling
 * index n covers 100n to 100n + 100. Every gauge change kills any running tween and eases this
 * slider toward the new total over half a second.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering.Universal.Internal;
using UnityEngine.UI;

public class ShieldGageSlider : MonoBehaviour
{
    public Slider slider;
    PlayerManager manager;

    float duration = 0.5f;
    Ease ease = Ease.OutCubic;
    Tween tween;
    void Start()
    {
        manager = SingletonMonoBehaviour<PlayerManager>.Instance;
        var index = this.transform.GetSiblingIndex() + 1;
        slider.maxValue = 100 * index;
        slider.minValue = slider.maxValue - 100;
        slider.value = slider.minValue;

        manager.shieldGauge.ObserveEveryValueChanged(a => a.Value).Subscribe(a =>
        {
            if (tween != null) tween.Kill();
            float slideRate = slider.value;
            // The slider clamps the total to its own range, so a gauge of 250 fills the first two
            // segments and half of the third.
            tween = DOTween.To(() => slideRate, x => slideRate = x, a, duration)
            .OnUpdate(() => slider.value = slideRate)
            .SetEase(ease);
        }).AddTo(this.gameObject);
    }
}
