/*
 * Fires enemy bullet patterns from this object's position for testing. Start gets the EnemyManager
 * and GameAction singletons, computes an on-screen box from 5% to 95% of the viewport, and watches
 * count and shot. A change in count applies the pack enemyPackDatas[count]: SetEnemyBulletType
 * writes randomized parameters into EnemyManager, SetStates copies them back, and then the timer
 * restarts. SetBulletTimer calls CreateBullet createCount times while the object is inside the
 * box, and CreateBullet hands each pattern to the EnemyBulletPuttern singleton.
 */
using System;
using System.Collections.Generic;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class DanmakuTest : MonoBehaviour
{
    private GameAction action;
    [SerializeField] private float rate;
    [SerializeField] private float aimAngle;
    /// <summary>
    /// Reset to 180 each time the timer starts, and advanced on every shot for the loop pattern.
    /// </summary>
    [SerializeField] private float loopAngle;
    [SerializeField] float distanceX = 10;
    [SerializeField] float distanceY = 10;
    private EnemyManager enemyManager;
    public int way = 1;
    public int shotCount;
    public int shotAngle;
    public int createCout;
    public float shotWait;
    public float rotDuration;
    private EnemyData.Bullet bulletType;
    /// <summary>
    /// Sets bullet speed through InverseLerp, and its parity chooses the branch of the mix pattern.
    /// </summary>
    [SerializeField] private int index;
    /// <summary>
    /// Index into enemyPackDatas; changing it reapplies the pack and restarts firing.
    /// </summary>
    [SerializeField] private int count;
    public bool middleSize;
    /// <summary>
    /// Any change restarts the timer with the current createCout.
    /// </summary>
    public bool shot;
    private Vector3 max;
    private Vector3 min;
    /// <summary>
    /// The current firing subscription, disposed before a new one replaces it.
    /// </summary>
    IDisposable timer;
    /// <summary>
    /// Chooses the random range that SetEnemyBulletType uses.
    /// </summary>
    public PlayerManager.Gamelevel level;
    public List<EnemyPackData> enemyPackDatas;

    float speedMulty;
    float helthMulty;
    public float num;
    public int sun;
    public float speed;

    void Start()
    {
        enemyManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<EnemyManager>.Instance;
        action = KanKikuchi.AudioManager.SingletonMonoBehaviour<GameAction>.Instance;
        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.95f, 0.95f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.05f, 0.05f));

        // UniRx's ObserveEveryValueChanged also emits the current value, so the pack at index
        // count is applied at start, and count must be a valid index.
        this.ObserveEveryValueChanged(_ => count).Subscribe(_ =>
       {
           SetEnemyBulletType(enemyPackDatas[count]);
           SetStates();
           SetBulletTimer(createCout);
           Debug.Log("cc");
       }).AddTo(this.gameObject);

        this.ObserveEveryValueChanged(_ => shot).Subscribe(_ =>
       {
           SetBulletTimer(createCout);
       }).AddTo(this.gameObject);

    }

    public void SetBulletTimer(int createCount)
    {
        Debug.Log("timer" + createCount.ToString());
        UnityEngine.Random.Range(0, 1);

        loopAngle = 180;

        timer?.Dispose();
        // The first tick comes after rotDuration*1.1 seconds, then one every enemyShotWait
        // seconds, read once here. Ticks with the object outside the box are dropped before Take,
        // so they do not count toward createCount.
        timer = Observable.Timer(TimeSpan.FromSeconds(rotDuration * 1.1f), TimeSpan.FromSeconds(enemyManager.enemyShotWait))
          .Where(_ => min.x < transform.position.x && transform.position.y > min.y && max.x > transform.position.x &&
             max.y > transform.position.y)
          .Take(createCount)
          .Subscribe(_ =>
          {
              // With createCount 4 the angle goes 225, 270, 315, 360. It is advanced before each
              // shot, so the whole run sweeps 180 degrees.
              loopAngle += 180f / createCount;
              Debug.Log(loopAngle);
              CreateBullet(transform.position, bulletType, shotCount, shotAngle, middleSize);
          })
          .AddTo(this.gameObject);


    }

    #region 軌道
    public void CreateBullet(Vector2 pos, EnemyData.Bullet enemyData, int count, float ShotAngle, bool middleSize)
    {
        // Speed falls from 150 at index 0 to 30 at index enemyCreateCount or above. For example,
        // index 5 of 10 gives t 0.5 and a speed of 90.
        float t = Mathf.InverseLerp(0, enemyManager.enemyCreateCount, index);
        float bulletSpeed = Mathf.Lerp(150, 30, t);

        Debug.Log("cb");
        switch (enemyData)
        {
            default:
                break;
            case EnemyData.Bullet.straight:
                SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(pos, count, ShotAngle, bulletSpeed, middleSize);
                break;
            case EnemyData.Bullet.lockon:
                //標準球
                float lockonAngle0 = GetAim(transform.position, SingletonMonoBehaviour<PlayerManager>.Instance.playerPosition.Value);
                // The aim angle toward the player is passed negated.
                SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(pos, count, ShotAngle, -lockonAngle0, middleSize);
                break;
            case EnemyData.Bullet.randam:
                // Overwrites the shared shot speed with an integer from 2 to 9, since the maximum
                // of the int overload of Random.Range is exclusive. Then it fires count single
                // bullets, each at a random angle from 0 to 359.
                enemyManager.enemyShotSpeed = UnityEngine.Random.Range(2, 10);
                for (int i = 0; i < count; i++)
                {
                    var randamAngle = UnityEngine.Random.Range(0, 360);
                    SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(pos, 1, 360, randamAngle, middleSize);
                }
                break;
            case EnemyData.Bullet.loop:
                //渦巻球
                float lockonAngle3 = GetAim(transform.position, SingletonMonoBehaviour<PlayerManager>.Instance.playerPosition.Value);
                // Fires one bullet at the negated aim angle plus the current loopAngle.
                SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(pos, 1, 360, -lockonAngle3 + loopAngle, middleSize);
                break;
            case EnemyData.Bullet.mix:
                // Aims at shotTarget, not at playerPosition.
                float lockonAngle4 = GetAim(transform.position, SingletonMonoBehaviour<PlayerManager>.Instance.shotTarget.Value);
                if (index % 2 == 0)
                {
                    // 4 is even, so this always becomes 3 bullets at 45, fired with bulletSpeed
                    // and middleSize forced to true.
                    count = 4;
                    float rotAngle = 80;
                    if (count % 2 == 0)
                    {
                        count = 3;
                        rotAngle = 45;
                    }
                    SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(pos, count, rotAngle, bulletSpeed, true);
                }
                else
                {
                    SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(pos, count, ShotAngle, -lockonAngle4, middleSize);
                }
                break;
            case EnemyData.Bullet.doubleLoop:
                break;
        }
    }

    public void SetStates()
    {
        // Reads back the values that SetEnemyBulletType just wrote to EnemyManager.
        shotCount = enemyManager.shotCount;
        shotAngle = this.enemyManager.shotAngle;
        rotDuration = enemyManager.rotDuration;
        createCout = enemyManager.shotRepeat;
        bulletType = enemyManager.bullet;
        middleSize = enemyManager.middleSize;
    }

    public Vector2 SetDistance(float distance, float angle, Vector2 start)
    {
        var pos = start;

        // A polar offset: angle 0 moves along +x and 90 along +y. For example, distance 2 at 90
        // adds (0, 2).
        pos.x += distance * Mathf.Cos(angle * Mathf.Deg2Rad);
        pos.y += distance * Mathf.Sin(angle * Mathf.Deg2Rad);

        return pos;
    }

    public float GetAim(Vector2 from, Vector2 to)
    {
        float x = to.x - from.x;

        float y = to.y - from.y;

        // Degrees in (-180, 180], with 0 pointing along +x.
        return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
    }
    #endregion

    public void SetEnemyBulletType(EnemyPackData enemyData)
    {
        // An unlisted level keeps 0, which picks the lower bound of every range.
        float saveRate = 0;
        switch (level)
        {
            case PlayerManager.Gamelevel.normal:
                saveRate = UnityEngine.Random.Range(0f, 0.2f);
                break;
            case PlayerManager.Gamelevel.hard:
                saveRate = UnityEngine.Random.Range(0.2f, 0.5f);
                break;
            case PlayerManager.Gamelevel.extra:
                saveRate = UnityEngine.Random.Range(0.5f, 1f);
                break;
            case PlayerManager.Gamelevel.oneshot:
                saveRate = UnityEngine.Random.Range(0f, 1f);
                break;
            case PlayerManager.Gamelevel.test:
                saveRate = UnityEngine.Random.Range(0f, 1f);
                break;
            default:
                break;
        }

        enemyManager.middleSize = enemyData.middleSize;
        // One saveRate drives every Lerp, so the parameters rise together. For example, shotCount
        // (3, 9) with saveRate 0.5 gives 6.
        enemyManager.shotCount = (int)Mathf.Round(Mathf.Lerp(enemyData.shotCount.x, enemyData.shotCount.y, saveRate));
        enemyManager.shotAngle = (int)Mathf.Round(Mathf.Lerp(enemyData.shotAngle.x, enemyData.shotAngle.y, saveRate));
        enemyManager.shotRepeat = (int)Mathf.Round(Mathf.Lerp(enemyData.shotRepeat.x, enemyData.shotRepeat.y, saveRate));
        // Shot speed comes from this object's speed field, not from the pack, and move speed is
        // half of it.
        enemyManager.enemyShotSpeed = speed;
        enemyManager.enemyShotWait = Mathf.Lerp(enemyData.enemyShotWait.x, enemyData.enemyShotWait.y, saveRate);
        enemyManager.enemyMoveSpeed = enemyManager.enemyShotSpeed / 2;
        enemyManager.bullet = enemyData.bulletType;
    }
}
