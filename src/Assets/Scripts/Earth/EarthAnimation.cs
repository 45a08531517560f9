/*
 * Plays the title intro and the switch into battle by reacting to changes in PlayerManager's
 * gameState. When the state becomes title, SetAnimation runs a DOTween sequence. It ramps a
 * title-text material switch, blends a background material, pulls the depth-of-field focus to zero
 * and tints the earth, then starts BGM and moves the state on to startSelecter. The monitarOpen
 * state fades the titles and retints the earth over time, and battleStart applies the same end
 * look at once. Awake gives both images their own material copies and fetches the DepthOfField
 * override that every later step writes to.
 */
using UnityEngine;
using UnityEngine.UI;
using KanKikuchi.AudioManager;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

// 戦闘開始時の地球のアニメーションを行うスクリプト
public class EarthAnimation : MonoBehaviour
{
    /// <summary>
    /// Length of the background blend, the earth tint, the title fades and the delay before the
    /// state change; battleStart also passes duration - 0.05 to BGMManager.Play (1.45 with the
    /// default).
    /// </summary>
    [SerializeField] float duration = 1.5f;

    /// <summary>
    /// End value of the background _Lerp in SetAnimation; it tweens from 0 to this, so the default
    /// stops at 0.35 rather than 1.
    /// </summary>
    [SerializeField] float step = 0.35f;

    /// <summary>
    /// Length of the earth retint and the _Switch fall-off once the state becomes monitarOpen.
    /// </summary>
    [SerializeField] private float monitarDuration;
    [SerializeField] Ease ease,titleEase;

    /// <summary>
    /// Keeps the latest intro sequence so that OnDisable can rewind it.
    /// </summary>
    Sequence sequence;

    // 地球イメージ
    [SerializeField] private Image earthImage;

    [SerializeField] private Image bgImage;
    [SerializeField] private RawImage textTitleRawImage;
    /// <summary>
    /// Replaced in Awake by per-instance copies, so the inspector assets themselves are not written
    /// to.
    /// </summary>
    [SerializeField] Material _BgMaterial,_titleTextMaterial;
    /// <summary>
    /// The intro tints the earth from startColor to setColor; monitarOpen and battleStart both use
    /// gameStartColor.
    /// </summary>
    [SerializeField] private Color startColor,setColor,gameStartColor;

    // 被写界深度
    [SerializeField] Volume volume;
    /// <summary>
    /// Blur focal length set in Awake and at every intro start, then tweened down to 0.
    /// </summary>
    [SerializeField] float startDepth = 300f;
    /// <summary>
    /// Overwritten in Awake with the override found in the volume's profile.
    /// </summary>
    [SerializeField] DepthOfField depth;

    [SerializeField] TextMeshProUGUI text,enText;
    [SerializeField] float textCha = -100f;

    [SerializeField] float wait = 1.5f;
    /// <summary>
    /// Only the clip's length is used: 35% of it times the text and focus tweens, so a 2-second
    /// clip gives 0.7 seconds.
    /// </summary>
    [SerializeField] AudioClip clip;

    [SerializeField] CanvasGroup titleCanvas;

    PlayerManager playerManager;
    void Start()
    {
        // Cached once; all three subscriptions below filter the same gameState stream.
        playerManager = PlayerManager.Instance;

        // ゲーム開始時
        playerManager.gameState
        .ObserveEveryValueChanged(a => a.Value)
        .Where(a => a == PlayerManager.GameState.monitarOpen)
        .Subscribe(_ => 
        {
            // 地球イメージの色を変更
            earthImage.DOColor(gameStartColor, monitarDuration).SetEase(ease);

            // タイトルのアルファ値を下げる
            text.DOFade(0, duration).SetEase(ease);
            enText.DOFade(0, duration).SetEase(ease);
            titleCanvas.DOFade(0, duration).SetEase(ease);

            // The tween runs rate from 1 to 0 and pushes it into _Switch on every update, which
            // undoes the 0-to-1 ramp of SetAnimation.
            float rate = 1;
            DOTween.To(() => rate, x => rate = x, 0, monitarDuration).SetEase(Ease.InSine).OnUpdate(()=>
            {
                _titleTextMaterial.SetFloat("_Switch", rate);
            });
        }).AddTo(gameObject);

        // ゲーム開始時
        playerManager.gameState
        .ObserveEveryValueChanged(a => a.Value)
        .Where(a => a == PlayerManager.GameState.battleStart)
        .Subscribe(_ =>
            {
                // 地球イメージの色を変更
                earthImage.DOColor(gameStartColor, 0).SetEase(ease);

                // タイトルのアルファ値を下げる
                text.alpha = 0;
                // battleStart gives the same end state as monitarOpen, but with direct alpha
                // writes and zero-length tweens instead of timed fades.
                enText.alpha = 0;
                titleCanvas.DOFade(0, 0).SetEase(ease);

                float rate = 1;

                // BGM starts only if nothing is playing, so a track already started by
                // SetAnimation's delayed call keeps going.
                if (!BGMManager.Instance.IsPlaying())
                {
                    BGMManager.Instance.Play("BGM/maou_bgm_cyber01", 0.25f, duration - 0.05f);
                }

                // Clears the blur immediately; SetAnimation instead tweens this same field to 0.
                depth.focalLength.value = 0;

                // Zero-length counterpart of the monitarOpen _Switch tween.
                DOTween.To(() => rate, x => rate = x, 0, 0).SetEase(Ease.InSine).OnUpdate(()=>
                {
                    _titleTextMaterial.SetFloat("_Switch", rate);
                });
            }).AddTo(gameObject);

        // タイトル表示時
        playerManager.gameState
        .ObserveEveryValueChanged(a => a.Value)
        .Where(a => a == PlayerManager.GameState.title)
        .Subscribe(_ =>
            {
                // Every entry into title restarts the whole intro from its start values.
                SetAnimation();
            }).AddTo(gameObject);
    }

