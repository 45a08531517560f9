/*
 * Runs battle timing as reactive watchers set up in Start, which read and write fields on the
 * player manager and enemy manager singletons every frame. Most accumulators (game time, stun
 * timer, overdrive timer, charge, lane points, score rate) are scaled by playerManager.gameSpeed,
 * so zeroing the speed freezes them, while lock-on time and the hit timer use raw deltaTime. A
 * stun ramps speed from 1 down to 0, then opens a window; a countdown flag schedules a delayed
 * call that closes it and sets lockOn, and a miss kills both tweens. Every subscription is tied to
 * this GameObject through AddTo and is disposed with it.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

/// <summary>ゲーム内時間を扱うクラス</summary>
public class GameTimerSet : MonoBehaviour
{
    /// <summary>
    /// Cached in Start; the subscription lambdas read these fields, so they must be set before any
    /// watcher fires.
    /// </summary>
    private PlayerManager playerManager;
    private EnemyManager enemyManager;
    private bool setsuna = false;
    /// <summary>
    /// Its exposed low-pass parameter is written once in Awake and again each time a positive
    /// gameSpeed is seen.
    /// </summary>
    [SerializeField]
    public UnityEngine.Audio.AudioMixer mixer; // 音響ミキサー

    /// <summary>
    /// Holds the speed ramp started when stun begins, so the miss handler can kill it.
    /// </summary>
    private Tween timer;
    /// <summary>
    /// Holds the delayed call started by the fire countdown; each new countdown overwrites it.
    /// </summary>
    private Tween delay;

    /// <summary>
    /// Input source polled every frame for the pause button.
    /// </summary>
    private GameAction action;

    /// <summary>
    /// The cutoff fields are declared at the bottom of the class, but field initializers run before
    /// Awake, so the full cutoff is already set here.
    /// </summary>
    private void Awake()
    {
        // AudioMixerの初期化
        mixer.SetFloat(cutoffParameterName, targetCutoffFrequency);
    }
    private void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
        action = SingletonMonoBehaviour<GameAction>.Instance;
        //==================================
        //ゲームポーズ//
        //==================================
        this.ObserveEveryValueChanged(_ => action._pasueAction.WasPressedThisFrame())
                             .Where(a => a)
                             .Where(_ => !playerManager.GamePause)
                             .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                             .Subscribe(_ =>
                             {
                                 // The filters let this run once per press, only in battle and
                                 // only when not already paused; the speed is kept in
                                 // valuedSpeedGameSpeed before zeroing it halts every speed-scaled
                                 // timer.
                                 playerManager.valuedSpeedGameSpeed = playerManager.gameSpeed;
                                 playerManager.gameSpeed = 0;
                                 playerManager.GamePause = true;
                             }).
                             AddTo(this.gameObject);

        //==========================
        //ゲームのポーズアニメーション
        //==========================
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.GamePause)
                             .Skip(1)
                             .Subscribe(isPaused =>
                             {
                                 // Skip(1) drops the value seen on first observation, so tweens
                                 // are paused or resumed only on a real change; this also pauses
                                 // the timer and delay tweens.
                                 if (isPaused)
                                 {
                                     DOTween.PauseAll();
                                 }
                                 else
                                 {
                                     DOTween.PlayAll();
                                 }
                             })
                          .AddTo(this.gameObject);

        //=====================
        //ゲームステート管理//
        //=====================
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
                     .Subscribe(a =>
                     {
                         // Runs on the first observed state too, so speed starts at 1 in battle
                         // and 0 anywhere else.
                         if (a == PlayerManager.GameState.battle)
                         {
                             playerManager.gameSpeed = 1;
                         }
                         else
                         {
                             playerManager.gameSpeed = 0;
                         }

                     }).AddTo(this.gameObject);
        //=============
        // 迅雷アニメ//
        //============
        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
                     .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                     .Where(a => a)
                     .Subscribe(_ =>
                     {
                         // Tweened from 1 to 0 over 2 seconds with InSine; at 1 second the eased
                         // progress is 1 - cos(π/4) ≈ 0.29, so gameSpeed is about 0.71.
                         float gamespeed = 1;

                         playerManager.setsunaTime.Value = 0;
                         playerManager.fireCountDown.Value = false;
                         playerManager.setsunaOn.Value = false;
                         // A fresh wait for the later countdown is drawn from timerMin to timerMax
                         // on each stun.
                         playerManager.setTimer.Value = Random.Range(playerManager.timerMin.Value, playerManager.timerMax.Value);
                         timer = DOTween.To(() => gamespeed, x => gamespeed = x, 0.0f, 2).
                         SetEase(Ease.InSine).OnUpdate(() =>
                         {
                             playerManager.gameSpeed = gamespeed;
                         }).OnComplete(() =>
                         {
                             // Runs only if the ramp finishes; a miss kills it first, which skips
                             // this callback.
                             playerManager.userData.parryCount++;
                             playerManager.setsunaOn.Value = true;
                             playerManager.LockOnCancel.Value = false;
                         });

                     })
                     .AddTo(this.gameObject);

        //========================
        // リミットタイマー ゲームオーバー//
        //========================
        this.ObserveEveryValueChanged(_ => playerManager.limitTimer.Value)
                .Where(a => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(a => a == 0)
                .Subscribe(_ =>
                {
                    // Fires only when limitTimer equals exactly 0 while in battle.
                    playerManager.gameOver.Value = true;
                })
                .AddTo(this.gameObject);

        //=============
        // 迅雷  //
        //============
        this.ObserveEveryValueChanged(_ => playerManager.fireCountDown.Value)
                .Where(a => a)
                .Subscribe(_ =>
                {
                    // The third argument makes the wait ignore Unity's timeScale, though the pause
                    // watcher's DOTween.PauseAll still halts it.
                    delay = DOVirtual.DelayedCall(playerManager.setTimer.Value, () =>
                    {
                        playerManager.setsunaOn.Value = false;
                        playerManager.fireCountDown.Value = false;
                        playerManager.lockOn.Value = true;
                        SingletonMonoBehaviour<SEManager>.Instance
                                  .Play("SE/ThreeWay", 0.35f);
                    }, true);
                })
                .AddTo(this.gameObject);

        ////==========
        ////気絶時間//
        ////==========
        this.UpdateAsObservable()
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(_ => 0 < enemyManager.stanTimer)
                .Subscribe(_ =>
                {
                    // Counts down by speed-scaled time; the clamp also caps the bonus below, e.g.
                    // limit 3 and timer 3 plus a bonus of 3 gives 6, which the next frame clamps
                    // back to 3, so the bonus acts as a refill.
                    enemyManager.stanTimer -= Time.deltaTime * playerManager.gameSpeed;
                    enemyManager.stanTimer = Mathf.Clamp(enemyManager.stanTimer, 0, enemyManager.stanTimeLimit);
                })
                .AddTo(this.gameObject);

        ////==========
        ////気絶時間//リロード
        ////==========
        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(a => a)
                .Subscribe(_ =>
                {
                    // Each stun start refills the stun timer to its limit.
                    enemyManager.stanTimer = enemyManager.stanTimeLimit;
                })
                  .AddTo(this.gameObject);

        ////==========
        ////気絶ゲージ　ボーナス
        ////==========
        this.ObserveEveryValueChanged(_ => playerManager.successes.Value)
                 .Where(a => 0 < a && a % 5 == 0)
                 .Subscribe(_ =>
                 {
                     // Fires on each change of successes to a positive multiple of 5 (5, 10, 15…);
                     // staying at 5 does not repeat it.
                     enemyManager.stanTimer += enemyManager.stanTimeLimit;
                 })
                 .AddTo(this.gameObject);

        ////==========
        ////気絶気絶解除//気絶解除
        ////==========
        this.ObserveEveryValueChanged(_ => enemyManager.stanTimer)
                .Where(_ => enemyManager.stan.Value)
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(_ => 0 == enemyManager.stanTimer)
                .Subscribe(_ =>
                {
                    // The clamp to 0 in the countdown makes this exact comparison reachable.
                    enemyManager.stan.Value = false;
                    playerManager.parrySucces.Value = false;
                })
                .AddTo(this.gameObject);

        ////ゲーム時間
        ////ゲーム時間
        this.UpdateAsObservable()
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Subscribe(_ =>
            {
                playerManager.gameTime.Value += Time.deltaTime * playerManager.gameSpeed;
            })
            .AddTo(this.gameObject);

        //==============
        //ロックオン時間//
        //==============
        this.UpdateAsObservable()
                .Where(_ => playerManager.lockOn.Value)
                .Where(_ => !playerManager.GamePause)
                .Subscribe(_ =>
                {
                    // Grows by raw deltaTime, so a slowed gameSpeed does not slow it; only the
                    // pause flag stops it.
                    playerManager.setsunaTime.Value += Time.deltaTime;
                })
                .AddTo(this.gameObject);

        ////==========
        ////ポイント
        ////==========
        float rate = 0;
        this.UpdateAsObservable()
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Subscribe(_ =>
            {
                // At speed 1, rate reaches 0.1 after 0.4 seconds, so AddScore runs about 2.5 times
                // per second; any overshoot is dropped by resetting to 0.
                rate += Time.deltaTime * playerManager.gameSpeed * 0.25f;
                AddLanePoint(playerManager.optionType, Time.deltaTime*playerManager.gameSpeed);
                if (0.1f <= rate)
                {
                    playerManager.AddScore();
                    rate = 0;
                }

            })
            .AddTo(this.gameObject);
        // rate is a local shared by both lambdas; changing option type discards partial progress
        // toward the next score.
        this.ObserveEveryValueChanged(_ => playerManager.optionType)
                .Subscribe(_ =>
                 {
                     rate = 0;
                 })
                  .AddTo(this.gameObject);

        ////==========
        ////ミス//ミス演出
        ////==========
        this.ObserveEveryValueChanged(_ => playerManager.missGird.Value)
         .Where(a => a)
                .Subscribe(_ =>
                {
                    // Kill without completing skips both callbacks, so gameSpeed stays wherever
                    // the ramp had reached.
                    timer?.Kill();
                    delay?.Kill();
                    playerManager.fireCountDown.Value = false;
                    playerManager.setsunaOn.Value = false;

                })
               .AddTo(this.gameObject);

        ////ビヨンド中BGMローパス
        this.ObserveEveryValueChanged(_ => playerManager.gameSpeed)
            .Where(a => 0 < a)
            .Subscribe(a =>
            {
                // ゲーム速度に応じたカットオフ周波数を計算
                float cutoffFrequency = Mathf.Lerp(1000, targetCutoffFrequency, a);

                // 音響ミキサーのカットオフ周波数を設定
                mixer.SetFloat(cutoffParameterName, cutoffFrequency);
            })
            .AddTo(this.gameObject);

        ////===================================
        //////パリィ時点で開いていたら強制的に閉じる//
        ///////====================================
        this.ObserveEveryValueChanged(_ => playerManager.lockOn.Value)
                .Where(_=>playerManager.gameState.Value==PlayerManager.GameState.battle)
                .Subscribe(a =>
                {
                    // Any drop of lockOn during battle closes the window, including the value seen
                    // when first observed.
                    if (!a)
                    {
                        playerManager.setsunaOn.Value = false;
                    }
                }).AddTo(this.gameObject);

        //=================
        // ODタイマー消費//
        //=================
        this.ObserveEveryValueChanged(_ => playerManager.ODTimer.Value)
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(a => a == 0)
                .Subscribe(_ =>
                {
                    // OverDrive ends when ODTimer is exactly 0, which the clamp below makes
                    // reachable.
                    playerManager.OverDrive.Value = false;
                }).AddTo(this.gameObject);

        this.UpdateAsObservable()
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(_ => 0 < playerManager.ODTimer.Value)
                .Subscribe(_ =>
                {
                    //////「過剰消費と円弧の大きさを増やす」
                    int multy = Mathf.Clamp(playerManager.chaff.Value, 1, 5);
                    // Drains at twice the scaled time divided by chaff clamped to 1..5; e.g. chaff
                    // 3 at speed 1 drains 2/3 per second.
                    playerManager.ODTimer.Value -= Time.deltaTime * 2 * playerManager.gameSpeed / multy;

                    // 0 while full and 1 once one unit has drained (InverseLerp clamps), so with
                    // ODTime 10 and ODTimer 9.5, per is 0.5 and odDistance is 12.5, then holds at
                    // 25.
                    float per = Mathf.InverseLerp(playerManager.ODTime.Value, playerManager.ODTime.Value - 1, playerManager.ODTimer.Value);
                    playerManager.odDistance.Value = Mathf.Lerp(0, 25, per);
                    playerManager.ODTimer.Value = Mathf.Clamp(playerManager.ODTimer.Value, 0, playerManager.ODTime.Value);
                })
                .AddTo(this.gameObject);

        //===========================
        // チャフ発動中の場合の処理 //
        //===========================
        this.UpdateAsObservable()
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(_ => playerManager.chaffAciton.Value)
                .Where(_ => !playerManager.OverDrive.Value)
                .Subscribe(_ =>
                {
                    //////「過剰消費と円弧の大きさを増やす」
                    int multy = (int)Mathf.Clamp(playerManager.ChaffChrge.Value, 0, 2) + 1;
                    // The divisor is 1 below one unit of charge, 2 from 1 to 2, and 3 from 2 up;
                    // with chargeTime 1 and no boost, the three units take 1, 2 and 3 seconds.
                    float chargeRate = playerManager.chargeTimeBooster.Value * playerManager.chargeTimeBoostMulty.Value;
                    playerManager.ChaffChrge.Value += (playerManager.chargeTime.Value + chargeRate) * Time.deltaTime * playerManager.gameSpeed / multy;

                    playerManager.ChaffChrge.Value = Mathf.Clamp(playerManager.ChaffChrge.Value, 0, playerManager.ChargeGaugeMax);
                    // The whole part of the charge becomes chaff, which also slows the overdrive
                    // drain above.
                    playerManager.chaff.Value = (int)playerManager.ChaffChrge.Value;
                })
                .AddTo(this.gameObject);

        //====================
        // ヒットタイマー家に //
        //====================
        float hitTimer = 0;
        this.ObserveEveryValueChanged(_ => playerManager.playerHit.Value)
                .Where(a => a)
                .Subscribe(_ =>
                {
                    // A new hit restarts the invincibility count.
                    hitTimer = 0;
                })
                  .AddTo(this.gameObject);

        this.UpdateAsObservable()
                .Where(_ => playerManager.playerHit.Value)
                .Subscribe(_ =>
                {
                    // Uses raw deltaTime, so neither pause nor a slowed gameSpeed stops it; the
                    // clamp makes the equality check exact once invincibleTime is reached.
                    hitTimer += Time.deltaTime;
                    hitTimer = Mathf.Clamp(hitTimer, 0, playerManager.invincibleTime.Value);
                    if (hitTimer == playerManager.invincibleTime.Value)
                    {
                        playerManager.playerHit.Value = false;
                        hitTimer = 0;
                    }
                })
                  .AddTo(this.gameObject);
    }
    /// <summary>
    /// Also used by the speed watcher, which sets cutoff = Lerp(1000, 22000, speed), e.g. 11500 Hz
    /// at speed 0.5; speed 0 is filtered out, so the last cutoff stays.
    /// </summary>
    private string cutoffParameterName = "BGMLowPass";
    private float targetCutoffFrequency = 22000.0f;

    /// <summary>
    /// Adds speed-scaled time to one lane counter per option type; addOption and bulletBoost share
    /// the second lane, and none adds nothing.
    /// </summary>
    public void AddLanePoint(UIPositionActive.OptionType optionType,float time)
    {
        switch (optionType)
        {
            case UIPositionActive.OptionType.none:
                break;
            case UIPositionActive.OptionType.addOption:
            case UIPositionActive.OptionType.bulletBoost:
                playerManager.secondeLane += time;
                break;
            case UIPositionActive.OptionType.attackBoost:
                playerManager.thirdLane += time;
                break;
            case UIPositionActive.OptionType.collectBoost:
                playerManager.forthLane += time;
                break;
            case UIPositionActive.OptionType.energyBoost:
                playerManager.firstLane += time;
                break;
        }
    }
}
