/*
 * Spawns player and enemy bullets from six UnitPools that Start builds and preloads, and offers an
 * overlap test for bullet colliders. Each spawn method rents a unit and offsets its spawn point
 * with SetPos. It adds the given angle to the unit's z rotation, passes the pool's Return to
 * ObjectPlay and activates the unit last. CheckCollision reuses one ContactFilter2D and raises
 * OnHit with the bullet and the first collider found.
 */
using UnityEngine;
using UniRx;

using KanKikuchi.AudioManager;
using System;
public class BulletManager : SingletonMonoBehaviour<BulletManager>
{
    #region Serialize
    // 動的に出すオブジェクト参照変数
    [SerializeField]
    private Unit normalBullet;

    [SerializeField]
    private Unit threeWaySPBullet;

    [SerializeField]
    private Unit hormingBullet;

    [SerializeField]
    private Unit EnemyBullet;

    [SerializeField]
    private Unit EnemyBulletLockOn;

    [SerializeField]
    private Unit EnemyBulletMiddle;

    [SerializeField]
    private Unit EnemyZakoChaiser;
    #endregion

    // オブジェクトのプールシステム
    protected UnitPool _normaPool;
    protected UnitPool _threeWayPool;
    protected UnitPool _hormingPool;
    protected UnitPool _enemyNormal;
    protected UnitPool _enemyNormalMiddle;
    protected UnitPool _enemyZakoChaiser;

    /// <summary>
    /// Only the y component is read. SetPos uses it as the distance to push the spawn point along
    /// the firing direction.
    /// </summary>
    [SerializeField]
    private Vector2 plusePos;

    private ContactFilter2D filter;

