/*
 * Keeps one turret option beside the player at a slot chosen by its sibling index, with even
 * indices on the right and odd ones on the left. It fires bullets whenever the player fires. When
 * an impact attack starts, it moves from its current spot to a point on a ring around the player
 * and stays locked there. After that it returns to its slot, or flies off and disables itself if
 * its index is past the turret limit. The attack and endMove flags, and the tween and end handles,
 * are shared by the subscriptions and decide which of them may move or rotate the turret. Unity
 * runs Awake, then OnEnable, then Start, so playerManager is set before OnEnable reads it, and the
 * slot offsets are filled in Start.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

public class TaretUnit : MonoBehaviour
{
    [SerializeField]
    private Vector2 Lposition;
    [SerializeField]
    private Vector2 Rposition;
    [SerializeField]
    private Vector2 secondL;
    [SerializeField]
    private Vector2 secondR;
    private BulletManager bulletManager;
    private PlayerManager playerManager;
    private EnemyManager enemyManager;
    [SerializeField]
    private float distance;
    [SerializeField]
    private float duration = 0;
    [SerializeField]
    private float startAngle = 0;
    private float angle = 0;
    [SerializeField]
    private GameObject shotPos;
    private bool attack = false;
    private bool endMove = false;
    /// <summary>
    /// Sibling index among the other options; it picks the side (even or odd) and the slot row
    /// (count / 2).
    /// </summary>
    private int count;
    /// <summary>
    /// Handle of the attack sweep tween; end is the handle of the return tween, and both are killed
    /// before a new one starts.
    /// </summary>
    Tween tween = null;
    Tween end = null;
    [SerializeField]
    SpriteRenderer sprite;

    Vector2 setPosL;
    Vector2 setPosR;
    private void Awake()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        bulletManager = SingletonMonoBehaviour<BulletManager>.Instance;
        enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
    }

    private void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        bulletManager = SingletonMonoBehaviour<BulletManager>.Instance;
        if (playerManager.BaseMat != null)
        {
            sprite.material = playerManager.BaseMat;
        }
        // The offsets depend on count, so count must be read before the two calls below.
        count = this.transform.GetSiblingIndex();
        setPosR = SetOptionRPos();
        setPosL = SetOptionLPos();
    }

    private void OnEnable()
    {
        count = this.transform.GetSiblingIndex();


        // Each enable resets the rotation to -90 and spawns 15 units to the right (even index) or
        // left (odd index) of the player at the player's height.
        angle = -90;
        transform.eulerAngles = new Vector3(0, 0, -90);

        Vector2 playerPos = playerManager.playerPosition.Value;

        Vector2 spawnPosition;
        if (count % 2 == 0)
        {
            spawnPosition = new Vector2(15f, playerPos.y);            
        }
        else
        {
            spawnPosition = new Vector2(-15f, playerPos.y);
        }
        transform.position = spawnPosition;
        // OnEnable runs again on each reactivation, so SubscribeAll clears the old subscriptions
        // before adding new ones.
        SubscribeAll();
    }

    private CompositeDisposable disposables = new CompositeDisposable();


    private void OnDisable()
    {
        // Removes the per-frame observers and kills both tweens so nothing moves the turret while
        // it is inactive.
        disposables.Clear();
        tween?.Kill(false);
        end?.Kill(false);
        tween = end = null;
    }

    private void SubscribeAll()
    {
        disposables.Clear();
        SubscribePlayerPositionTracking();
        SubscribeAttackPositionLock();
        SubscribeFireBullet();
        SubscribeImpactAttack();
        SubscribeAttackReset();
        SubscribeOptionCountVisibility();
        SubscribeSetOptionAngle();
    }

    private void SubscribePlayerPositionTracking()
    {
        // ObserveEveryValueChanged checks the value every frame and emits it first on subscribe;
        // Skip(1) drops that first value, so the turret is placed only after the player moves.
        // Tracking pauses during the return tween and while attacking or returning, and stops for
        // indices at or past tarretLimit.
        this.ObserveEveryValueChanged(_ => playerManager.playerPosition.Value)
            .Where(_ => end == null || !end.IsPlaying())
            .Where(_ => !attack && !endMove && count < playerManager.tarretLimit.Value)
            .Skip(1)
            .Subscribe(pos =>
            {
                if (count % 2 == 0)
                {
                    transform.position = pos + setPosR;
                }
                else
                {
                    transform.position = pos + setPosL;
                }
            })
            .AddTo(disposables);
    }

    public Vector2 SetOptionRPos()
    {
        // Slot row from the index, starting at 1. Example: count 3 gives c = 3/2 + 1 = 2, and the
        // odd branch of SetOptionLPos returns Lposition*2 + 2*secondL.
        int c = count / 2;
        c++;
        return Rposition * c + secondR+secondR;
    }

    public void SubscribeSetOptionAngle()
    {
        // Turns the turret to bulletAngle + 90 under the same conditions as position tracking,
        // without skipping the first value.
        this.ObserveEveryValueChanged(_ => playerManager.bulletAngle.Value)
            .Where(_ => end == null || !end.IsPlaying())
            .Where(_ => !attack && !endMove && count < playerManager.tarretLimit.Value)
            .Subscribe(angle =>
            {
                transform.eulerAngles = new Vector3(0, 0, angle+90);
            })
            .AddTo(disposables);
    }

    public Vector2 SetOptionLPos()
    {
        int c = count / 2;
        c++;
        return Lposition * c + secondL+secondL;
    }

    private void SubscribeAttackPositionLock()
    {
        // While attack is true, the turret is pinned at distance from the player along the angle
        // field, which SetAngle writes when the sweep starts.
        this.ObserveEveryValueChanged(_ => playerManager.playerPosition.Value)
            .Where(_ => attack)
            .Subscribe(pos =>
            {
                transform.position = SetPos(pos, distance);
            })
            .AddTo(disposables);
    }

    private void SubscribeFireBullet()
    {
        // Fires only on a false-to-true change of fire, because only changes are emitted. An
        // impact attack switches the shot to the Way pattern.
        this.ObserveEveryValueChanged(_ => playerManager.fire.Value)
            .Where(a => a)
            .Where(_ => gameObject.activeSelf)
            .Subscribe(_ =>
            {
                if (count < playerManager.tarretLimit.Value)
                {
                    CreateBullet(playerManager.inpactAttack.Value ? PlayerManager.BulletType.Way : PlayerManager.BulletType.Normal);
                }
                else
                {
                    CreateBullet(playerManager.inpactAttack.Value ? PlayerManager.BulletType.Way : PlayerManager.BulletType.Normal);
                }
            })
            .AddTo(disposables);
    }

    private void SubscribeImpactAttack()
    {
        // Only indices below createOption react. On true, it sets attack and activates the object
        // before starting the sweep.
        this.ObserveEveryValueChanged(_ => playerManager.inpactAttack.Value)
            .Where(_ => transform.GetSiblingIndex() < playerManager.createOption.Value)
            .Subscribe(isImpact =>
            {
                if (isImpact)
                {
                    attack = true;
                    endMove = false;
                    gameObject.SetActive(true);
                    SetAnimation(transform.position);
                }
            })
            .AddTo(disposables);
    }

    private void SubscribeAttackReset()
    {
        // Each time attack drops back to false, the return tween starts. This happens at the end
        // of SetAnimation's delay.
        this.ObserveEveryValueChanged(_ => attack)
            .Where(a => !a)
            .Subscribe(_ => ResetAnimation())
            .AddTo(disposables);
    }

    private System.IDisposable visibility;
    private void SubscribeOptionCountVisibility()
    {
        visibility?.Dispose();
        // Kept in its own field and tied to the component's lifetime rather than to disposables,
        // so OnDisable's Clear does not remove it. The object is active only when its index is at
        // most createOption - 1. Example: with createOption 3, indices 0 to 2 are shown.
        visibility = this.ObserveEveryValueChanged(_ => playerManager.createOption.Value)
            .Subscribe(count =>
            {
                gameObject.SetActive(count - 1 >= transform.GetSiblingIndex());
            })
            .AddTo(this);
    }

    public void SetAnimation(Vector2 start)
    {
        tween?.Kill(false);
        end?.Kill(false);
        // SetAngle also writes the angle field that SubscribeAttackPositionLock uses. Example:
        // with 4 options, index 1 gives angle 90, so the target lies at 180 degrees, which is
        // distance units to the player's left.
        float angle = SetAngle();
        Vector2 target = SetPos(playerManager.playerPosition.Value, distance, angle + 90);
        // The three Lerps below form a quadratic Bezier. With the control point at the midpoint,
        // the turret moves along the straight segment from start to target.
        Vector2 center = new Vector2((start.x + target.x) / 2, (start.y + target.y) / 2);
        Observable.Create<float>(observer =>
        {
            float time = 0;

            tween = DOTween.To(() => time, x =>
            {
                time = x;
                observer.OnNext(x);
            }, 1, duration)
                .OnUpdate(() =>
                {
                    Vector3 l = Vector3.Lerp(start, center, time);
                    Vector3 r = Vector3.Lerp(center, target, time);
                    Vector3 a = Vector3.Lerp(l, r, time);
                    // The rotation eases from startAngle to the slot angle, plus 90.
                    this.angle = Mathf.Lerp(startAngle, angle, time)+90;
                    transform.position = a;
                    transform.eulerAngles = new Vector3(0, 0, this.angle);
                })
                .SetEase(Ease.InSine);

            tween.OnComplete(() => observer.OnCompleted());

            return Disposable.Create(() => tween?.Kill(false));
        })
        .LastOrDefault()
        .Delay(System.TimeSpan.FromSeconds(1.0))
        .Subscribe(_ =>
        {
            attack = false;
            endMove = true;
        })
        .AddTo(disposables);
    }


    public void ResetAnimation()
    {
        tween?.Kill(false);
        end?.Kill(false);

        float time = 0;
        // Exit point for turrets past the limit: 15 units from the world origin, in the direction
        // from the player to the turret.
        Vector2 goal = SetPos(Vector2.zero, 15, GetAim(playerManager.playerPosition.Value, transform.position));
        Vector2 vec = transform.position;
        // The index and the -90 starting angle are captured when the tween starts and used on
        // every update.
        int count = transform.GetSiblingIndex();
        float angle = -90;
        // The return lasts four times the sweep duration. Each update lerps from the current
        // position, so the turret closes in on a target that keeps moving with the player.
        end = DOTween.To(() => time, x => time = x, 1, duration*4)
            .OnUpdate(() =>
            {
                if (count < playerManager.tarretLimit.Value)
                {
                    if (count % 2 == 0)
                    {
                        vec = Vector2.Lerp(transform.position, playerManager.playerPosition.Value + setPosR, time);
                        this.angle = Mathf.Lerp(angle, startAngle, time);
                        transform.eulerAngles = new Vector3(0, 0, this.angle);
                    }
                    else
                    {
                        vec = Vector2.Lerp(transform.position, playerManager.playerPosition.Value + setPosL, time);
                        // Odd turrets aim for startAngle - 360, so they spin the opposite way from
                        // even ones.
                        this.angle = Mathf.Lerp(angle, startAngle - 360, time);
                        transform.eulerAngles = new Vector3(0, 0, this.angle);
                    }
                }
                else
                {
                    vec = Vector3.Lerp(transform.position, goal, time);
                }
                transform.position = vec;
            })
            .SetEase(Ease.InSine)
            .OnComplete(() =>
            {
                endMove = false;
                // Turrets with index at or past tarretLimit disable themselves once they reach the
                // exit point.
                if (playerManager.tarretLimit.Value - 1 < count)
                {
                    gameObject.SetActive(false);
                }
            });
    }

    public float GetAim(Vector2 from, Vector2 to)
    {
        // Returns the angle in degrees from from to to. Example: (0,0) to (0,1) gives 90.
        float dx = to.x - from.x;

        return Mathf.Atan2(to.y - from.y, dx) * Mathf.Rad2Deg;
    }

    public float SetAngle()
    {
        int i = transform.GetSiblingIndex();
        // Spreads the indices evenly over 360 degrees. Index 0 gets 0, and with createOption 0
        // every index gets 0.
        var angleRatio = Mathf.InverseLerp(0, playerManager.createOption.Value, i);
        angle = 360 * angleRatio;

        return angle;
    }
    public Vector3 SetPos(Vector3 pos, float distance)
    {
        // Uses the angle field rather than a parameter. The overload below takes the angle
        // explicitly.
        float x = pos.x + distance * Mathf.Cos(angle * Mathf.Deg2Rad);
        float y = pos.y + distance * Mathf.Sin(angle * Mathf.Deg2Rad);

        return new Vector2(x, y);
    }
    public Vector3 SetPos(Vector3 pos, float distance, float angle)
    {
        Vector2 player = pos;
        float x = player.x + distance * Mathf.Cos(angle * Mathf.Deg2Rad);
        float y = player.y + distance * Mathf.Sin(angle * Mathf.Deg2Rad);

        return new Vector2(x, y);
    }
    public void CreateBullet(PlayerManager.BulletType bulletType)
    {
        int count = this.transform.GetSiblingIndex();
        Vector2 pos = shotPos.transform.position;
        var bulletAngle = playerManager.bulletAngle.Value;
        // Base aim: the direction from the shot point to the turret centre, plus 90.
        var sub = GetAim(shotPos.transform.position, transform.position) + 90;
        // The muzzle point is moved 0.75 up and 0.25 toward the turret's outer side.
        pos.y += 0.75f;

        if (count % 2 == 0)
        {
            pos.x += 0.25f;
        }
        else
        {
            pos.x -= 0.25f;
        }
        switch (bulletType)
        {
            default:
                break;
            case PlayerManager.BulletType.Normal:
                pos.y += 0.25f;
                pos.x -= 0.25f;

                for (int i = 0; i < playerManager.optionBulletCount.Value; i++)
                {
                    var aim = sub;
                    // While the enemy is stunned, each shot aims at a point above the player,
                    // raised by the player-to-boss distance.
                    if ( SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
                    {
                        var player = playerManager.playerPosition.Value;
                        var distance = Vector3.Distance(player, SingletonMonoBehaviour<EnemyManager>.Instance.boss.transform.position);
                        player.y += distance;
                        aim = GetAim(player, pos) + 90;
                    }

                    bulletManager.NormalBullet(pos, aim);
                }
                break;
            case PlayerManager.BulletType.Way:
                // Bullet i turns by 5*i degrees on top of bulletAngle, negative for even turrets.
                // Example: a count of 3 gives -5, -10 and -15. A stun replaces this offset with
                // the aim toward the raised point.
                for (int i = 1; i < playerManager.optionBulletCount.Value + 1; i++)
                {

                    if (count % 2 == 0)
                    {
                        float addAim = -5 * i;

                        if (SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
                        {
                            Vector3 player = playerManager.playerPosition.Value;
                            var distance = (enemyManager.boss.transform.position - player).magnitude;
                            player.y += distance;
                            addAim = GetAim(player, pos) + 90;
                        }
                        bulletManager.SpThreeWayBullet(pos, addAim + bulletAngle); 
                    }
                    else
                    {
                        float addAim = 5 * i;

                        if (SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
                        {
                            Vector3 player = playerManager.playerPosition.Value;
                            var distance = (SingletonMonoBehaviour<EnemyManager>.Instance.boss.transform.position - player).magnitude;
                            player.y += distance;
                            addAim = GetAim(player, pos) + 90;
                        }
                        bulletManager.SpThreeWayBullet(pos, addAim + bulletAngle); 
                    }


                }
                break;
            case PlayerManager.BulletType.Laiser:
                // Sends the whole bullet count to one homing call.
                bulletManager.HormingBullet(pos, sub, playerManager.optionBulletCount.Value);
                break;
        }
    }
}
