/*
 * Makes the title menu's start button change the game state and animate the button grid's
 * horizontal spacing. Pressing it collapses the grid. Returning to the start menu opens the grid
 * again, except on the first arrival.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TitleButton : MonoBehaviour
{
    PlayerManager playerManager;
    [SerializeField]
    SelectButton select;
    [SerializeField] GridLayoutGroup GLG;
    [SerializeField] float spacing = 50;

    public enum SelectButton
    {
        start = 0,
        option = 1,
        quit = 2,
        score = 3,
    }

    void Start()
    {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(_ => select == SelectButton.start)
            .Where(state => state == PlayerManager.GameState.startSelecter)
            .Skip(1)
            .Subscribe(_ => AnimateSpacing(opening: true))
            .AddTo(this);
    }


    public void PressButton()
    {
        EventSystem.current.SetSelectedGameObject(null);

        switch (select)
        {
            case SelectButton.start:
                playerManager.gameState.Value = PlayerManager.GameState.difSelecter;
                AnimateSpacing(opening:false);
                break;
        }
    }
   
    private void AnimateSpacing(bool opening)
    {
        // A spacing of minus the cell width stacks all cells on one spot. Example: cellSize.x 200
        // collapses to -200 and opens to 50 over 0.8 seconds.
        float from = opening ? -GLG.cellSize.x : spacing;
        float to = opening ? spacing : -GLG.cellSize.x;

        Vector2 currentSpacing = GLG.spacing;
        DOTween.To(() => from, x => from = x, to, 0.8f)
        .SetEase(Ease.InSine)
            .OnUpdate(() =>
            {
                currentSpacing.x = from;
                GLG.spacing = currentSpacing;
            });
    }
}
