/*
 * Shows one skill choice as a card with an icon, a name, a filled-in description and select and
 * reroll buttons, and swaps its content behind a dissolve driven by the material's "_CutOff"
 * value. Awake prepares a per-panel material and the needed CanvasGroups. OnEnable and OnDisable
 * attach and detach the button listeners and reset alpha, scale and cutoff. Callers set actions
 * with SetCallbacks and push content with UpdateDisplay, which either applies it at once or runs
 * UpdateWithFade: tween the cutoff to 0, apply the data, then tween it to 1. FadeTo turns a
 * DOTween tween into a coroutine wait through a one-shot Subject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using System;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine.EventSystems;

public class ChoiceUIPanel : MonoBehaviour
{
    [Header("UI参照")]
    [SerializeField] private Image iconImage;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private Image backgroundImage; // フェード対象
    /// <summary>
    /// Hidden on every enable and disable, and shown only when the select button is pressed.
    /// </summary>
    [SerializeField] private Image dummyImage;
    [SerializeField] private Button selectButton;
    [SerializeField] private Button rerollButton;
    /// <summary>
    /// Its trail effect is played on select, before the select callback runs.
    /// </summary>
    [SerializeField] private SizeUpFadeTrail sizeUpFadeTrail;
    /// <summary>
    /// Drops to half alpha when rerolling is not allowed; Awake creates it if it is missing.
    /// </summary>
    [SerializeField] private CanvasGroup rerollButtonCanvasGroup;

    [Header("Animation")]
    [SerializeField] public FadeAnimationSettings fadeSettings = new FadeAnimationSettings();

    /// <summary>
    /// Tied to this object's lifetime by AddTo in Awake, and completed and disposed in OnDestroy.
    /// </summary>
    private readonly Subject<UniRx.Unit> onFadeCompleted = new Subject<UniRx.Unit>();

    private Action onSelect;
    private Action onReroll;
    /// <summary>
    /// True only while UpdateWithFade runs, and it blocks further animated updates. OnDisable
    /// clears it because stopping the coroutine skips the line that resets it.
    /// </summary>
    private bool isAnimating = false;

    /// <summary>
    /// Reset to alpha 1 on every enable and disable, so a value set through SetAlpha lasts only
    /// until the next toggle.
    /// </summary>
    public CanvasGroup canvasGroup { get; private set; }

    public Button SelectButton => selectButton;
    public Button RerollButton => rerollButton;
    public TextMeshProUGUI DescriptionText => descriptionText;

    // 再利用フェードアニメの外部監視用
    public IObservable<UniRx.Unit> OnFadeCompleted => onFadeCompleted;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 1f;
        // With no target image configured, the background image becomes the fade target.
        if (fadeSettings.targetImage == null)
        {
            fadeSettings.targetImage = backgroundImage;
        }
        var baseMat = fadeSettings.targetImage != null ? fadeSettings.targetImage.material : null;
        // A preassigned fadeMaterial is used as it is and is not put on the target image here.
        if (fadeSettings.fadeMaterial == null && baseMat != null)
        {
            // 共有マテリアルを汚さないによって複製を自動生成
            fadeSettings.fadeMaterial = Instantiate(baseMat);
            fadeSettings.targetImage.material = fadeSettings.fadeMaterial;
        }
        if (fadeSettings.fadeMaterial != null)
        {
            // 未対策時（事前に見えないように）
            fadeSettings.fadeMaterial.SetFloat("_CutOff", 0f);
        }
        // OnDestroy時に自動Dispose
        onFadeCompleted.AddTo(this);
        if (rerollButton != null && rerollButtonCanvasGroup == null)
        {
            // キャンセルボタン用CanvasGroupがなければ自動補完
            rerollButtonCanvasGroup = rerollButton.GetComponent<CanvasGroup>();
            if (rerollButtonCanvasGroup == null)
            {
                rerollButtonCanvasGroup = rerollButton.gameObject.AddComponent<CanvasGroup>();
            }
        }
    }

    private void OnEnable()
    {
        dummyImage.enabled = false;
        // Listeners are added on every enable and removed on every disable, so repeated enable
        // cycles do not stack duplicate handlers.
        RegisterButtonListeners();
        canvasGroup.alpha = 1f;
        transform.localScale = Vector3.one;
        if (fadeSettings.fadeMaterial != null)
        {
            fadeSettings.fadeMaterial.SetFloat("_CutOff", 0f);
        }
    }

    private void OnDisable()
    {
        dummyImage.enabled = false;
        UnregisterButtonListeners();
        // Kills the FadeTo tweens, which are targeted at this panel. A killed tween never runs
        // OnComplete, so a waiting FadeTo coroutine would hang, and the next line stops it.
        DOTween.Kill(this);
        StopAllCoroutines();
        isAnimating = false;
        canvasGroup.alpha = 1f;
        transform.localScale = Vector3.one;
        if (fadeSettings.fadeMaterial != null)
        {
            // The panel is left at cutoff 1, the value that FadeTo(1f) ends on.
            fadeSettings.fadeMaterial.SetFloat("_CutOff", 1f);
        }
    }

    private void OnDestroy()
    {
        // Subscribers get completion before the subject is disposed.
        onFadeCompleted.OnCompleted();
        onFadeCompleted.Dispose();
        // Stops tween setters from writing to the material after the panel is destroyed.
        DOTween.Kill(this);
    }

    // ボタン登録
    private void RegisterButtonListeners()
    {
        if (selectButton)
        {
            selectButton.onClick.AddListener(InvokeSelect);
        }
        if (rerollButton)
        {
            rerollButton.onClick.AddListener(InvokeReroll);
        }
    }

    // ボタン登録解除
    private void UnregisterButtonListeners()
    {
        if (selectButton)
        {
            selectButton.onClick.RemoveListener(InvokeSelect);
        }
        if (rerollButton)
        {
            rerollButton.onClick.RemoveListener(InvokeReroll);
        }
    }

    private void InvokeSelect()
    {
        // The dummy image, trail and sound are started before the caller's callback runs.
        dummyImage.enabled = true;
        sizeUpFadeTrail.PLAY_TRAIL_NOW();
        SEManager.Instance.Play("SE/AddBoosterCustam", 0.75f);
        onSelect?.Invoke();
        // Clears the EventSystem selection so the pressed button does not stay selected.
        DeselectButton();
    }
    private void InvokeReroll()
    {
        SEManager.Instance.Play("SE/UI候補/Cancel", 0.75f);
        onReroll?.Invoke();
        DeselectButton();
    }
    // 選択状態を解除する
    private void DeselectButton()
    {
        if (EventSystem.current)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Replaces both earlier callbacks, and either one may be null.
    /// </summary>
    public void SetCallbacks(Action onSelect, Action onReroll)
    {
        this.onSelect = onSelect;
        this.onReroll = onReroll;
    }

    public void SetVisible(bool visible)
    {
        // Toggling activation runs OnEnable or OnDisable, with their resets.
        gameObject.SetActive(visible);
    }

    //外部から、マテリアルのカットオフを初期化する
    public void ResetMaskToTransparent()
    {
        if (fadeSettings.fadeMaterial)
        {
            fadeSettings.fadeMaterial.SetFloat("_CutOff", 1f);
        }
    }

    public void UpdateDisplay(SkillData skill, int index, int rerollLeft, bool canReroll, bool animate = true)
    {
        // Only a second animated update is dropped during a fade. A non-animated update is still
        // applied at once, even in the middle of a fade.
        if (isAnimating & animate)
        {
            // アニメーション中は基本入力を受け付けない
            return;
        }
        if (animate)
        {
            // 更新フェードあり条件
            StartCoroutine(UpdateWithFade(skill, rerollLeft, canReroll));
        }
        else
        {
            // フェードなしで即時反映
            ApplySkillData(skill, rerollLeft, canReroll);
        }
    }

    private void ApplySkillData(SkillData skill, int rerollLeft, bool canReroll)
    {
        if (iconImage)
        {
            // A null skill clears the sprite and shows "???" for the name and the description.
            iconImage.sprite = skill?.icon;
        }
        if (nameText)
        {
            nameText.text = skill?.skillName ?? "???";
        }

        if (descriptionText)
        {
            descriptionText.text =(skill != null) ? FormatDescription(skill) : "???";
        }
        if (rerollButton)
        {
            rerollButton.interactable = canReroll;
            if (rerollButtonCanvasGroup != null)
            {
                // A disabled reroll button is dimmed to 0.5 alpha.
                rerollButtonCanvasGroup.alpha = canReroll ? 1f : 0.5f;
            }
        }
    }

    // 再利用時フェードアニメーション
    private IEnumerator UpdateWithFade(SkillData skill, int rerollLeft, bool canReroll)
    {
        isAnimating = true;
        // フェードアウト
        yield return FadeTo(0f);
        // データ反映（中身を入れ替え）
        ApplySkillData(skill, rerollLeft, canReroll);
        // フェードイン
        yield return FadeTo(1f);

        isAnimating = false;
    }

    public IEnumerator FadeIn()
    {
        if (fadeSettings.fadeMaterial)
        {
            // 最初は隠しておく
            fadeSettings.fadeMaterial.SetFloat("_CutOff", 0f);
        }
        yield return FadeTo(1f);
    }

    /// <summary>
    /// Without a fade material this ends at once, so UpdateWithFade just swaps the data.
    /// </summary>
    private IEnumerator FadeTo(float target)
    {
        if (fadeSettings.fadeMaterial == null) yield break;

        var subject = new Subject<UniRx.Unit>();

        // The tween starts at the opposite end, so it always covers the full range: target 1
        // starts from 0 and target 0 starts from 1, whatever the current cutoff is.
        float startValue = target > 0.5f ? 0f : 1f;
        DOTween.To(() => startValue,
                   x => fadeSettings.fadeMaterial.SetFloat("_CutOff", x),
                   target,
                   fadeSettings.duration)
               .SetEase(fadeSettings.easeType)
               .SetTarget(this)
               .OnComplete(() =>
               {
                   // Writes the exact target value before signalling the waiting coroutine.
                   fadeSettings.fadeMaterial.SetFloat("_CutOff", target);
                   subject.OnNext(UniRx.Unit.Default);
                   subject.OnCompleted();
               });

        // Waits until OnComplete fires the subject.
        yield return subject.ToYieldInstruction();
    }


    // 説明テキスト置換
    private string FormatDescription(SkillData skill)
    {
        if (skill == null) return "???";

        // Plain placeholders are replaced first. "[value]" does not touch "[value*2]", and
        // "[tier]" is not a substring of "[tier+1]".
        string desc = skill.description
            .Replace("[value]", skill.skillValue.ToString("F0"))
            .Replace("[name]", skill.skillName)
            .Replace("[tier]", skill.skillTier.ToString())
            .Replace("[tier+1]", (skill.skillTier + 1).ToString())
            .Replace("[type]", skill.skillType.ToString());

        // Matches arithmetic tokens. With skillValue 20, "[value*1.5]" becomes "30", "[value-5]"
        // becomes "15" and "[value/3]" becomes "7", because F0 rounds 6.67.
        desc = Regex.Replace(desc, @"\[value([*/+-]\d+\.?\d*)\]", match =>
        {
            string opAndValue = match.Groups[1].Value;
            // Invariant culture makes "1.5" parse the same in any locale.
            float opValue = float.Parse(opAndValue.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
            float baseValue = skill.skillValue;

            return opAndValue[0] switch
            {
                '*' => (baseValue * opValue).ToString("F0"),
                '/' => (baseValue / opValue).ToString("F0"),
                '+' => (baseValue + opValue).ToString("F0"),
                '-' => (baseValue - opValue).ToString("F0"),
                _ => baseValue.ToString("F0")
            };
        });

        return desc;
    }

    public void SetAlpha(float alpha)
    {
        canvasGroup.alpha = alpha;
    }
}
