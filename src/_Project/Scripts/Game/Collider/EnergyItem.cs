/*
 * A collectible that drifts each frame along its rotated up axis and is pulled into the player by
 * a DOTween tween in MoveAnimation, which on completion calls AddScore, plays a sound and
 * deactivates the object. The pull starts when the item is close to the player, when itemKaisyu is
 * set, after an impact attack, or on enable after a parry. Start subscribes once, while OnEnable
 * resets scale, material objects, excitation and the drift speed on every activation. The move
 * flag stops a second pull from starting while one runs, and excitation (set by overdrive) freezes
 * drift and blocks those pulls. OnDisable clears move and kills the pull, so a hidden item gives
 * no score.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using KanKikuchi.AudioManager;

public class EnergyItem : MonoBehaviour
{
    IDisposable moveDispose;
    IDisposable inpactDispose;

    /// <summary>
    /// tween is the current pull, tweenDelay the one-second speed ramp started in OnEnable, and
    /// tweenFade the overdrive or chaff scale tween.
    /// </summary>
    Tween tween;
    Tween tweenDelay;

    Tween tweenFade;
    [SerializeField]
    float duration;
    [SerializeField]
    float distance;
    [SerializeField]
    float speed;

    [SerializeField]
    float speedMultiple;

    PlayerManager playerManager;
    EnemyManager enemyManager;
    /// <summary>
    /// Scale captured in Awake; it is restored on every enable and is the starting scale the pull
    /// shrinks from.
    /// </summary>
    Vector3 size;

    Vector2 max;
    Vector2 min;
    GameAction action;
    bool excitation;
    [SerializeField]
    bool move;

    [SerializeField]
    MeshRenderer meshRenderer;
    [SerializeField]
    GameObject matObj;
    [SerializeField]
    GameObject baseMatObj;

    Ease ease = Ease.InExpo;
    [SerializeField]
    float pitch = 1;

    void Awake()
    {
        size = transform.localScale;

    }

    // Start is called before the first frame update
    void Start()
    {
        if (playerManager == null){
            playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        }
        if (enemyManager == null){
            enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
        }
        action = SingletonMonoBehaviour<GameAction>.Instance;

        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.95f, 0.9f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.05f, 0.1f));

        this.UpdateAsObservable()
            .Where(_ => !playerManager.inpactAttack.Value)
            .Where(_ => !excitation) // 所得時のパルスが入ったら、動かない
            .Subscribe(_ =>
            {
                // 画面の上ほど落ちないように調整
                float heightRate = Mathf.InverseLerp(max.y, min.y, transform.position.y);
                // At max.y heightRate is 0 and speedRate 1, and at min.y they are 1 and 0.75;
                // halfway gives 0.875. InverseLerp clamps, so positions outside the band keep
                // those limits.
                float speedRate = Mathf.Lerp(1f, 0.75f, heightRate);

                // 下方向のベクトルを作る
                Vector3 dir = gameObject.transform.rotation * new Vector3( 0, speed * speedMultiple * speedRate, 0);
                // 近づくほど動かなくする
                float distanceRate = Mathf.InverseLerp(0, 10f, playerManager.boostCollectDistance.Value);
                // boostCollectDistance 0 keeps full speed, 5 gives 0.75, and 10 or more gives 0.5.
                float distanceSpeed = Mathf.Lerp(1f, 0.5f, distanceRate);

                // Scaled by deltaTime and gameSpeed, so the drift is per second; speedMultiple is
                // 0 while a pull runs.
                gameObject.transform.position += dir * Time.deltaTime * distanceSpeed * playerManager.gameSpeed;
            });

        // インパクトのタイミングで逃げるように移動
        inpactDispose = this.ObserveEveryValueChanged(_ => playerManager.inpactAttack.Value)
            .Where(a => a)
            .Delay(TimeSpan.FromSeconds(playerManager.inpactTime), Scheduler.MainThreadIgnoreTimeScale)
            .Where(__ => !move)
            .Where(_ => !excitation) // 所得時のパルスが入ったら、動かない
            .Where(_ => gameObject.activeSelf)
            .Subscribe(_ =>
            {
                // The delay uses inpactTime read once here in Start, on an unscaled clock. move,
                // excitation and activeSelf are checked when the delay ends, not when the attack
                // begins.
                MoveAnimation(2.5f);
            })
            .AddTo(gameObject);

        // Pulls when the planar distance is under collectDistance plus 0.2 times
        // boostCollectDistance, for example 1 + 0.2 * 5 = 2 units.
        this.UpdateAsObservable()
            .Where(_ => !playerManager.inpactAttack.Value)
            .Where(_ => Mathf.Sqrt(((Vector2)transform.position - playerManager.playerPosition.Value).sqrMagnitude) < (playerManager.collectDistance.Value + (0.2f * playerManager.boostCollectDistance.Value)))
            .Where(__ => !move)
            .Where(_ => !excitation) // 所得時のパルスが入ったら、動かない
            .Where(_ => gameObject.activeSelf)
            .Subscribe(_ => {
                MoveAnimation(0.5f);
            })
            .AddTo(gameObject);

        this.UpdateAsObservable()
            .Where(_ => !playerManager.inpactAttack.Value)
            .Where(__ => !move)
            .Where(_ => !excitation) // 所得時のパルスが入ったら、動かない
            .Where(_ => playerManager.itemKaisyu.Value)
            .Where(_ => gameObject.activeSelf)
            .Subscribe(_ => {
                // While itemKaisyu is true, every active, idle item is pulled over the base
                // duration.
                MoveAnimation(1f);
            })
            .AddTo(gameObject);

        // ObserveEveryValueChanged also emits the first value, so an item started outside battle
        // is hidden at once.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a != PlayerManager.GameState.battle)
            .Subscribe(_ =>
            {
                gameObject.SetActive(false);
                tweenFade.Kill();
            })
            .AddTo(gameObject);

        // オーバードライブ時の設定
        this.ObserveEveryValueChanged(_ => playerManager.OverDrive.Value)
            .Where(a => a)
            .Where(_ => gameObject.activeSelf)
            .Subscribe(_ => {
                // excitation halts drift and blocks the three pull triggers until OnEnable resets
                // it.
                excitation = true;
                matObj.SetActive(true);
                baseMatObj.SetActive(false);
                // The chaff value at this moment sets the loop count. Each loop shrinks toward 0.2
                // scale in 0.35s and fires HormingBullet when it ends. After the last loop the
                // item is pulled in if EnergyChaffCollect is unlocked, otherwise it is hidden.
                int v = playerManager.chaff.Value;
                tweenFade = transform.DOScale(Vector3.one * 0.2f,0.35f)
                    .OnComplete(() => {
                        if (ItemUnlockManager.Instance.IsSkillUnlocked(SkillType.EnergyChaffCollect))
                        {
                            MoveAnimation(1f);
                        }
                        else
                        {
                            gameObject.SetActive(false);
                        }
                    })
                    .OnStepComplete(() => {
                        SingletonMonoBehaviour<BulletManager>.Instance.HormingBullet(transform.position, 0f, playerManager.optionBulletCount.Value);
                    })
                    .SetLoops(v)
                    .SetDelay(0.05f)
                    .SetEase(Ease.InBack);
            })
            .AddTo(gameObject);
        this.ObserveEveryValueChanged(_ => playerManager.chaffAciton.Value)
            .Where(a => !a)
            .Where(_ => gameObject.activeSelf)
            .Where(_ => excitation)
            .Subscribe(_ => {
                    // When chaffAciton turns false on an excited item, it shrinks to zero and
                    // deactivates without adding score.
                    tweenFade = transform.DOScale(Vector3.zero,0.35f)
                        .OnComplete(() => {
                            gameObject.SetActive(false);
                        })
                        .SetEase(Ease.InBack);
            })
            .AddTo(gameObject);
    }

    void OnEnable(){
        matObj.SetActive(false);
        baseMatObj.SetActive(true);
        excitation = false;
        transform.localScale = size;
        speedMultiple = 0f;
        // Drift restarts from zero and eases up to full speed over one second after each
        // activation.
        tweenDelay = DOTween.To(() => speedMultiple, x => speedMultiple = x, 1f, 1f)
            .SetEase(Ease.InSine);


            // These lookups are repeated here because OnEnable runs before Start on first
            // activation.
            if (enemyManager == null){
        enemyManager = SingletonMonoBehaviour<EnemyManager>.Instance;
    }
    if (playerManager == null){
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
    }
    if (playerManager.parrySucces.Value){
        // stanRate is 0 when stanTimer equals stanTimeLimit and 1 when it is 0, so the pull lasts
        // 1 to 3.5 times duration; a timer at half the limit gives 2.25.
        float stanRate = Mathf.InverseLerp(enemyManager.stanTimeLimit, 0f, enemyManager.stanTimer);
        MoveAnimation(1f + (2.5f * stanRate));
    }
    }

    public void MoveAnimation(float durationMulti = 1f)
    {
        // Only one pull runs at a time, and drift stops because speedMultiple is zeroed and its
        // ramp killed.
        if (tween != null)
        {
            tween.Kill();
        }
        float pos = 1f;
        speedMultiple = 0;
        move = true;
        if (tweenDelay != null){
            tweenDelay.Kill();
        }
        // pos eases from 1 to 0 with InExpo, slow at first and then snapping in.
        tween = DOTween.To(() => pos, x => pos = x, 0f, duration * durationMulti)
            .OnUpdate(() => {
                // Each step moves to player + (current - player) * pos, so the item reaches the
                // player when pos is 0. The z coordinate becomes 0 because Vector2.Lerp returns a
                // 2D point. Scale shrinks from size to 0.1.
                transform.position = Vector2.Lerp(playerManager.playerPosition.Value, transform.position, pos);
                transform.localScale = Vector3.Lerp(Vector3.one * 0.1f, size, pos);
            })
            .SetEase(ease)
            .OnComplete(() => {
                playerManager.AddScore();
                SingletonMonoBehaviour<SEManager>.Instance.Play("SE/EnergySE2", 0.3f, pitch: 1f);
                gameObject.SetActive(false);
                move = false;
            })
            ;
    }

    void OnDisable()
    {
        // Clearing move lets the item be pulled again after re-enabling. Killing the tween cancels
        // a pull midway, so no score is added.
        move = false;
        if (tween != null)
        {
            tween.Kill();
        }
    }

    void OnDestroy()
    {
        if(moveDispose != null)
            moveDispose.Dispose();    
        if(inpactDispose != null)
            inpactDispose.Dispose();    
    }
}
