/*
 * Plays UI sound effects for controller selection moves, mouse hover changes, submit presses and
 * cancel presses. Start hooks three lambdas onto GameAction's move, fire and parry actions and
 * keeps them in fields so OnDestroy can remove the same delegates. Hover runs as a per-frame UniRx
 * stream tied to this component. Move and hover both use the selector sound. lastSelectObject
 * remembers the controller selection, and IsRealNavigationMove filters out selection changes that
 * the new item's explicit navigation does not link from the previous one.
 */
using KanKikuchi.AudioManager;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/*
 * UIのSEを管理するクラス
 * 
 * タイトルシーンにおいて、コントローラで選択しているか、マウスの表示が選択されているか、決定するSEを再生する
 */

public class UISEManager : MonoBehaviour
{
    /// <summary>
    /// Updated on every change the move handler sees, whether or not a sound played.
    /// </summary>
    private GameObject lastSelectObject;             // ひとつ前に選択していたオブジェクト
    private const float CANCEL_COOLDOWN = 0.2f;      // キャンセルSEの再生間隔
    /// <summary>
    /// Starts far in the past so the first cancel always passes the cooldown check.
    /// </summary>
    private float lastCancelTime = -999f;            // ひとつ前にキャンセルSEを再生した時間
    /// <summary>
    /// Created on first use and then reused each frame, together with raycastResults, so each
    /// raycast needs no new allocation.
    /// </summary>
    private PointerEventData cachedPointer;          // 一番前に表示しているオブジェクトを取得するためのクラス
    private readonly List<RaycastResult> raycastResults = new List<RaycastResult>(10);  //UIのRayの当たり判定結果

    private System.Action<InputAction.CallbackContext> onMove;    // 移動時のアクション
    private System.Action<InputAction.CallbackContext> onFire;    // 決定時のアクション
    private System.Action<InputAction.CallbackContext> onParry;   // キャンセル時のアクション

    private void Start()
    {
        //コントローラで選択しているオブジェクトが変わったら、SEを再生する
        onMove = ctx =>
        {
            // Reads the EventSystem selection after the move, so nothing plays while no object is
            // selected.
            GameObject current = EventSystem.current?.currentSelectedGameObject;
            if (current == null) return;

            bool isNavigationMove = IsRealNavigationMove(current, lastSelectObject);
            if (current != lastSelectObject && isNavigationMove)
            {
                // The sound is skipped only for a first selection, with no previous object, within
                // 0.5 seconds of level load.
                if (lastSelectObject != null || Time.timeSinceLevelLoad > 0.5f)
                {
                    SEManager.Instance.Play("SE/UI候補/Selecter3", 0.22f);
                }
                lastSelectObject = current;
            }
            else
            {
                // A change that is not a linked navigation step is recorded silently, so the next
                // move compares against it.
                if (current != lastSelectObject)
                {
                    lastSelectObject = current;
                }
            }
        };
        SingletonMonoBehaviour<GameAction>.Instance._moveAction.performed += onMove;

        //マウスで選択しているオブジェクトが変わったら、SEを再生する
        Observable.EveryUpdate()
            .Select(_ => GetCurrentMouseHoverObject())
            .DistinctUntilChanged()
            .Where(go => go != null)
            .Where(go => IsValidForHoverSE(go))
            .Where(_ => SingletonMonoBehaviour<GameAction>.Instance.playerInput?.currentControlScheme != "GamePad")
            .Subscribe(go =>
            {
                // Fires once per change of the topmost hit object; because null passes
                // DistinctUntilChanged before being filtered out, leaving a button and returning
                // to it plays again. It is skipped while the control scheme is GamePad, and a
                // missing playerInput compares as null and lets it through.
                SEManager.Instance.Play("SE/UI候補/Selecter3", 0.22f);
            })
            .AddTo(this);

        //選択したとき、SEを再生する
        onFire = ctx =>
        {
            if (ctx.performed && EventSystem.current != null)
            {
                var go = EventSystem.current.currentSelectedGameObject;
                // Only a Button on the selected object itself counts; other Selectables and a null
                // selection play nothing.
                if(go?.GetComponent<Button>() is Button button)
                {
                    // Also muted while the game state is skillSelect.
                    if(button.interactable && SingletonMonoBehaviour<PlayerManager>.Instance.gameState.Value != PlayerManager.GameState.skillSelect)
                    {
                        SEManager.Instance.Play("SE/UI候補/Submit", 0.475f);
                    }
                }
            }
        };
        SingletonMonoBehaviour<GameAction>.Instance._fireAction.performed += onFire;
        //キャンセルを選択したとき、SEを再生する
        onParry = ctx =>
        {
            // With the gameScore flag set, a cancel sounds at most once per 0.2 seconds; presses
            // at 1.00 and 1.15 give one sound, and a press at 1.25 gives another.
            if (ctx.performed && EventSystem.current != null)
            {
                //そのシーンがゲームシーンならば
                if(SingletonMonoBehaviour<PlayerManager>.Instance.gameScore.Value && Time.time - lastCancelTime > CANCEL_COOLDOWN)
                {
                    SEManager.Instance.Play("SE/UI候補/Cancel", 0.75f);
                    lastCancelTime = Time.time;
                }
            }
        };
        SingletonMonoBehaviour<GameAction>.Instance._parryAction.performed += onParry;
    }

