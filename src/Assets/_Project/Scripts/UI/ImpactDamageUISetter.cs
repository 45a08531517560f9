/*
 * Shows the total damage dealt to the boss as a number counting up, copied to every text in
 * `texts`. When the impact-attack flag turns true, the count-up restarts and each text plays its
 * own grow, hold and fade sequence, each one started a bit later than the one before. Every frame,
 * while the total is above zero and `stop` is false, the shown number is lerped from 0 toward the
 * total. The second stage of each sequence sets `stop`, which freezes the number the texts show.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class ImpactDamageUISetter : MonoBehaviour
{
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> texts;

    private Sequence sequence;

    private EnemyManager enemyManager;

    private PlayerManager playerManager;


    [SerializeField]
    private float wait;

    [SerializeField]
    private float fontSizeNext;

    [SerializeField]
    private float fontSize;

    [SerializeField]
    private float startSpace;

    [SerializeField]
    private float nextSpace;

    [SerializeField]
    private float duration;

    [SerializeField]
    private float interval;

    private bool stop;


    // Start is called before the first frame update
    void Start()
    {
        var damage = "DAMAGE";

        // Shared by both subscriptions: the impact handler resets it to 0, and the per-frame
        // handler advances it.
        float rate = 0;
        for (int i = 0; i < texts.Count; i++)
        {
            texts[i].text = 0.ToString() + damage;
        }

        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;

        var impactText = this.ObserveEveryValueChanged(_ => playerManager.inpactAttack.Value)
            .Where(a => a)
            .Subscribe(_ =>
            {
                rate = 0;
                for (int i = 0; i < texts.Count; i++)
                {
                    TextAnimation(texts[i], i);
                }
            }).AddTo(this.gameObject);

        var value = Observable.EveryUpdate().Select(_ => enemyManager.toatalDamage.Value)
            .Where(a => 0 < a)
            .Where(_ => !stop)
            .Subscribe(a =>
            {
                rate += Time.deltaTime;

                var count = enemyManager.toatalDamage.Value;
                // Lerp clamps `rate` to 1, so the full total shows after one second; with a total
                // of 500 and `rate` at 0.3, the text shows 150.
                var lerpCount = (int)Mathf.Lerp(0, count, rate);

                for (int i = 0; i < texts.Count; i++)
                {
                    texts[i].text = lerpCount.ToString() + damage;
                }
            }).AddTo(this.gameObject);

            // The texts stay hidden until the first impact.
            for (int i = 0; i < texts.Count; i++)
            {
                texts[i].gameObject.SetActive(false);
            }

    }

    /// <summary>
    /// Any later call overwrites `sequence`, so only the newest sequence stays referenced. `count`
    /// staggers each text's start by `wait` times its index.
    /// </summary>
    public void TextAnimation(TMPro.TextMeshProUGUI text, int count = 0)
    {
        text.gameObject.SetActive(true);

        // Lets the count-up run again; the second stage of the sequence sets `stop` back to true.
        stop = false;
        float size = fontSize;
        float space = startSpace;
        text.fontSize = fontSize;
        text.characterSpacing = startSpace;
        text.alpha = 1;

        sequence = DOTween.Sequence();

        // The stages run in order: ease to 0.95 times `fontSizeNext`, then to 1.15 times, hold for
        // `interval`, then grow while the spacing widens and the text fades over 0.35 s.
        sequence
            .Append(
                DOTween.To(
                () => size,
                x => size = x,
                fontSizeNext * 0.95f,
                duration)
                .SetEase(Ease.InCubic)
                .OnUpdate(() => text.fontSize = size))

            .Append(

                DOTween.To(
                () => size,
                x => size = x,
                fontSizeNext * 1.15f,
                duration * 0.4f)
                .SetEase(Ease.OutSine)
                .OnUpdate(() => text.fontSize = size)
                .OnComplete(()=> { stop = true; }))

            .AppendInterval(interval)

            .Append(DOTween.To(
                () => size * 1.15f,
                x => size = x,
                fontSizeNext * 1.5f,
                duration * 0.1f)
                .SetEase(Ease.OutSine)
                .OnUpdate(() => text.fontSize = size))


            .Join(
                DOTween.To(
                () => space,
                x => space = x,
                nextSpace,
                duration * 0.1f)
                .SetEase(Ease.OutCubic)
                .OnUpdate(() => text.characterSpacing = space))

            .Join(text.DOFade(0, 0.35f))
            .SetEase(Ease.OutSine)
            .SetDelay(wait * count)
            .OnComplete(() =>
            {
                // Hidden again at the end, so the next impact starts from a fresh state.
                text.gameObject.SetActive(false);
            });
    }

}
