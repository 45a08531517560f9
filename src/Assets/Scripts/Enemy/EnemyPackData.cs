/*
 * ScriptableObject asset describing an enemy bullet pack: shot count, angle, repeat, wait and
 * speed, each stored as a two-component vector, plus the attack pattern and the bullet size flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyPackData", menuName = "ScriptableObjects/CreateEnemyBulletPackData")]
public class EnemyPackData : ScriptableObject
{
    #region 基本設定

    [Header("敵弾の一回の発射数")] 
    public Vector2Int shotCount;
    
    [Header("敵弾の角度")]
    public Vector2Int shotAngle;

    [Header("敵弾の発射回数"),Tooltip("Loopの場合はアングル/リピートの弾を一回だけ撃つ")]
    public Vector2Int shotRepeat;

    [Header("敵弾の発射間隔設定")]
    public Vector2 enemyShotWait;

    [Header("敵弾の速度設定:基本は10")] 
    public Vector2 enemyShotSpeed;

    #endregion

    #region 応用設定

    /// <summary>
    /// 敵弾の攻撃パターン
    /// </summary>
    public EnemyData.Bullet bulletType;

    [Header("弾の大きさ")]
    public bool middleSize;

    #endregion
}
