/*
 * Drives one battle HUD element, either a frame bar or a text label, with DOTween sequences that
 * react to flags on the PlayerManager and EnemyManager singletons. Start subscribes to game state,
 * impact, stun, setsuna, overdrive, lock-on, shield and guard flags, and each handler picks an
 * animation by objType, so one component serves all three element kinds. Two sequence fields are
 * shared: sequence holds the frame and cancel animations, and shiedBreakSequence holds the round,
 * success, break and warning animations. FrameAnimation and CancelTextAnimation return early while
 * shiedBreakSequence plays. Most sequences end by deactivating the GameObject, and OnDisable kills
 * both sequences and resets the labels.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RADYLOGOAnimation : MonoBehaviour
{
    /// <summary>
    /// Selects the role of this instance. Every subscription in Start branches on it, and a handler
    /// with no matching case ignores the event for that role.
    /// </summary>
    public enum AnimationObj
    {
        Frame, 
        Text,
        StanText,
    }

    /// <summary>
    /// Character spacing reached by the first spread of the round and success texts. The break,
    /// warning and cancel animations use offset * 10 as an overshoot peak and offset as the settle
    /// value.
    /// </summary>
    [SerializeField]
    private float offset;
    /// <summary>
    /// Spacing that the GO word expands to in TextAnimation. In the break animations it is added to
    /// offset, and the warning and cancel animations halve it, e.g. nextOffset 10 and offset 5 give
    /// a peak of 55 and a settle of 10.
    /// </summary>
    [SerializeField]
    private float nextOffset;
    /// <summary>
    /// Base time unit for every tween, which uses a fraction or multiple of it, e.g. with 1.0 the
    /// frame collapse takes 0.25 s and the break frame widens over 0.4 s.
    /// </summary>
    [SerializeField]
    private float duraition;
    /// <summary>
    /// Spacing every text animation starts from. In the round and success animations, startChar /
    /// 10 is the final spacing target.
    /// </summary>
    [SerializeField]
    private float startChar;
    /// <summary>
    /// Line spacing set before the break, warning and cancel texts start.
    /// </summary>
    [SerializeField]
    private float startLine;
    /// <summary>
    /// Start delay of the text sequences and of the shield and guard fades. In FrameAnimation it is
    /// also part of the hold before the bar collapses.
    /// </summary>
    [SerializeField]
    private float wait;
    [SerializeField]
    private float fontSize;
    /// <summary>
    /// Font size the GO word grows to. The last stage of the round, success and shield texts grows
    /// to five times this value.
    /// </summary>
    [SerializeField]
    private float fontSizeNext;
    /// <summary>
    /// Line spacing the break texts settle to after swapping their two lines.
    /// </summary>
    [SerializeField]
    private float lineNext;
    /// <summary>
    /// Z rotation applied to bgImage when the shield-break band is shown.
    /// </summary>
    [SerializeField]
    private float angle;
    /// <summary>
    /// Height given to rect when the shield-break band is shown, while its width is kept.
    /// </summary>
    [SerializeField]
    private float height;
    [SerializeField]
    private float arratHeight;
    /// <summary>
    /// The frame widens from startPivot, then switches to nextPivot before collapsing, so the
    /// growth and the shrink can be anchored at different points.
    /// </summary>
    [SerializeField]
    private Vector2 startPivot;
    [SerializeField]
    private Vector2 nextPivot;

    [SerializeField]
    private Ease ease;
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private TextMeshProUGUI subText;
    [SerializeField]
    private TextMeshProUGUI parrtButtonText;
    /// <summary>
    /// Holds the frame and cancel animations. Handlers complete it with Kill(true) before starting
    /// new work, so its end state and deactivation are applied first.
    /// </summary>
    private Sequence sequence;
    /// <summary>
    /// Holds the round, success, break and warning animations. Other methods stop it with
    /// Kill(false), so its OnComplete deactivation does not fire when it is replaced.
    /// </summary>
    private Sequence shiedBreakSequence;
    [SerializeField]
    private AnimationObj objType;

    [SerializeField]
    private RectTransform rect;
    /// <summary>
    /// Enabled only when a Frame instance starts its battle-start animation.
    /// </summary>
    [SerializeField]
    private GameStarter gameStarter;
    /// <summary>
    /// Material swapped onto image for the break frame. FrameAnimation sets image.material back to
    /// null to undo it.
    /// </summary>
    [SerializeField]
    private Material mat;
    
    [SerializeField]
    private Image image;
    /// <summary>
    /// When assigned, a StanText instance uses the filled-band variant of the break and cancel
    /// animations. Its fill is driven horizontally from the left or right origin.
    /// </summary>
    [SerializeField]
    private Image bgImage;
    [SerializeField] 
    private Mask mask;

    /// <summary>
    /// Every sound effect played from these animations is gated on this flag, so instances with it
    /// false animate silently.
    /// </summary>
    public bool SEOn;

    // Start is called before the first frame update
    void Start()
    {
        //ゲーム開始時に実行
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ =>
            {
                // Kill(true) jumps a running frame sequence to its end, including its OnComplete
                // SetActive(false). The next line must therefore come after it to show the object
                // again.
                sequence?.Kill(true);
                gameObject.SetActive(true);


                // StanText has no case here. The second battleStart subscription below handles it
                // by hiding the object instead.
                switch (objType)
                {
                    case AnimationObj.Frame:
                        FrameAnimation();
                        if (gameStarter != null) { gameStarter.enabled = true; }
                        break;
                    case AnimationObj.Text:
                        TextAnimation();
                        break;
                }
            })
            .AddTo(gameObject);
        // ObserveEveryValueChanged also emits the value current at subscribe time, so an object
        // starting while the state is already battleStart runs both handlers at once.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ =>
            {
                //開始
                //stan回復表記
                if (objType == AnimationObj.StanText)
                {
                    // At battle start the stun label is hidden. Both sub-labels are disabled, and
                    // the parry label is rebuilt with its default color tag.
                    this.gameObject.SetActive(false);
                    if (subText != null)
                    {
                        subText.enabled = false;
                    }
                    if (parrtButtonText != null)
                    {
                        parrtButtonText.enabled = false;
                        // The same label string is built again in OnEnable, OnDisable and
                        // WARINIGAnimation. Lock-on builds it with a red color tag, so keep these
                        // places consistent.
                        parrtButtonText.text = "パリイ<color=#FFC42D>【" + SingletonMonoBehaviour<PlayerManager>.Instance.parryButtonText + "】</color>準備";
                    }
                }
            }).AddTo(gameObject);
        // Emission is delayed by 0.01 s, so the handler runs slightly after the impact flag turns
        // true rather than in the same poll.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.inpactAttack.Value)
            .Where(a => a)
            .Delay(System.TimeSpan.FromSeconds(0.01f))
            .Subscribe(_ =>
            {
                //ダメージ確認
                gameObject.SetActive(true);

                switch (objType)
                {
                    case AnimationObj.Frame:
                        FrameAnimation();
                        break;
                    case AnimationObj.Text:
                        // Shows the player's current success text. The sequence it starts
                        // deactivates the object when it ends.
                        SuccesTextAnimation(SingletonMonoBehaviour<PlayerManager>.Instance.succecText);
                        break;
                }
                
            })
            .AddTo(gameObject);
        //スタン発生時
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Subscribe(_ =>
            {
                //開始
                gameObject.SetActive(true);
                //breakTextアニメーション起動
                if (objType == AnimationObj.StanText)
                {
                    // Without a background image the plain two-line break text runs. With one, the
                    // band variant sweeps bgImage in and out behind the text.
                    if (bgImage == null)
                    {
                        BreakTextAnimation("BREAK", "SHIELD");
                    }
                    else
                    {
                        //breakTextアニメーション起動
                        ShieldBreakAndImageTextAnimation("BREAK", "SHIELD");
                    }
                }

            }).AddTo(gameObject);
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.setsunaOn.Value)
            .Where(a => a)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Subscribe(_ =>
            {
                //開始
                gameObject.SetActive(true);
                // Disabling the mask lets the whole graphic render during the warning, instead of
                // clipping it to the band shape left by an earlier sequence.
                if (mask != null) { mask.enabled = false; }

                //breakTextアニメーション起動
                switch (objType)
                {
                    case AnimationObj.Frame:
                        // The frame turns into the tall yellow break frame and stays visible,
                        // because BreakFrameAnimation has no end step.
                        BreakFrameAnimation();
                        break;
                    case AnimationObj.StanText:
                        // The warning text stays on screen, because WARINIGAnimation never
                        // deactivates the object.
                        WARINIGAnimation("warning", 1.5f);
                        break;
                }

                
            }).AddTo(gameObject);
        // The overdrive cancel text is skipped while the enemy is stunned, so it does not
        // interrupt the shield-break display.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.OverDrive.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Where(_ => !SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
            .Subscribe(_ =>
            {
                //開始
                if (mask != null)
                {
                    // Re-arms the band: the mask is on without drawing its own graphic, and the
                    // fill is full and anchored right. CancelTextAnimation can then drain it
                    // toward the right edge.
                    mask.enabled = true;
                    mask.showMaskGraphic = false;
                    bgImage.fillAmount = 1;
                    bgImage.fillOrigin = (int)Image.OriginHorizontal.Right;
                }

                if (objType == AnimationObj.StanText)
                {
                    // Any running cancel sequence is completed before the next one starts.
                    sequence?.Kill(true);
                    if (bgImage != null)
                    {
                        // Undoes the rotation that ShieldBreakAndImageTextAnimation applied. That
                        // method resets it only in its final callback, which does not run if its
                        // sequence is killed early.
                        bgImage.transform.eulerAngles = Vector3.zero;
                    }

                    gameObject.SetActive(true);
                    // Passes a 0.25 s hold instead of the 0.2 s default, so the text stays up
                    // briefly before draining or hiding.
                    CancelTextAnimation("excitation", 0.25f);
                }
            }).AddTo(gameObject);
        // Receives the lock-on value itself. Only the true branch acts, so turning lock-on off
        // leaves the labels as they are.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.lockOn.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Subscribe(a =>
            {
                //開始
                if (objType == AnimationObj.StanText)
                {
                    if(a)
                    {
                        // Lock-on clears the main text, shows the sub-label, and rebuilds the
                        // parry label with a red color tag instead of the default one.
                        text.text = "";
                        if (subText != null)
                        {
                            subText.enabled = true;
                            subText.text = "FIRE";
                        }
                        if (parrtButtonText != null)
                        {
                            parrtButtonText.text = "パリイ<color=red>【" + SingletonMonoBehaviour<PlayerManager>.Instance.parryButtonText + "】</color>準備";
                        }
                    }

                }
            }).AddTo(gameObject);

        // On a shield action the frame collapses horizontally over half of duraition, and the text
        // fades after wait. Both then deactivate the object.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.shieldAction.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Subscribe(_ =>
            {
                //開始
                //破壊表現
                switch (objType)
                {
                    case AnimationObj.Frame:
                        sequence?.Kill(true);
                        // This tween is standalone rather than stored in sequence, so
                        // PauseAnimation and PlayAnimation do not affect it.
                        gameObject.transform.DOScaleX(0, duraition * 0.5f).SetEase(ease).OnComplete(() =>
                        {
                            gameObject.SetActive(false);
                        });
                        break;
                    case AnimationObj.StanText:
                        text.DOFade(0, duraition * 0.5f).SetDelay(wait).OnComplete(() =>
                        {
                            gameObject.SetActive(false);
                        });
                        break;
                }
            }).AddTo(gameObject);

        // A guard miss is handled the same way as a shield action.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.missGird.Value)
           .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
           .Where(a => a)
           .Subscribe(_ =>
           {
               //開始
               //ガード表現
               switch (objType)
               {
                   case AnimationObj.Frame:
                       sequence?.Kill(true);
                       gameObject.transform.DOScaleX(0, duraition * 0.5f).SetEase(ease).OnComplete(() =>
                       {
                           gameObject.SetActive(false);
                       });
                       break;
                   case AnimationObj.StanText:
                       text.DOFade(0, duraition * 0.5f).SetDelay(wait).OnComplete(() =>
                       {
                           gameObject.SetActive(false);
                       });
                       break;
               }

           }).AddTo(gameObject);

        // The frame image turns red instantly, with a duration of 0. FrameAnimation sets it back
        // to white when it next runs.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.lockOn.Value)
            .Where(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a)
            .Subscribe(_ =>
            {
                //開始
                if (objType == AnimationObj.Frame)
                {
                    image.DOColor(Color.red, 0);
                }
            }).AddTo(gameObject);
    }

    /// <summary>
    /// Resets the labels whenever the object is shown. The PlayerManager instance is checked
    /// because OnEnable can run before that singleton exists.
    /// </summary>
    private void OnEnable()
    {
        if (subText != null)
        {
            subText.enabled = false;
            subText.text = "FIRE";
        }

        if (parrtButtonText != null && SingletonMonoBehaviour<PlayerManager>.Instance != null)
        {
            parrtButtonText.enabled = false;
            parrtButtonText.text = "パリイ<color=#FFC42D>【" + SingletonMonoBehaviour<PlayerManager>.Instance.parryButtonText + "】</color>準備";
        }
    }

    /// <summary>
    /// Kill(true) runs any pending OnComplete while the object is already being disabled. The
    /// fields are then nulled, so IsPlaying and IsActive checks see no sequence.
    /// </summary>
    private void OnDisable()
    {
        sequence?.Kill(true);
        sequence = null;

        shiedBreakSequence?.Kill(true);
        shiedBreakSequence = null;

        if (subText != null)
        {
            subText.enabled = false;
            subText.text = "FIRE";
        }

        if(parrtButtonText != null && SingletonMonoBehaviour<PlayerManager>.Instance != null)
        {
            parrtButtonText.enabled = false;
            parrtButtonText.text = "パリイ<color=#FFC42D>【" + SingletonMonoBehaviour<PlayerManager>.Instance.parryButtonText + "】</color>準備";
        }
    }

    /// <summary>
    /// Text表現
    /// </summary>
    public void TextAnimation()
    {
        // rate and scale are locals captured by the tweens. Each OnUpdate copies them into the
        // text, and the callbacks reset rate between stages.
        float rate = startChar;

        float scale = fontSize;
        text.fontSize = fontSize;
        text.characterSpacing = startChar;

        //ゲーム開始時のみ演出変更
        if (SingletonMonoBehaviour<PlayerManager>.Instance.takeDownCount.Value == 0)
        {
            // On the first round this spaced-out word is shown during the spread. The first
            // callback then replaces it with the full word.
            text.text = "R E D Y";
        }
        else
        {
            // The shown round number is takeDownCount + 1, e.g. a count of 2 shows "R O U N D 3".
            text.text = "R O U N D " + (SingletonMonoBehaviour<PlayerManager>.Instance.takeDownCount.Value + 1);
        }
        // The last round overrides both texts above. For example, with gameMaxTake 3 and a count
        // of 2, it shows the final-round line with the boss max HP below at half size.
        if (SingletonMonoBehaviour<PlayerManager>.Instance.takeDownCount.Value == SingletonMonoBehaviour<PlayerManager>.Instance.gameMaxTake.Value - 1)
        {
            text.text = "FINALROUND" + "\n" + "<size=50%>" + 
                SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value +
                "</size>";
        }
        // Alpha is restored because every text sequence ends faded or with alpha set to 0.
        text.alpha = 1;

        // Kill(false) stops a break or success sequence without firing its OnComplete, so the
        // object is not deactivated under this new animation.
        sequence?.Kill(true);
        shiedBreakSequence?.Kill(false);
        // With duraition 1, the stages run 1 s spread, 0.2 s contract, 0.55 s fade, 0.1 s gap,
        // 0.25 s GO fade-in block, then a 0.5 s grow-and-fade block. That totals 2.6 s after the
        // wait delay.
        shiedBreakSequence = DOTween.Sequence()
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , offset, duraition).SetEase(ease).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .AppendCallback(() =>
            {
                //実際にここで文字も変更している
                if (SEOn)
                {
                    SingletonMonoBehaviour<SEManager>.Instance.Play("SE/addRaedyCustam1", 0.75f);
                }
                
                if (SingletonMonoBehaviour<PlayerManager>.Instance.takeDownCount.Value == 0)
                {
                    text.text = "R E A D Y";
                }


                // Pins rate to offset, so the contract tween starts from the spread target.
                rate = offset;
            })
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , 0, duraition * 0.2f).SetEase(Ease.InSine).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .Append(text.DOFade(0, 0.55f))
            .AppendInterval(0.1f)
            .AppendCallback(() =>
            {
                // GO starts packed at -50 spacing and then expands to nextOffset while it fades
                // in.
                text.characterSpacing = -50;

                if(SEOn)
                {
                    SingletonMonoBehaviour<SEManager>.Instance.Play("SE/addRaedyCustam2", 1.0f, 0.1f);
                }
                
                text.text = "GO";
                rate = -50;
            })
            .Append(text.DOFade(1, 0.25f))
            .Join(DOTween.To(() => rate,
                        x => rate = x
                        , nextOffset, duraition * 0.1f).SetEase(Ease.Linear).OnUpdate(() =>
                        {
                            text.characterSpacing = rate;
                        })
            )
            .Join(DOTween.To(() => scale,
                x => scale = x
                    , fontSizeNext, duraition * 0.25f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.fontSize = scale;
                    })
            )
            .Append(DOTween.To(() => scale,
                x => scale = x
                    , fontSizeNext * 5, duraition * 0.25f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.fontSize = scale;
                    })
            )
            .Join(DOTween.To(() => rate,
                    x => rate = x
                    , startChar / 10, duraition * 0.5f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .Join(text.DOFade(0, 0.3f))
            .SetDelay(wait)
            .OnComplete(() =>
            {

                gameObject.SetActive(false);
            })
            ;


    }

    /// <summary>
    /// Follows the same stages as the round text, but with a fixed start size of 110 and a 0.5 s
    /// hold. There is no GO stage. With duraition 1 it lasts 2.2 s after the wait.
    /// </summary>
    public void SuccesTextAnimation(string coment)
    {
        float rate = startChar;

        float scale = 110;
        text.fontSize = 110;
        text.characterSpacing = startChar;

        text.text = coment;

        text.alpha = 1;

        sequence?.Kill(true);
        shiedBreakSequence?.Kill(false);
        shiedBreakSequence = DOTween.Sequence()
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , offset, duraition).SetEase(ease).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .AppendCallback(() =>
            {
                // Sets the same comment again at the end of the spread.
                text.text = coment;

                rate = offset;
            })
            .AppendInterval(0.5f)
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , 0, duraition * 0.2f).SetEase(Ease.InSine).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .Append(DOTween.To(() => scale,
                x => scale = x
                    , fontSizeNext * 5, duraition * 0.25f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.fontSize = scale;
                    })
            )
            .Join(DOTween.To(() => rate,
                    x => rate = x
                    , startChar / 10, duraition * 0.5f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                    )
            )
            .Join(text.DOFade(0, 0.3f))
            .SetDelay(wait)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            })
            ;
    }

    /// <summary>
    /// Runs the same stages and timings as SuccesTextAnimation for the given comment.
    /// </summary>
    public void ShieldBreakTextAnimation(string coment)
    {
        float rate = startChar;

        float scale = 110;
       text.fontSize = 110;
        text.characterSpacing = startChar;

        text.text = coment;

        text.alpha = 1;

        sequence?.Kill(true);
        shiedBreakSequence?.Kill(false);
        shiedBreakSequence = DOTween.Sequence()
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , offset, duraition).SetEase(ease).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .AppendCallback(() =>
            {
                text.text = coment;

                rate = offset;
            })
            .AppendInterval(0.5f)
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , 0, duraition * 0.2f).SetEase(Ease.InSine).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .Append(DOTween.To(() => scale,
                x => scale = x
                    , fontSizeNext * 5, duraition * 0.25f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.fontSize = scale;
                    })
            )
            .Join(DOTween.To(() => rate,
                    x => rate = x
                    , startChar / 10, duraition * 0.5f).SetEase(Ease.Linear).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                    )
            )
            .Join(text.DOFade(0, 0.3f))
            .SetDelay(wait)
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            })
            ;
    }

    //============================================================/
    //Frame用
    //============================================================/
    /// <summary>
    /// Frame表現
    /// </summary>
    public void FrameAnimation()
    {
        // Yields to a playing break or text sequence in shiedBreakSequence, so impact or
        // battle-start frames do not override the break frame.
        if (shiedBreakSequence != null && shiedBreakSequence.IsPlaying()) { return; }

        rect.pivot = startPivot;

        // Clearing the material restores the default UI material after BreakFrameAnimation swapped
        // in mat.
        image.material = null;

        sequence?.Kill(true);
        // Y scale snaps back to 1 after the break frame's 7, and the colour snaps to white. X then
        // widens from its current scale, which is 0 after an earlier collapse, holds for wait +
        // 0.2 × duraition, collapses over a quarter of duraition, and the object is deactivated.
        sequence = DOTween.Sequence()
            .Append(gameObject.transform.DOScaleY(1, 0).SetEase(ease))
            .Append(image.DOColor(Color.white, 0))
            .Append(gameObject.transform.DOScaleX(1, duraition).SetEase(ease))
            .AppendCallback(() =>
            {
                rect.pivot = nextPivot;
            })
            .AppendInterval(wait + duraition * 0.2f)
            .Append(gameObject.transform.DOScaleX(0, duraition / 4).SetEase(ease))
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// There is no end step, so the frame stays tall and yellow until a shield or guard event
    /// collapses it. After it finishes, a later FrameAnimation can also replace it.
    /// </summary>
    public void BreakFrameAnimation()
    {
        image.material = mat;

        rect.pivot = startPivot;

        sequence?.Kill(true);
        shiedBreakSequence?.Kill(false);
        // Y scale snaps to 7 and the colour to yellow. X widens over 0.4 × duraition, then the
        // pivot switches to nextPivot.
        shiedBreakSequence = DOTween.Sequence()
            .Append(gameObject.transform.DOScaleY(7, 0))
            .Append(image.DOColor(Color.yellow, 0))
            .Append(gameObject.transform.DOScaleX(1, duraition * 0.4f).SetEase(ease))
            .AppendCallback(() =>
            {
                rect.pivot = nextPivot;
            });
    }

    

    /// <summary>
    /// The two words are stacked on two lines. Spacing overshoots to nextOffset + offset * 10 with
    /// OutBack, then settles to nextOffset + offset over half of duraition, e.g. 60 then 15 with
    /// offset 5 and nextOffset 10.
    /// </summary>
    public void BreakTextAnimation(string coment1, string coment2)
    {
        float rate = startChar;
        float lineRate = startLine;

        text.fontSize = 110;

        text.text = coment1 + "\n" + coment2;
        text.lineSpacing = startLine;
        sequence?.Kill(true);
        shiedBreakSequence?.Kill(false);
        text.alpha = 1;

        shiedBreakSequence = DOTween.Sequence()
            .OnPlay(() =>
            {
                gameObject.SetActive(true);
            })
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , nextOffset + offset * 10, duraition).SetEase(Ease.OutBack).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                ))
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , nextOffset + offset, duraition / 2).SetEase(ease).OnUpdate(() =>
                    {
                        text.characterSpacing = rate;
                    }
                )
            )
            .Join(
                DOTween.To(() => lineRate,
                    x => rate = x
                    , lineNext * 2 + offset, duraition).SetEase(Ease.OutBack).OnUpdate(() =>
                    {
                        text.lineSpacing = rate;
                    }
                )
            )
            .AppendCallback(() =>
            {
                //実際にここで文字も変更している
                text.text = coment2 + "\n" + coment1;
            })
            .Append(
                DOTween.To(() => rate,
                    x => rate = x
                    , lineNext, duraition * 0.2f).SetEase(ease).OnUpdate(() =>
                    {
                        text.lineSpacing = rate;
                    }
                )
            )
            .AppendInterval(duraition * 0.2f + 0.5f)
            .AppendCallback(() =>
            {
                // Alpha is snapped to 0 rather than faded, just before the sequence completes and
                // deactivates the object.
                text.alpha = 0;
            })
            .OnComplete(() =>
            {
                gameObject.SetActive(false);
            })
            ;
    }

    /// <summary>
    /// bgImage, rect and mask are used without null checks, so an instance reaching this path needs
    /// all three assigned. The band fills in from the left alongside the line swap, holds 0.5 s
    /// with the mask showing, then drains toward the right edge.
    /// </summary>
    public void ShieldBreakAndImageTextAnimation(string coment1, string coment2)
    {
        float rate = startChar;
        float lineRate = startLine;

        text.fontSize = 110;
        // The band starts empty, so it is revealed only by the DOFillAmount tween after the line
        // swap.
        bgImage.fillAmount = 0;

        bgImage.transform.eulerAngles = new Vector3(0, 0, angle);
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);

        text.text = coment1 + "\n" + coment2;
        text.lineSpacing = startLine;

        text.alpha = 1;

        // The mask stays off while the band fills. The callback after the fill turns it on with
        // its graphic shown.
        mask.enabled = false;
        bgImage.fillOrigin = (int)Image.OriginHorizontal.Left;
        sequence?.Kill(true);
        shiedBreakSequence?.Kill(false);

        shiedBreakSequence = DOTween.Sequence();
        if (SEOn)
        {
            // This first sound plays as soon as the method is called, before the sequence starts,
            // so the wait delay does not apply to it.
            SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddBreakFirst", 1.0f);
        }
        shiedBreakSequence
            .Append(
                    DOTween.To(() => rate,
                        x => rate = x
                        , nextOffset + offset * 10, duraition).SetEase(Ease.OutBack).OnUpdate(() =>
                        {
                            text.characterSpacing = rate;
                        }
                    )
                )
                .Append(
                DOTween.To(() => rate,
                        x => rate = x
                        , nextOffset + offset, duraition / 2).SetEase(ease).OnUpdate(() =>
                        {
                            text.characterSpacing = rate;
                        }
                    )
                    
                )
                .Join(
                    DOTween.To(() => lineRate,
                        x => rate = x
                        , lineNext * 2 + offset, duraition).SetEase(Ease.OutBack).OnUpdate(() =>
                        {
                            text.lineSpacing = rate;
                        }
                        )

                )
                .AppendCallback( () =>
                {
                    if (SEOn)
                    {
                        SingletonMonoBehaviour<SEManager>.Instance.Play("SE/ADDBreak3Custam", 0.4f, 0.0f, 0.85f);
                    }
                    text.text = coment2 + "\n" + coment1;

                    
                })
                .Append(
                    DOTween.To(() => rate,
                        x => rate = x
                        , lineNext, duraition * 0.2f).SetEase(ease).OnUpdate(() =>
                        {
                            text.lineSpacing = rate;
                        }
                        )
                    )
                .Join(
                    bgImage.DOFillAmount(1, duraition * 0.2f).SetEase(ease)
                )
                .AppendCallback(() =>
                {
                    mask.showMaskGraphic = true;
                    mask.enabled = true;
                    // Switching the fill origin to the right makes the later drain to 0 shrink the
                    // band toward its right edge.
                    bgImage.fillOrigin = (int)Image.OriginHorizontal.Right;
                })
                .AppendInterval(0.5f)
                .Append(
                    bgImage.DOFillAmount(0, duraition * 0.2f).SetEase(ease)
                )
                .AppendCallback(() =>
                {
                    // The rotation reset and deactivation sit in the last callback, so they run
                    // only if the sequence reaches its end.
                    bgImage.rectTransform.eulerAngles = new Vector3(0, 0, 0);
                    gameObject.SetActive(false);
                })
                ;
    }

    /// <summary>
    /// Fades in over duraition while a spread to nextOffset / 2 + offset * 10 runs from 0.6 to 1.1
    /// × duraition. The sound plays next, and the spacing settles to nextOffset / 2 + offset over
    /// half of duraition. The object stays visible afterward.
    /// </summary>
    public void WARINIGAnimation(string st,float interval = 1.5f)
    {
        float rate = startChar;

        text.fontSize = 110;

        text.text = st;
        rate = -40;
        text.characterSpacing = rate;
        text.lineSpacing = startLine;

        text.alpha = 1;

        // The parry prompt is shown with the default color tag alongside the warning.
        if (parrtButtonText != null)
        {
            parrtButtonText.enabled = true;
            parrtButtonText.text = "パリイ<color=#FFC42D>【" + SingletonMonoBehaviour<PlayerManager>.Instance.parryButtonText + "】</color>準備";
        }

        sequence?.Kill(true);
        // The warning replaces any break sequence without completing it, so the object is not
        // hidden by that sequence's end step.
        shiedBreakSequence?.Kill(false);

        shiedBreakSequence = DOTween.Sequence();

        shiedBreakSequence
           .Append(
                text.DOFade(1, duraition).SetEase(ease)
            )
            .Join(
            DOTween.To(() => rate,
                x => rate = x
                , nextOffset / 2 + offset * 10, duraition / 2).SetDelay(duraition * 0.6f).SetEase(ease).OnUpdate(() =>
                {
                    text.characterSpacing = rate;
                }
            ))
            .AppendCallback(() =>
            {
                if (SEOn)
                {
                    SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddBoosterCustam", 1.0f);
                }

                text.text = st;
            })
            .Append(DOTween.To(() => rate,
                x => rate = x
                , nextOffset / 2 + offset, duraition / 2).SetEase(ease).OnUpdate(() =>
                {
                    text.characterSpacing = rate;
                }
            ))
           ;
    }

    /// <summary>
    /// Skipped while a break or warning sequence is playing. Otherwise it runs the warning-style
    /// spread, then either drains bgImage or simply holds, then deactivates the object. For
    /// example, with duraition 1 and interval 0.25, this lasts 2.25 s with a band and 2.85 s
    /// without one.
    /// </summary>
    public void CancelTextAnimation(string st,float interval = 0.2f)
    {
        if (shiedBreakSequence != null && shiedBreakSequence.IsPlaying()) { return; }

        float rate = startChar;

        text.fontSize = 110;

        text.text = st;
        rate = -40;
        text.characterSpacing = rate;
        text.lineSpacing = startLine;

        sequence?.Kill(true);
        text.alpha = 1;

        sequence = DOTween.Sequence();
        // The band branch drains bgImage over 0.4 × duraition after the hold. The plain branch
        // instead holds for interval + duraition.
        if(bgImage != null)
        {
            sequence
           .Append(
               text.DOFade(1, duraition).SetEase(ease)
           )
           .Join(DOTween.To(() => rate,
                   x => rate = x
                   , nextOffset / 2 + offset * 10, duraition / 2).SetDelay(duraition * 0.6f).SetEase(ease).OnUpdate(() =>
                   {
                       text.characterSpacing = rate;
                   }
               ))
               .AppendCallback(() =>
               {
                   if (SEOn)
                   {
                       SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddCounterCancel",1.0f);
                   }

                   text.text = st;
               })
               .Append(DOTween.To(() => rate,
                   x => rate = x
                   , nextOffset / 2 + offset, duraition / 2).SetEase(ease).OnUpdate(() =>
                   {
                       text.characterSpacing = rate;
                   }
               ))
               .AppendInterval(interval)
               .Append(
               bgImage.DOFillAmount(0, duraition * 0.4f).SetEase(ease)
           )
           .OnComplete(() =>
           {
               gameObject.SetActive(false);
           })
           ;
            // Returning here keeps the plain chain from also being appended to the same sequence.
            return;
        }

        sequence
           .Append(
               text.DOFade(1, duraition).SetEase(ease)
           )
           .Join(DOTween.To(() => rate,
                   x => rate = x
                   , nextOffset / 2 + offset * 10, duraition / 2).SetDelay(duraition * 0.6f).SetEase(ease).OnUpdate(() =>
                   {
                       text.characterSpacing = rate;
                   }
               ))
               .AppendCallback(() =>
               {
                   if (SEOn)
                   {
                       SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddCounterCancel", 1.0f);
                   }

                   text.text = st;
               })
               .Append(DOTween.To(() => rate,
                   x => rate = x
                   , nextOffset / 2 + offset, duraition / 2).SetEase(ease).OnUpdate(() =>
                   {
                       text.characterSpacing = rate;
                   }
               ))
               .AppendInterval(interval + duraition)
               .OnComplete(() =>
               {
                   gameObject.SetActive(false);
               })
           ;
    }

    /// <summary>
    /// IsActive is false once a sequence has been killed, so only live sequences are resumed.
    /// </summary>
    public void PlayAnimation()
    {
        if(sequence != null && sequence.IsActive())
        {
            sequence.Play();
        }

        if (shiedBreakSequence != null && shiedBreakSequence.IsActive())
        {
            shiedBreakSequence.Play();
        }
    }

    /// <summary>
    /// Pauses both stored sequences. Standalone tweens started by the shield and guard handlers
    /// keep running.
    /// </summary>
    public void PauseAnimation()
    {
        sequence?.Pause();
        shiedBreakSequence?.Pause();
    }
}
