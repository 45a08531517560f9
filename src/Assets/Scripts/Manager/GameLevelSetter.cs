/*
 * Drives the battle flow and difficulty scaling by watching shared state on the PlayerManager
 * singleton and writing tuning values into it and into the EnemyManager singleton. A level change,
 * or a restart reaching battleStart, loads a preset through SetValue, which resets the run
 * counters and sizes the first boss. Each takedown during battle ends the fight and then either
 * goes to result once gameMaxTake is reached or calls NextState to grow the boss, shield and enemy
 * numbers for the next fight. Game over also ends the battle and reaches result three frames
 * later. From battleEnd the state moves to skillSelect once both animation flags are set and no
 * impact attack is running.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
public class GameLevelSetter : MonoBehaviour
{
    PlayerManager playerManager;
    /// <summary>
    /// First-stage boss HP from the last preset. It stays 0 until SetValue runs, and NextState
    /// recomputes boss max HP only while it is positive.
    /// </summary>
    int BossHPBase = 0;
    int finalHp = 0;
    /// <summary>
    /// Enemy spawn count and HP as read at Start. Each rescale multiplies these baselines, so
    /// ratios do not compound from one stage to the next.
    /// </summary>
    int baseEnemyCreate = 0;
    int enemyBaseHP = 0;

    void Start()
    {
        baseEnemyCreate = SingletonMonoBehaviour<EnemyManager>.Instance.enemyCreateCount;
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        enemyBaseHP = SingletonMonoBehaviour<EnemyManager>.Instance.hp;
        // Reacts to a takedown count change only while in battle, so changes made in other states,
        // such as the reset inside SetValue, do not end a fight.
        this.ObserveEveryValueChanged(_ => playerManager.takeDownCount.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Subscribe(a =>
            {
                playerManager.gameSpeed = 0;
                playerManager.gameState.Value = PlayerManager.GameState.battleEnd;
                // Example: on normal gameMaxTake is 3, so the third takedown goes straight to
                // result and skips the rescale.
                if (a == playerManager.gameMaxTake.Value)
                {
                    playerManager.gameState.Value = PlayerManager.GameState.result;
                    return;
                }
                else
                {
                    playerManager.gameSpeed = 0;
                    NextState();
                }
            })
            .AddTo(this.gameObject);
        // Game over halts play the same way, but the move to result is left to the next
        // subscription.
        this.ObserveEveryValueChanged(_ => playerManager.gameOver.Value)
            .Where(a => a)
            .Subscribe(_ =>
            {
                playerManager.gameSpeed = 0;
                playerManager.gameState.Value = PlayerManager.GameState.battleEnd;
            })
            .AddTo(this.gameObject);
        // Waits three frames after a game-over battleEnd before showing the result. A takedown
        // battleEnd is filtered out here because gameOver stays false.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleEnd)
            .Where(_ => playerManager.gameOver.Value)
            .DelayFrame(3)
            .Subscribe(_ =>
            {
                playerManager.gameState.Value = PlayerManager.GameState.result;
            })
            .AddTo(this.gameObject);
        // Polled every frame. ThrottleFirstFrame(3) lets at most one switch to skillSelect through
        // per three frames.
        this.UpdateAsObservable()
            .Where(_ => playerManager.playerAnima)
            .Where(_ => playerManager.bossAnima)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battleEnd)
            .Where(_ => !playerManager.inpactAttack.Value)
            .ThrottleFirstFrame(3)
            .Subscribe(_ =>
            {
                playerManager.gameState.Value = PlayerManager.GameState.skillSelect;
            });
        // ObserveEveryValueChanged also emits the level present at Start, so a preset is applied
        // once on load. The arguments are setsuna min and max, timer min and max, time limit,
        // first and final boss HP, and fight count. The oneshot level applies nothing, so the
        // current values stay.
        this.ObserveEveryValueChanged(_ => playerManager.gameLevel.Value)
           .Subscribe(_ =>
           {
               switch (playerManager.gameLevel.Value)
               {
                   case PlayerManager.Gamelevel.normal:
                       SetValue(0.35f, 0.8f, 0.75f, 2.0f, 130f, 800, 18000, 3);
                       break;
                   case PlayerManager.Gamelevel.hard:
                       SetValue(0.35f, 0.55f, 0.3f, 1.5f, 200f, 1500, 30000, 7);
                       break;
                   case PlayerManager.Gamelevel.extra:
                       SetValue(0.35f, 0.55f, 0.5f, 1.5f, 300f, 1000, 60000, 10);
                       break;
                   case PlayerManager.Gamelevel.test:
                       SetValue(0.35f, 0.8f, 0.75f, 2.0f, 140, 6000, 10000, 1);
                       break;
                   case PlayerManager.Gamelevel.oneshot:
                       break;

               }
           })
           .AddTo(this.gameObject);
        // A restart reapplies the same preset at battleStart, which zeroes takedowns and resizes
        // the first boss. This table has to match the one above.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Where(_ => playerManager.gameRestart.Value)
             .Subscribe(_ =>
             {

                 switch (playerManager.gameLevel.Value)
                 {
                     case PlayerManager.Gamelevel.normal:
                         SetValue(0.35f, 0.8f, 0.75f, 2.0f, 130f, 800, 18000, 3);
                         break;
                     case PlayerManager.Gamelevel.hard:
                         SetValue(0.35f, 0.55f, 0.3f, 1.5f, 200f, 1500, 30000, 7);
                         break;
                     case PlayerManager.Gamelevel.extra:
                         SetValue(0.35f, 0.55f, 0.5f, 1.5f, 300f, 1000, 60000, 10);
                         break;
                     case PlayerManager.Gamelevel.test:
                         SetValue(0.35f, 0.8f, 0.75f, 2.0f, 140, 6000, 10000, 1);
                         break;
                     case PlayerManager.Gamelevel.oneshot:
                         break;

                 }
             })
             .AddTo(this.gameObject);
        // Entering battle clears the restart, animation and game-over flags, so the checks above
        // start fresh for this fight.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
                  .Where(a => a == PlayerManager.GameState.battle)
                  .Subscribe(_ =>
                  {
                      playerManager.gameRestart.Value = false;
                      playerManager.bossAnima = false;
                      playerManager.playerAnima = false;
                      playerManager.gameOver.Value = false;
                  })
                  .AddTo(this.gameObject);
    }

    /// <summary>
    /// Copies a preset into PlayerManager, zeroes the run counters including takeDownCount, and
    /// sizes the first boss and the enemies from that zero count. Example for normal (800, 18000, 3
    /// fights): boss max HP is 800, the shield from SetRatioValued(800, 0, 3) uses ratio 50 and so
    /// is 400, and enemy count and HP use ratio 100, staying at their baselines.
    /// </summary>
    public void SetValue(float setsunaMin, float setsunaMax, float minTimer, float maxTimer, float limitTIme, int Bosshp, int bossFinalHP, int maxBattle = 10)
    {
        playerManager.setsunaMin.Value = setsunaMin;
        playerManager.setsunaMax.Value = setsunaMax;
        playerManager.timerMin.Value = minTimer;
        playerManager.timerMax.Value = maxTimer;
        playerManager.chaff.Value = 0;
        playerManager.chargeCount.Value = 0;
        playerManager.limitTimer.Value = limitTIme;
        playerManager.maxLimitTimer.Value = limitTIme;
        playerManager.HighReflexesTime.Value = setsunaMax;
        playerManager.SuccesseshighScore.Value = 0;
        playerManager.successes.Value = 0;
        playerManager.gameTime.Value = 0;
        playerManager.missCount.Value = 0;
        playerManager.hitMinusCount.Value = 0;
        playerManager.takeDownCount.Value = 0;
        playerManager.ChaffChrge.Value = 0;
        playerManager.gameMaxTake.Value = maxBattle;
        playerManager.GamePause = false;

        // Kept for NextState, which resizes the boss from these two values after each takedown.
        BossHPBase = Bosshp;
        finalHp = bossFinalHP;
        SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value = CalculateBossMaxHP(playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, finalHp, BossHPBase);
        // HP and shield are filled to the new maximums. The shield is derived from max HP, so max
        // HP must be set first.
        SingletonMonoBehaviour<EnemyManager>.Instance.bossHP.Value = SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value;
        SingletonMonoBehaviour<EnemyManager>.Instance.MaxShield.Value = SetRatioValued(SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value, playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, 50, 22, 13, 0.5f);
        SingletonMonoBehaviour<EnemyManager>.Instance.shield.Value = SingletonMonoBehaviour<EnemyManager>.Instance.MaxShield.Value;
        SingletonMonoBehaviour<EnemyManager>.Instance.enemyCreateCount = SetRatioValued(baseEnemyCreate, playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, 100, 125, 200, 0.5f);
        SingletonMonoBehaviour<EnemyManager>.Instance.hp = SetRatioValued(enemyBaseHP, playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, 100, 150, 200, 0.5f);
    }
    /// <summary>
    /// Maps clear progress to boss HP between stage1HP and finalMaxHP along a three-part curve over
    /// t = clears / (stages - 1), clamped to 0..1. Example normal (800 to 18000, 3 stages): one
    /// clear gives t 0.5, phase2 0.444, curve 0.05 + 0.20 * 0.444^0.22 ≈ 0.217, so 800 + 3737 =
    /// 4537; two clears give t 1 and 18000.
    /// </summary>
    private int CalculateBossMaxHP(int currentClearCount, int maxStageValue, int finalMaxHP, int stage1HP = 5000)
    {
        if (maxStageValue <= 1)
        {
            return finalMaxHP;
        }
        if (currentClearCount <= 0)
        {
            return stage1HP;
        }
        float t = Mathf.Clamp01((float)currentClearCount / (maxStageValue - 1));
        float curveValue;
        // 3つの成長タイプの計算
        if (t <= 0.3f)
        {
            // 前半30%: なだらかに成長（0%→5%）
            float phase1 = t / 0.3f;
            curveValue = 0.05f * phase1;
        }
        else if (t <= 0.75f)
        {
            // 中盤45%: 徐々に緩やかに成長（5%→25%）
            float phase2 = (t - 0.3f) / 0.45f;
            // ease-outで徐々に緩やかに
            curveValue = 0.05f + (0.20f * Mathf.Pow(phase2, 0.22f));
        }
        else
        {
            // 終盤25%: 大幅に強化（25%→100%）
            float phase3 = (t - 0.75f) / 0.25f;
            curveValue = 0.25f + (0.75f * phase3);
        }
        // The cast truncates the fractional HP toward zero.
        int hpIncrease = (int)((finalMaxHP - stage1HP) * curveValue);
        return stage1HP + hpIncrease;
    }
    /// <summary>
    /// Returns a percentage of baseValue whose ratio moves from startRatio toward finalRatio as
    /// nowValued goes from 0 to finalValue - 1. The inner Lerp reaches midRatio at t = midPoint and
    /// holds there because Mathf.Lerp clamps. The second term runs straight from midRatio to
    /// finalRatio, and the outer Lerp blends the two by t. Example shield, 50/22/13 with 3 fights
    /// and one clear: t 0.5, inner 22, straight 17.5, blend 19.75%, so 4537 max HP gives 896.
    /// </summary>
    public int SetRatioValued(int baseValue, int nowValued, int finalValue,
                 int startRatio = 50,
                 int midRatio = 22,
                 int finalRatio = 13,
                 float midPoint = 0.5f)
    {
        // 特殊ケース処理
        if (finalValue <= 1)
        {
            // With one fight or less the start ratio is used, and integer division truncates.
            return (baseValue * startRatio) / 100;
        }

        // 0-1の範囲で正規化
        float t = (float)nowValued / (finalValue - 1);

        // Enemy example, ratios 100/125/200 at t 0.5: inner 125, straight 162.5, blend 143.75%.
        float ratio = Mathf.Lerp(Mathf.Lerp(startRatio, midRatio, t / midPoint), midRatio + (finalRatio - midRatio) * t, t);

        // 四捨五入して返す
        return (int)((baseValue * ratio / 100f) + 0.5f);
    }
    /// <summary>
    /// Rescales the next fight from the current takedown count. Under oneshot the base stays 0, so
    /// the current max HP is kept. HP and shield are then refilled, and enemy numbers are scaled
    /// from the Start baselines.
    /// </summary>
    public void NextState()
    {
        if (0 < BossHPBase)
        {
            SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value = CalculateBossMaxHP(playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, finalHp, BossHPBase);
        }
        SingletonMonoBehaviour<EnemyManager>.Instance.bossHP.Value = SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value;
        SingletonMonoBehaviour<EnemyManager>.Instance.MaxShield.Value = SetRatioValued(SingletonMonoBehaviour<EnemyManager>.Instance.bossMaxHP.Value, playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, 50, 22, 13, 0.5f);
        SingletonMonoBehaviour<EnemyManager>.Instance.shield.Value = SingletonMonoBehaviour<EnemyManager>.Instance.MaxShield.Value;
        SingletonMonoBehaviour<EnemyManager>.Instance.enemyCreateCount = SetRatioValued(baseEnemyCreate, playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, 100, 125, 200, 0.5f);
        SingletonMonoBehaviour<EnemyManager>.Instance.hp = SetRatioValued(enemyBaseHP, playerManager.takeDownCount.Value, playerManager.gameMaxTake.Value, 100, 150, 200, 0.5f);
    }
}
