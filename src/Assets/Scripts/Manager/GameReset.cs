/*
 * Resets PlayerManager and EnemyManager state between fights, depending on the game state. When
 * skill selection is reached with a restart pending, ResetGameValue wipes upgrades, bullet counts
 * and all combat flags. When a fight starts without a restart, NextGameValue clears only the last
 * fight's flags, timers and stun, keeping the player's upgrades.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine.Audio;
using UnityEngine;
using KanKikuchi.AudioManager;
public class GameReset : MonoBehaviour
{
    PlayerManager playerManager;
    [SerializeField]
    AudioMixer mixer;
    void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        // GameLevelSetter reapplies the level preset at battleStart while a restart is pending,
        // and clears gameRestart once battle begins.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a => PlayerManager.GameState.skillSelect == a)
            .Where(_ => playerManager.gameRestart.Value)
            .Subscribe(_ =>
            {
                ResetGameValue();
            })
            .AddTo(this.gameObject);
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
          .Where(a => PlayerManager.GameState.battleStart == a)
          .Where(_ => !playerManager.gameRestart.Value)
          .Subscribe(_ =>
          {
              NextGameValue();
          })
          .AddTo(this.gameObject);
    }
    /// <summary>
    /// Full reset for a new run: every boost and collection count goes to 0, bullet counts return
    /// to 2 option shots and 1 player shot, the material's _RGBEffect is switched off, and gameOver
    /// is cleared.
    /// </summary>
    public void ResetGameValue()
    {
        playerManager.collectBonusCount.Value = 0;
        playerManager.AttackBoostCount.Value = 0;
        playerManager.ChargeBoostCount.Value = 0;
        playerManager.chargeTimeBooster.Value = 0;
        playerManager.addOptionCount.Value = 0;
        playerManager.bulletBoostCount.Value = 0;
        playerManager.boostCollectDistance.Value = 0;
        playerManager.boostAttack.Value = 0;
        playerManager.gameTime.Value = 0;
        playerManager.setsunaTime.Value = 0;
        SingletonMonoBehaviour<EnemyManager>.Instance.stanTimer = 0;
        playerManager.ODTimer.Value = 0;
        playerManager.BaseMat.SetFloat("_RGBEffect", 0);
        playerManager.optionBulletCount.Value = 2;
        playerManager.playerBulletCount.Value = 1;

        SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value = false;
        playerManager.parrySucces.Value = false;
        playerManager.OverDrive.Value = false;
        playerManager.inpactAttack.Value = false;
        playerManager.shieldAction.Value = false;
        playerManager.shieldOn.Value = false;
        playerManager.fire.Value = false;
        playerManager.lockOn.Value = false;
        playerManager.missGird.Value = false;
        playerManager.setsunaOn.Value = false;
        playerManager.fireCountDown.Value = false;
        playerManager.playerHit.Value = false;
        playerManager.gameOver.Value = false;
    }
    /// <summary>
    /// Clears the action flags, the setsuna and overdrive timers and the enemy stun so the next
    /// fight starts idle. Boost counts and gameTime are left as they are.
    /// </summary>
    public void NextGameValue()
    {
        playerManager.inpactAttack.Value = false;
        playerManager.shieldAction.Value = false;
        playerManager.shieldOn.Value = false;
        playerManager.fire.Value = false;
        playerManager.lockOn.Value = false;
        playerManager.missGird.Value = false;
        playerManager.setsunaOn.Value = false;
        playerManager.fireCountDown.Value = false;
        playerManager.playerHit.Value = false;

        playerManager.setsunaTime.Value = 0;
        SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value = false;
        SingletonMonoBehaviour<EnemyManager>.Instance.stanTimer = 0;
        playerManager.parrySucces.Value = false;
        playerManager.OverDrive.Value = false;
        playerManager.ODTimer.Value = 0;
    }
}
