/*
 * Turns collected counters into stat boosts during battle. Each of four counters, once it reaches
 * 100 or more, adds count / 100 to its stat and keeps only count % 100. Damage is recalculated
 * whenever base or boost attack changes.
 */
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class GameSystemManager : MonoBehaviour
{
    PlayerManager playerManager;
    void Start()
    {
        playerManager = PlayerManager.Instance;
        #region　キャラ固有
        // Polls the counter every frame; ThrottleFrame(1) waits a frame so several gains in one
        // burst are handled together.
        this.ObserveEveryValueChanged(x => playerManager.collectBonusCount.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a >= 100)
            .ThrottleFrame(1)
            .Subscribe(count => { // 命名するとわかりやすい
                // 250 gives an increase of 2.
                int increase = count / 100; // 100単位で分け前を計算

                playerManager.boostCollectDistance.Value += increase; // 分け前を加算

                // Writing back the remainder, 50 for 250, drops the counter below 100, so this
                // step does not fire again until the counter grows.
                playerManager.collectBonusCount.Value = count % 100; // 残りを取り出す
            })
            .AddTo(gameObject);

        this.ObserveEveryValueChanged(x => playerManager.AttackBoostCount.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a >= 100)
            .ThrottleFrame(1)
            .Subscribe(count => { // 命名するとわかりやすい
                int increase = count / 100; // 100単位で分け前を計算

                playerManager.boostAttack.Value += increase; // 分け前を加算

                playerManager.AttackBoostCount.Value = count % 100; // 残りを取り出す
            })
            .AddTo(gameObject);

        this.ObserveEveryValueChanged(x => playerManager.ChargeBoostCount.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a >= 100)
            .ThrottleFrame(1)
            .Subscribe(count => { // 命名するとわかりやすい
                int increase = count / 100; // 100単位で分け前を計算

                playerManager.chargeTimeBooster.Value += increase; // 分け前を加算

                playerManager.ChargeBoostCount.Value = count % 100; // 残りを取り出す
            })
            .AddTo(gameObject);
        #endregion



        #region ダメージ

        // Both ReactiveProperty subscriptions fire on subscribe as well, so damage is set once at
        // start.
        playerManager.baseAttack
            .Subscribe(_ => CalculateDamage())
            .AddTo(gameObject);


        playerManager.boostAttack
            .Subscribe(_ => CalculateDamage())
            .AddTo(gameObject);

        #endregion

        #region 弾数
        this.ObserveEveryValueChanged(x => playerManager.bulletBoostCount.Value)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.battle)
            .Where(a => a >= 100)
            .ThrottleFrame(1)
            .Subscribe(count => { // 命名するとわかりやすい
                int increase = count / 100; // 100単位で分け前を計算

                playerManager.playerBulletCount.Value += increase; // 分け前を加算

                playerManager.bulletBoostCount.Value = count % 100; // 残りを取り出す
            })
            .AddTo(gameObject);
        #endregion

    }

    public void CalculateDamage()
    {
        // Boost adds whole percent steps on top of 1; with base 100 and boost 4, the result is 100
        // * 5 / 100 = 5, with multiplication done before division.
        playerManager.damage.Value = playerManager.baseAttack.Value * (playerManager.boostAttack.Value + 1)/100;
    }
}
