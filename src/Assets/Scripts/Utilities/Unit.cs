/*
 * Returns an object to its pool parent and notifies its owner when it is deactivated. ObjectPlay
 * stores the owner's callback and a pool parent, and OnDisable reparents the object one frame
 * later and calls the callback with this instance.
 */
using UniRx;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// パーティクルシステムにアタッチして使用するクラス
///ゲームオブジェクトを非アクティブ化するときに呼ばれるアクションを設定する
/// </summary>
public class Unit : MonoBehaviour
{
   //エフェクトコールバック
    private System.Action<Unit> effectCallBack;

    private System.Action<Unit> objectCallBack;

    [SerializeField]
    private Transform parent = default;  //プールの指定先

    private System.Action limit;
    private System.Action psCallBack;

    /// <summary>
    /// 非アクティブ化時に起動するアクションを登録し、
    /// プール先が未設定ならばプール先を設定する
    /// </summary>
    /// <param name="callback">起動アクション</param>
    /// <param name="parent">プール先（未設定の場合のみ設定される）</param>
    public void ObjectPlay(System.Action<Unit> callback, Transform parent = null)
    {
        objectCallBack = callback;
        // A parent already set in the Inspector or by an earlier call is kept, and a null argument
        // changes nothing.
        if(this.parent == null)
        {
            this.parent = parent;
        }
    }

    /// <summary>
    /// 稀によってはエラーが発生するれで、本来であればアクティブ化時
    /// の時に行いたい処理だが、非アクティブ化時に行う
    /// </summary>
    private void OnDisable()
    {
        // The parent is checked again after the frame, so a pool parent destroyed in the meantime
        // is skipped, and the timer is disposed along with this component.
        if (parent != null)
        {
            //1フレーム後、プール先が存在していれば、このオブジェクトをプールに移動する
            Observable.TimerFrame(1).Where(_ => parent != null).Take(1).Subscribe(_ =>
            {
                // worldPositionStays false keeps the local position, rotation and scale unchanged
                // under the pool parent.
                this.gameObject.transform.SetParent(parent, false);
            }).AddTo(this);
        }

        //指定時のアクションが存在していればアクションを起動する
        if (objectCallBack != null)
        {
            // Called in the same frame as the disable, before the delayed reparent happens.
            objectCallBack(this);
        }
    }
}
