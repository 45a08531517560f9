/*
 * Drives a boss's bullet firing. When the game enters battle or the boss recovers from stun, it
 * copies firing settings from EnemyManager and starts a repeating timer that fires patterns
 * through EnemyBulletPuttern. The timer fires createCout shots shotWait seconds apart after a
 * half-second lead, waits patternDelay, then repeats with refreshed settings. A stun stops the
 * timer, and all subscriptions share one CompositeDisposable that is cleared on disable.
 */
using System;
using UnityEngine;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UnityEngine.SceneManagement;
using UniRx;

public class BossAction : MonoBehaviour
{
    private EnemyManager enemyManager;

    private float loopAngle;
    [SerializeField]
    private float rate;
    [SerializeField]
    private float aimAngle;
    public int way=1;
    [SerializeField]
    private float duration;
    private bool middleSize;
    public int shotCount;
    public int shotAngle;
    public int createCout;
    public int enemyCount;
    public float shotWait;
    private EnemyData.Bullet bulletType;
    private int index;
    private Vector2 startPos;

    private readonly CompositeDisposable disposables = new CompositeDisposable();
    private PlayerManager playerManager;
    private IDisposable timer;

    void Awake()
    {
        playerManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance;
        enemyManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<EnemyManager>.Instance;
    }

    void Start()
    {

    }

    void OnEnable()
    {
        // ObserveEveryValueChanged also reports the starting value, so a boss enabled while
        // already stunned has its timer dropped at once.
        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value).Where(stan => stan)
        .Subscribe(_ =>
        {
            timer?.Dispose();
            timer = null;
        })
        .AddTo(disposables);

        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value).Where(stan => !stan).Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
        .Subscribe(_ =>
        {
            // The null check keeps the end of a stun from restarting a pattern that the
            // battle-state subscription has already started.
            if (timer == null)
            {
                SetStates();
                SetBulletTimer(createCout);
            }
        })
        .AddTo(disposables);

        // Entering battle always restarts from scratch, replacing any running timer.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value).Where(state => state == PlayerManager.GameState.battle)
        .Subscribe(_ =>
        {
            timer?.Dispose();
            timer = null;

            SetStates();
            SetBulletTimer(createCout);
        })
        .AddTo(disposables);
    }

    /// <summary>
    /// CreateBullet呼び出し用アクション設定
    /// </summary>
    public void SetBulletTimer(int createCount, float patternDelay=1f)
    {
        timer?.Dispose();

        if (createCount <= 0) return;

        IObservable<long> CreateTimer(System.TimeSpan dueTime, System.TimeSpan period)
        {

            // Time is summed from unscaled frame times only on frames that are in battle,
            // unstunned and unpaused, so pauses and stuns freeze the schedule. Past dueTime, the
            // index is (t - due) / period, truncated: with due 0.5 and period 0.2, t 0.5 gives 0
            // and t 0.75 gives 1. DistinctUntilChanged fires each index once, and a long frame can
            // skip an index.
            return Observable.EveryUpdate()
                .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                .Where(_ => !enemyManager.stan.Value)
                .Where(_ => !playerManager.GamePause)
                .Select(_ => UnityEngine.Time.unscaledDeltaTime)
                .Scan(0f, (acc, dt) => acc + dt)
                .SkipWhile(t => t < dueTime.TotalSeconds)
                .Select(t => (long)((t - dueTime.TotalSeconds) / period.TotalSeconds))
                .DistinctUntilChanged();
        }

        int patternCount = createCount;
        System.Action<long> action = (shotIndex) => {
            // Each shot turns loopAngle by shotAngle / patternCount, backwards when loopReverse is
            // set. With shotAngle 90 and patternCount 3, it moves 30 degrees per shot. loopAngle
            // is never reset, so it keeps turning across patterns.
            loopAngle += enemyManager.loopReverse ?
                -shotAngle / (float)patternCount
                : shotAngle / (float)patternCount;

            KanKikuchi.AudioManager.SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(transform.position, bulletType, shotCount, shotAngle, enemyCount, index, middleSize,
                loopAngle, transform.eulerAngles.z-90);
        };

        IObservable<long> RepeatTimer(long createCount)
        {
            // Defer reruns SetStates on every repeat, but Take still uses the createCount passed
            // in here. LastOrDefault waits for the last shot, then Delay adds patternDelay before
            // RepeatSafe subscribes again.
            return Observable.Defer(() =>
            {
                SetStates();
                return CreateTimer(System.TimeSpan.FromSeconds(0.5), System.TimeSpan.FromSeconds(shotWait))
                    .Take((int)createCount)
                    .Do(action)
                    .LastOrDefault()
                    .Delay(System.TimeSpan.FromSeconds(patternDelay));
            });
        }

        timer = RepeatTimer(createCount).RepeatSafe().Subscribe().AddTo(disposables);
    }

    /// <summary>
    /// ステータスセット
    /// </summary>
    public void SetStates()
    {
        shotCount = enemyManager.shotCount;
        shotAngle = enemyManager.shotAngle;
        createCout = enemyManager.shotRepeat;
        bulletType = enemyManager.bullet;
        middleSize = enemyManager.middleSize;
        enemyCount = enemyManager.enemyCreateCount;
        shotWait = enemyManager.enemyShotWait;
        index = enemyManager.createIndex.Value;

        //ターゲット
        if (index == 0)
            KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.shotTarget.Value = KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance.playerPosition.Value;


        startPos = transform.position;

    }

    void OnDisable()
    {
        // Clear is used instead of Dispose, so the bag accepts new subscriptions on the next
        // OnEnable.
        disposables.Clear();
        timer?.Dispose();

    }

    void OnDestroy()
    {
        disposables.Dispose();
        timer?.Dispose();
    }
}
