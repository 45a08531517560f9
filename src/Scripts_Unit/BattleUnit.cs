/*
 * Adds bullet collision checks on every physics step to a skill-reactive unit. While the collider
 * is enabled and the object is active, BulletManager fills a one-slot result buffer. A target
 * reaches OnBulletHit only on its first contact, and it is forgotten once it is destroyed,
 * inactive or out of range, so it can hit again later. The default hit response deactivates the
 * unit, and a viewport test reports whether the unit is on screen.
 */
using System.Collections.Generic;
using KanKikuchi.AudioManager;
using KanKikuchi.AudioManager.Example;
using UniRx;
using UnityEngine;

public abstract class BattleUnit : SkillReactiveUnit
{
    #region 初期化
    /// <summary>UnitのCollider2Dを入れて当たり判定を取る</summary>
    public Collider2D collider2d;

    /// <summary>当たり判定を取るレイヤーの指定 </summary>
    protected ContactFilter2D filtter;
    protected LayerMask layerMask;

    /// <summary>
    /// Only index 0 is read, so at most one target is handled per physics step.
    /// </summary>
    [SerializeField]
    protected Collider2D[] result = new Collider2D[1];

    /// <summary>回転の計算 </summary>
    protected float rotAngleZ;

    /// <summary>当たったらTrue</summary>
    protected bool hit;

    /// <summary>弾に付与する</summary>
    public float radius;

    protected BulletManager bulletManager;
    protected GameAction action;

    // 1回の当たりで既に処理済みのターゲットを記録（消滅以外の条件用）
    private readonly HashSet<Collider2D> hitTargets = new HashSet<Collider2D>(4);


    protected override void Awake()
    {
        base.Awake();
        layerMask = 67162880;
        rotAngleZ = transform.eulerAngles.z;

        bulletManager = SingletonMonoBehaviour<BulletManager>.Instance;
        action = SingletonMonoBehaviour<GameAction>.Instance;

    }

    /// <summary>
    /// The collision poll is added to disposables, so the base OnDestroy ends it.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // --- 全体の当たり判定ストリーム ---
        Observable.EveryFixedUpdate()
            .Where(_ => collider2d.enabled && gameObject.activeSelf)
            .Subscribe(__ => CheckCollision())
            .AddTo(disposables);
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        hitTargets.Clear();
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        hitTargets.Clear();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    #endregion
    /// <summary>
    /// 当たり判定の動きを継承先で制御
    /// レーザーとかはこっち
    /// </summary>
    /// <param name="type"></param>
    protected override System.IObservable<UniRx.Unit> CreateSkillStream(SkillType type)
    {
        return base.CreateSkillStream(type);
    }
    public virtual void ColliderHit(bool inpact = false)
    {
    }
    public virtual void ColliderHit(bool inpact = false,float time = 0) 
    {
    }
    protected float GetApproximateRadius(Collider2D col)
    {
        if (col is CircleCollider2D circle) return circle.radius;
        // A 2-by-1 box gives 1, and shapes other than a circle or a box fall back to 0.5.
        if (col is BoxCollider2D box) return Mathf.Max(box.size.x, box.size.y) * 0.5f;
        return 0.5f; // その他はデフォルト
    }

    private bool IsInRange(Collider2D target)
    {
        float dist = Vector2.Distance(collider2d.bounds.center, target.bounds.center);
        // Two circles of radius 0.5 give a threshold of 3: at distance 2.9 the target stays
        // recorded, and at 3.1 it is dropped and can trigger again.
        float threshold = GetApproximateRadius(collider2d) + GetApproximateRadius(target) + 2f;
        return dist <= threshold;
    }

    // HashSetを安全に更新する
    private void RemoveOutOfRangeTargets()
    {
        // HashSet.RemoveWhere を使って安全に削除的イテレーションを行う
        hitTargets.RemoveWhere(collider =>
            collider == null || !collider.gameObject.activeInHierarchy || !IsInRange(collider)
        );
    }

    private void CheckCollision()
    {
        // 範囲外の要素を安全に削除してから取得する
        RemoveOutOfRangeTargets();

        if (bulletManager.CheckCollision(collider2d, layerMask, result))
        {
            var target = result[0];
            // HashSet.Add returns false for a target that is still recorded, so a lingering
            // overlap does not call OnBulletHit on every step.
            if (hitTargets.Add(target))
            {
                OnBulletHit(target);
            }
        }
    }

    protected virtual void OnBulletHit(Collider2D target)
    {
        // Overrides decide whether a hit deactivates the unit; this default always does.
        gameObject.SetActive(false);
    }
    protected bool IsOnScreen()
    {
        var cam = action?.playerInput?.camera;
        // Without a camera, the unit counts as off screen.
        if (cam == null)
        {
            return false;
        }

        Vector3 vp = cam.WorldToViewportPoint(transform.position);

        // z>0 : カメラ正面  0≤x,y≤1 : 画面内
        return vp.x >= 0f && vp.x <= 1f && vp.y >= 0f && vp.y <= 1f && vp.z > 0f;
    }
}
