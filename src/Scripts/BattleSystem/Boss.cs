/*
 * Adds boss behaviour on top of BattleUnit. It has skill streams that fire chaser bullets, a
 * shield that breaks into stun and refills when stun ends, hit flashes, energy drops on a
 * successful parry, and a take-down count when boss HP reaches zero. Start wires subscriptions
 * that poll EnemyManager and PlayerManager values each frame, and each one is tied to this object
 * through AddTo. OnBulletHit sends collisions either into the HitChaiser subject or into
 * ColliderHit, which takes time off the player's limit timer.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using System;
using Cysharp.Threading.Tasks;
using KanKikuchi.AudioManager;

public class Boss : BattleUnit
{
    PlayerManager playerManager;
    EnemyManager enemyManager;
    [SerializeField]
    SpriteRenderer sprite;
    [SerializeField]
    SpriteRenderer shield;
    Tween flashAnima, shieldFlashAnima;
    #region Skill
    protected override IObservable<UniRx.Unit> CreateSkillStream(SkillType type)
    {
        switch (type)
        {
            // Hits pushed into the subject fire a volley only while the boss is on screen.
            // ThrottleFirst allows at most one volley per quarter second, so ten hits within 0.1 s
            // give one volley.
            case SkillType.HitChaiser: return GetOrCreateSubject(SkillType.HitChaiser).Where(_ => IsOnScreen()).ThrottleFirst(TimeSpan.FromSeconds(0.25)).Do(_ => { bulletManager.ZakoChaiserBullet(playerManager.playerPosition.Value, this.gameObject, 8, playerManager.optionBulletCount.Value); });
            case SkillType.ChargeHoming: return ChaiseZakoLaser();
            case SkillType.PlayerCounter: return ChaiseCounter();
            default: return Observable.Empty<UniRx.Unit>();
        }
    }
    #endregion
    IDisposable bossDeathSubscription;
    void Start()
    {
        base.Start();
        playerManager = PlayerManager.Instance;
        enemyManager = EnemyManager.Instance;

        // ゲーム状態がbattleStartになったら必ず処理
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ => OnBossSpawn())
            .AddTo(gameObject);
        this.ObserveEveryValueChanged(_ => enemyManager.bossHP.Value)
           .Where(a => 0 < a)
           .Subscribe(_ => HitAnimation())
           .AddTo(gameObject);
        this.ObserveEveryValueChanged(_ => enemyManager.shield.Value)
            .Where(a => 0 < a)
            .Subscribe(_ => ShieldHitAnimation())
            .AddTo(gameObject);

        float piliod = 1;
        // Plays a shield-hit sound whose pitch and volume rise as the shield drains. Skip(1) drops
        // the first polled value, and ThrottleFirstFrame limits the sound to one play per five
        // frames.
        this.ObserveEveryValueChanged(_ => enemyManager.shield.Value)
          .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
          .Where(a => 0 < a)
          .Skip(1).ThrottleFirstFrame(5)
          .Subscribe(a =>
          {
              int max = enemyManager.MaxShield.Value;
              // Full shield gives 0 and a tenth of max (integer division) gives 1, clamped.
              // Example: max 100, shield 70 gives 0.333. p is 0.1667, which rounds to 0.2, so the
              // pitch is 0.7 and the volume about 0.073.
              float lerp = Mathf.InverseLerp(max, max/10,a);
              
              float p = Mathf.Round(Mathf.Lerp(0.0f, 0.5f, lerp) * 10) / 10;
              piliod = p;
              float vol = 0.04f + 0.1f*lerp;
              SingletonMonoBehaviour<SEManager>.Instance.Play("SE/Unuse/AD81112", vol, 0, p + 0.5f, false, null);
          })
          .AddTo(gameObject);
        // An empty shield starts the stun.
        this.ObserveEveryValueChanged(_ => enemyManager.shield.Value)
           .Where(a => a == 0)
           .Subscribe(_ => enemyManager.stan.Value = true)
           .AddTo(gameObject);
        // When stun ends, damage is cleared and the shield is refilled. The first poll also emits,
        // so if stun starts false the shield is filled at startup.
        this.ObserveEveryValueChanged(_ => enemyManager.stan.Value)
         .Where(a => a == false)
         .Subscribe(_ =>
         {
             enemyManager.toatalDamage.Value = 0;
             enemyManager.shield.Value = enemyManager.MaxShield.Value;
         })
         .AddTo(gameObject);
        // Leaving battle stops any energy drop still spawning.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => a != PlayerManager.GameState.battle)
            .Subscribe(_ =>
            {
                if (dropTime != null)
                {
                    dropTime.Dispose();
                }
            })
            .AddTo(gameObject);

        this.ObserveEveryValueChanged(_ => playerManager.parrySucces.Value)
        .Where(a => a)
        .Subscribe(_ => BounusEnergy())
        .AddTo(this.gameObject);
    }
    private IObservable<UniRx.Unit> ChaiseZakoLaser()
    {
        // Fires when the integer part of the charge changes to a positive value. For example, 1.4
        // to 2.1 fires, but 2.1 to 2.9 doesn't.
        return playerManager.ChaffChrge
                 .ObserveEveryValueChanged(a => (int)a.Value)
                 .DistinctUntilChanged()
                 .Where(a => 0 < a)
                 .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
                 .Select(_ => UniRx.Unit.Default)
                 .Do(_ => { bulletManager.ZakoChaiserBullet(playerManager.playerPosition.Value, this.gameObject, 9, playerManager.optionBulletCount.Value); });


    }
    private IObservable<UniRx.Unit> ChaiseCounter()
    {
        // DistinctUntilChanged followed by the true filter fires only on the change from false to
        // true.
        return this
            .ObserveEveryValueChanged(_ => playerManager.playerHit.Value)
            .DistinctUntilChanged()
            .Where(a => a)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Select(_ => UniRx.Unit.Default)
            .Do(_ => { bulletManager.ZakoChaiserBullet(playerManager.playerPosition.Value, this.gameObject, 9, playerManager.optionBulletCount.Value); });
    }
    private void OnBossSpawn()
    {
        // Dropping the previous watcher stops a repeated battleStart from counting one kill twice.
        // Take(1) counts once per spawn.
        bossDeathSubscription?.Dispose();
        bossDeathSubscription = enemyManager.bossHP
            .ObserveEveryValueChanged(a => a.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(hp => hp <= 0)
            .Take(1)
            .Subscribe(_ =>
            {
                Debug.Log(playerManager.takeDownCount.Value);
                playerManager.takeDownCount.Value++;
            }).AddTo(enemyManager.gameObject);
    }
    public void HitAnimation()
    {
        // While a flash is still playing, new HP changes don't restart it.
        if (flashAnima != null && flashAnima.IsActive() && flashAnima.IsPlaying())
        {
            return;
        }
        // Fades from alpha 1 to 0 in 0.1 s and back again, so it ends fully visible after 0.2 s.
        flashAnima = sprite.DOFade(0, 0.1f)
            .SetEase(Ease.Flash)
            .SetLoops(2, LoopType.Yoyo)
           .From(1, true, false);
    }
    public void ShieldHitAnimation()
    {
        if (shieldFlashAnima != null && shieldFlashAnima.IsActive() && shieldFlashAnima.IsPlaying())
        {
            return;
        }
        shield.enabled = true;
        // The shield sprite shows for 0.15 s. That delayed call is the tween the overlap check
        // inspects.
        shieldFlashAnima = DOVirtual.DelayedCall(0.15f, () => shield.enabled = false);
    }
    public void BounusEnergy()
    {
        // Every 6 frames, 10 times, spawns 5 items, for 50 items per parry. Each item flies from
        // the boss toward a point 5 units away at a random whole-degree angle from -180 to 179.
        dropTime = Observable.IntervalFrame(6, FrameCountType.Update)
           .Take(10)
            .Subscribe(_ =>
            {
                for (int i = 0; i < 5; i++)
                {
                    Vector2 pos = this.transform.position;
                    float dir = UnityEngine.Random.Range(-180,180);
                    pos.x += 5*Mathf.Cos(dir*Mathf.Deg2Rad);
                    pos.y += 5*Mathf.Sin(dir*Mathf.Deg2Rad);
                    DropItemManager.Instance.CreateEnergyItem(this.transform.position,pos);


                }
               
            }).AddTo(this.gameObject);
    }
    IDisposable dropTime;
    #region Hit
    protected override void OnBulletHit(Collider2D target)
    {
        switch (target.gameObject.layer)
        {
            case 8: GetOrCreateSubject(SkillType.HitChaiser).OnNext(UniRx.Unit.Default); break;
            case 12:
                // playerHit acts as a latch: further hits on this layer are ignored until it is
                // cleared.
                if (playerManager.playerHit.Value) return;
                playerManager.playerHit.Value = true;
                ColliderHit(false, 7.5f);
                break;

        }
    }
    public override void ColliderHit(bool inpact = false, float time = 0f)
    {

        // The cost is charged only when it is less than the remaining time. With 10 left, 7.5 is
        // charged and leaves 2.5, and a second 7.5 hit then changes nothing.
        if (time < playerManager.limitTimer.Value)
        {
            playerManager.hitMinusCount.Value += time;
            playerManager.limitTimer.Value -= time;
        }
        result[0] = null;

    }
    #endregion

    public void SetEnemyLevel(int hp)
    {
        // Full HP maps to level 1 and 15% of max HP to enemyMaxLevel, clamped. Example: max 1000
        // and maxLevel 5 give 150 as the 15% point, hp 575 gives 0.5, so the level is 3.
        int maxHP = (int)Mathf.Round(enemyManager.bossMaxHP.Value * 0.15f);
        float inverseLerp = Mathf.InverseLerp(enemyManager.bossMaxHP.Value, maxHP, hp);
        int levelresult = (int)Mathf.Round(Mathf.Lerp(1, enemyManager.enemyMaxLevel.Value, inverseLerp));
        Debug.Log(levelresult);
        enemyManager.enemyLevel.Value = levelresult;
    }
}
