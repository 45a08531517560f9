/*
 * ScriptableObject asset holding one bullet type's settings: sprite, refire wait, speed, stop and
 * acceleration timings, a random range, shrink and removal delays, remaining count, color and a
 * DOTween ease. It holds only data, with no logic.
 */
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/CreateBulletData")]
public class BulletData : ScriptableObject
{
    public PlayerManager.BulletType bulletType; // 弾の種類を格納するenum
    public Sprite sprite; // 画像
    public float wait; // 再度弾を射出出来るまでの時間

    public float missileSpeed; // ミサイルの速さ

    public float stopDelay; 　// 停止が始まるまで待機秒数
    public float stopDuration; // 停止にかける秒数

    public float accellDelay; 　// 加速開始までの待機秒数
    public float accellDuration; // 加速にかける秒数

    /// <summary>
    /// Both bounds default to 1, so the range is a single value until an asset changes them.
    /// </summary>
    public float randamValueMin = 1.0f; // どれくらい停止し、どれくらい加速するか
    public float randamVauleMax = 1.0f;

    public float smallDuration; // 縮小する秒数
    public float smallDelay; // 消滅する秒数
    public float delDelay; // 弾のオブジェクトが消滅するまでの時間

    public int remaining; // 弾の残機

    public int remainHitCollTIme;//弾の残機が当たった時に減る時の待機時間

    public Color color;// 弾の色
    public Ease ease;

    public int subChaiseWait = 1;

    /// <summary>ショットの名前の頭4文字</summary>
    public string _ShotName;
}
