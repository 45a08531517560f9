/*
 * Launches a projectile from its current position toward a random point near the boss, then moves
 * it there along a curve and deactivates it on arrival. Each time the object is enabled it resets
 * its state, picks a random target and a random bend point, and starts a shake; damage is applied
 * at that moment if the game is in battle. The `shake` flag holds the curve back until the shake
 * ends. Progress then builds up in `rate` until it equals `limit`, which plays the hit sound and
 * effect and disables the object. Disabling kills the tween and clears every subscription, so the
 * object can be enabled again from scratch.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Random = UnityEngine.Random;

public class HormingBullet : MonoBehaviour
{

    public float speed;

    public float hitDuration;

    public Ease ease;

    private Vector3[] path;

    [SerializeField] private TrailRenderer trail;

    [SerializeField] private Bullet bullet;

    private Tween tween;

    [SerializeField] private Collider2D hitColl;

    public Vector3 start;

    public Vector3 center;

    public Vector3 target;

    GameAction action;

    [SerializeField]
    private BulletData bulletData;

    [SerializeField]
    private BulletEffect bulletEffect;

    private PlayerManager playerManager;

    private EnemyManager enemyManager;

    private float rate;

    private BulletEffectConecter effectConecter;

    private bool shake;

    private CompositeDisposable subscriptions = new CompositeDisposable();

    private Vector2 max;

    private Vector2 min;

    private float limit;

    private float randamDis;

    private float ramAngle;

    private void Awake()
    {
        if(playerManager == null)
        {
            playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        }

        if(enemyManager == null)
        {
            enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
        }

        if (action == null)
        {
            action = SingletonMonoBehaviour<GameAction>.Instance;
        }

        if(effectConecter == null)
        {
            effectConecter = SingletonMonoBehaviour<BulletEffectConecter>.Instance;
        }

        // Screen bounds in world space, stretched 25% past each viewport edge.
        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(1.25f,1.25f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(-0.25f,-0.25f));

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        rate = 0f;
        shake = false;
        hitColl.enabled = true;


        if (trail != null)
        {
            trail.Clear();
        }

        if(bullet != null)
        {
            bullet.enabled = false;
        }

        // `rate` runs from 0 up to `limit`, and `SetCurvePos` divides by `limit`, so a longer
        // trail stretches the flight; e.g. a trail time of 0.5 and a speed of 2 give a limit of
        // 1.5, reached after 0.75 s.
        limit = 1 + trail.time;

        start = this.transform.position;
        randamDis = Random.Range(0, 3f);
        ramAngle = Random.Range(0, 360f);
        // The target is a random point up to 3 units from the boss, at a random angle; the same
        // angle and distance are reused every frame in `SetCurvePos`.
        target = SetRandamTargetBossPos(enemyManager.boss.transform.position, ramAngle, randamDis);
        // This must run after `target` is set, because the bend distance comes from the
        // start-to-target length.
        center = SetCenterPos();

        var dis = (start - target).sqrMagnitude;
        dis = Mathf.Sqrt(dis);
        var diffToDis = Mathf.InverseLerp(2f, 25f, dis);
        // Closer targets fly faster: InverseLerp clamps, so 2 units or less gives 3 and 25 units
        // or more gives 1; at 13.5 units the factor is 0.5, giving 2, so speed falls in [2, 4).
        var toSpeed = Mathf.Lerp(3f, 1f, diffToDis);

        speed = Random.Range(1f, 2f) * toSpeed;

        var wait = Random.Range(0f, 0.2f);

        var missileDuration = bulletData.accellDuration;
        // Kills any tween left over from an earlier use, so the pooled object never runs two
        // shakes at once.
        this.tween?.Kill();
        // The shake ignores time scale, while the curve advances with scaled `Time.deltaTime`;
        // only when the shake completes does `shake` let the movement start.
        this.tween = this.transform.DOShakePosition(missileDuration, 0.5f, 10, 10, false, true, ShakeRandomnessMode.Full).OnComplete(() =>
        {
                shake = true;
        }).SetDelay(wait).SetUpdate(true);

        // Damage is dealt at launch, not on arrival.
        if (playerManager.gameState.Value == PlayerManager.GameState.battle)
        {
            ApplyDamage();
        }

        // Flattening z keeps the curve, and the lerps built from these points, in the 2D plane.
        target.z = 0f;
        center.z = 0f;
        start.z = 0f;

        SetupSubscriptions();
    }

    private void OnDisable()
    {
        tween?.Kill();

        if (trail != null)
        {
            trail.Clear();
        }

        if (bullet != null)
        {
            bullet.enabled = false;
        }

        rate = 0f;

        subscriptions.Clear();

    }

    private void SetupSubscriptions()
    {
        // The clamp makes `rate` land exactly on `limit`, which the equality check in the next
        // subscription relies on.
        this.UpdateAsObservable().Where(_ => shake).Where(_=>rate < limit).Subscribe(_ =>
        {
            rate += Time.deltaTime * speed;

            rate = Mathf.Clamp(rate, 0f, limit);

            this.transform.position = SetCurvePos(rate);
        }).AddTo(this.subscriptions);

        // Calling SetActive(false) runs OnDisable, which clears these subscriptions, so this fires
        // only once per flight.
        this.UpdateAsObservable().Where(_ => limit == rate).Subscribe(_ =>
        {
            SingletonMonoBehaviour<SEManager>.Instance.Play("SE/Unuse/Multimedia Internet CD-Rom Flash Animation Electronic 25", 0.4f);
            effectConecter.PlayBossCoreHitEffect(this.transform.position);
            this.gameObject.SetActive(false);
        }).AddTo(this.subscriptions);

        // ObserveEveryValueChanged also emits the current value, so a bullet enabled outside
        // battle is switched off at once.
        playerManager.gameState.ObserveEveryValueChanged(a => a.Value).Where(a => a != PlayerManager.GameState.battle).Subscribe(_ =>
        {
            this.gameObject.SetActive(false);
        }).AddTo(this.subscriptions);
    }

    /// <summary>
    /// Without stun the shield absorbs damage plus takedown and success counts, e.g. 10 + 2 + 3
    /// takes 50 to 35; under stun only the raw damage hits boss HP, clamped to [0, max], and the
    /// unclamped amount is added to `toatalDamage`.
    /// </summary>
    private void ApplyDamage()
    {
        var value = playerManager.damage.Value;

        if (!enemyManager.stan.Value)
        {
            var subDamage = value + playerManager.takeDownCount.Value + playerManager.successes.Value;
            var nowShield = enemyManager.shield.Value - subDamage;
            nowShield = System.Math.Clamp(nowShield, 0, enemyManager.MaxShield.Value);
            enemyManager.shield.Value = nowShield;
        }
        else
        {
            var afterBossHP = enemyManager.bossHP.Value - value;
            afterBossHP = System.Math.Clamp(afterBossHP, 0, enemyManager.bossMaxHP.Value);
            enemyManager.bossHP.Value = afterBossHP;

            enemyManager.toatalDamage.Value += value;
        }
    }

    /// <summary>
    /// The bend point lies half the start-to-target distance away from `start`. The integer
    /// Random.Range excludes its top value, so the angle falls between 30 and 149 degrees; a
    /// 10-unit flight puts it 5 units away.
    /// </summary>
    public Vector3 SetCenterPos()
    {
        Vector3 center = start;
        float randamAngle = Random.Range(-60, 60) + 90;

        float dis = (start - target).sqrMagnitude;
        dis = Mathf.Sqrt(dis);
        dis = dis / 2;

        center.x += dis * Mathf.Cos(randamAngle * Mathf.Deg2Rad);
        center.y += dis * Mathf.Sin(randamAngle * Mathf.Deg2Rad);
        center.z = 0f;

        return center;
    }

    /// <summary>
    /// Returns a point in front of the object, along its local up direction (z rotation plus 90
    /// degrees), at missileSpeed times stopDuration.
    /// </summary>
    public Vector3 SetRandamTargetPos()
    {
        Vector3 center = start;

        var angle = this.transform.localEulerAngles.z + 90f;
        var dis = bulletData.missileSpeed * bulletData.stopDuration;

        center.x += dis * Mathf.Cos(angle * Mathf.Deg2Rad);
        center.y += dis * Mathf.Sin(angle * Mathf.Deg2Rad);

        return center;
    }

    /// <summary>
    /// The Vector2 parameter drops the boss's z, so the result always has z = 0.
    /// </summary>
    public Vector3 SetRandamTargetBossPos(Vector2 vector, float angle, float dis)
    {
        vector.x += dis  * Mathf.Cos(angle * Mathf.Deg2Rad);
        vector.y += dis  * Mathf.Sin(angle * Mathf.Deg2Rad);

        return vector;
    }

    public void SetDisable()
    {
        // The delay lets the trail finish fading first; the final `true` makes it ignore time
        // scale.
        DOVirtual.DelayedCall(trail.time, () =>
         {
             this.gameObject.SetActive(false);
         }, true);
    }

    public float GetAim(Vector2 from, Vector2 to)
    {
        // Returns the angle in degrees from `from` to `to`, measured from the positive x axis.
        float dx = to.x - from.x;

        // 反時計回りの角度を算出(範囲：-π ～ π)
        float angle = Mathf.Atan2(to.y - from.y, dx);

        // 角度をラジアンから度に変換
        return angle * Mathf.Rad2Deg;
    }

    /// <summary>
    /// A quadratic Bezier built from nested lerps: at ratio 0.5, A is halfway from start to center,
    /// B is halfway from center to target, and the result is halfway between them.
    /// </summary>
    public Vector2 SetCurvePos(float rate)
    {
        float ratio = rate / limit;

        Vector3 GetPositionA()
        {
            return Vector3.Lerp(start, center, ratio);
        }
        // Rebuilding the target each frame makes the bullet follow a moving boss while keeping the
        // same offset from it.
        target = SetRandamTargetBossPos(enemyManager.boss.transform.position, ramAngle, randamDis);
        Vector3 GetPositionB()
        {
            return Vector3.Lerp(center, target, ratio);
        }

        
        return Vector3.Lerp(GetPositionA(), GetPositionB(), ratio);

    }

}
