/*
 * Moves an enemy projectile along its own local right axis and removes it from play by disabling
 * its GameObject. Each enable resets the flight timer, takes its speed from EnemyManager and
 * rebuilds all subscriptions; OnDisable clears them. During flight the bullet starts fast and
 * eases to a quarter of that within 0.25 scaled seconds. It is disabled when it leaves a margin
 * around the camera view, when chaff ends, or on battle start or end. OnBulletHit routes
 * collisions by layer, and a hit from behind flags the player as hit and takes 0.5 off the limit
 * timer.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using KanKikuchi.AudioManager;
using DG.Tweening;
using System;

public class EnemyBullet : BattleUnit
{
    PlayerManager playerManager;
    [SerializeField] SpriteRenderer sprite;

    [SerializeField] float speed;
    /// <summary>
    /// Recomputed every frame: 2.0 at enable, falling linearly to 0.5 at 0.25 scaled seconds.
    /// </summary>
    [SerializeField] float slowMulty;
    /// <summary>
    /// Seconds since enable, scaled by gameSpeed.
    /// </summary>
    [SerializeField] float time;

    /// <summary>
    /// Degrees per second, times gameSpeed, applied only to the sprite's transform; flight
    /// direction comes from this object's own rotation.
    /// </summary>
    [SerializeField] float rotationSpeed;

    [SerializeField] BulletData bulletData;

    public enum BulletElement
    {
        Normal,
        DelayStop,
        DelayAcsell,
        DelaySmall,
        DelayStopSmall,
    }
    /// <summary>
    /// Set in Start from viewport -0.25 to 1.25, so bullets vanish a quarter screen beyond each
    /// edge.
    /// </summary>
    Vector2 max = new Vector2();
    Vector2 min = new Vector2();

    Vector2 scale;
    Vector3 rot;

    [SerializeField] ParticleSystem ps;

    private void Awake()
    {
        base.Awake();

        if (playerManager == false)
        {
            playerManager = PlayerManager.Instance;
        }

        layerMask = 67162112;
        filtter.SetLayerMask(layerMask);

        scale = this.transform.localScale;
        rot = this.transform.eulerAngles;

        // Falls back to a CircleCollider2D on this object; SetDistance reads this collider's
        // bounds and offset.
        if (collider2d == false)
        {
            collider2d = transform.GetComponent<CircleCollider2D>();
        }
    }

    private void Start()
    {
        base.Start();

        // Bounds are read only once, so later camera movement does not change them.
        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(1.25f, 1.25f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(-0.25f, -0.25f));
    }

    void OnEnable()
    {
        base.OnEnable();

        // The reset makes each activation run the slow-down curve again.
        time = 0;

        // スピードをEnemyManagerのスピードをに設定
        speed = EnemyManager.Instance.enemyShotSpeed;
        // Subscriptions are rebuilt on every enable, with speed freshly reset beforehand. Each
        // time stan turns true, including when it is already true at subscription, speed is
        // divided by 5 (10 becomes 2).
        SetupSubscriptions();
    }

    void OnDisable()
    {
        base.OnDisable();
        // Clear disposes the current subscriptions but keeps the container usable for the next
        // OnEnable.
        subscriptions.Clear();
    }

    private void SetupSubscriptions()
    {
        // 敵がスタン状態になったら
        this.ObserveEveryValueChanged(_ => EnemyManager.Instance.stan.Value).Where(a => a).Subscribe(_ =>
            {
                // スピードを1/5
                speed /= 5f;
            }).AddTo(subscriptions);

        if (sprite != null)
        {
            // Spins only the visual sprite, so the motion below is unaffected by this rotation.
            Observable.EveryUpdate().Subscribe(_ => { sprite.transform.Rotate(0, 0, rotationSpeed * Time.deltaTime * playerManager.gameSpeed); }).AddTo(subscriptions);
        }

        // 毎フレーム減速、左右に飛ぶ
        this.UpdateAsObservable()
            .Where(_ => this.gameObject.activeSelf)
            .Subscribe(_ =>
            {
                // 時間を取る
                time += Time.deltaTime * playerManager.gameSpeed;

                // 減速用に
                float setSlow = Mathf.InverseLerp(0f,0.25f,time);

                // At time 0.125, setSlow is 0.5 and slowMulty is 1.25; with speed 10 the bullet
                // moves at 20, 12.5 and finally 5 units per second.
                slowMulty = Mathf.Lerp(2.0f,0.5f,setSlow);

                Vector2 pos = this.transform.position;

                // The bounds check runs before the move, so the position still advances on the
                // frame the object is disabled.
                if (pos.x < min.x || pos.y < min.y || max.x < pos.x || max.y < pos.y)
                {
                    this.gameObject.SetActive(false);
                }

                // TransformDirection(Vector2.right) is the bullet's local x axis in world space,
                // so it flies wherever it is rotated to point.
                this.transform.position
                    += this.transform.TransformDirection(Vector2.right) * (Time.deltaTime * speed * playerManager.gameSpeed) * slowMulty;
            }).AddTo(subscriptions);

        // デコイシップ発動
        playerManager.chaffAciton
            .ObserveEveryValueChanged(_ => playerManager.chaffAciton.Value)
            .Where(a => !a)
            .Where(_ => this.gameObject.activeSelf)
            .Where(_ => 0 < playerManager.chaff.Value).Subscribe(_ =>
            {
                // Runs when chaffAciton turns false while the bullet is active and the chaff count
                // is positive: shows the explosion effect, then disables.
                ParticleSetColor();
                this.gameObject.SetActive(false);
            }).AddTo(subscriptions);

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleEnd).Subscribe(_ =>
            {
                // Battle end explodes the bullet; battle start below disables it without an
                // effect.
                ParticleSetColor();
                this.gameObject.SetActive(false);
            }).AddTo(subscriptions);

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart).Subscribe(_ =>
            {
                this.gameObject.SetActive(false);
            }).AddTo(subscriptions);
    }

    // =======================================
    CompositeDisposable subscriptions = new CompositeDisposable();

    // 自機弾に当たったとき
    protected override void OnBulletHit(Collider2D target)
    {
        // 当たったオブジェクトのLayerで分岐
        switch (target.gameObject.layer)
        {
            // 敵弾の判定
            case 14:
                {
                    // 敵の弾に接触した場合
                    ColliderHit(false);
                }
                break;
            // Layer 14 and layer 15 both disable the bullet; only layer 15 also plays the
            // explosion effect.
            case 15: // チャフの場合
                {
                    ParticleSetColor();

                    ColliderHit(false);
                }
                break;
            case 12: // 自機の後ろの判定
                 {
                // While the player is already flagged as hit, or LockOnCancel is set, the bullet
                // passes through and keeps flying.
                if (playerManager.playerHit.Value) return;

                if (playerManager.LockOnCancel.Value)
                {
                    return;
                }

                // Flags the hit first, then disables the bullet and applies the 0.5 time penalty
                // through ColliderHit.
                playerManager.playerHit.Value = true;
                    // 敵の弾に接触した場合
                    ColliderHit(false,0.5f);

                }
                break;
            // Layer 13 has no effect; the bullet continues. Any other layer returns without
            // action.
            case 13: // 自機
                {
                }
                break;
            default:
                {
                    // 弾に触れた際に行う処理
                    return;
                }
        }
    }

    // ===========================================
    // *===========================================
    // 自機と敵の位置を計算　壁方面に角度を向ける
    /// <summary>
    /// 壁との当たり判定を反映させたプレイヤーまでの距離を返します。
    /// </summary>
    /// <returns>壁との当たり判定を反映させたプレイヤーまでの距離</returns>
    public float SetDistance()
    {
        // プレイヤーのほうを向いたときの角度を保存
        float aim = GetAim(this.transform.position, playerManager.playerPosition.Value);

        // 0～360度に変換
        aim = Mathf.Repeat(aim, 360.0f);

        // 敵の弾の位置 = プレイヤーの向いてる方向の弾の壁との交差点
        Vector2 bulletPosition = this.transform.position;

        // 弾のColiderの当たり判定の大きさを考慮する
        bulletPosition.x += (collider2d.bounds.extents.x + collider2d.offset.x) * Mathf.Cos(aim * Mathf.Deg2Rad);
        // Moves the bullet's point toward the player by the collider extents plus offset, then
        // returns the distance rounded to 0.1. For a bullet at (0,0) with extents 0.5 and a player
        // at (3,4): aim is 53.13°, the point is (0.3,0.4), and the result is 4.5.
        bulletPosition.y += (collider2d.bounds.extents.y + collider2d.offset.y) * Mathf.Sin(aim * Mathf.Deg2Rad);

        // 敵の弾の壁との当たり判定座標から、プレイヤーの座標までの距離を計算する
        return Mathf.Round(MathF.Sqrt((bulletPosition - playerManager.playerPosition.Value).sqrMagnitude) * 10) / 10;
    }

    /// <summary>
    /// 自分の向いている方向と相手の向いている方向を比較し角度差を計算する。
    /// </summary>
    /// <param name="from">自分の座標</param>
    /// <param name="to">相手の座標</param>
    /// <returns>角度差</returns>
    public float GetAim(Vector2 from, Vector2 to)
    {
        float dx = to.x - from.x;
        // Returns the world-space direction from from to to, in -180 to 180 degrees; a target
        // straight below gives -90.
        float rad = Mathf.Atan2(to.y - from.y, dx);

        return (rad * Mathf.Rad2Deg);
    }
    // ===========================================

    // 自機弾に当たったときの処理
    // 自機弾にあたった場合の処理
    public override void ColliderHit(bool inpact = false, float time = 0)
    {
        // The bullet is disabled before the penalty is applied.
        this.gameObject.SetActive(false);

        // Deducts only while the timer exceeds the penalty: a limit of 10 becomes 9.5 and
        // hitMinusCount gains 0.5, while a limit of 0.4 is left untouched.
        if (time < playerManager.limitTimer.Value)
        {
            playerManager.hitMinusCount.Value += time;
            playerManager.limitTimer.Value -= time;
        }
    }

    public override void ColliderHit(bool inpact = false)
    {
        // Overload without a penalty: it only disables the bullet.
        this.gameObject.SetActive(false);
    }

    // 弾の色
    public void ParticleSetColor()
    {
        // Plays the explosion effect at the bullet's position at scale 0.6.
        BulletEffectConecter.Instance.PlayExploed(transform.position, Vector2.one*0.6f);
    }
}
