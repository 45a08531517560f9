/*
 * Switches the UI between mouse and controller control. While enabled, mouse movement clears the
 * EventSystem selection and turns the input module's point action back on. A move with nothing
 * selected turns point off and selects the Selectable under the cursor, if there is one. All
 * subscriptions go into disposables, which OnDisable clears while also restoring the point action,
 * and the component disables itself when the game state becomes monitarOpen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using System.Collections.Generic;
using KanKikuchi.AudioManager;

/*
 * UIのマウス操作、コントローラ操作を管理するクラス
 */

public class UISelectionManager : MonoBehaviour
{
    public PlayerInput playerInput;                          // Player Input コンポーネント
    public EventSystem eventSystem;                          // EventSystem
    public InputSystemUIInputModule inputModule;             // UI を操作する入力

    /// <summary>
    /// Tracks whether this component turned point off, so only that case is turned back on.
    /// </summary>
    private bool isPointActionDisabled = false;            // 現在 Point 操作が無効かどうか
    private CompositeDisposable disposables = new CompositeDisposable(); // 有効な間だけの購読

    private void OnEnable()
    {
        //マウスが動いたら、選択を解除し、マウス入力を有効にする
        Observable.EveryUpdate()
            .Select(_ => new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")))
            .Where(delta => delta != Vector2.zero)
            .Subscribe(_ =>
            {
                // Any nonzero raw mouse delta clears the selection, even when it is already null.
                eventSystem.SetSelectedGameObject(null);
                if (isPointActionDisabled)
                {
                    inputModule.point.action.Enable();
                    isPointActionDisabled = false;
                }
            }).
            AddTo(disposables);

        //コントローラが入力されたら
        var moveAction = playerInput.actions["Move"];
        // Wrapped with FromEvent so that disposing the subscription also removes the handler from
        // the action.
        Observable.FromEvent<InputAction.CallbackContext>(
        h => moveAction.performed += h,
        h => moveAction.performed -= h)
            .Where(_ => eventSystem.currentSelectedGameObject == null)
            .Subscribe(_ =>
            {
                //(マウスがRaycastに引っ掛かったか && 現在のコントローラがなにも選択していないか)
                //なら、マウスがオブジェクトにRayが当たるや否や選択状態と'し、マウス操作の無効化を行う
                var hovered = GetHoveredSelectableAndClearHover();
                if (hovered != null)
                {
                    // Disabling point stops the cursor position from driving UI pointer events
                    // while the controller is in use, and the hovered Selectable becomes the first
                    // controller selection.
                    inputModule.point.action.Disable();
                    isPointActionDisabled = true;
                    eventSystem.SetSelectedGameObject(hovered);
                }
                else
                {
                    inputModule.point.action.Disable();
                    isPointActionDisabled = true;
                }
            })
            .AddTo(disposables);

        // 説明モニタが開かれたときにスクリプトを無効化
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value)
            .Where(a => a == PlayerManager.GameState.monitarOpen)
            .Subscribe(_ =>
            {
                // スクリプトを無効化
                this.enabled = false;
            }).AddTo(disposables);
    }

    private void OnDisable()
    {
        // 無効化されたら購読を止め、Point 操作を有効に戻す
        disposables.Clear();
        if (isPointActionDisabled)
        {
            inputModule.point.action.Enable();
            isPointActionDisabled = false;
        }
    }

   //マウスが乗っている最初のSelectableを返し、ホバー状態を解除する
    private GameObject GetHoveredSelectableAndClearHover()
    {
        if (Mouse.current == null) return null;
        // Reads the mouse through the Input System and builds a fresh pointer and result list on
        // each call, which only happens on controller moves.
        var pointer = new PointerEventData(eventSystem)
        {
            position = Mouse.current.position.ReadValue()
        };

        var results = new List<RaycastResult>();
        eventSystem.RaycastAll(pointer, results);

        GameObject firstSelectable = null;

        foreach (var r in results)
        {
            // Only a Selectable on the hit object itself counts, not one on a parent; the first
            // such hit in RaycastAll's front-to-back order is returned.
            var sel = r.gameObject.GetComponent<Selectable>();
            if (sel != null)
            {
                if (firstSelectable == null)
                {
                    firstSelectable = r.gameObject;
                }

                // Selectable 系は全部に対して解除を通知する
                ExecuteEvents.Execute(
                    sel.gameObject,
                    pointer,
                    ExecuteEvents.pointerExitHandler
                );
            }
        }

        return firstSelectable;
    }
}
