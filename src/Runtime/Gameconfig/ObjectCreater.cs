/*
 * Spawns pooled enemies in waves during battle, driven by a countdown in timer. The countdown
 * drops by deltaTime times PlayerManager's gameSpeed each frame while in battle and while create
 * is false. When it reaches zero or below, it either spawns one enemy at EnemyManager's
 * onePosition and restarts with enemyCreateDuration, or, once createIndex has reached
 * enemyCreateCount, picks a new body and enemy pack, writes that pack's shot settings into
 * EnemyManager and waits enemyWaveCreateWait. Entering battle resets the index and waits a wave
 * delay before the first spawn. EnemyWaveCreate is a separate timed spawner.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using System;
using System.Linq;

public class ObjectCreater : MonoBehaviour
{
    [SerializeField] GameObject obj;
    public float timer;
    GameAction action;

    [SerializeField] List<EnemyPackData> enemyPackDatas;
    [SerializeField] int count;
    /// <summary>
    /// While true, the countdown is frozen, so no spawns happen.
    /// </summary>
    [SerializeField] bool create;
    [SerializeField] Unit normalEnemy;

    EnemyManager enemyManager;
    protected UnitPool _normaPool;

    private IDisposable waiter;
    private void Start()
    {
        enemyManager = EnemyManager.Instance;

        _normaPool = new UnitPool(normalEnemy);

        // Warms the pool with five instances, up to five per frame, before they are needed.
        _normaPool.PreloadAsync(5, 5)
                .Subscribe()
                .AddTo(gameObject);

        action = GameAction.Instance;

        var index = UnityEngine.Random.Range(0, enemyManager.enemyBodyTypes.Length);
        enemyManager.bodyNumber.Value = index;

        // ObserveEveryValueChanged only emits when timer changes. Every branch sets timer back to
        // a wait value, which re-arms the check for the next time it drops to zero.
        this.ObserveEveryValueChanged(_ => timer)
            .Where(_ => PlayerManager.Instance.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a <= 0)
            .Subscribe(_ =>
            {
                // Once createIndex reaches enemyCreateCount, the wave is over. With a count of 5,
                // for example, five single spawns happen, and then this branch prepares the next
                // wave instead of spawning.
                if (enemyManager.createIndex.Value >=  enemyManager.enemyCreateCount)
                {
                    enemyManager.bodyNumber.Value = UnityEngine.Random.Range(0, enemyManager.enemyBodyTypes.Length);

                    var enemyIndex = UnityEngine.Random.Range(0,enemyPackDatas.Count);

                    var enemyData = enemyPackDatas[enemyIndex];

                    SetEnemyBulletType(enemyData);

                    enemyManager.createIndex.Value = 0;
                    // The next wave spawns from wherever the boss is at this moment.
                    enemyManager.onePosition = enemyManager.boss.transform.position;
                    timer = enemyManager.enemyWaveCreateWait;
                    return;
                }
                else
                {
                    timer =  enemyManager.enemyCreateDuration;
                    CreateEnemy(enemyManager.onePosition);
                    enemyManager.createIndex.Value++;
                }

            }).AddTo(gameObject);



        // Because the decrement is scaled by gameSpeed, an impact that lowers gameSpeed also slows
        // enemy spawning.
        this.UpdateAsObservable().Where(_ => PlayerManager.Instance.gameState.Value == PlayerManager.GameState.battle)
                                .Where(_ => !create)
                                .Subscribe(_ =>
        {
            timer -= Time.deltaTime * PlayerManager.Instance.gameSpeed;
        }).AddTo(gameObject);

        PlayerManager.Instance.gameState
            .Where(s => s == PlayerManager.GameState.battle)
            .Subscribe(_ =>
            {
                enemyManager.createIndex.Value = 0;
                enemyManager.bodyNumber.Value = UnityEngine.Random.Range(0,enemyManager.enemyBodyTypes.Length);
                enemyManager.onePosition = enemyManager.boss.transform.position;
                timer = enemyManager.enemyWaveCreateWait;
            }).AddTo(this);

    }

    public void EnemyWaveCreate()
    {
        var waitTime = enemyManager.enemyWaveCreateWait;

        // Every waitTime seconds until the object is disabled, spawns enemyCreateCount times
        // enemyLevel enemies at the boss. waitTime is read once, so later changes to
        // enemyWaveCreateWait do not affect a running waiter.
        waiter = Observable
            .Timer(TimeSpan.FromSeconds(waitTime))
            .RepeatUntilDisable(gameObject)
            .Subscribe(_ =>
            {
                CreateEnemy(enemyManager.boss.transform.position,(enemyManager.enemyCreateCount * enemyManager.enemyLevel.Value));
            }).AddTo(gameObject);
    }



    /// <summary>
    /// Loops create times; zero or a negative value spawns nothing.
    /// </summary>
    public void CreateEnemy(Vector2 pos,int create = 1)
    {
        for(var i = 0; i < create;i++)
        {
            SetEnemy(pos);
        }
    }

    public void SetEnemyBulletType(EnemyPackData enemyData)
    {
        var bulletRandom = 0f;

        enemyManager.move = RandomMoveEnum();

        switch (enemyManager.move)
        {
            case EnemyData.Move.RotCounterClockWise:
            case EnemyData.Move.RotClockWise:
                enemyManager.rotDuration = 1f;
                break;
            default:
                enemyManager.rotDuration = 0f;
                break;
        }

        // bulletRandom picks where each shot setting falls between the pack's x and y; higher
        // levels pick from higher in that range.
        var level = PlayerManager.Instance.gameLevel.Value;
        switch (level)
        {
            case PlayerManager.Gamelevel.normal:
                bulletRandom = UnityEngine.Random.Range(0f,0.2f);
                break;
            case PlayerManager.Gamelevel.hard:
                bulletRandom = UnityEngine.Random.Range(0.2f,0.5f);
                break;
            case PlayerManager.Gamelevel.extra:
                bulletRandom = UnityEngine.Random.Range(0.5f,1f);
                break;
            case PlayerManager.Gamelevel.oneshot:
                bulletRandom = UnityEngine.Random.Range(0f,1f);
                break;
            case PlayerManager.Gamelevel.test:
                bulletRandom = UnityEngine.Random.Range(0f,1f);
                break;
        }

        enemyManager.middleSize = enemyData.middleSize;
        // For example, shotCount (4, 10) with bulletRandom 0.5 lerps to 7; RoundToInt turns the
        // float into a whole count.
        enemyManager.shotCount = Mathf.RoundToInt(Mathf.Lerp(enemyData.shotCount.x,enemyData.shotCount.y,bulletRandom));
        enemyManager.shotAngle = Mathf.RoundToInt(Mathf.Lerp(enemyData.shotAngle.x,enemyData.shotAngle.y,bulletRandom));
        enemyManager.shotRepeat = Mathf.RoundToInt(Mathf.Lerp(enemyData.shotRepeat.x,enemyData.shotRepeat.y,bulletRandom));
        enemyManager.enemyShotSpeed = Mathf.Lerp(enemyData.enemyShotSpeed.x,enemyData.enemyShotSpeed.y,bulletRandom);
        enemyManager.enemyShotWait = Mathf.Lerp(enemyData.enemyShotWait.x,enemyData.enemyShotWait.y,bulletRandom);
        // Move speed is tied to half the shot speed.
        enemyManager.enemyMoveSpeed =  enemyManager.enemyShotSpeed / 2;
        enemyManager.bullet = enemyData.bulletType;
    }

    /// <summary>
    /// Passes the pool's Return to the unit so it can give itself back, and sets the position
    /// before activating it.
    /// </summary>
    public void SetEnemy(Vector2 pos)
    {
        var enemyObj = _normaPool.Rent();
        enemyObj.transform.position = pos;
        enemyObj.ObjectPlay(_normaPool.Return);
        enemyObj.gameObject.SetActive(true);
    }

    EnemyData.Move RandomMoveEnum()
    {
        // Picks uniformly among all Move values. Random.Range with ints excludes the upper bound,
        // so index stays inside the array.
        EnemyData.Move[] array = ((IEnumerable<EnemyData.Move>)Enum.GetValues(typeof(EnemyData.Move))).ToArray();
        int index = UnityEngine.Random.Range(0, array.Length);
        return array[index];
    }
}
