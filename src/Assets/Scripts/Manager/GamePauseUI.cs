/*
 * Shows and hides the pause panel whenever PlayerManager.GamePause changes. It fades the
 * CanvasGroup in while sliding the panel up, and snaps the panel back hidden when the pause ends.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using UnityEngine;
public class GamePauseUI : MonoBehaviour
{
    [SerializeField]
    Ease ease;
    [SerializeField]
    float duration;
    [SerializeField]
    CanvasGroup canvas;
    [SerializeField]
    RectTransform rect;
    void Start()
    {
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
            .Subscribe(a =>
            {
                if (a)
                {
                    // SetUpdate(true) runs the tween on unscaled time. OnUpdate ties the height to
                    // alpha, from -140 at alpha 0 to 75 at alpha 1.
                    canvas.DOFade(1, 1.0f).From(0).SetUpdate(true).OnUpdate(() =>
                    {
                        var re = rect.anchoredPosition;
                        re.y = Mathf.Lerp(-140, 75, canvas.alpha);
                        rect.anchoredPosition = re;
                    });
                }
                else
                {
                    // Kills a fade still running so it cannot bring the panel back after it is
                    // hidden.
                    canvas.DOKill();
                    Vector3 b = rect.anchoredPosition;
                    canvas.alpha = 0;
                    b.y = -140;
                    rect.anchoredPosition = b;
                }
            })
            .AddTo(this.gameObject);
    }
}
