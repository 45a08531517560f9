/*
 * Drives the "_Slider" float of a material as a time-limit gauge from PlayerManager's game state
 * and timer. On battleStart the component disables itself and resets the gauge to 0. One frame
 * later it tweens the gauge from 0 to the remaining fraction. Once that tween completes, set
 * becomes true, and each later timer change during battle writes the fraction directly. The
 * fraction is limitTimer over maxLimitTimer: for example, 30 of 60 gives 1 − 0.5 = 0.5.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

public class LimitTimerSliderSet : MonoBehaviour
{
    //エフェクトで使われている画像(マテリアル)
    [SerializeField]
    private Material material;

    private float def = 1f;

    [SerializeField]
    private float duration;

    [SerializeField]
    private bool set;

    private PlayerManager playerManager;

    private void Awake()
    {
        // The serialized material is edited directly, so every renderer using it shows the same
        // value.
        material.SetFloat("_Slider", 0);
    }

    private void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        //再スタート時、表示をたおす
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a => PlayerManager.GameState.battleStart == a)
            .Subscribe((PlayerManager.GameState _) =>
            {
                // Disabling the component does not stop these subscriptions, which live as long as
                // the GameObject. set keeps its value from the previous round.
                enabled = false;
                material.SetFloat("_Slider", 0);
            })
            .AddTo(gameObject);

        //タイマーの更新が起きた時、
        playerManager.limitTimer
            .ObserveEveryValueChanged(a => a.Value)
            .Where(_ => PlayerManager.GameState.battle == SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(_ => set == true)
            .Subscribe((float a) =>
            {
                //期限を報告して・・・
                float def = Mathf.InverseLerp(
                    playerManager.maxLimitTimer.Value,
                    0,
                    a);

                // デフォルトから0へのアニメーション
                float lerpValue = Mathf.InverseLerp(1, 0, def); // TweenCancelで中断した値でもOK
                // Stores the latest gauge value in the field; the local named def above is a
                // separate variable.
                this.def = lerpValue;
                material.SetFloat("_Slider", lerpValue);
            })
            .AddTo(gameObject);

        //バトル開始時、残り時間ゲージに合わせて数値を表現する！
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
           .Where(a => a == PlayerManager.GameState.battleStart)
           .DelayFrame(1)
           .Subscribe((PlayerManager.GameState _) =>
           {
               //期限を報告して・・
               float def = Mathf.InverseLerp(
                   playerManager.maxLimitTimer.Value,
                   0,
                   playerManager.limitTimer.Value);

               // デフォルトから0へのアニメーション
               float lerpValue = Mathf.InverseLerp(1, 0, def); // TweenCancelで中断した値でもOK

               //持続開始
               SetTimerSliderAnimation(lerpValue);
           })
           .AddTo(gameObject);
    }


    /// <summary>
    /// Each call starts its own tween over duration seconds. Only its completion turns on the
    /// direct timer updates; with a maxLimitTimer of 0, the caller passes 1.
    /// </summary>
    public void SetTimerSliderAnimation(float def = 1)
    {
        float rate = 0;
        // 0からdefへのアニメーション
        DOTween.To(() => rate, x => rate = x, def, duration)
           .SetEase(Ease.OutSine)
           .OnUpdate(() =>
           {
               material.SetFloat("_Slider", rate);
           })
           .OnComplete(() =>
           {
               set = true;
           });
    }
}
