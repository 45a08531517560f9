/*
 * Enables this component when the state reaches battleStart; once it is disabled, it switches the
 * state to battle.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

public class GameStarter : MonoBehaviour
{
    void Start()
    {
        this.ObserveEveryValueChanged(_ => PlayerManager.Instance.gameState.Value)
            .Where(a => a == PlayerManager.GameState.battleStart)
            .Subscribe(_ => { 
                enabled = true; })
            .AddTo(gameObject);
    }

    void OnDisable()
    {
        // Skips the state change when the PlayerManager instance is already gone, for example
        // during teardown.
        if (PlayerManager.Instance == null)
            return;
        PlayerManager.Instance.gameState.Value = PlayerManager.GameState.battle;
        enabled = false;
    }
}
