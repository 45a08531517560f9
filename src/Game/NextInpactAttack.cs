/*
 * Runs the impact attack. When PlayerManager's inpactAttack flag turns true, it lowers the shared
 * gameSpeed and tweens it back, grows a hit circle, plays a sound and fires a ring of homing
 * bullets around the player. After inpactTime seconds of real time it clears the flag and disables
 * the collider. Start caches the managers and the camera's viewport edges in world space, which
 * InpactAnimation uses to move the object up and back. The other public methods are separate
 * impact variants that set the balloon text or fire volleys through BulletManager.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UniRx;
using KanKikuchi.AudioManager;

public class NextInpactAttack : MonoBehaviour
{
    /// <summary>
    /// Base length in seconds: each gameSpeed tween in the impact lasts duration * 0.3, and
    /// InpactAnimation scales its approach and return times from it.
    /// </summary>
    public float duration;
    public float tackleDur;
    [SerializeField] float actionDelay = 0.1f;
    PlayerManager playerManager;
    GameAction gameAction;

    [SerializeField] bool rot;
    float distance;
    /// <summary>
    /// World-space points taken from the camera viewport: max at 90% width and 85% height, min at
    /// the bottom-left; their y values are the range that InpactAnimation maps its 0..1 rate onto.
    /// </summary>
    Vector2 max;
    Vector2 min;
    Vector2 center;

    public CircleCollider2D hitColl;
    [SerializeField] ParticleSystem ps;
    BulletManager bulletManager;

    Sequence TimeScaleSequence;
    Sequence sequence;

    public float rotCount;
    public Ease timeEase;
    public Ease tackleEase;

    private Tween tweenTimer;
    private IDisposable timer;

    private void Start()
    {
        bulletManager = BulletManager.Instance;
        playerManager = PlayerManager.Instance;
        gameAction = GameAction.Instance;

        max = gameAction.playerInput.camera.ViewportToWorldPoint(new Vector3(.9f, 0.85f, 0));
        min = gameAction.playerInput.camera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        center = gameAction.playerInput.camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
        distance = Mathf.Abs(max.y - min.y);

        var count = 0;

        // ObserveEveryValueChanged polls the flag each frame and Where keeps only true, so each
        // rise to true is handled once. This watcher sets the flag back to false on a scheduler
        // that ignores Unity's time scale, which lets a later rise start a new impact.
        playerManager.inpactAttack
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Delay(TimeSpan.FromSeconds(playerManager.inpactTime), Scheduler.MainThreadIgnoreTimeScale)
            .Subscribe(_ =>
            {
                playerManager.inpactAttack.Value = false;
                if (hitColl != null)
                {
                    hitColl.enabled = false;
                }

            }).AddTo(gameObject);


        // Second watcher on the same flag, delayed by actionDelay; with the defaults of 0.1 and
        // inpactTime 1.5, the effects start about 0.1 s in and the collider is switched off about
        // 1.5 s in.
        playerManager.inpactAttack
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Delay(TimeSpan.FromSeconds(actionDelay))
            .Subscribe(a =>
            {
                TimeScaleSequence = DOTween.Sequence();

                rot = true;
                var timeScale = 0f;
                var rate = 0f;
                // The radius tween uses unscaled time (SetUpdate(true)) and goes from 0 to 15 in
                // 0.5 s, so the radius is 7.5 halfway through.
                hitColl.radius = 0;
                DOTween.To(() => rate, (x) => rate = x, 1f, 0.5f).SetEase(Ease.Linear).SetUpdate(true).OnUpdate(() =>
                {
                    hitColl.radius = Mathf.Lerp(0f, 15, rate);
                });

                // gameSpeed follows the local timeScale, which starts at 0. It eases up to 0.25
                // over duration * 0.3, then rises linearly to 1 over the same time; with duration
                // 2 that is 0.6 s for each step, 1.2 s in all.
                TimeScaleSequence
                .Append(DOTween.To(() => timeScale, (x) => timeScale = x, .25f, duration * 0.3f)
                        .SetEase(timeEase)
                        .OnUpdate(() =>
                        {
                            playerManager.gameSpeed = timeScale;
                        }))
                .Append(DOTween.To(() => timeScale, (x) => timeScale = x, 1f, duration * 0.3f)
                        .SetEase(Ease.Linear)
                        .OnUpdate(() =>
                        {
                            playerManager.gameSpeed = timeScale;
                        }));

                count = playerManager.bulletDataCount.Value;

                SEManager.Instance.Play("SE/Doon3");
                if (a)
                {
                    if (hitColl != null)
                    {
                        hitColl.enabled = true;
                    }
                    // Sixty homing bullets around the player, with the sound delayed by 0.15 s.
                    InpactHormingLaserAnimation(60, 0.15f);
                }

                // Each impact adds one to the shared chargeCount.
                playerManager.chargeCount.Value++;

            }).AddTo(gameObject);
    }

    public void InpactAnimation()
    {
        // hitpoint is the object's height as a 0..1 fraction between min.y and max.y, clamped by
        // InverseLerp. dur goes from duration / 10 at the bottom to duration * 0.5 at the top, so
        // duration 1 with hitpoint 0.5 gives 0.3 s for the final return.
        var hitpoint = Mathf.InverseLerp(min.y, max.y, transform.position.y);
        var dur = Mathf.Lerp(duration / 10, duration * .5f, hitpoint);
        var returnTime = Mathf.Lerp(duration, duration / 10, hitpoint);
        var rate = hitpoint;
        var pos = (Vector2)transform.position;

        // The return leg lerps from this starting height, so the object ends where it began.
        var startY = pos.y;

        if (hitColl != null)
        {
            hitColl.enabled = true;
        }

        sequence = DOTween.Sequence();

        // The steps are: drop to 10% of the min-to-max height while sliding to the centre x, wait
        // 0.25 s, rise to max.y over tackleDur, clear the X and Y rotation, wait 0.2 s, then
        // return to startY over dur.
        sequence
        .Join(DOTween.To(() => rate, (x) => rate = x, 0.1f, duration * 0.3f)
        .OnUpdate(() =>
        {
            pos.y = Mathf.Lerp(min.y, max.y, rate);
            // x is read back from the transform instead of being kept in pos, so the DOMoveX
            // joined alongside still moves the object sideways.
            pos.x = this.transform.position.x;
            transform.position = pos;
        }).SetEase(Ease.OutExpo).SetEase(Ease.InBack))
        .Join(transform.DOMoveX(center.x, duration * .3f).SetEase(Ease.Linear))
        .AppendInterval(0.25f)

            .Append(DOTween.To(() => rate, (x) => rate = x, 1f, tackleDur)
         .OnUpdate(() =>
         {
             pos.y = Mathf.Lerp(min.y, max.y, rate);
             pos.x = this.transform.position.x;
             transform.position = pos;
         }).SetEase(this.tackleEase).OnPlay(() =>
         {
             // OnPlay sets the balloon text and plays the sound when the rise begins, not when the
             // sequence is built.
             playerManager.inpactText = "FIRE";
             SEManager.Instance.Play("SE/Tuckle", 1f, 0, 2f);
         }))

        .AppendCallback(() =>
        {
            // Keeps only the Z rotation and zeroes X and Y.
            transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z);
        })
        .AppendInterval(0.2f)
        .Append(
             DOTween.To(() => rate, (x) => rate = x, 0f, dur)
         .OnUpdate(() =>
         {
             // rate runs from 1 down to 0 here, so y moves from max.y back to startY.
             pos.y = Mathf.Lerp(startY, max.y, rate);
             pos.x = this.transform.position.x;
             transform.position = pos;
         }).SetEase(Ease.OutExpo));
    }

    public void InpactNormakAttack()
    {
        playerManager.inpactText = "BREAK";
    }

    public void InpactThreeWayAnimation()
    {
        var pos = (Vector2)transform.position;
        playerManager.inpactText = "FIRE";

        // TimerFrame(0, 10) fires on the first frame and then every 10 frames; Take(6) stops after
        // six volleys, about 50 frames. The subscription is kept in timer.
        timer = Observable.TimerFrame(0, 10)
        .Take(6)
        .Subscribe(_ =>
        {
            SEManager.Instance.Play("SE/ThreeWay", 0.6f, 0, 1.5f);
            for (var i = 0; i < 8; i++)
            {
                // Eight angles from -36 to 27 in steps of 9. transform.position is read on each
                // volley, so the volleys follow the object.
                var angle = -36 + 9 * i;
                    bulletManager.SpThreeWayBullet(transform.position, angle, true);
            }
        },
         () =>
         {

         });
    }

    /// <summary>
    /// Spawns count homing bullets on a circle of radius 1.5 around the player's stored position,
    /// using SetPosition with 30 steps; with the default of 60, each of the 30 points gets two
    /// bullets.
    /// </summary>
    public void InpactHormingLaserAnimation(int count = 60, float delay = 0)
    {
        SEManager.Instance.Play("SE/AddCounterCustam2", 1, delay);

        var startPoint = (Vector2)transform.position;
        for (var i = 0; i < count; i++)
        {
            startPoint = SetPosition(playerManager.playerPosition.Value,30,i);
            bulletManager.HormingBullet(startPoint, 0,playerManager.optionBulletCount.Value);
        }
    }


    public Vector2 SetPosition(Vector2 pos, int count, int num)
    {
        // 360 / count is integer division: count 30 gives 12 degrees per step and count 7 gives
        // 51. With count 30, num 5 gives 60 degrees, so the point is pos plus (0.75, about 1.30).
        var angle = 360 / count * num;
        var h = Mathf.Cos(angle * Mathf.Deg2Rad);
        var w = Mathf.Sin(angle * Mathf.Deg2Rad);

        var x = pos.x + h * 1.5f;
        var y = pos.y + w * 1.5f;

        pos = new Vector2(x, y);
        return pos;
    }
}
