/*
 * Runs the skill-choice screen. It binds each ChoiceUIPanel's buttons to a SkillSelectionManager,
 * and it shows the screen when PlayerManager's game state becomes skillSelect and hides it on any
 * other state. Showing asks the manager for fresh choices and parks each visible panel below the
 * screen. A coroutine then slides the panels in, opens their fade masks, and only after that
 * enables the buttons and builds gamepad navigation. A reroll request goes out through TryReroll,
 * and the redraw comes back through the manager's OnChoicesUpdated stream into UpdateDisplay.
 * Picking a skill locks every button, informs the manager, plays a pop-and-dim animation, fades
 * all panels out, sets the state to battleStart and clears the choices.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using KanKikuchi.AudioManager;

/// <summary>
/// スキル選択UIを統括するクラス
/// ChoiceUIPanelを3つ管理し、表示更新・選択処理・PlayerManager連携を制御する。
/// </summary>
public class SkillSelectionUI : MonoBehaviour
{
    /// <summary>
    /// Awake subscribes to this manager, so it must be assigned here or exist on the same
    /// GameObject.
    /// </summary>
    [Header("外部参照")]
    [SerializeField]
    private SkillSelectionManager selectionManager;

    /// <summary>
    /// Panel i shows choice i, and Awake calls SetCallbacks on each element, so every slot must be
    /// assigned.
    /// </summary>
    [SerializeField] private ChoiceUIPanel[] choicePanels = new ChoiceUIPanel[3];
    
    [Header("登場アニメーション")]
    [SerializeField] private float slideInDuration = 0.45f;
    [SerializeField] private Ease slideEase = Ease.OutBack;
    /// <summary>
    /// Panel i waits i times this before sliding; with 0.08 the third panel (i = 2) starts after
    /// 0.16 s.
    /// </summary>
    [SerializeField] private float slideDelayPerPanel = 0.08f;

    /// <summary>
    /// Start Y is minus the panel height times this; a 400-unit-high panel starts at -640 and
    /// slides up to anchored Y 0.
    /// </summary>
    [SerializeField]
    private float offScreenYOffsetMultiplier = 1.6f;

    /// <summary>
    /// Time for the fade material's _CutOff to rise from the 0 set in ShowSelection up to 1.
    /// </summary>
    [SerializeField] private float maskFadeInDuration = 0.35f;
    [SerializeField] private Ease maskFadeEase = Ease.OutQuad;

    [Header("選択後アニメーション")]
    [SerializeField] private float postSelectionDelay = 2f;
    /// <summary>
    /// The chosen panel spends half of this popping and half settling; the other panels shrink and
    /// dim over the full length.
    /// </summary>
    [SerializeField] private float selectionScaleDuration = 0.3f;
    [SerializeField] private Ease scaleEase = Ease.OutBack;
    /// <summary>
    /// Length of the final fade of every panel's alpha to 0, run before the game state changes.
    /// </summary>
    [SerializeField] private float fadeOutDuration = 0.35f;

    // ★ リロールしたスキルのパネルインデックスを記録
    private int? lastRerolledPanelIndex = null;

    private void Awake()
    {
        DOTween.Init();

        // 自身のオブジェクトからマネージャーを取得（インスペクションで設定済みならスキップ）
        if(selectionManager == null)
        {
            selectionManager = GetComponent<SkillSelectionManager>();
        }

        // 各パネルにボタンコールバックを登録
        for(int i = 0; i < choicePanels.Length; i++)
        {
            int index = i; // クロージャ用ローカル変数
            // Each panel gets its own captured index, so its select and reroll buttons act on the
            // matching choice slot.
            choicePanels[i].SetCallbacks(() => SelectSkill(index), () => TryReroll(index));
        }

        // 選択肢更新時にUIを更新
        selectionManager.OnChoicesUpdated.Subscribe(data =>
        {
            // The payload carries the choice list, per-slot reroll counts and an optional slot
            // index; UpdateDisplay uses that index to mark and refocus the rerolled panel.
            UpdateDisplay(data.choices, data.rerollCounts, data.refreshedIndex);
        }).AddTo(this);
    }

    private void Start()
    {
        // ゲーム状態をチェックして表示/非表示を切り替える
        this.ObserveEveryValueChanged(_ => PlayerManager.Instance.gameState.Value)
            .DelayFrame(1)
            .Subscribe(state =>
            {
                // The state is polled every frame and reacted to one frame after it changes; any
                // state other than skillSelect deactivates this object.
                if(state == PlayerManager.GameState.skillSelect)
                {
                    ShowSelection();
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            })
            .AddTo(this.gameObject);
    }

    public void ShowSelection()
    {
        this.gameObject.SetActive(true);

        // ★ 登場前にDescriptionTextを完全に非表示にしてチラつきを防止
        foreach(var p in choicePanels)
        {
            // Descriptions stay hidden until the mask fade starts in PlayEntrySequence, so the
            // text never sits over a closed mask.
            if (p.DescriptionText)
            {
                p.DescriptionText.enabled = false;
            }
        }

        // マネージャーで選択肢を生成
        selectionManager.StartSelection();

        // This is read after StartSelection and is clamped to the panel count; four choices with
        // three panels shows three.
        int displayCount = Mathf.Min(selectionManager.CurrentChoiceCount, choicePanels.Length);

        // ★ 登場前にパネルを非表示にして、画面外に配置 + マスクを強制的に非表示
        for(int i = 0; i < choicePanels.Length; i++)
        {
            // Panels past displayCount are hidden and are skipped by the entry animation.
            bool active = i < displayCount;
            choicePanels[i].SetVisible(active);

            if(active)
            {
                RectTransform rt = choicePanels[i].GetComponent<RectTransform>();
                // 画面下外へ配置
                float offScreenY = rt.rect.height * offScreenYOffsetMultiplier;
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -offScreenY);

                // ★ マスクを強制的に完全非表示にする
                if(choicePanels[i].fadeSettings.fadeMaterial != null)
                {
                    // A _CutOff of 0 is the closed-mask starting value; the entry tween later
                    // drives it to 1.
                    choicePanels[i].fadeSettings.fadeMaterial.SetFloat("_CutOff", 0f);
                }
            }
        }

        // ★ 登場アニメーションを開始
        StartCoroutine(PlayEntrySequence(displayCount));
    }

    /// <summary>
    /// Buttons stay locked for the whole slide and mask sequence and are unlocked only after both
    /// waits finish, so no click lands while panels move.
    /// </summary>
    private IEnumerator PlayEntrySequence(int displayCount)
    {
        // 【ボタン無効化】登場中はボタンを無効化して誤クリックを防ぐ
        for (int i = 0; i < displayCount; i++)
        {
            ChoiceUIPanel panel = choicePanels[i];
            if (panel.SelectButton)
            {
                panel.SelectButton.interactable = false;
            }
            if (panel.RerollButton)
            {
                panel.RerollButton.interactable = false;
            }
        }

        // 【スライドアニメ】
        List<Subject<UniRx.Unit>> slideComplete = new List<Subject<UniRx.Unit>>();
        for(int i = 0; i < displayCount; i++)
        {
            RectTransform rt = choicePanels[i].GetComponent<RectTransform>();
            Subject<UniRx.Unit> subject = new Subject<UniRx.Unit>();
            slideComplete.Add(subject);

            // Each panel slides to anchored Y 0 and plays the sound effect as its own delayed
            // tween starts, so the sound repeats once per panel in a stagger.
            rt.DOAnchorPosY(0, slideInDuration)
                .SetEase(slideEase)
                .SetDelay(slideDelayPerPanel * i)
                .OnStart(() =>
                {
                    // SEを鳴らす
                    SEManager.Instance.Play("SE/AddBreakFirst", 0.5f);
                })
                .OnComplete(() =>
                {
                    // WhenAll waits for completion of every subject, so completing here is what
                    // lets the coroutine move on.
                    subject.OnNext(UniRx.Unit.Default);
                    subject.OnCompleted();
                });
        }

        // 全スライド完了まで待つ
        if (slideComplete.Count > 0)
        {
            // When no panel is shown, the wait is skipped.
            yield return Observable.WhenAll(slideComplete).ToYieldInstruction();
        }

        // 【マスクフェードアウト】全パネルのDescriptionを表示 → マスクを開く
        // ★ 全マスクを同時にフェードアウト
        IEnumerable<Subject<UniRx.Unit>> maskList = choicePanels
            .Take(displayCount)
            .Select(p =>
            {
                Subject<UniRx.Unit> s = new Subject<UniRx.Unit>();
                // A panel without a fade material gets an already-completed subject instead of a
                // tween.
                if(p.fadeSettings.fadeMaterial == null)
                {
                    s.OnNext(UniRx.Unit.Default);
                    s.OnCompleted();
                    return s;
                }

                // The tween reads the current _CutOff and animates it to 1, which opens the mask.
                DOTween.To(
                    () => p.fadeSettings.fadeMaterial.GetFloat("_CutOff"),
                    x => p.fadeSettings.fadeMaterial.SetFloat("_CutOff", x),
                    1f,
                    maskFadeInDuration
                )
                    .SetEase(maskFadeEase)
                    .OnStart(() =>
                    {
                        // マスクを消す前に全パネルのDescriptionTextを表示
                        for(int i = 0; i < displayCount; i++)
                        {
                            ChoiceUIPanel panel = choicePanels[i];
                            if(panel.DescriptionText != null)
                            {
                                panel.DescriptionText.enabled = true;
                            }
                        }
                    })
                    .OnComplete(() =>
                    {
                        s.OnNext(UniRx.Unit.Default);
                        s.OnCompleted();
                    });

                return s;
            });

        // 全マスク完了まで待つ
        if (maskList.Any())
        {
            yield return Observable.WhenAll(maskList).ToYieldInstruction();
        }

        // 【ボタン有効化】登場アニメーション完了後にボタンを有効化
        for (int i = 0; i < displayCount; i++)
        {
            ChoiceUIPanel panel = choicePanels[i];
            if (panel.SelectButton)
            {
                panel.SelectButton.interactable = true;
            }
            // Select is always re-enabled; reroll is re-enabled only while the manager still
            // allows a reroll for that slot.
            if (panel.RerollButton && selectionManager.CanReroll(i))
            {
                panel.RerollButton.interactable = true;
            }
        }

        // 【パネルNav】表示されているパネルのナビゲーションを設定（フォールバック）
        SetupSkillPanelNavigation(displayCount);

        // アニメーション完了後にGamepadFocusManagerを強制更新（スキルパネルのフォーカスを確保）
        GamepadFocusManager.Instance?.ForceRestore();
    }

    /// <summary>
    /// スキルパネルのナビゲーションを個別に設定する（GamepadFocusManagerのフォールバック）
    /// </summary>
    private void SetupSkillPanelNavigation(int displayCount)
    {
        // Select buttons form a row that links left and right to neighbouring interactable select
        // buttons, with down going to the panel's own reroll button. Reroll buttons link up to
        // their own select button and sideways to the neighbour's reroll button, falling back to
        // that neighbour's select button. With three panels where panel 2 cannot reroll, Right
        // from panel 1's reroll goes to panel 2's select button.
        for (int i = 0; i < displayCount; i++)
        {
            ChoiceUIPanel panel = choicePanels[i];
            
            // A select button that is not interactable keeps whatever navigation it already had.
            if (panel.SelectButton != null && panel.SelectButton.interactable)
            {
                Navigation nav = panel.SelectButton.navigation;
                nav.mode = Navigation.Mode.Explicit;
                // Up is cleared so the stick cannot leave the select row upward.
                nav.selectOnUp = null;
                nav.selectOnDown = (panel.RerollButton != null && panel.RerollButton.gameObject.activeInHierarchy && panel.RerollButton.interactable)
                    ? panel.RerollButton
                    : null;
                nav.selectOnLeft = (i > 0 && choicePanels[i - 1].SelectButton != null && choicePanels[i - 1].SelectButton.interactable)
                    ? choicePanels[i - 1].SelectButton : null;
                nav.selectOnRight = (i < displayCount - 1 && choicePanels[i + 1].SelectButton != null && choicePanels[i + 1].SelectButton.interactable)
                    ? choicePanels[i + 1].SelectButton : null;
                panel.SelectButton.navigation = nav;
            }

            if (panel.RerollButton != null && panel.RerollButton.gameObject.activeInHierarchy && panel.RerollButton.interactable)
            {
                Navigation nav = panel.RerollButton.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = panel.SelectButton;
                nav.selectOnDown = null;
                // The first and last panels get null on their outer side, so navigation stops at
                // the edges.
                if (i > 0)
                {
                    ChoiceUIPanel leftPanel = choicePanels[i - 1];
                    nav.selectOnLeft = leftPanel.RerollButton != null && leftPanel.RerollButton.gameObject.activeInHierarchy && leftPanel.RerollButton.interactable
                        ? leftPanel.RerollButton
                        : leftPanel.SelectButton;
                }
                else
                {
                    nav.selectOnLeft = null;
                }
                if (i < displayCount - 1)
                {
                    ChoiceUIPanel rightPanel = choicePanels[i + 1];
                    nav.selectOnRight = rightPanel.RerollButton != null && rightPanel.RerollButton.gameObject.activeInHierarchy && rightPanel.RerollButton.interactable
                        ? rightPanel.RerollButton
                        : rightPanel.SelectButton;
                }
                else
                {
                    nav.selectOnRight = null;
                }
                panel.RerollButton.navigation = nav;
            }
        }
    }

    /// <summary>
    /// 選択肢の表示を更新する
    /// </summary>
    private void UpdateDisplay(List<SkillData> choices, Dictionary<int, int> rerolls, int? rerollIndex)
    {
        int choiceCount = choices.Count;

        for(int i = 0; i < choicePanels.Length; i++)
        {
            bool active = i < choiceCount;
            choicePanels[i].SetVisible(active);

            if(active)
            {
                SkillData data = choices[i];
                // A slot with no entry counts as 0 rerolls.
                int rerollCount = rerolls.GetValueOrDefault(i, 0);
                bool canReroll = selectionManager.CanReroll(i);
                // Only the panel whose index matches rerollIndex is flagged as rerolled.
                bool isRerolled = rerollIndex.HasValue && rerollIndex.Value == i;

                choicePanels[i].UpdateDisplay(data, i, rerollCount, canReroll, isRerolled);
            }
        }

        // Focus is moved only for gamepad play; mouse users keep their current selection.
        if (rerollIndex.HasValue && GamepadFocusManager.Instance.IsGamepadActive)
        {
            // リロールしたパネルのボタンを取得
            int targetPanelIndex = rerollIndex.Value;
            if (targetPanelIndex < choicePanels.Length)
            {
                Button targetButton = choicePanels[targetPanelIndex].SelectButton;
                if (targetButton != null && targetButton.interactable && targetButton.gameObject.activeInHierarchy)
                {
                    // EventSystemのフォーカスを一度強制解除してから再設定
                    Observable.NextFrame().Subscribe(_ =>
                    {
                        // This runs one frame later. Clearing the selection before setting it
                        // again makes the EventSystem treat the button as newly selected even if
                        // it already had focus.
                        EventSystem eventSystem = EventSystem.current;
                        if (eventSystem != null)
                        {
                            eventSystem.SetSelectedGameObject(null);
                            eventSystem.SetSelectedGameObject(targetButton.gameObject);
                        }
                    }).AddTo(this);
                }
            }
        }

        // リロール時は次フレームでもナビゲーションを再設定
        if (rerollIndex.HasValue)
        {
            // Navigation is built right away and, after a reroll, built again next frame, so
            // button states changed later in this frame are picked up.
            Observable.NextFrame().Subscribe(_ =>
            {
                SetupSkillPanelNavigation(choices.Count);
            }).AddTo(this);
        }

        SetupSkillPanelNavigation(choiceCount);
    }

    /// <summary>
    /// リロールボタン押下時の処理
    /// </summary>
    private void TryReroll(int index)
    {
        lastRerolledPanelIndex = index;
        // The return value is ignored; the redraw arrives through the OnChoicesUpdated
        // subscription.
        selectionManager.TryRerollChoice(index);
    }

    /// <summary>
    /// スキル選択ボタン押下時の処理
    /// </summary>
    private void SelectSkill(int index)
    {
        // 選択後はボタンを無効化して多重選択・リロールを防ぐ（次の登場時に有効化）
        foreach(var p in choicePanels)
        {
            // Every button is locked before the manager is told, so no second select or reroll can
            // happen during the animation; PlayEntrySequence unlocks them on the next showing.
            if (p.SelectButton) { p.SelectButton.interactable = false; }
            if (p.RerollButton) { p.RerollButton.interactable = false; }
        }
        selectionManager.SelectSkill(index);
        // The manager records the pick first, and only then does the animation start.
        StartCoroutine(PostSelectionAnimationCoroutine(index));
    }

    /// <summary>
    /// ★選択後のアニメーション（選択されたスキルを拡大 → 他のスキルを縮小・半透明化 → UI閉じる）
    /// </summary>
    private IEnumerator PostSelectionAnimationCoroutine(int selectedIndex)
    {
        // ===== フェーズ1：選択されたスキルを他より拡大 =====
        List<Subject<UniRx.Unit>> scaleComplete = new List<Subject<UniRx.Unit>>();

        // Every panel in the array gets a tween and a subject here, and phase 1 ends only when all
        // of them complete.
        for(int i = 0; i < choicePanels.Length; i++)
        {
            ChoiceUIPanel panel = choicePanels[i];
            RectTransform rt = panel.GetComponent<RectTransform>();
            Subject<UniRx.Unit> subject = new Subject<UniRx.Unit>();
            scaleComplete.Add(subject);

            if(i == selectedIndex)
            {
                // ★選択されたスキル：1.12倍に拡大 → 1.05倍に戻す（pop & settle）
                Sequence scaleSeq = DOTween.Sequence();
                // With the default 0.3 s, the panel reaches scale 1.12 in 0.15 s and then returns
                // to 1.05 in another 0.15 s.
                scaleSeq.Append(rt.DOScale(1.12f, selectionScaleDuration * 0.5f).SetEase(Ease.OutBack));
                scaleSeq.Append(rt.DOScale(1.05f, selectionScaleDuration * 0.5f));
                scaleSeq.OnComplete(() =>
                {
                    subject.OnNext(UniRx.Unit.Default);
                    subject.OnCompleted();
                });
            }
            else
            {
                // ★他のスキル：スケール + フェードアウトを同時に実行
                
                // スケール処理（少し縮小）
                rt.DOScale(0.88f, selectionScaleDuration)
                    .SetEase(scaleEase);
                
                // フェードアウト処理（段階的に） - スケール処理と同時に開始
                DOTween.To(
                    () => panel.canvasGroup.alpha,
                    a => panel.canvasGroup.alpha = a,
                    0.4f,
                    selectionScaleDuration
                )
                    .SetEase(Ease.OutQuad)
                    .OnComplete(() =>
                    {
                        // The subject is tied to the alpha tween; the scale tween has the same
                        // length but is not awaited.
                        subject.OnNext(UniRx.Unit.Default);
                        subject.OnCompleted();
                    });
            }
        }

        // スケール処理完了まで待つ
        yield return Observable.WhenAll(scaleComplete).ToYieldInstruction();

        // ===== フェーズ2：待機 =====
        yield return new WaitForSeconds(postSelectionDelay);

        // ===== フェーズ3：UI完全消滅 =====
        IEnumerable<Subject<UniRx.Unit>> fadeOutComplete = choicePanels.Select(p =>
        {
            // The fade tweens are created when WhenAll enumerates this query, taking each panel's
            // alpha from its current value to 0.
            Subject<UniRx.Unit> subject = new Subject<UniRx.Unit>();
            DOTween.To(
                () => p.canvasGroup.alpha,
                a => p.canvasGroup.alpha = a,
                0f,
                fadeOutDuration
            )
                .SetEase(Ease.InQuad)
                .OnComplete(() =>
                {
                    subject.OnNext(UniRx.Unit.Default);
                    subject.OnCompleted();
                });
            return subject;
        });

        // The coroutine waits here until every panel reaches alpha 0.
        yield return Observable.WhenAll(fadeOutComplete).ToYieldInstruction();

        // ゲーム進行
        PlayerManager.Instance.gameState.Value = PlayerManager.GameState.battleStart;
        // The state is set to battleStart before this object is deactivated, and the choices are
        // cleared afterwards.
        this.gameObject.SetActive(false);
        selectionManager.ClearChoices();
        // This does nothing in this class; a subclass can override it to add a further transition.
        TransitionToNextState();
    }

    /// <summary>
    /// 次の状態に移行する（PlayerManagerの状態遷移）
    /// </summary>
    public virtual void TransitionToNextState()
    {
    }
}
