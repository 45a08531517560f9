/*
 * Shows this object while the player manager's game state is battle and hides it in any other
 * state. Two polling subscriptions each react to one side of that test, and AddTo ends them when
 * the object is destroyed.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using KanKikuchi.AudioManager;

public class BattleObject : MonoBehaviour
{
    PlayerManager playerManager;
    // Start is called before the first frame update
    void Start()
    {
        playerManager = PlayerManager.Instance;
        playerManager.gameState.ObserveEveryValueChanged(a => a.Value)
            .Where(a => a == PlayerManager.GameState.battle)
            .Subscribe(_ => this.gameObject.SetActive(true))
            .AddTo(this.gameObject);
        playerManager.gameState.ObserveEveryValueChanged(a => a.Value)
            .Where(a => a != PlayerManager.GameState.battle)
            .Subscribe(_ => this.gameObject.SetActive(false))
            .AddTo(this.gameObject);
    }
}
