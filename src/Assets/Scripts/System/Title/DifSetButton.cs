/*
 * Handles one difficulty button; its role comes from the setDifficulty value set on each instance.
 * Only the normal instance reacts when gameState becomes difSelecter, by tweening the grid spacing
 * open. SetAnimation, on click, sets gameLevel and moves gameState to monitarOpen unless gameScore
 * is true. The close button returns gameState to startSelecter and tweens the spacing back.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DifSetButton : MonoBehaviour
{
    [SerializeField] SetDifficultyButton setDifficulty;
    [SerializeField] GridLayoutGroup GLG;
    PlayerManager playerManager;
    /// <summary>
    /// Horizontal spacing the grid opens to.
    /// </summary>
    [SerializeField] float spacing;
    [SerializeField] float delay;
    public enum SetDifficultyButton
    {
        normal,
        hard,
        exstra,
        close
    }
    void Start()
    {
        playerManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance;
        // Filtering to the normal instance means one tween drives the shared grid instead of one
        // per button.
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
        .Where(_ => setDifficulty == SetDifficultyButton.normal)
        .Where(a => a == PlayerManager.GameState.difSelecter)
        .Subscribe(_ =>
        {
            var spa = GLG.spacing;
            // Spacing of minus the cell width stacks every column at one x. For example, cells 200
            // wide at spacing -200 all overlap until the tween spreads them out.
            var rate = -GLG.cellSize.x;
            //右移動
            DOTween.To(() => rate, x => rate = x, spacing, 0.8f).SetEase(Ease.InSine).OnUpdate(() => { spa.x = rate; GLG.spacing = spa; }).OnComplete(() => { playerManager.gameState.Value = PlayerManager.GameState.difSelecter; });
        }).AddTo(this.gameObject);
    }
    public void SetAnimation()
    {
        EventSystem.current.SetSelectedGameObject(null);

        switch (setDifficulty)
        {
            default:
                break;
            case SetDifficultyButton.normal:
                playerManager.gameLevel.Value = PlayerManager.Gamelevel.normal;
                // When gameScore is true, only the level is stored and gameState is left
                // unchanged.
                if (playerManager.gameScore.Value) return;
                playerManager.gameState.Value = PlayerManager.GameState.monitarOpen;

                break;
            case SetDifficultyButton.hard:
                playerManager.gameLevel.Value = PlayerManager.Gamelevel.hard;
                if (playerManager.gameScore.Value) return;
                playerManager.gameState.Value = PlayerManager.GameState.monitarOpen;

                break;
            case SetDifficultyButton.exstra:
                playerManager.gameLevel.Value = PlayerManager.Gamelevel.extra;
                if (playerManager.gameScore.Value) return;
                playerManager.gameState.Value = PlayerManager.GameState.monitarOpen;

                break;
            case SetDifficultyButton.close:
                // The state changes first, while the spacing tween back to the stacked position
                // runs afterward.
                playerManager.gameState.Value = PlayerManager.GameState.startSelecter;
                var spa = GLG.spacing;
                var rate = this.spacing;
                //ここ実質元の位置に返すアニメーションだからこれでいい
                DOTween.To(() => rate, x => rate = x, -GLG.cellSize.x, 0.8f).SetEase(Ease.InSine).OnUpdate(() => { spa.x = rate; GLG.spacing = spa; });
                break;
        }
    }
}