    /// <summary>
    /// マウスカーソル下の一番前の当たり判定を返す
    /// </summary>
    /// <returns>マウスカーソル下の最も手前にあるGameObject（Raycastで当たらなければ null）</returns>
    private GameObject GetCurrentMouseHoverObject()
    {
        var eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return null;
        }

        cachedPointer ??= new PointerEventData(eventSystem);

        // Uses the legacy Input mouse position, while the hit test runs through the EventSystem's
        // raycasters.
        cachedPointer.position = Input.mousePosition;

        raycastResults.Clear();

        // RaycastAll sorts hits front to back, which is why index 0 is taken as the topmost
        // object.
        eventSystem.RaycastAll(cachedPointer, raycastResults);


        if (raycastResults.Count <= 0)
        {
            return null;
        }

        //一番前にあるオブジェクトを返す
        return raycastResults[0].gameObject;
    }

    /// <summary>
    /// 引数のオブジェクトの階層に操作可能な Selectable があるかどうか
    /// </summary>
    /// <param name="go">ゲームオブジェクト</param>
    /// <returns></returns>
    private bool IsValidForHoverSE(GameObject go)
    {
        if (go == null)
        {
            return false;
        }

        // 階層のどこかに Selectable があるか？
        var selectable = go.GetComponentInParent<Selectable>();

        // GetComponentInParent searches the object and its ancestors, so hovering a label inside a
        // button counts as that button; a non-interactable one is ignored.
        return selectable != null && selectable.interactable;
    }

    /// <summary>
    /// コントローラでのナビゲート遷移かどうか
    /// </summary>
    /// <param name="current">現在のオブジェクト</param>
    /// <param name="previous">ひとつ前のオブジェクト</param>
    /// <returns></returns>
    private bool IsRealNavigationMove(GameObject current, GameObject previous)
    {
        // Any missing object or Selectable counts as a real move, so the sound is allowed when
        // there is nothing to compare.
        if (previous == null)
        {
            return true;
        }

        var prevSelectable = previous.GetComponent<Selectable>();
        if (prevSelectable == null)
        {
            return true;
        }

        var currSelectable = current.GetComponent<Selectable>();
        if (currSelectable == null)
        {
            return true;
        }

        // In Explicit mode the move is real only if the current item's navigation points back at
        // the previous one, for example B with selectOnUp set to A after leaving A.
        var nav = currSelectable.navigation;

        //Explicit以外の場合は純粋なコントローラでの移動とみなす
        if (nav.mode != Navigation.Mode.Explicit)
        {
            // None, Horizontal, Vertical and Automatic modes are all accepted without a check.
            return true;
        }

        // Explicit のケース
        // prevSelectable から見た方向と一致するなら移動とする
        return
            nav.selectOnUp == prevSelectable ||
            nav.selectOnDown == prevSelectable ||
            nav.selectOnLeft == prevSelectable ||
            nav.selectOnRight == prevSelectable;
    }

    private void OnDestroy()
    {
        // Guards against the singleton already being gone at teardown; removal works because the
        // same delegate instances stored in Start are passed back.
        if (SingletonMonoBehaviour<GameAction>.Instance != null)
        {
            // 登録したアクションを解除する
            SingletonMonoBehaviour<GameAction>.Instance._moveAction.performed -= onMove;
            SingletonMonoBehaviour<GameAction>.Instance._fireAction.performed -= onFire;
            SingletonMonoBehaviour<GameAction>.Instance._parryAction.performed -= onParry;
        }
    }
}
