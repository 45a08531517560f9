using KanKikuchi.AudioManager;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Singleton holding the player's input actions. Init takes the current action map from the
/// assigned PlayerInput and caches its Move, Parry, Fire and Pause actions by name for other
/// scripts to poll.
/// </summary>
public class GameAction : SingletonMonoBehaviour<GameAction>
{
    // PlayerInput コンポーネントを取得して，現在のアクションマップのアセットを保持
    public PlayerInput playerInput;

    public InputAction _moveAction;

    public InputAction _parryAction;

    public InputAction _fireAction;

    public InputAction _pasueAction;


    private InputActionMap actionMap;

    // ゲーム説明を表示しているか
    public bool _BgTextOn;

    protected override void Init()
    {
        base.Init();
        // playerInput has to be assigned before Init runs, and the action names below must exist
        // in the current map.
        actionMap = playerInput.currentActionMap;

        // アクションマップ内にある "Move" というアクションを取得
        _moveAction = actionMap["Move"];
        _parryAction = actionMap["Parry"];
        _fireAction = actionMap["Fire"];
        _pasueAction = actionMap["Pause"];
    }

}
