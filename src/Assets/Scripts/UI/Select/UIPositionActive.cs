/*
 * Drives one option panel's triangle gauge and the vertical scale of its line object from
 * PlayerManager state. Awake gives the panel a private copy of its material, which the four gauge
 * and slider images share. Start subscribes to the player's selected option and to the counters
 * for this panel's optionType. The selected option opens or closes the line, and each counter sets
 * the fill of both gauge halves. Its level writes the material's _TriWidth, which sets how far the
 * open, close and pop animations stretch. A level rise plays a pop with a sound through
 * BigAnimation, which keeps its tween in sequence so a later selection change can finish and kill
 * it.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class UIPositionActive : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start before any subscription is made, and every observer below reads it.
    /// </summary>
    private PlayerManager playerManager;//PlayerManager

    /// <summary>
    /// Compared against playerManager.optionType: allBoost lights every panel, and Start only wires
    /// counter gauges for attackBoost, addOption, collectBoost, energyBoost and bulletBoost, while
    /// allBoost and none get none.
    /// </summary>
    public enum OptionType
    {
        attackBoost,
        addOption,
        collectBoost,
        energyBoost,
        bulletBoost,
        allBoost,
        none
    }

    [SerializeField]
    private OptionType optionType = default;//オプションタイプ

    [SerializeField]
    private Image left = default;//左部分の三角ゲージのイメージ
    [SerializeField]
    private Image right = default;//右部分の三角ゲージのイメージ

    [SerializeField]
    private Image leftSlider = default;//左部分の三角スライダーのイメージ
    [SerializeField]
    private Image rightSlider = default;//右部分の三角スライダーのイメージ

    [SerializeField]
    private RectTransform rect = default;//条件アイコンのレクトトランスフォーム

    /// <summary>
    /// Every tween here runs for half of this value, and BigAnimation's rise and shrink together
    /// take the full duration.
    /// </summary>
    [SerializeField]
    private float duration = default;//継続時間
    [SerializeField]
    private Ease ease = default;//イージング
    [SerializeField]
    private GameObject lineObj = default;//アニメーションに使用するオブジェクト
    [SerializeField]
    private Material mat = default;//マテリアル

    /// <summary>
    /// Holds only the BigAnimation sequence; the selection handler in Start completes and kills it
    /// before starting an open or close tween.
    /// </summary>
    private Sequence sequence;

    private void Awake()
    {
        // Replaces the serialized asset with a copy, so writing _TriWidth in SetTriWidthSize
        // changes only this panel, while its four images still share that one copy.
        mat = Instantiate(mat);

        left.material = mat;
        right.material = mat;

        leftSlider.material = mat;
        rightSlider.material = mat;
    }

    private void Start()
    {
        // Starts collapsed to 0.25 times the width rate before the selection state has been
        // observed.
        CloseAnimation();
        //playerManagerを取得
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        //光らせるオプションを管理
        this.ObserveEveryValueChanged(_ => playerManager.optionType).Subscribe(a =>
        {
            //すべてならアニメーション
            if (a == OptionType.allBoost)
            {
                // Kill(true) sends a running pop to its end state before killing it, so the open
                // tween starts from a settled scale instead of competing with the pop.
                if (sequence != null)
                {
                    sequence.Kill(true);
                }
                OpenAnimation();
                return;
            }

            //等しいならアニメーション
            if (a == optionType)
            {
                // Same order as above: finish and drop any pop, then open because this panel's own
                // option is selected.
                if (sequence != null)
                {
                    sequence.Kill(true);
                }
                OpenAnimation();
                return;
            }

            //クローズアニメーション
            if (sequence != null)
            {
                // Any other selection, none included, finishes a running pop and collapses the
                // line.
                sequence.Kill(true);
            }
            CloseAnimation();
            return;
        }).AddTo(gameObject);

        //どのオプションならば
        switch (optionType)
        {
            // Each case wires three observers: the counter drives the fill, and the level is
            // watched twice, once in pairs to pop only on a strict increase (Pairwise needs a
            // second value, so the initial level never pops) and once to set the triangle width.
            case OptionType.addOption:
                //オプション増加数を管理
                this.ObserveEveryValueChanged(_ => playerManager.addOptionCount.Value).Subscribe(a =>
                {
                    //ゲージを管理
                    float amount = SetAmount(a);
                    // Both halves get the same fill; SetAmount maps a counter of 0..100 to 0..0.5,
                    // so a count of 40 fills each half to 0.2.
                    left.fillAmount = amount;
                    right.fillAmount = amount;
                }).AddTo(gameObject);

                //オプション増加数が変化した（前に対して）ならば
                this.ObserveEveryValueChanged(_ => playerManager.createOption.Value).
                    Pairwise().
                    Where(pair => pair.Current > pair.Previous).
                    Subscribe(_ =>
                    {
                        //大きくする
                        BigAnimation();
                    }).AddTo(gameObject);

                //三角のゲージを管理
                this.ObserveEveryValueChanged(_ => playerManager.createOption.Value).Subscribe(a =>
                {
                    // The level is offset by 2 before mapping, so createOption 2 gives width 0 and
                    // createOption 5 gives 3, which is _TriWidth 30.
                    SetTriWidthSize(a - 2);
                }).AddTo(gameObject);

                return;
            case OptionType.attackBoost:

                //攻撃増加数を管理
                this.ObserveEveryValueChanged(_ => playerManager.AttackBoostCount.Value).Subscribe(a =>
                {
                    //ゲージを管理
                    float amount = SetAmount(a);
                    left.fillAmount = amount;
                    right.fillAmount = amount;
                }).AddTo(gameObject);

                //攻撃が増加（前に対して）したならば
                this.ObserveEveryValueChanged(_ => playerManager.boostAttack.Value).
                    Pairwise().
                    Where(pair => pair.Current > pair.Previous).
                    Subscribe(_ =>
                    {
                        //大きくする
                        BigAnimation();
                    }).AddTo(gameObject);

                //三角のゲージを管理
                this.ObserveEveryValueChanged(_ => playerManager.boostAttack.Value).Subscribe(a =>
                {
                    // The boost level is used as is, so level 10 or more reaches the full
                    // _TriWidth of 100.
                    SetTriWidthSize(a);
                }).AddTo(gameObject);

                return;
            case OptionType.collectBoost:

                //取得増加数を管理
                this.ObserveEveryValueChanged(_ => playerManager.collectBonusCount.Value).Subscribe(a =>
                {
                    //ゲージを管理
                    float amount = SetAmount(a);
                    left.fillAmount = amount;
                    right.fillAmount = amount;
                }).AddTo(gameObject);

                //距離（取得）が増加（前に対して）したならば
                this.ObserveEveryValueChanged(_ => playerManager.boostCollectDistance.Value).
                     Pairwise().
                     Where(pair => pair.Current > pair.Previous).
                     Subscribe(_ =>
                     {
                         //大きくする
                         BigAnimation();
                     }).AddTo(gameObject);

                //三角のゲージを管理
                this.ObserveEveryValueChanged(_ => playerManager.boostCollectDistance.Value).Subscribe(a =>
                {
                    // Same mapping as attackBoost: boostCollectDistance 4 gives _TriWidth 40.
                    SetTriWidthSize(a);
                }).AddTo(gameObject);
                return;
            case OptionType.energyBoost:
                //チャージ増加数を管理
                this.ObserveEveryValueChanged(_ => playerManager.ChargeBoostCount.Value).Subscribe(a =>
                {
                    //ゲージを管理
                    float amount = SetAmount(a);
                    left.fillAmount = amount;
                    right.fillAmount = amount;
                }).AddTo(gameObject);

                //チャージが増加（前に対して）したならば
                this.ObserveEveryValueChanged(_ => playerManager.chargeTimeBooster.Value).
                    Pairwise().
                    Where(pair => pair.Current > pair.Previous).
                    Subscribe(_ =>
                    {
                        //大きくする
                        BigAnimation();
                    }).AddTo(gameObject);

                //三角のゲージを管理
                this.ObserveEveryValueChanged(_ => playerManager.chargeTimeBooster.Value).Subscribe(a =>
                {
                    SetTriWidthSize(a);
                }).AddTo(gameObject);
                return;
            case OptionType.bulletBoost:
                //弾数増加数を管理
                this.ObserveEveryValueChanged(_ => playerManager.bulletBoostCount.Value).Subscribe(a =>
                {
                    //ゲージを管理
                    float amount = SetAmount(a);
                    left.fillAmount = amount;
                    right.fillAmount = amount;
                }).AddTo(gameObject);

                //弾数が増加（前に対して）したならば
                this.ObserveEveryValueChanged(_ => playerManager.playerBulletCount.Value).
                    Pairwise().
                    Where(pair => pair.Current > pair.Previous).
                    Subscribe(_ =>
                    {
                        //大きくする
                        BigAnimation();
                    }).AddTo(gameObject);

                //三角のゲージを管理
                this.ObserveEveryValueChanged(_ => playerManager.playerBulletCount.Value).Subscribe(a =>
                {
                    // Offset by 1, so a bullet count of 1 yields width 0 and each extra bullet
                    // adds 10, up to 100.
                    SetTriWidthSize(a - 1);
                }).AddTo(gameObject);
                return;
        }
    }

   /// <summary>
   /// オープンアニメーション
   /// </summary>
    public void OpenAnimation()
    {
        // Reads the current _TriWidth (0..100) as 0..1 and turns it into a stretch rate of 1..1.5;
        // for example, _TriWidth 50 gives rate 1.25 and an open height of 1.25.
        float amount = Mathf.InverseLerp(0f, 100f, mat.GetFloat("_TriWidth"));
        float rate = Mathf.Lerp(1f, 1.5f, amount);
        lineObj.transform.DOScaleY(1f * rate, duration / 2).SetEase(ease);
    }

  /// <summary>
  /// クローズアニメーション
  /// </summary>
    public void CloseAnimation()
    {
        float amount = Mathf.InverseLerp(0f, 100f, mat.GetFloat("_TriWidth"));
        float rate = Mathf.Lerp(1f, 1.5f, amount);
        // The closed height is a quarter of the open height at the same width, for example 0.3125
        // at _TriWidth 50.
        lineObj.transform.DOScaleY(0.25f * rate, duration / 2).SetEase(ease);
    }

   /// <summary>
   /// 大きくなるアニメーション
   /// </summary>
    public void BigAnimation()
    {
        // Resting target of the shrink; the callback overwrites it before the shrink tween reads
        // it.
        float scale = 1f;
        float lerp = Mathf.InverseLerp(0f, 100f, mat.GetFloat("_TriWidth"));
        // The pop peak runs 1.5..4 by width, for example 2.75 at _TriWidth 50, against 1..1.5 for
        // the resting heights.
        float rate = Mathf.Lerp(1.5f, 4f, lerp);
        // Overwrites the field, so the selection handler can only kill the most recent pop.
        sequence = DOTween.Sequence();
        sequence.Append(lineObj.transform.DOScaleY(rate, duration / 2).SetEase(Ease.OutBack)).
            AppendCallback(() =>
            {
                // The resting height is chosen when the peak is reached, so it reflects the
                // selection at that moment rather than when the pop began.
                rate = Mathf.Lerp(1f, 1.5f, lerp);
                //光らせるオプションならば
                if (playerManager.optionType == optionType)
                {
                    // Only an exact match with this panel's optionType returns to the open height;
                    // every other value, allBoost included, returns to 0.25 times rate.
                    scale = 1f * rate;
                    return;
                }
                scale = 0.25f * rate;
            }).
            //戻り先（scale）はコールバックで決まるので、縮小開始時に読む
            Append(DOTween.To(() => lineObj.transform.localScale.y - scale, v => lineObj.transform.localScale = new Vector3(lineObj.transform.localScale.x, scale + v, lineObj.transform.localScale.z), 0f, duration / 2).SetEase(ease));
        // The pop sound plays once per call, at volume 0.75, as the rise starts.
        SEManager.Instance.Play("SE/Unuse/Multimedia Internet CD-Rom Flash Beep Low Pitch 20", 0.75f);
    }

	/// <summary>
	/// アニメーションの強弱を判定する
	/// </summary>
	/// <param name="value"></param>
	/// <returns></returns>
	public float SetAmount(float value)
    {
        // Clamped: counters below 0 give 0 and counters above 100 give 0.5, so neither half ever
        // exceeds a fill of 0.5.
        float lerp = Mathf.InverseLerp(0f, 100f, value);
        return Mathf.Lerp(0f, 0.5f, lerp);
    }

   /// <summary>
   /// テクスチャお幅を設定する
   /// </summary>
   /// <param name="count"></param>
    public void SetTriWidthSize(int count)
    {
        // count is clamped to 0..10 and scaled to 0..100, so 3 writes 30 and negative counts write
        // 0; the open, close and pop animations read this value later.
        float rate = Mathf.InverseLerp(0f, 10f, count);
        float result = Mathf.Lerp(0f, 100f, rate);
        mat.SetFloat("_TriWidth", result);
    }

}