    private void Awake()
    {
        // Instantiate copies the material, so the SetFloat calls on _Lerp and _Switch change only
        // these images.
        _BgMaterial = Instantiate(bgImage.material);
        bgImage.material = _BgMaterial;

        _titleTextMaterial = Instantiate(textTitleRawImage.material);
        textTitleRawImage.material = _titleTextMaterial;

        // All later writes to depth.focalLength need the volume's profile to contain a
        // DepthOfField override.
        volume.profile.TryGet<DepthOfField>(out depth);

        if (volume == null)
        {
            Debug.Log("nulll depth");
            return;
        }

        depth.focalLength.value = startDepth;
    }

    /// <summary>
    /// Easing curve for the title-text _Switch ramp in SetAnimation.
    /// </summary>
    [SerializeField] private AnimationCurve _customEasing;

    // 地球のアニメーションを開始
    public void SetAnimation()
    {
        // ブラスト値設定
        float rate = 0;
        float textRate = 0;

        // Both texts start fully transparent before the sequence begins.
        float alpha = 0;

        // マテリアルに値を設定
        _BgMaterial.SetFloat("_Lerp", rate);
        // Resets the blur so that a repeated title intro starts unfocused again.
        depth.focalLength.value = startDepth;

        Color textColor = text.color;
        textColor.a = alpha;

        text.color = textColor;
        // enText takes text's color as well as the zero alpha.
        enText.color = textColor;

            // Plays the jingle at volume 0.15 with an empty completion callback.
            SEManager.Instance.Play("SE/JingleCut", 0.15f, 0f, 1f, false, () =>
            {

            });

            // Timeline: the _Switch ramp (time) and the _Lerp blend (duration) both start at 0.
            // After AppendInterval, each Join attaches at the interval's start, which is the end
            // of the longer of those two tweens. With duration 1.5 and time 0.7, the joined tweens
            // start at 1.5: focus runs 1.5–2.2, the tint runs 1.5–3.0, and the delayed call fires
            // at 3.0.
            float time = clip.length * 0.35f;

        // アニメーションを開始
        sequence = DOTween.Sequence()
            .Append(DOTween.To(() => textRate, x => textRate = x, 1, time).SetEase(_customEasing).OnUpdate(() =>
            {
                // textRate rises from 0 to 1 along _customEasing and is pushed into the material
                // every frame.
                _titleTextMaterial.SetFloat("_Switch", textRate);
            }))
            .Join(DOTween.To(() => rate, x => rate = x, step, duration).SetEase(ease).OnUpdate(() =>
            {
                _BgMaterial.SetFloat("_Lerp", rate);
            })).AppendInterval(0.2f)
            .Join(DOTween.To(() => depth.focalLength.value, x => depth.focalLength.value = x, 0, time).SetEase(ease))
            .Join(earthImage.DOColor(setColor, duration).From(startColor).SetEase(ease))
            // ディレイをかける
            .Join(DOVirtual.DelayedCall(duration, () =>
            {
                // Starts the battle BGM as the intro ends.
                BGMManager.Instance.Play("BGM/maou_bgm_cyber01", 0.25f, 1.75f);
                // Ends the intro; no handler in this class reacts to startSelecter.
                playerManager.gameState.Value = PlayerManager.GameState.startSelecter;
            }));
    }

    private void OnDisable()
    {
        
        
        // Sends the sequence back to its start values and pauses it.
        sequence.Rewind();
    }

    private void OnEnable()
    {
        
    }
}
