/*
 * Holds the game's shared state in one singleton. Most fields are UniRx ReactiveProperty values
 * that other components read, write and subscribe to; the rest are plain fields for settings and
 * text. NextInpactAttack, for example, watches inpactAttack, reads inpactTime, and writes
 * gameSpeed, inpactText and chargeCount. ObjectCreater reads gameState, gameLevel and gameSpeed to
 * drive enemy spawning. Most fields carry no logic here, so their meaning comes from the code that
 * uses them. AddScore turns the current optionType into increments of the buff counters.
 */
using DG.Tweening;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class PlayerManager : KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>
{
    /// <summary>
    /// ObjectCreater's spawn countdown only runs and fires while the value is battle, and each
    /// change to battle restarts the wave.
    /// </summary>
    public enum GameState
    {
        title,
        startAnimation,
        startSelecter,
        difSelecter,
        monitarOpen,
        battle,
        boss,
        battleEnd,
        result,
        battleStart,
        skillSelect
    }

    public enum BulletType
    {
        Normal,
        Way,
        Laiser
    }

    public enum SubBullet
    {
        Normal,
        Way,
        Laiser,
        Chain,
        Laser,
        Dicelaser,
        Burst
    }

    /// <summary>
    /// ObjectCreater maps each level to a range for a random factor that sets enemy shots: normal
    /// 0–0.2, hard 0.2–0.5, extra 0.5–1, and oneshot and test the full 0–1.
    /// </summary>
    public enum Gamelevel
    {
        normal,
        hard,
        extra,
        oneshot,
        test
    }


    #region 必要なマネージャー

    [Header("===== ゲームの状態 =====")]
    public ReactiveProperty<GameState> gameState;
    [Header("===== ゲーム難易度 =====")]
    public ReactiveProperty<Gamelevel> gameLevel;
    [Header("===== ゲームクリア回数 =====")]
    public ReactiveProperty<int> takeDownCount;
    public ReactiveProperty<int> gameMaxTake;

    [Header("===== ゲームフラグ =====")]
    public ReactiveProperty<bool> inpactAttack;
    public ReactiveProperty<bool> shieldAction;
    public ReactiveProperty<bool> itemKaisyu;
    public ReactiveProperty<bool> chaffAciton;

    public ReactiveProperty<bool> shieldOn;
    public ReactiveProperty<bool> fire;
    public ReactiveProperty<bool> OverDrive;
    public ReactiveProperty<bool> lockOn;
    public ReactiveProperty<bool> missGird;

    public ReactiveProperty<bool> setsunaOn;
    public ReactiveProperty<bool> LockOnCancel;
    public ReactiveProperty<bool> parrySucces;
    public ReactiveProperty<bool> fireCountDown;

    public ReactiveProperty<bool> playerHit;
    public ReactiveProperty<bool> gameOver;
    public ReactiveProperty<bool> gameRestart;
    public ReactiveProperty<bool> gameConfig;
    public ReactiveProperty<bool> gameScore;
    #endregion

    #region プレイヤーに必要なマネージャー
    [Header("===== ステータス（数値） =====")]
    public ReactiveProperty<float> collectDistance;
    public ReactiveProperty<float> odDistance;
    public ReactiveProperty<float> ChaffChrge;
    public ReactiveProperty<float> chargeTime;
    public ReactiveProperty<float> chargeTimeBoostMulty;
    public ReactiveProperty<float> hitMinusCount;
    public ReactiveProperty<float> bulletAngle;

    [Header("===== ステータス（整数） =====")]
    public ReactiveProperty<int> chargeCount;
    public ReactiveProperty<int> shieldGauge;
    public ReactiveProperty<int> bulletDataCount;

    // 眠りついたバフ
    public ReactiveProperty<int> addOptionCount;
    public ReactiveProperty<int> AttackBoostCount;
    public ReactiveProperty<int> collectBonusCount;
    public ReactiveProperty<int> ChargeBoostCount;
    public ReactiveProperty<int> bulletBoostCount;

    public ReactiveProperty<int> createOption;
    public ReactiveProperty<int> missCount;
    public ReactiveProperty<int> chainCount;

    public ReactiveProperty<int> baseAttack;
    public ReactiveProperty<int> damage;
    public ReactiveProperty<int> speed;
    public ReactiveProperty<int> playerBulletCount;
    /// <summary>
    /// Passed to BulletManager.HormingBullet for each homing bullet that an impact fires.
    /// </summary>
    public ReactiveProperty<int> optionBulletCount;
    public ReactiveProperty<int> tarretLimit;

    public ReactiveProperty<int> boostAttack;
    public ReactiveProperty<int> boostCollectDistance;
    public ReactiveProperty<int> chaff;

    public ReactiveProperty<int> chargeTimeBooster;

    public ReactiveProperty<int> successes;
    public ReactiveProperty<int> SuccesseshighScore;
    public ReactiveProperty<int> UnLockSkillCount;

    [Header("===== ステータス（ベクター） =====")]
    public ReactiveProperty<Vector2> playerPosition;
    public ReactiveProperty<Vector2> ODPosition;
    public ReactiveProperty<Vector2> shotTarget;

    [Header("===== ゲームタイマー =====")]
    public ReactiveProperty<float> gameTime;
    public ReactiveProperty<float> maxLimitTimer;
    public ReactiveProperty<float> limitTimer;
    public ReactiveProperty<float> setsunaTime;
    public ReactiveProperty<float> setTimer;
    public ReactiveProperty<float> timerMin;
    public ReactiveProperty<float> timerMax;
    public ReactiveProperty<float> setsunaMin;
    public ReactiveProperty<float> setsunaMax;
    public ReactiveProperty<float> HighReflexesTime;
    public ReactiveProperty<float> ODTime;
    public ReactiveProperty<float> ODTimer;
    public ReactiveProperty<float> invincibleTime;

    // プレイヤーのポジションを測る要素
    public float firstLane;
    public float secondeLane;
    public float thirdLane;
    public float forthLane;

    // バルーン表示のやつ
    public string inpactText;
    public string succecText;
    public string parryButtonText;
    #endregion

    #region プレイヤーのステータス

    [Header("===== ゲーム設定値 =====")]
    public float justParryDistanceMax = 3;
    /// <summary>
    /// Seconds of real time before an impact clears inpactAttack and disables its hit collider.
    /// </summary>
    public float inpactTime = 1.5f;

    /// <summary>
    /// Speed multiplier, 1 for normal. ObjectCreater scales its spawn countdown by it, so at 0.25 a
    /// 2 s wait lasts 8 s. An impact drops it and tweens it back up to 1.
    /// </summary>
    public float gameSpeed = 1f;
    public float valuedSpeedGameSpeed = 1f;

    [SerializeField]
    [Header("===== 内部定数 =====")]
    public int ChargeGaugeMax = 5;
    [Header("===== ユニット設定 =====")]
    public List<BulletData> bulletDatas;
    public ReactiveProperty<SubBullet> subBulletElement;

    /// <summary>
    /// Chooses which counters AddScore raises.
    /// </summary>
    public UIPositionActive.OptionType optionType;

    public bool  bossAnima;
    public bool  playerAnima;

    public bool  GamePause;

    [Header("===== その他 =====")]

    public UserData userData;
    public Material BaseMat;
    #endregion
    /// <summary>
    /// Adds one to the counter that matches optionType. allBoost raises the attack, collect, charge
    /// and bullet counters together but not addOptionCount, and any other value changes nothing.
    /// Each += 1 changes the value, so subscribers to that property are notified on every call.
    /// </summary>
    public void AddScore()
    {
        switch (optionType)
        {
            case UIPositionActive.OptionType.addOption:
                addOptionCount.Value += 1;
                break;
            case UIPositionActive.OptionType.attackBoost:
                AttackBoostCount.Value += 1;
                break;
            case UIPositionActive.OptionType.collectBoost:
                collectBonusCount.Value += 1;
                break;
            case UIPositionActive.OptionType.energyBoost:
                ChargeBoostCount.Value += 1;
                break;
            case UIPositionActive.OptionType.bulletBoost:
                bulletBoostCount.Value += 1;
                break;
            case UIPositionActive.OptionType.allBoost:
                AttackBoostCount.Value += 1;
                collectBonusCount.Value += 1;
                ChargeBoostCount.Value += 1;
                bulletBoostCount.Value += 1;
                break;
            default:
                break;
        }
    }
}
