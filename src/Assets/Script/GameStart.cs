/*
 * Sets a 1280x800 windowed resolution, then moves from the start selector to the start animation
 * when fire is pressed.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

public class GameStart : MonoBehaviour
{
    PlayerManager playerManager;
    GameAction action;

    private void Awake()
    {
        Screen.SetResolution(1280, 800, false);
    }

    void Start()
    {

        action = GameAction.Instance;
        playerManager = PlayerManager.Instance;
        // The value only changes when the button goes from released to pressed, so a held button
        // triggers once.
        this.ObserveEveryValueChanged(_ => action._fireAction.IsPressed())
            .Where(a => a)
            .Where(_ => playerManager.gameState.Value == PlayerManager.GameState.startSelecter)
            .Subscribe(_ => { 
                playerManager.gameState.Value = PlayerManager.GameState.startAnimation; 
                })
            .AddTo(gameObject);
    }
}
