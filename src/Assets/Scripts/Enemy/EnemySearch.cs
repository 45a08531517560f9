/*
 * In Start, builds a ContactFilter2D from a fixed layer mask and subscribes to an update stream
 * throttled to once per frame, tied to the GameObject's lifetime.
 */
using UnityEngine;
using KanKikuchi.AudioManager;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;

public class EnemySearch : MonoBehaviour
{
    [SerializeField] private Collider2D coll;
    LayerMask layerMask;
    ContactFilter2D filtter;

    void Start()
    {
        PlayerManager playerManager = PlayerManager.Instance;

        // プレイヤー弾に当たると反応するレイヤー
        layerMask = 8;
        filtter.SetLayerMask(layerMask);

        // 攻撃可能な範囲
        this.UpdateAsObservable().ThrottleFirstFrame(1).Subscribe(_ => {  }).AddTo(gameObject);
    }

    void Update()
    {
       
    }
}
