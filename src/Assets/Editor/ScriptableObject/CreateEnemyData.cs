/*
 * Defines an enemy data asset holding the bullet pattern, movement pattern, shot count,
 * simultaneous shots, HP, shot angle, speeds, shot pause, and start and goal positions. Each value
 * is a private serialized field set in the Inspector. Other code reads it through a getter-only
 * property.
 */
using UnityEngine;
//EnemyDataのスクリプタブルオブジェクト
[CreateAssetMenu(fileName = "EnemyData", menuName = "ScriptableObjects/CreateEnemyData")]
public class EnemyData : ScriptableObject
{
    #region

    // 弾の種類.
    public enum  Bullet
    {
        straight,       // 直進する弾
        lockon,      // いったん直進して停止した後、特殊移動する弾.
        loop,       // 円運動する.
        doubleLoop,    //2週する
        randam,     //ランダムな位置に撃つ
        mix     //全部撃つ
    }

    // 移動の種類.
    public enum Move
    {
        straight,   // 直進.
        lockon,  // ロックオンする
        delayStaraight,  // 次に変更する.
        delayLock,
        BossCenterPos,
        Circle,       //  円運動.
        SideStaraight,   //側で直進  
        RotCounterClockWise,   // 反時計回り.
        RotClockWise   // 時計回り.
    }
    #endregion

    // 弾の種類.
    [SerializeField] Bullet bulletType;
    public Bullet BulletTypes => bulletType;

    // 移動の種類.
    [SerializeField] Move moveType;

    // 特殊移動する弾の発射数.
    [SerializeField] int shotCount;
    public int ShotCount => shotCount;

    // 同時に発射する弾の数.
    [SerializeField] int way = 1;
    public int Way => way;

    // HP
    [SerializeField] int hp;
    public int Hp => hp;


    // 発射角度.
    [SerializeField] int shotAngle;
    public int ShotAngle => shotAngle;

    // 移動速度.
    [SerializeField] float moveSpeed;
    public float MoveSpeed => moveSpeed;

    // ショットをストップする時間.
    [SerializeField] float shotWait;
    public float ShotWait => shotWait;

    // 回転する移動で使用する回転の速さ.
    [SerializeField] float rotSpeed;
    public float RotSpeed => rotSpeed;

    // 出現位置.
    [Tooltip("カメラViewPortの値"), SerializeField, Range(-0.2f, 1.2f)] float startPosX = 0.5f;
    [Tooltip("カメラViewPortの値"), SerializeField, Range(-0.2f, 1.2f)] float startPosY = 1.2f;
    /// <summary>
    /// A new Vector2 is built from the two stored fields on each access.
    /// </summary>
    public Vector2 StartPos => new Vector2(startPosX, startPosY);

    // 目的地.
    [Tooltip("カメラViewPortの値"), SerializeField, Range(-0.2f, 1.2f)] float goalPosX = 0.5f;
    /// <summary>
    /// The default goal of -0.25 lies below the bottom edge and outside the slider's range. Range
    /// only limits the Inspector slider, so the stored default is kept as written.
    /// </summary>
    [Tooltip("カメラViewPortの値"), SerializeField, Range(-0.2f, 1.2f)] float goalPosY = -0.25f;
    public Vector2 GoalPos => new Vector2(goalPosX, goalPosY);
    public Move MoveType => moveType;

}
