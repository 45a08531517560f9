/*
 * A pooled enemy unit that reconfigures itself from the EnemyManager singleton on every OnEnable.
 * It takes its body, stats, movement pattern and bullet settings, then places and orients itself
 * relative to the boss or a spawn point. Behaviour then runs on UniRx streams that are all added
 * to one CompositeDisposable. An entry fade ends by setting actionReady, which gates movement, the
 * delayed turn toward an aim angle and the timed bullet volleys. Hits lower hp or set hit, and a
 * stream watching hp calls ColliderHit to fade out, drop energy and deactivate. OnDisable clears
 * the streams and death tweens so the next activation starts from scratch.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using DG.Tweening;
using KanKikuchi.AudioManager;
using KanKikuchi;


/// <summary>
/// action, collider2d, hit, bulletManager, GetOrCreateSubject and IsOnScreen are not declared here,
/// so they come from BattleUnit or its bases.
/// </summary>
public class Zako : BattleUnit
{
    public ParticleSystem ps;
    public SpriteRenderer sprite;
    public SpriteRenderer outLine;
    /// <summary>
    /// Base speed set by SetStates. moveSpeed is the live value that the stun, each volley and
    /// volley completion overwrite.
    /// </summary>
    public float speed;
    public float moveSpeed;
    private PlayerManager playerManager;
    private bool wait;

    /// <summary>
    /// Holds every per-activation stream, including the bullet timer. OnEnable adds a fresh set
    /// each time, so OnDisable must clear it.
    /// </summary>
    private CompositeDisposable subscriptions = new CompositeDisposable();

    [SerializeField] private float distanceX = 10;
    [SerializeField] private float distanceY = 10;
    /// <summary>
    /// Grows from 0 by deltaTime*moveSpeed*gameSpeed, so faster units turn faster.
    /// </summary>
    [SerializeField] private float rate;//弾発射　回転割合
    [SerializeField] private float aimAngle;//弾発射　向き
    /// <summary>
    /// Elapsed entry-animation time, scaled by gameSpeed and reset to 0 in OnEnable.
    /// </summary>
    [SerializeField] private float duration;
    /// <summary>
    /// Becomes true once a delay-type unit has moved far enough from startPos, which starts its
    /// turn.
    /// </summary>
    [SerializeField] private bool aim;
    [SerializeField] private Material baseMat;
    [SerializeField] private Material hitEffect;
    /// <summary>
    /// False during the entry fade. Movement, turning and volleys all wait for it.
    /// </summary>
    private bool actionReady;
    private bool middleSize;

    [SerializeField] private GameObject frameObj;
    [SerializeField] private SpriteMask spriteMask;
    private EnemyManager enemyManager;
    [SerializeField] private int hp = 1;
    public int way = 1;
    public int shotCount;
    public int shotAngle;
    public int createCout;
    public int enemyCount;
    public float shotWait;
    public float rotDuration;
    private EnemyData.Move moveType;
    private EnemyData.Bullet bulletType;
    /// <summary>
    /// World-space corners of the 5%–95% viewport area. The bullet timer only fires while the unit
    /// is inside them.
    /// </summary>
    private Vector3 max;
    private Vector3 min;
    private Vector3 screenMin;
    private Vector3 screenMax;

    //ステータス
    [SerializeField] private float speedMulty;//速度
    [SerializeField] private float helthMulty;//体力

    /// <summary>
    /// Minimum gap between HitChaiser shots, enforced by ThrottleFirst.
    /// </summary>
    [SerializeField] private float cooldownSeconds = 0.25f;
    /// <summary>
    /// Set by the death overload of ColliderHit so the damage-death stream fires only once per
    /// activation.
    /// </summary>
    public bool dead;
    private Tween fadeTween;
    private Tween battleEndFadeTween;
    private Tween hitAnimation;
    /// <summary>
    /// Starting heading from UnitMove, in degrees, and the start value of the turn lerp.
    /// </summary>
    private float angle;
    /// <summary>
    /// Rotation offset accumulated per volley and passed to CreateBullet.
    /// </summary>
    private float loopAngle;
    private Vector2 startPos;
    /// <summary>
    /// Spawn order within the wave, copied from createIndex. It picks the spawn side and spreads
    /// Circle placements.
    /// </summary>
    private int index;


    protected override void Awake()
    {
        base.Awake();
        if (playerManager == null)
        {
            playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        }
        // Restores the body material in case a hit flash left hitEffect on the sprite.
        if (sprite.material != baseMat)
        {

            sprite.material = baseMat;
        }
        if (hitAnimation != null)
        {

            // Kill(true) completes the delayed call first, so its callback also puts baseMat back.
            hitAnimation.Kill(true);
        }
        if (enemyManager == null)
        {
            enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
        }
        if (action == null)
        {
            action = SingletonMonoBehaviour<GameAction>.Instance;
        }
        // Converts viewport corners to world points once the camera is known.
        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.95f, 0.95f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.05f, 0.05f));
        screenMin = action.playerInput.camera.ViewportToWorldPoint(Vector2.zero);
        screenMax = action.playerInput.camera.ViewportToWorldPoint(Vector2.one);
    }
    //これ開始時に行う
    protected override void Start()
    {
        base.Start();
        // Recomputed after base.Start in case the camera changed since Awake.
        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.95f, 0.95f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.05f, 0.05f));
    }


    protected override void OnEnable()
    {
        base.OnEnable();
        // A zero-length fade instantly restores the outline alpha that the death or battle-end
        // fade brought to 0.
        outLine.DOFade(1, 0);
        collider2d.enabled = true;
        // The sprite starts fully masked. The entry stream lowers the cutoff to 0.
        spriteMask.alphaCutoff = 1;
        hit = false;
        aim = false;
        rate = 0;
        Color f = sprite.color;
        f.a = 0;
        sprite.color = f;
        duration = 0;
        actionReady = false;
        sprite.enabled = true;
        loopAngle = 0;
        // Must run before UnitMove and SetBulletTimer, which read index, createCout and
        // rotDuration set here.
        SetStates();
        UnitMove(SingletonMonoBehaviour<EnemyManager>.Instance.move);
        SetBulletTimer(createCout);
        SetupSubscriptions();
    }
    private void SetupSubscriptions()
    {
        this.UpdateAsObservable()
            .Where(_ => sprite.enabled)
            .Where(_ => actionReady)
            .Subscribe(_ =>
            {
                // Despawn margins are asymmetric. For example, viewport y of -0.3 or x of 1.3
                // deactivates the unit, while y of 1.15 does not.
                var pos = (Vector2)action.playerInput.camera.WorldToViewportPoint(transform.position);
                if (pos.y < -0.25f || 1.2f < pos.y || pos.x < -0.25f || 1.25f < pos.x)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    // A unit held by the impact shot stays frozen in place.
                    if (hit)
                    {
                        return;
                    }
                    // Moves along the unit's local x axis, so a heading of -90 travels straight
                    // down the screen.
                    var x = gameObject.transform.rotation * new Vector3(moveSpeed, 0, 0);
                    transform.position = transform.position + x * Time.deltaTime * playerManager.gameSpeed;
                }
            })
            .AddTo(subscriptions);
        //プレイヤー停止時
        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
            .Where(_ => 0 < hp)
            .Where(a => a)
            .Subscribe(_ =>
            {
                // Runs when the stun value switches to true while the unit is alive. For example,
                // speed 5 gives moveSpeed 1.
                moveSpeed = speed / 5;
            })
            .AddTo(subscriptions);
        //エネミー登場時の攻撃準備　その１追跡
        this.UpdateAsObservable()
            .Where(_ => sprite.enabled)
            .Where(_ => aim)
            .Where(_ => moveType == EnemyData.Move.delayLock || moveType == EnemyData.Move.delayStaraight)
            .Where(_ => rate <= enemyManager.rotDuration)
            .Where(_ => actionReady)
            .Subscribe(_ =>
            {
                // Mathf.Lerp clamps its t to 0..1. The heading therefore reaches aimAngle at rate
                // 1, and delayLock keeps re-aiming at the player until rate passes rotDuration.
                rate += Time.deltaTime * moveSpeed * playerManager.gameSpeed;
                switch (moveType)
                {
                    case EnemyData.Move.delayStaraight:
                        aimAngle = -90;
                        break;
                    case EnemyData.Move.delayLock:
                        // Recomputed every frame, so the heading follows the player while turning.
                        aimAngle = GetAim(transform.position, playerManager.playerPosition.Value);
                        break;
                }
                var z = Mathf.Lerp(angle, aimAngle, rate);
                transform.eulerAngles = new Vector3(0f, 0f, z);
            })
            .AddTo(subscriptions);
        //エネミー登場時の攻撃準備　その１追跡終了
        this.UpdateAsObservable()
            .Where(_ => sprite.enabled)
            .Where(_ => !aim)
            .Where(_ => moveType == EnemyData.Move.delayLock || moveType == EnemyData.Move.delayStaraight)
            .Where(_ => actionReady)
            .Subscribe(_ =>
            {
                //移動距離検知後
                var distance = (startPos - (Vector2)transform.position).sqrMagnitude;
                // Compares squared distance. 12 corresponds to about 3.46 units, so a unit 3.5
                // units from startPos (12.25) starts aiming.
                if (12 < distance)
                {
                    aim = true;

                }

            })
            .AddTo(subscriptions);
        //登場演出のアルファ値を下げる
        this.UpdateAsObservable()
            .Where(_ => duration < SingletonMonoBehaviour<EnemyManager>.Instance.startAnimationDuration)
            .Where(_ => !actionReady)
            .Subscribe(_ =>
            {
                duration += Time.deltaTime * playerManager.gameSpeed;
                // With startAnimationDuration 0.5 and duration 0.25, t is 0.5 and the mask cutoff
                // is 0.5.
                var t = Mathf.InverseLerp(0, SingletonMonoBehaviour<EnemyManager>.Instance.startAnimationDuration, duration);
                var a = Mathf.Lerp(1, 0, t);
                spriteMask.alphaCutoff = a;
            })
            .AddTo(subscriptions);
        //登場アニメメーション終了
        this.UpdateAsObservable()
            .Where(_ => SingletonMonoBehaviour<EnemyManager>.Instance.startAnimationDuration <= duration)
            .Where(_ => !actionReady)
            .DelayFrame(12)
            .Subscribe(_ =>
            {
                Color tempcolor = sprite.color;
                tempcolor.a = 1;
                sprite.color = tempcolor;
                actionReady = true;
            })
            .AddTo(subscriptions);
        //インパクトショットの衝突判定
        playerManager.inpactAttack.ObserveEveryValueChanged(a => a.Value)
        .Where(a => a)
        .Where(_ => !hit)
       .Subscribe(_ =>
       {
           var pos = (Vector2)action.playerInput.camera.WorldToViewportPoint(transform.position);
           if (0 < pos.y && pos.y < 1 && 0 < pos.x && pos.x < 1)
           {
               hit = true;
               sprite.enabled = false;
               SingletonMonoBehaviour<BulletManager>.Instance.HormingBullet(transform.position, 0, playerManager.optionBulletCount.Value);
           }
       })
       .AddTo(subscriptions);

        // When the impact shot turns off, units it caught that are still active die through the
        // death overload.
        playerManager.inpactAttack.ObserveEveryValueChanged(a => a.Value)
        .Where(a => !a)
        .Where(_ => hit)
        .Where(_ => gameObject.activeSelf)
       .Subscribe(_ =>
       {
           ColliderHit(false);
       })
       .AddTo(subscriptions);
        //ダメージ死亡
        this.UpdateAsObservable()
            .Where(_ => !hit)
            .Where(_ => hp <= 0)
            .Where(_ => !dead)
            .Subscribe(_ =>
            {
                ColliderHit(false);
            })
            .AddTo(subscriptions);
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleEnd)
            .Subscribe(_ =>
            {
                sprite.enabled = false;
                collider2d.enabled = false;
                // Killing any earlier fade keeps a single pending deactivation.
                battleEndFadeTween?.Kill();
                battleEndFadeTween = outLine.DOFade(0f, 1).SetEase(Ease.OutCirc).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    battleEndFadeTween = null;
                });
            })
            .AddTo(subscriptions);
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
           .Where(a => a == PlayerManager.GameState.battleStart)
           .Subscribe(_ =>
           {
               gameObject.SetActive(false);
           })
           .AddTo(subscriptions);
    }
    //弾にあったった
    protected override void OnBulletHit(Collider2D target)
    {
        // Damage is the player's current damage value, applied per hit.
        int damge = playerManager.damage.Value;
        switch (target.gameObject.layer)
        {
            case 8:
                //自機通常弾ヒット=>爆発
                GetOrCreateSubject(SkillType.HitChaiser).OnNext(UniRx.Unit.Default);
                //ヒットアニメーション
                HitAnimation();
                hp -= damge;
                // The normal bullet is consumed. The tentacle bullet below is left active.
                target.gameObject.SetActive(false);
                break;
            case 9:
                //テンタクル弾ヒット
                HitAnimation();
                hp -= damge;
                break;
            case 14:
                //クラッシュ
                hp = 0;
                break;
            case 15:
                //インパクトショット=>赤弾
                hit = true;
                // Energy count is a*z. For example, boostCollectDistance 5 gives t 0.5, Lerp gives
                // 1.5, and Round gives a=2. The int Random.Range returns 0 or 1, so z is 1 or 2
                // and the drop is 2 or 4.
                var t = Mathf.InverseLerp(0f, 10, playerManager.boostCollectDistance.Value);
                var a = (int)Mathf.Round(Mathf.Lerp(1, 2, t));
                var z = UnityEngine.Random.Range(0, 2) + 1;
                DropEnergy(z * a);
                break;
            case 12:
                //プレイヤー衝突
                if (playerManager.playerHit.Value) { return; }
                playerManager.playerHit.Value = true;
                // The two-argument call selects the time-penalty overload, so the collision costs
                // the player timer 2 but does not kill this unit.
                ColliderHit(false, 2);
                break;
        }
        //残りHPがマイナスにならないようにする
        hp = Math.Max(0, hp);
    }
    //自機にぶつかった
    public override void ColliderHit(bool inpact = false, float time = 0)
    {
        {
            if (time < playerManager.limitTimer.Value)
            {
                playerManager.hitMinusCount.Value += time;
                playerManager.limitTimer.Value -= time;
            }
        }
    }
    /// <summary>
    /// ColliderHit(false) resolves here because C# prefers the candidate that needs no default
    /// argument.
    /// </summary>
    public override void ColliderHit(bool inpact = false)
    {
        // Set first so the damage-death stream stops re-triggering.
        dead = true;
        sprite.enabled = false;
        collider2d.enabled = false;
        fadeTween?.Kill();
        // The sprite hides at once, and the outline fade's completion deactivates the object after
        // 1 second.
        fadeTween = outLine.DOFade(0, 1).SetEase(Ease.OutCirc).OnComplete(() =>
        {
            gameObject.SetActive(false);
            fadeTween = null;
        });
        var t = Mathf.InverseLerp(0f, 10, playerManager.boostCollectDistance.Value);
        // Drop count is a+1. boostCollectDistance 0 gives 1 item, 5 gives 3 (Lerp 1.5 rounds to
        // 2), and 10 or more gives 4.
        var a = (int)Mathf.Round(Mathf.Lerp(0, 3, t));
        ps.Play();
        SingletonMonoBehaviour<SEManager>.Instance.Play("SE/AddENEMY_DEAD_CUSTUM2mp3");
        DropEnergy(a + 1);
        playerManager.userData.gekitui++;
        


    }
    public void SetBulletTimer(int createCount)
    {
        var w = UnityEngine.Random.Range(0, 1);
        var cc = createCount;
        var enemyCount = enemyManager.enemyCreateCount;
        // Integer division with a floor of 1. For example, 10/3 gives 3 volleys and 2/5 gives 1.
        var repeat = Math.Max(createCount / enemyCount, 1);
        // The first tick comes after rotDuration*1.1 seconds, then one every enemyShotWait
        // seconds. The interval is not multiplied by gameSpeed.
        Observable
            .Timer(
            TimeSpan.FromSeconds(rotDuration * 1.1f),
            TimeSpan.FromSeconds(enemyManager.enemyShotWait)
            )
            .Where(_ => min.x < transform.position.x && transform.position.y > min.y && max.x > transform.position.x && max.y > transform.position.y)
            .Where(_ => !hit)
            .Where(_ => actionReady)
            .Take(repeat)
            .Subscribe(_ =>
            {

                // An OverDrive tick still counts toward Take but fires nothing.
                if (playerManager.OverDrive.Value) { return; }
                var t = Mathf.InverseLerp(createCount, 0f, cc);
                var a = Mathf.Lerp(1, 0.25f, t);
                moveSpeed = speed * a;

                if (enemyManager.loopReverse)
                {
                    // Steps by shotAngle/repeat, so shotAngle 90 with 3 volleys turns 30 degrees
                    // per volley and 90 in total, in the direction set by loopReverse.
                    loopAngle -= (float)shotAngle / repeat;
                }
                else
                {
                    loopAngle += (float)shotAngle / repeat;
                }
                SingletonMonoBehaviour<EnemyBulletPuttern>.Instance.CreateBullet(transform.position, bulletType, createCount, shotAngle, enemyCount, index, middleSize, loopAngle, transform.eulerAngles.z);

            }, () =>
            {

                // The completion runs after the last counted volley and restores full speed.
                moveSpeed = speed;
            })
            .AddTo(subscriptions);
    }
    public void SetStates()
    {
        // SetBody runs first because it sets speedMulty and helthMulty, which are used on the next
        // lines.
        SetBody(enemyManager.enemyBodyTypes[enemyManager.bodyNumber.Value]);
        speed = enemyManager.enemyMoveSpeed * speedMulty;
        moveSpeed = speed;
        // The level multiplies twice. For example, hp 2, level 3 and helthMulty 1.5 give 2*3*1.5*3
        // = 27.
        hp = (int)Mathf.Round(enemyManager.hp * enemyManager.enemyLevel.Value * helthMulty * enemyManager.enemyLevel.Value);
        shotCount = enemyManager.shotCount;
        shotAngle = enemyManager.shotAngle;
        rotDuration = enemyManager.rotDuration;
        moveType = enemyManager.move;
        createCout = enemyManager.shotRepeat;
        bulletType = enemyManager.bullet;
        middleSize = enemyManager.middleSize;
        enemyCount = enemyManager.enemyCreateCount;
        index = enemyManager.createIndex.Value;
        if (index == 0)
        {
            // The unit with index 0 stores the player's current position as the shot target.
            SingletonMonoBehaviour<PlayerManager>.Instance.shotTarget.Value = SingletonMonoBehaviour<PlayerManager>.Instance.playerPosition.Value;

        }
    }

    /// <summary>
    /// Polar offset in degrees with 0 along +x. For example, (0,0), 1.5 and -180 give about (-1.5,
    /// 0).
    /// </summary>
    public Vector2 SetStartPos(Vector2 pos, float distance, float angle)
    {
        float x = pos.x + distance * Mathf.Cos(angle * Mathf.Deg2Rad);
        float y = pos.y + distance * Mathf.Sin(angle * Mathf.Deg2Rad);
        pos = new Vector2(x, y);
        return pos;
    }
    /// <summary>
    /// Returns degrees in -180..180. Used as a z rotation, it points local +x from from toward to.
    /// </summary>
    public float GetAim(Vector2 from, Vector2 to)
    {
        float x = to.x - from.x;
        float y = to.y - from.y;
        return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
    }
    public void HitAnimation()
    {

        // The guard keeps overlapping hits from stacking flashes. The material swaps back after
        // 0.2 seconds.
        if (sprite.material == hitEffect) { return; }
        sprite.material = hitEffect;
        hitAnimation = DOVirtual.DelayedCall(0.2f, () =>
        {
            sprite.material = baseMat;
        }).SetEase(Ease.Linear).SetUpdate(false);
    }
    /// <summary>
    /// Measures from the collider's edge rather than its centre. With extents 0.5 and the player 3
    /// units to the right, the result is 2.5, rounded to one decimal.
    /// </summary>
    public float SetDistance()
    {
        var angle = GetAim(transform.position, playerManager.playerPosition.Value);
        // Repeat wraps the angle into 0..360. Cos and sin are unchanged, so only the range
        // differs.
        angle = Mathf.Repeat(angle, 360f);
        var center = (Vector2)transform.position;
        center.x += (collider2d.bounds.extents.x + collider2d.offset.x) * Mathf.Cos(angle * Mathf.Deg2Rad);
        center.y += (collider2d.bounds.extents.y + collider2d.offset.y) * Mathf.Sin(angle * Mathf.Deg2Rad);
        return Mathf.Round(System.MathF.Sqrt((center - playerManager.playerPosition.Value).sqrMagnitude) * 10) / 10;
    }
    public void DropEnergy(int count = 1)
    {
        // Item i gets a point i+1 units away in a random direction. The int Random.Range gives
        // -180..179 degrees, and both that point and the unit position go to CreateEnergyItem.
        for (int i = 0; i < count; i++)
        {
            var pos = (Vector2)transform.position;
            var offset = UnityEngine.Random.Range(-180, 180);
            pos.x += (i + 1) * Mathf.Cos(offset * Mathf.Deg2Rad);
            pos.y += (i + 1) * Mathf.Sin(offset * Mathf.Deg2Rad);
            SingletonMonoBehaviour<DropItemManager>.Instance.CreateEnergyItem(transform.position, pos);
        }
    }
    public void UnitMove(EnemyData.Move move)
    {
        // Distance from the boss for the two delay patterns.
        float pos = 1.5f;
        switch (move)
        {
            case EnemyData.Move.straight:
                angle = -90;
                pos = UnityEngine.Random.Range(1.5f, 5f);
                break;
            case EnemyData.Move.lockon:
                pos = UnityEngine.Random.Range(1.5f, 5f);
                angle = GetAim(transform.position, playerManager.playerPosition.Value);
                transform.position = SetStartPos(enemyManager.onePosition, 0, 0);
                break;
            case EnemyData.Move.BossCenterPos:
                angle = -90;
                transform.position = enemyManager.onePosition;
                break;
            case EnemyData.Move.delayLock:
                // Even indices spawn 1.5 units right of the boss heading +x, and odd ones spawn
                // 1.5 left heading -180.
                if (index % 2 == 0)
                {
                    angle = 0;
                    transform.position = SetStartPos(enemyManager.boss.transform.position, pos, angle);
                }
                else
                {
                    angle = -180;
                    transform.position = SetStartPos(enemyManager.boss.transform.position, pos, angle);
                }
                break;
            case EnemyData.Move.delayStaraight:
                if (index % 2 == 0)
                {
                    angle = 0;
                    transform.position = SetStartPos(enemyManager.boss.transform.position, pos, angle);
                }
                else
                {
                    angle = -180;
                    transform.position = SetStartPos(enemyManager.boss.transform.position, pos, angle);
                }

                break;

            case EnemyData.Move.Circle:
                var z = UnityEngine.Random.Range(0, 2) + 1;
                // Spreads the wave over the arc below the boss. With 4 units, index 2 gives t 0.5
                // and angle -90, 3 units straight below. The random z picks which end index 0
                // starts from.
                var t = Mathf.InverseLerp(0, enemyManager.enemyCreateCount, index);
                if (z % 2 == 0)
                {
                    angle = Mathf.Lerp(-30, -150, t);
                }
                else
                {
                    angle = Mathf.Lerp(-150, -30, t);
                }

                transform.position = SetStartPos(enemyManager.boss.transform.position, 3, angle);
                // After placement, the heading is re-aimed at the player.
                angle = GetAim(transform.position, playerManager.playerPosition.Value);
                break;
            case EnemyData.Move.SideStaraight:
                var z1 = UnityEngine.Random.Range(0, 2) + 1;
                var t1 = Mathf.InverseLerp(0, enemyManager.enemyCreateCount, enemyManager.createIndex.Value);
                if (z1 % 2 == 0)
                {
                    angle = Mathf.Lerp(-60, -120, t1);
                }
                else
                {
                    angle = Mathf.Lerp(-120, -60, t1);
                }
                // Only the x spread of the arc point is kept, and y is reset to the spawn row. For
                // example, angle -60 puts the unit 1.5 right of onePosition.
                var offsetPos1 = SetStartPos(enemyManager.onePosition, 3, angle);
                offsetPos1.y = enemyManager.onePosition.y;
                transform.position = offsetPos1;
                angle = -90;
                break;


        }
        transform.eulerAngles = new Vector3(0f, 0f, angle);
        // Saved for the distance check that starts aiming in the delay patterns.
        startPos = transform.position;
    }
    public void SetBody(EnemyBodyType enemyBodyType)
    {
        sprite.material = enemyBodyType.mat;
        // baseMat is updated too, so the hit flash reverts to this body's material.
        baseMat = enemyBodyType.mat;
        sprite.sprite = enemyBodyType.sprite;
        outLine.color = enemyBodyType.colors;
        outLine.material = enemyBodyType.outlineMat;
        speedMulty = enemyBodyType.speedMulty;
        helthMulty = enemyBodyType.helthMulty;


    }
    /// <summary>
    /// Maps each skill to a stream. Unknown types get Empty. HitChaiser is fed by OnBulletHit's
    /// normal-bullet case and fires at most once per cooldownSeconds, for example up to 4 per
    /// second at 0.25, while alive, active and on screen.
    /// </summary>
    protected override IObservable<UniRx.Unit> CreateSkillStream(SkillType type) => type switch
    {
        SkillType.HitChaiser => GetOrCreateSubject(SkillType.HitChaiser)
            .Where(_ => hp > 0 && gameObject.activeSelf && IsOnScreen())
            .ThrottleFirst(TimeSpan.FromSeconds(cooldownSeconds))
            .Do(_ => bulletManager.ZakoChaiserBullet(playerManager.playerPosition.Value, gameObject, 8, playerManager.optionBulletCount.Value)),

        SkillType.ChargeHoming => this.ChaiseZakoLaser(),
        SkillType.PlayerCounter => this.ChaiseCounter(),
        _ => Observable.Empty<UniRx.Unit>()
    };
    private IObservable<UniRx.Unit> ChaiseZakoLaser()
    {
        // Watches only the integer part of the charge. A change from 0.4 to 1.2 fires, and 1.2 to
        // 1.8 does not.
        return playerManager.ChaffChrge
               .ObserveEveryValueChanged(a => (int)a.Value)
               .DistinctUntilChanged()
                .Where(a => 0 < a)
                .Where(_ => 0 < hp)
                .Where(_ => gameObject.activeSelf)
                .Where(_ => IsOnScreen())
                .Select(_ => UniRx.Unit.Default)
                .Do(_ =>
                {
                    bulletManager.ZakoChaiserBullet(playerManager.playerPosition.Value, gameObject, 9, playerManager.optionBulletCount.Value);
                });
    }
    private IObservable<UniRx.Unit> ChaiseCounter()
    {
        // Fires when playerHit switches to true, which any unit's player collision sets.
        return this.ObserveEveryValueChanged(_ => playerManager.playerHit.Value)
              .DistinctUntilChanged()
               .Where(a => a)
               .Where(_ => 0 < hp)
               .Where(_ => gameObject.activeSelf)
               .Where(_ => IsOnScreen())
               .Select(_ => UniRx.Unit.Default)
               .Do(_ =>
               {
                   bulletManager.ZakoChaiserBullet(playerManager.playerPosition.Value, gameObject, 9, playerManager.optionBulletCount.Value);
               });

    }
    protected override void OnDisable()
    {
        base.OnDisable();
        // Disposing the streams here also stops any remaining bullet timer.
        subscriptions.Clear();
        dead = false;
        // Kill(false) skips OnComplete, so a pending fade cannot deactivate the object after it is
        // reused.
        fadeTween?.Kill(false);
        battleEndFadeTween?.Kill(false);
        fadeTween = null;
        battleEndFadeTween = null;
    }


}
