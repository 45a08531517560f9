/*
 * Animates a slash-line Image from PlayerManager values. When setsunaOn turns true, the line goes
 * white and fills from origin 0 to full. When gameSpeed becomes 1, it empties toward origin 1 in
 * half the time. When lockOn turns true during battle, it turns red. Each observer polls every
 * frame and fires on changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using KanKikuchi.AudioManager;

public class SliceLineAnimation : MonoBehaviour
{
    PlayerManager playerManager;

    //アニメーション時間
    public float duration;

    //アニメーションするスプライト
    public Image image;

    // イージング指定
    public Ease ease;

    //Sequence
    Sequence sequence;

    void Start()
    {
        playerManager = PlayerManager.Instance;

        this.ObserveEveryValueChanged(_ => PlayerManager.Instance.setsunaOn.Value)
            .Where(a => a)
            .Subscribe(_ =>
            {
                LeftSliceAnimation();
            })
            .AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.gameSpeed)
            .Where(a => a == 1)
            .Subscribe(_ =>
            {
                RightSliceAnimation();
            })
            .AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => PlayerManager.Instance.lockOn.Value)
            .Where(_ => PlayerManager.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Subscribe(_ =>
            {
                // A zero-duration DOColor sets the colour at once.
                image.DOColor(Color.red, 0);
            })
            .AddTo(this.gameObject);
    }

    public void LeftSliceAnimation()
    {
        image.DOColor(Color.white, 0);
        image.fillOrigin = 0;
        image.DOFillAmount(1, duration).SetEase(ease);
    }
    public void RightSliceAnimation()
    {
        image.fillOrigin = 1;
        // The line empties in half of duration; with a duration of 0.4 it takes 0.2 s.
        image.DOFillAmount(0, duration*0.5f).SetEase(ease);
    }
}
