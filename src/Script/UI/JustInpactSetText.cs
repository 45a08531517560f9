/*
 * Shows a short rotated label and animates the image material's _CloseAlpha from 0 to 1, holds,
 * then to 2, whenever one of three PlayerManager flags turns true: an intercept, a failed guard,
 * or a hit. The first two kill any running sequence and start over, setting GameAction's _BgTextOn
 * for the sequence's length, while a hit is ignored as long as a sequence is still playing. Label
 * changes go through inpactText, which two watchers turn into an empty text followed one frame
 * later by the new one.
 */
using System;
using DG.Tweening;
using KanKikuchi.AudioManager;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class JustInpactSetText : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI text;
    PlayerManager playerManager;
    GameAction    gameAction;
    Tween         tween;
    Tween         tween2;
    /// <summary>
    /// Shared by all three reactions so a new one can kill or defer to the one in progress.
    /// </summary>
    Sequence      sequence;

    [SerializeField]
    private RawImage image;

    /// <summary>
    /// The rise from 0 to 1 uses duration and ease, the step from 1 to 2 uses duration2 and ease2;
    /// the hit sequence uses neither.
    /// </summary>
    public float duration;
    public float duration2;

    public Ease ease;
    public Ease ease2;

    void Start()
    {
        gameAction    = SingletonMonoBehaviour<GameAction>.Instance;
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;


        // ObserveEveryValueChanged polls the value each frame and emits on change, so with the
        // true filter this fires once per false-to-true switch, and at start if already true.
        playerManager.inpactAttack
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Subscribe(_ =>
            {
                sequence?.Kill();
                sequence             = DOTween.Sequence();
                playerManager.inpactText = "迎撃";
                var rate = 0.0f;
                // rate is captured by both tweens; the callback pins it at exactly 1 before the
                // hold, so the second tween starts from 1.
                sequence.Append(DOTween.To(() => rate, x => rate = x, 1, duration).
                    SetEase(ease).
                    OnUpdate(() =>
                    {
                        image.material.SetFloat("_CloseAlpha", rate);
                    })
                    .OnPlay(() =>
                    {
                        gameAction._BgTextOn = true;
                    })).AppendCallback(() => rate = 1)
                    .AppendInterval(1.0f).Append(
                        DOTween.To(() => rate, x => rate = x, 2, duration2).SetEase(ease2).OnUpdate(() =>
                        {
                            image.material.SetFloat("_CloseAlpha", rate);
                        }).OnComplete(() => gameAction._BgTextOn = false));
            })
            .AddTo(gameObject);

        playerManager.missGird
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Subscribe(_ =>
            {
                playerManager.inpactText = "失敗";
                var rate = 0.0f;
                // Same shape as the intercept sequence, but with a 0.65 second hold instead of 1.
                sequence?.Kill();
                sequence = DOTween.Sequence();
                sequence.Append(DOTween.To(() => rate, x => rate = x, 1, duration).
                    SetEase(ease).
                    OnUpdate(() =>
                    {
                        image.material.SetFloat("_CloseAlpha", rate);
                    })
                        .OnPlay(() =>
                        {
                            gameAction._BgTextOn = true;
                        }))
                    .AppendCallback(() => rate = 1)
                    .AppendInterval(0.65f)
                    .Append(DOTween.To(() => rate, x => rate = x, 2, duration2).SetEase(ease2).OnUpdate(() =>
                    {
                        image.material.SetFloat("_CloseAlpha", rate);
                    }).OnComplete(() => gameAction._BgTextOn = false));

            })
            .AddTo(gameObject);

        // Delayed by a frame so the write lands after the clearing watcher below, which reacts in
        // the same frame as the change.
        this.ObserveEveryValueChanged(_ => playerManager.inpactText)
            .DelayFrame(1)
            .Subscribe(a => text.text = "<rotate=90>" + a)
            .AddTo(gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.inpactText)
            .Subscribe(_ => text.text = null)
            .AddTo(gameObject);

        playerManager.playerHit
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Subscribe(_ =>
            {
                // A sequence still playing from any reaction takes priority; the hit neither kills
                // it nor queues.
                if (sequence != null && sequence.IsPlaying())
                {
                    return;
                }
                else
                {


                    sequence                 = DOTween.Sequence();
                    playerManager.inpactText = "被弾";
                    var rate = 0.0f;
                    // Fixed timings: 0.1 seconds up, 0.8 held, 0.05 down, and _BgTextOn is left
                    // untouched.
                    sequence.Append(DOTween.To(() => rate, x => rate = x, 1, 0.1f).SetEase(ease).OnUpdate(() =>
                        {
                            image.material.SetFloat("_CloseAlpha", rate);
                        }))
                        .AppendCallback(() => rate = 1)
                        .AppendInterval(0.8f)
                        .Append(DOTween.To(() => rate, x => rate = x, 2, 0.05f).SetEase(ease2).OnUpdate(() =>
                        {
                            image.material.SetFloat("_CloseAlpha", rate);
                        }));

                }
            })
            .AddTo(gameObject);
    }
}
