/*
 * Fades `image` out over 0.2 s while `_BgTextOn` is true and back in over 1 s while it is false.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class InpactOffObject : MonoBehaviour
{
    private GameAction gameAction;

    private Tween tween;

    [SerializeField]
    private Image image;

    private void Start()
    {
        gameAction = KanKikuchi.AudioManager.SingletonMonoBehaviour<GameAction>.Instance;

        // The previous fade is killed first so two fades never fight; the current value also comes
        // through at start, so the image takes the matching state.
        this.ObserveEveryValueChanged(_ => gameAction._BgTextOn)
            .Subscribe(a =>
            {
                tween?.Kill();
                if (a)
                {
                    tween = image.DOFade(0, 0.2f)
                    .SetEase(Ease.Linear);
                }
                else
                {
                    tween = image.DOFade(1, 1f)
                    .SetEase(Ease.Linear);
                }
            }).AddTo(this.gameObject);
    }
}