    private void Start()
    {
        _normaPool = new UnitPool(normalBullet);
        _normaPool.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _threeWayPool = new UnitPool(threeWaySPBullet);
        _threeWayPool.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _hormingPool = new UnitPool(hormingBullet);
        _hormingPool.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _enemyNormal = new UnitPool(EnemyBullet );
        _enemyNormal.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _enemyNormalMiddle = new UnitPool(EnemyBulletMiddle);
        _enemyNormalMiddle.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _enemyZakoChaiser = new UnitPool(EnemyZakoChaiser);
        _enemyZakoChaiser.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);
 
    }

    /// <summary>
    /// 指定したコライダーがオブジェクトと衝突しているかを判定するメソッド
    /// </summary>
    /// <param name="bulletCollider">衝突判定を行うコライダー</param>
    /// <param name="targetLayerMask">衝突対象のレイヤーマスク</param>
    /// <param name="result">衝突したオブジェクトのコライダー配列</param>
    /// <returns>衝突が発生したかどうか</returns>
    public bool CheckCollision(Collider2D bulletCollider, LayerMask targetLayerMask, Collider2D[] result)
    {
        // コライダーが無効なら処理を終了
        if (!bulletCollider.enabled)
        {
            return false;
        }

        // フィルタをリセットして指定したレイヤーのみ対象にする
        filter.NoFilter();
        filter.SetLayerMask(targetLayerMask);

        // 結果配列を初期化
        Array.Clear(result, 0, result.Length);

        // コライダーとの衝突を検知
        if (bulletCollider.OverlapCollider(filter, result) > 0) // 衝突があったか確認
        {
            // 衝突イベントを発火（対象のオブジェクト同士を通知）
            if (result[0] != null && result[0].enabled)
            {
                // Only result[0] is checked and reported. Other overlaps in the array are ignored,
                // and a null or disabled first entry returns false even when other hits were
                // found.
                OnHit?.Invoke(bulletCollider.gameObject, result[0].gameObject);
                return true; // 衝突成功
            }
        }

        return false; // 衝突なし
    }

    /// <summary>
    /// Raised only from CheckCollision, with the bullet first and the hit object second.
    /// </summary>
    public event Action<GameObject, GameObject> OnHit;

    /// <summary>
    /// 通常弾アセットを出力する
    /// </summary>
    /// <param name="pos">出力ポジション</param>
    /// <param name="angle">弾の角度</param>
    public void NormalBullet(Vector2 pos, float angle = 0)
    {
        var unit = _normaPool.Rent();

        // ポジションを指定
        var value = SetPos(pos, angle);
        // The angle is added to the unit's current z rotation rather than assigned, so the result
        // depends on the rotation the pooled unit already has.
        unit.transform.eulerAngles = new Vector3(0, 0, unit.transform.eulerAngles.z + angle);

        unit.transform.position = value;

        unit.ObjectPlay(_normaPool.Return);

        unit.gameObject.SetActive(true);
    }

    /// <summary>
    /// The gameObject parameter hides this component's own gameObject. layerName is a layer index,
    /// 9 by default, and is set on each unit. Every one of the count units spawns at the same point
    /// straight above pos.
    /// </summary>
    public void ZakoChaiserBullet(Vector2 pos,GameObject gameObject, int layerName = 9, int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            var unit = _enemyZakoChaiser.Rent();

            Vector2 value = SetPos(pos, 0);
            unit.transform.position = value;

            // ゲームオブジェクトのレイヤをなげられたオブジェクトに当たった跳弾にする
            unit.gameObject.layer = layerName;
            // The unit's parent is saved before reparenting and passed to ObjectPlay with Return.
            // After that the unit is moved under the given object.
            var parentObject = unit.transform.parent;

            unit.ObjectPlay(_enemyZakoChaiser.Return, parentObject);

            unit.transform.parent = gameObject.transform;

            unit.gameObject.SetActive(true);  
        }
    }

    public void SpThreeWayBullet(Vector2 pos, float angle = 0,bool plusePos = true)
    {
        var unit = _threeWayPool.Rent();

        // ポジションを指定
        var value = SetPos(pos, angle);

        // pluseしない
        if (!(plusePos))
        {
            // The plusePos parameter hides the field. When it is false, the SetPos result is
            // discarded and the unit spawns exactly at pos.
            value = pos;
        }

        unit.transform.eulerAngles = new Vector3(0, 0, unit.transform.eulerAngles.z + angle);
        unit.transform.position = value;

        unit.ObjectPlay(_threeWayPool.Return);

        unit.gameObject.SetActive(true);
    }

    public void HormingBullet(Vector2 pos, float angle = 0, int count = 1)
    {
        // All count units get the same position and angle, and a count of 0 or less spawns none.
        for (int i = 0; i < count; i++)
        {
            var unit = _hormingPool.Rent();
            // ポジションを指定
            var value = SetPos(pos, angle);
            unit.transform.eulerAngles = new Vector3(0, 0, unit.transform.eulerAngles.z + angle);

            unit.transform.position = value;

            unit.ObjectPlay(_hormingPool.Return);

            unit.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Moves pos by plusePos.y along the direction angle + 90 degrees, so angle 0 points up.
    /// Example: with plusePos.y 1 and angle 0, testAngle is 90, cos is 0 and sin is 1, so (x, y)
    /// becomes (x, y + 1). With angle 90 the result is (x - 1, y). The z of pos is dropped, and the
    /// result has z 0.
    /// </summary>
    public Vector3 SetPos(Vector3 pos,float angle)
    {
        Vector2 playerPos = pos;

        float testAngle = angle + 90;

        float x = playerPos.x + plusePos.y * Mathf.Cos(testAngle * Mathf.Deg2Rad);
        float y = playerPos.y + plusePos.y * Mathf.Sin(testAngle * Mathf.Deg2Rad);

        pos = new Vector2(x, y);

        return pos;
    }

    public void EnemyNormalBullet(Vector2 pos, float angle = 0)
    {
        var unit = _enemyNormal.Rent();

        // ポジションを指定
        var value = SetPos(pos, angle);
        unit.transform.eulerAngles = new Vector3(0, 0, unit.transform.eulerAngles.z + angle);

        unit.transform.position = value;

        unit.ObjectPlay(_enemyNormal.Return);

        unit.gameObject.SetActive(true);
    }

    public void EnemyNormalMiddleBullet(Vector2 pos, float angle = 0)
    {
        var unit = _enemyNormalMiddle.Rent();

        // ポジションを指定
        var value = SetPos(pos, angle);
        // Same steps as EnemyNormalBullet, but rents from the EnemyBulletMiddle pool.
        unit.transform.eulerAngles = new Vector3(0, 0, unit.transform.eulerAngles.z + angle);

        unit.transform.position = value;

        unit.ObjectPlay(_enemyNormalMiddle.Return);

        unit.gameObject.SetActive(true);
    }
}
