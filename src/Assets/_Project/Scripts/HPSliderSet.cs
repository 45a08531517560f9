/*
 * Drives the boss HP bar (the fill of `image`) and the shield bar (the material's `_Slider` value)
 * from EnemyManager values. On battleStart, both bars and the trailing `delayImage` are reset and
 * filled by an intro tween. Only after that tween does `set` allow live HP and shield updates
 * through. Stun changes during battle make the delay bar catch up, and the end of a stun refills
 * the shield bar.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class HPSliderSet : MonoBehaviour
{
    [SerializeField]
    private Material material;

    [SerializeField]
    private float duration;

    EnemyManager enemyManager;

    [SerializeField]
    private bool set;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Image bg;

    [SerializeField]
    private Image delayImage;

    private void Awake()
    {
        // Starts the shield bar empty before any intro runs.
        material.SetFloat("_Slider", 0f);
    }

    // Start is called before the first frame update
    void Start()
    {
        enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;

        // Switches this component off whenever the state becomes battleStart.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a => PlayerManager.GameState.battleStart == a)
            .Subscribe(_ =>
            {
                this.enabled = false;
            }).AddTo(this.gameObject);

        enemyManager.bossHP.ObserveEveryValueChanged(a => a.Value)
            .Where(_ => set)
            .Subscribe(a =>
            {
                // The fill is the share of HP left, e.g. 30 of 120 gives 0.25; while `set` is
                // false the intro tween owns the fill.
                image.fillAmount = Mathf.InverseLerp(0, enemyManager.bossMaxHP.Value, a);
            }).AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
            .Where(_=> PlayerManager.GameState.battle == SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Subscribe(_ =>
            {
                // Any stun change in battle, on or off, eases the delay bar toward the current HP
                // fill.
                SetDelayFrame();
            }).AddTo(this.gameObject);


        // Shield changes are shown only while not stunned and after the intro has finished.
        enemyManager.shield.ObserveEveryValueChanged(a => a.Value)
            .Where(_ => set)
            .Where(_ =>  !enemyManager.stan.Value)
            .Subscribe(a =>
            {
                material.SetFloat("_Slider", Mathf.InverseLerp(0, enemyManager.MaxShield.Value, a));
            }).AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a => PlayerManager.GameState.battleStart == a)
            .Subscribe(a =>
            {
                bg.enabled = false;
                image.fillAmount = 0f;
                delayImage.fillAmount = 0f;
                material.SetFloat("_Slider", 0f);
                SetSliderAnimation();
            }).AddTo(this.gameObject);

        // When a stun ends in battle, the shield bar refills from empty.
        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
            .Where(a => !a)
            .Where(_ => PlayerManager.GameState.battle == SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Subscribe(_ =>
            {
                SetShieldSliderAnimation();
            }).AddTo(this.gameObject);


    }

    /// <summary>
    /// The target is the main fill at the moment of the call; later HP changes don't retarget this
    /// tween.
    /// </summary>
    public void SetDelayFrame()
    {
        float rate = delayImage.fillAmount;
        DOTween.To(
            () => rate,
            x => rate = x,
            image.fillAmount,
            duration)
            .SetEase(Ease.OutSine)
            .OnUpdate(() => delayImage.fillAmount = rate)
            .SetEase(Ease.InSine);
    }

    public void SetSliderAnimation()
    {
        float rate = 0;
        // Blocks the live HP and shield subscriptions until the bars have filled.
        set = false;
        DOTween.To(
            () => rate,
            x => rate = x,
            1,
            duration)
            .SetEase(Ease.OutSine)
            .OnUpdate(() =>
            {
                image.fillAmount = rate;
                // Fill amounts clamp at 1, so the delay bar keeps 10% ahead and finishes full at
                // the same time.
                delayImage.fillAmount = rate * 1.1f;
                material.SetFloat("_Slider", rate);
            })
            .OnComplete(() =>
            {
                set = true;
                bg.enabled = true;
            });
    }

    /// <summary>
    /// Animates only the material value, from 0 to 1, regardless of the current shield value.
    /// </summary>
    public void SetShieldSliderAnimation()
    {
        float rate = 0;
        DOTween.To(
            () => rate,
            x => rate = x,
            1,
            duration)
            .SetEase(Ease.OutSine)
            .OnUpdate(() =>
            {
                material.SetFloat("_Slider", rate);
            });
    }
}
