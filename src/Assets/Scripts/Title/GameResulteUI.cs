/*
 * Animates the result-screen panels. An instance set to BGCanvas fades the background canvas in
 * when gameState becomes result, sliding its rect upward with the alpha and activating the listed
 * objects once the fade ends; it fades out again when the state leaves result. Text instances
 * reset on every enable, fade their header in while widening its letter spacing, and then count a
 * score up from 0. Which score is shown depends on scoreType and on whether PlayerManager reports
 * game over.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using AudioManager = KanKikuchi.AudioManager;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class GameResulteUI : MonoBehaviour
{
    public enum ScoreType
    {
        hedder, time, highRef, highSucusses, BGCanvas
    }
    [SerializeField]
    private Ease ease;
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private float duration;
    [SerializeField]
    private float wait;
    [SerializeField]
    private float TextOffset;
    [SerializeField]
    private float baseOffset;

    public ScoreType scoreType;

    private float time;
    private float highRef;
    private int highSuc;

    [SerializeField]
    private string hedderText;

    [SerializeField]
    private string hedderGameOverText;

    [SerializeField]
    private List<GameObject> objects;

    [SerializeField]
    private List<GameObject> gameoverHedder;

    [SerializeField]
    private CanvasGroup canvas;

    [SerializeField]
    private RectTransform rect;

    Sequence sequence;
    Sequence fadeSequence;

    // Start is called before the first frame update
    void Start()
    {
        if (scoreType == ScoreType.BGCanvas)
        {
            this.ObserveEveryValueChanged(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
                .Where(a => a == PlayerManager.GameState.result)
                .Subscribe(_ =>
                {
                    // The vertical position follows the alpha, so the panel rises as it appears:
                    // at alpha 0.5 the y anchor is -140 + 0.5 × 215 = -32.5.
                    canvas.DOFade(1, 1).From(0).OnUpdate(() => 
                    {
                        var anc = rect.anchoredPosition;
                        anc.y = Mathf.Lerp(-140,75,canvas.alpha);
                        rect.anchoredPosition = anc;
                        }
                    ).OnComplete(() =>
                    {
                        for (int i = 0; i < objects.Count; i++)
                        {
                            objects[i].SetActive(true);
                        }
                    });
                }).AddTo(this.gameObject);
            this.ObserveEveryValueChanged(_ => AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
                .Where(a => a != PlayerManager.GameState.result)
                .Where(_ => canvas.alpha > 0)
                .Subscribe(_ =>
                {
                    canvas.DOKill();
                    canvas.DOFade(0, 0.2f).From(1).OnComplete(() =>
                    {
                        for (int i = 0; i < objects.Count; i++)
                        {
                            objects[i].SetActive(false);
                        }
                    });
                }).AddTo(this.gameObject);
        }
    }

    /// <summary>
    /// Builds a sequence that, after wait seconds, fades the text in over 0.5 s while the spacing
    /// tweens from baseOffset to TextOffset over duration. When it completes, the score count-up
    /// starts, using the game-over figures if the run ended in game over.
    /// </summary>
    public void SetResulteScore()
    {
        sequence = DOTween.Sequence();
        var rate = baseOffset;
        sequence.Append(text.DOFade(1, 0.5f).From(0)).Join(DOTween.To(() => rate, x => rate = x, TextOffset, duration)
            .SetEase(ease).OnUpdate(() => text.characterSpacing = rate))
            .SetDelay(wait).OnComplete(() =>
            {
                if (AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameOver.Value == false)
                {
                    SetScore();
                }
                else
                {
                    GameOverSetScore();
                }
            });
    }


    /// <summary>
    /// Each case tweens a local value from 0 up to the stored result over duration and rewrites the
    /// label every update. Time is shown with one decimal and reflex time with two, both with a
    /// seconds suffix; the success count is shown as a whole number. The header type animates
    /// nothing here.
    /// </summary>
    public void SetScore()
    {
        float rate = 0f;
        fadeSequence = DOTween.Sequence();

        switch (scoreType)
        {
            case ScoreType.hedder:
                break;
            case ScoreType.time:
                time = AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameTime.Value;
                fadeSequence.Append(DOTween.To(() => rate, x => rate = x, time, duration).SetEase(ease)
                    .OnUpdate(() =>
                    {
                        text.text = hedderText + "\n" + rate.ToString("F1") + "秒";
                    }));
                break;
            case ScoreType.highRef:
                highRef = AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.HighReflexesTime.Value;
                fadeSequence.Append(DOTween.To(() => rate, x => rate = x, highRef, duration).SetEase(ease)
                    .OnUpdate(() =>
                    {
                        text.text = hedderText + "\n" + rate.ToString("F2") + "秒";
                    }));
                break;
            case ScoreType.highSucusses:
                highSuc = AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.SuccesseshighScore.Value;
                // The int high score is tweened as a float and printed with no decimals, so it
                // counts up in whole steps.
                fadeSequence.Append(DOTween.To(() => rate, x => rate = x, highSuc, duration).SetEase(ease)
                    .OnUpdate(() => text.text = hedderText + "\n" + rate.ToString("F0") + "回"));
                break;
            default:
                break;
        }
    }

    public void GameOverSetScore()
    {
        float rate = 0;
        Debug.Log(rate);
        fadeSequence = DOTween.Sequence();
        switch (scoreType)
        {
            case ScoreType.hedder:
                break;
            case ScoreType.time:
                // InverseLerp gives the boss's remaining HP fraction, clamped to 0–1. For example,
                // bossMaxHP 200 and bossHP 50 give 0.25, shown as 25.00%. A max HP of 0 yields 0.
                float v = Mathf.InverseLerp(0, AudioManager.SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value, AudioManager.SingletonMonoBehaviour<EnemyManager>.Instance.bossHP.Value);
                highRef = v * 100;
                fadeSequence.Append(DOTween.To(() => rate, x => rate = x, highRef, duration).SetEase(ease)
                    .OnUpdate(() =>
                    {
                        text.text = hedderGameOverText + "\n" + "残り" + rate.ToString("F2") + "%";
                    }));
                break;
            case ScoreType.highRef:
                // The hit penalty count is negated, so a count of 3 is shown counting from 0 down
                // to -3.0.
                time = AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.hitMinusCount.Value * -1;
                fadeSequence.Append(DOTween.To(() => rate, x => rate = x, time, duration).SetEase(ease)
                    .OnUpdate(() =>
                    {
                        text.text = hedderGameOverText + "\n" + rate.ToString("F1") + "秒";
                    }));
                break;
            case ScoreType.highSucusses:
                highSuc = AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.missCount.Value;
                fadeSequence.Append(DOTween.To(() => rate, x => rate = x, highSuc, duration).SetEase(ease)
                    .OnUpdate(() => text.text = hedderGameOverText + "\n" + rate.ToString("F0") + "回"));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs on each activation, so alpha and spacing are reset before every showing. The canvas and
    /// text null checks let the BGCanvas instance and the text instances share this method.
    /// </summary>
    private void OnEnable()
    {

        if (canvas != null)
        {
            canvas.alpha = 0;
        }

        if (text != null)
        {


            text.alpha = 0;
            text.characterSpacing = baseOffset;

            if (AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.gameOver.Value)
            {
                // A game over with the boss at 0 HP is labelled DRAW, and only on the header
                // instance.
                if(AudioManager.SingletonMonoBehaviour<EnemyManager>.Instance.bossHP.Value == 0 && scoreType == ScoreType.hedder)
                {
                    text.text = "DRAW";
                }
                else
                {
                    text.text = hedderGameOverText;
                }

                sequence = DOTween.Sequence();
                var rate = baseOffset;
                sequence.Append(text.DOFade(1, 0.5f).From(0)).Join(DOTween.To(() => rate, x => rate = x, TextOffset, duration)
                    .SetEase(ease).OnUpdate(() => text.characterSpacing = rate)).SetDelay(wait);
            }
            else
            {
                text.text = hedderText;
            }

            // Called on both paths; it reassigns sequence and drives the fade, the spacing tween
            // and the score count-up.
            SetResulteScore();
        }
    }
}
