/*
 * Holds enemy tuning values and live enemy state as a singleton, so other objects read and write
 * one shared instance. Among the shown code, EnemyBullet reads enemyShotSpeed on each enable and
 * watches stan to slow itself down.
 */
using UnityEngine;
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;

public class EnemyManager: SingletonMonoBehaviour<EnemyManager>
{
    // 敵のメタデータ
    public EnemyData.Bullet bullet;
    public EnemyData.Move move; // 敵のムーブパターン

    // 敵の状態管理
    [Header("敵の行動不能状態")] public ReactiveProperty<bool> stan;
    [Header("敵のHP")] public int hp;
    [Header("敵の倒された数")] public int takeDown;

    [Header("敵のスタンゲージ:割合")]
    public ReactiveProperty<int> shield; // スタンゲージがたまると動けなくなる
    [Header("敵のスタンゲージ:割合")]
    public ReactiveProperty<int> MaxShield; // スタンゲージがたまると動けなくなる
    public float stanTimer;

    // 敵の数
    [Header("敵の1Waveの生成数")] public int enemyCreateCount; // １Wave分の敵の生成数

    // 敵のパターン
    [Header("敵弾の一回の発射数")] public int shotCount; // 一回の発射数
    [Header("敵弾の角度")] public int shotAngle; // 敵の弾の発射角度
    [Header("敵弾の発射回数"), Tooltip("Loopの場合はアングル/リピートの弾を一回だけ撃つ")] public int shotRepeat; // 敵の弾の発射回数

    // 敵のシステム設定
    [Header("敵のシステム設定")] public float enemyMoveSpeed; // 敵のスポーンから待機場所までのスピード
    [Header("敵のシステム設定")] public float startAnimationDuration; // 敵の待機アニメーションのdurationタイム
    [Header("敵弾の発射間隔設定")] public float enemyShotWait; // 敵の弾を発射するまでのWait
    /// <summary>
    /// Starts false, unlike the other reactive fields, which have no initializer here.
    /// </summary>
    public ReactiveProperty<bool> isShooting = new ReactiveProperty<bool>(false); // 敵が発射しているかどうか
    /// <summary>
    /// Read only when a bullet is enabled, so a change here affects only bullets enabled
    /// afterwards.
    /// </summary>
    [Header("敵弾の速度設定:基本は10")] public float enemyShotSpeed; // 敵の弾速
    [Header("敵のスタン時間")] public float stanTimeLimit = 5; // 敵のスタン時間
    [Header("敵の生成間隔")] public float enemyCreateDuration; // 敵の Wave間の間隔
    [Header("敵のWAVE生成待機")] public float enemyWaveCreateWait; // WAVE10で強制的に以降
    [Header("Loopの回転方向")] public bool loopReverse;    // Loopを左回転

    public GameObject boss;
    public ReactiveProperty<int> bossMaxHP;
    public ReactiveProperty<int> bossHP;
    public ReactiveProperty<int> toatalDamage;

    public ReactiveProperty<int> createIndex;
    [Header("同じ場所から生成するPos")] public Vector2 onePosition;

    [Header("敵の回転速度")] public float rotDuration;

    [Header("敵の弾のサイズ")] public bool middleSize;

    public ReactiveProperty<int> enemyLevel;
    public ReactiveProperty<int> enemyMaxLevel;

    [Header("敵の形")] public EnemyBodyType[] enemyBodyTypes;

    public ReactiveProperty<int> bodyNumber; //　敵のタイプ
}
