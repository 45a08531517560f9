/*
 * Each meter shows one unit of PlayerManager.ChaffChrge, based on its position among its siblings.
 * Every frame the slider copies the charge, and a sound plays when this meter fills during battle.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine.EventSystems;
using KanKikuchi.AudioManager;

public class ZankiUIMater : MonoBehaviour
{
    public enum SlideType
    {
        main,
        sub,
    }
    public Slider slider;
    PlayerManager manager;
    Tween tween;
    float duration = 0.5f;
    Ease ease = Ease.InSine;
    public SlideType slideType;
    public Image BGFill;

    void Start()
    {
        manager = PlayerManager.Instance;

        // Example: the third sibling (index 2) spans 2 to 3, so it stays empty below charge 2 and
        // is full at charge 3 and above.
        int index = transform.GetSiblingIndex() + 1;
        slider.maxValue = index;
        slider.minValue = slider.maxValue - 1;
        slider.value = slider.minValue;
        // This fires only when the value changes to max, so the sound plays once per fill, not on
        // every frame the meter stays full.
        this.ObserveEveryValueChanged(_ => slider.value).
            Where(_ => slider.value == slider.maxValue).
            Where(_ => manager.gameState.Value == PlayerManager.GameState.battle).
            Subscribe(_ =>
            {
                SEManager.Instance.Play("SE/Unuse/Multimedia Internet CD-Rom Flash Beep Low Pitch 03", 0.25f, 0, 1f);
            }).AddTo(gameObject);

        this.UpdateAsObservable().Subscribe(_ =>
        {
            slider.value = manager.ChaffChrge.Value;
        });
    }
    void OnDestroy()
    {
        DOTween.Kill(this);
    }
}
