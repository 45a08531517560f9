/*
 * Drives one pooled player bullet. On each activation it fetches the manager singletons, computes
 * off-screen bounds, restores its transform, reloads its speed and subscribes per-activation
 * streams. Each frame the bullet moves along its facing direction, scaled by the player's game
 * speed. It deactivates itself once it leaves the bounds or the game state stops being battle. A
 * hit on layer 6 chips the boss shield while the boss is not stunned, and reduces boss HP when it
 * is.
 */
using System;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

/// <summary>
/// プレイヤーの専用弾の処理
/// </summary>
public class Bullet : BattleUnit {

    //Manager
    PlayerManager playerManager;

    [SerializeField] SpriteRenderer sprite;

    //弾のスピード
    [SerializeField] private float speed;
    [SerializeField] BulletData bulletData;
    Vector2 max;
    Vector2 min;
    Vector3 scale;
    Vector3 rot;
    //Animation
    Tween tweenSpeed;

    [SerializeField] private BulletEffect bulletEffect;
    public enum BulletElement {
        Normal,
        DelayStop,
        DelayAcsell,
        DelaySmall,
        DelayStopSmall
    }

    private IDisposable timer;
    EnemyManager enemyManager;
    BulletEffectConecter effectConecter;
    [SerializeField] CircleCollider2D chainColl;

    [SerializeField] PlayerManager.SubBullet bulletElement;
    [SerializeField] ParticleSystem ps;

    Tween tween;



    protected override void Awake() {
        base.Awake();
        // The filter is limited to layer 6, the same layer that OnBulletHit checks before applying
        // any effect.
        layerMask = 1 << 6;
        filtter.SetLayerMask(layerMask);
        // This captures the prefab's scale once, so ResetState can undo any scaling left over from
        // a previous use of the pooled object.
        scale = transform.localScale;
        rot = transform.eulerAngles;
        if (collider2d == null) {
            collider2d = GetComponent<BoxCollider2D>();
        }
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
    }


    protected override void Start() {
        base.Start();
    }

    /// <summary>
    /// プールから呼ばれた時のリセット
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();


        action = SingletonMonoBehaviour<GameAction>.Instance;
        bulletManager = SingletonMonoBehaviour<BulletManager>.Instance;
        enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
        effectConecter = SingletonMonoBehaviour<BulletEffectConecter>.Instance;
        // The rotation is recaptured at activation so that ResetState re-applies the direction set
        // by whatever enabled the bullet, rather than the rotation from Awake.
        rot = transform.eulerAngles;

        // Viewport 1.25 and -0.25 push the bounds a quarter screen past each edge, so bullets are
        // recycled only well after they leave view.
        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(1.25f, 1.25f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(-0.25f, -0.25f));


        ResetState();
        // Each activation overwrites the serialized speed with bulletData.missileSpeed.
        speed = bulletData.missileSpeed;
        RegisterUpdateStream();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void ResetState() {

        transform.localScale = scale;
        transform.eulerAngles = rot;
        collider2d.enabled = true;

        tweenSpeed?.Kill();

        tween?.Kill();



        timer?.Dispose();
        timer = null;
    }

    /// <summary>
    /// 生存状態の弾にイベントを登録
    /// </summary>
    void RegisterUpdateStream() {

        // TakeUntilDisable ends this stream when the bullet is pooled, so a reused bullet never
        // carries two movement subscriptions. The bounds check runs before the move, and movement
        // is along local +x. For example, speed 10, gameSpeed 0.5 and deltaTime 0.02 move the
        // bullet 0.1 units.
        this.UpdateAsObservable()
            .TakeUntilDisable(this)
            .Subscribe(_ => {
                var screenPos = transform.position;
                if (screenPos.x < min.x || screenPos.y < min.y || screenPos.x > max.x || screenPos.y > max.y) {
                    gameObject.SetActive(false);
                    return;
                }


                //弾が実際に移動する処理
                transform.position += transform.TransformDirection(Vector2.right * Time.deltaTime * speed * playerManager.gameSpeed);
            }).AddTo(disposables);


        // UniRx's ObserveEveryValueChanged also emits the current value at first. A bullet enabled
        // outside battle is therefore switched off at once, not only on a later change.
        playerManager.gameState
            .ObserveEveryValueChanged(x => x.Value)
            .TakeUntilDisable(this)
            .Where(state => state != PlayerManager.GameState.battle)
            .Subscribe(_ => {
                gameObject.SetActive(false);
            }).AddTo(disposables);
    }

    /// <summary>
    /// オブジェクトが非アクティブになった際に呼ばれる
    /// </summary>
    protected override void OnDisable() {
        base.OnDisable();
        // The timer and tween are released here as well as in ResetState, so nothing keeps running
        // on a pooled, inactive bullet.
        timer?.Dispose();
        timer = null;
        tween?.Kill();
    }

    /// <summary>
    /// 当たり判定が当たったときに呼ばれる
    /// </summary>
    /// <param name="target"></param>
    protected override void OnBulletHit(Collider2D target) {

        //ボスに攻撃が当たった

        if (target.gameObject.layer == 6) {
            // The effect depends on the bullet's serialized sub-bullet type, not on the target.
            HitEffect(bulletElement);
        }

    }



    public void HitEffect(PlayerManager.SubBullet bulletElement) {
        // Laser, Dicelaser and Burst damage the boss and then deactivate. Chain does nothing here
        // and stays active. Any other type deactivates without dealing damage.
        switch (bulletElement) {
            case PlayerManager.SubBullet.Laser:
                BossDamage();
                gameObject.SetActive(false);
                break;
            case PlayerManager.SubBullet.Dicelaser:
                BossDamage();
                gameObject.SetActive(false);
                break;
            case PlayerManager.SubBullet.Burst:
                BossDamage();
                gameObject.SetActive(false);
                break;
            case PlayerManager.SubBullet.Chain:
                break;
            default:
                gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    ///ボスに攻撃が当たった
    /// </summary>
    public void BossDamage() {
        // While the boss is not stunned, a hit removes 1 + takeDown shield. If ShieldBreak is
        // unlocked, the successes count replaces takeDown. For example, shield 10 with takeDown 2
        // becomes 7. The clamp keeps the result between 0 and the current value. The early return
        // skips HP damage.
        if (!enemyManager.stan.Value) {
            var takeDown = playerManager.takeDownCount.Value;
            var success = playerManager.successes.Value;
            if (ItemUnlockManager.Instance.IsSkillUnlocked(SkillType.ShieldBreak)) {
                takeDown = success;
            }
            var shild = enemyManager.shield.Value - (1 + takeDown);
            shild = Math.Clamp(shild, 0, enemyManager.shield.Value);
            enemyManager.shield.Value = shild;
            effectConecter.BossBarrierHitEffect(transform.position, Vector3.one);
            return;
        }

        // While the boss is stunned, the full damage is added to the running total even when the
        // clamp limits the HP drop. For example, HP 5 with damage 8 gives HP 0 and a total that
        // rises by 8.
        var damage = playerManager.damage.Value;
        enemyManager.toatalDamage.Value += damage;
        var bossHp = enemyManager.bossHP.Value - damage;
        bossHp = Math.Clamp(bossHp, 0, enemyManager.bossMaxHP.Value);
        enemyManager.bossHP.Value = bossHp;
        effectConecter.BossBarrierHitEffect(transform.position, Vector3.one);
        // The sound plays only on the HP-damage path and not on a shield hit.
        SingletonMonoBehaviour<SEManager>.Instance.Play("SE/Unuse/Multimedia Internet CD-Rom Flash Animation Electronic 25", 0.2f);

    }



    /// <summary>
    /// The offset angle falls between 60 and 120 degrees, which is roughly straight up. The offset
    /// length is half the start-target distance. For example, start (0,0), target (4,0) and angle
    /// 90 give (0,2).
    /// </summary>
    public Vector3 SetCenterPos(Vector3 start, Vector3 target) {

        var randomAngle = UnityEngine.Random.Range(-30f, 30f) + 90f;
        var radius = Vector3.Distance(start, target) / 2;
        start.x += radius * Mathf.Cos(randomAngle * Mathf.Deg2Rad);
        start.y += radius * Mathf.Sin(randomAngle * Mathf.Deg2Rad);
        return start;
    }

    /// <summary>
    /// Target is used as per-axis radii, giving a random point on an ellipse around start. Angle 0
    /// yields start.x + target.x, and z is forced to 0.
    /// </summary>
    public Vector3 SetRandamRangePos(Vector3 start, Vector3 target) {

        var randomAngle = UnityEngine.Random.Range(0f, 360f);
        start.x += target.x * Mathf.Cos(randomAngle * Mathf.Deg2Rad);
        start.y += target.y * Mathf.Sin(randomAngle * Mathf.Deg2Rad);
        start.z = 0;
        return start;
    }
}
