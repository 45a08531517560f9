/*
 * Keeps four pools of effect units: bullet explosion, boss barrier hit, boss core hit and UI
 * button flash. Start creates and preloads the pools, so the methods only work after Start has
 * run. Each play method rents a unit, places and scales it, passes the pool's Return to ObjectPlay
 * and then activates it.
 */
using UnityEngine;
using UniRx;
using KanKikuchi.AudioManager;
using System;

public class BulletEffectConecter : SingletonMonoBehaviour<BulletEffectConecter>
{
    [SerializeField]
    private Unit explodeBullet;

    [SerializeField]
    private Unit BossHitEffect;

    [SerializeField]
    private Unit BossCoreHitEffect;

    [SerializeField]
    private Unit UIButtonEffect;

    protected UnitPool _explode;

    protected UnitPool _bossHitEF;

    protected UnitPool _bossCoreHitEF;

    protected UnitPool _PoolUIButtonEffect;

    private void Start()
    {
        _explode = new UnitPool(explodeBullet);
        // PreloadAsync(5, 5) is subscribed only to set it running, and AddTo ends that
        // subscription when this gameObject is destroyed.
        _explode.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _bossHitEF = new UnitPool(BossHitEffect);
        _bossHitEF.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _bossCoreHitEF = new UnitPool(BossCoreHitEffect);
        _bossCoreHitEF.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);

        _PoolUIButtonEffect = new UnitPool(UIButtonEffect);
        _PoolUIButtonEffect.PreloadAsync(5, 5).Subscribe().AddTo(this.gameObject);
    }

    public void PlayExploed(Vector2 pos, Vector3 size)
    {
        var unit = _explode.Rent();

        unit.transform.position = pos;
        unit.transform.localScale = size;
        // ObjectPlay receives the Return callback before SetActive, so the unit has its way back
        // into the pool before it becomes active.
        unit.ObjectPlay(_explode.Return);
        unit.gameObject.SetActive(true);
    }

    public void BossBarrierHitEffect(Vector2 pos,Vector3 size)
    {
        var unit = _bossHitEF.Rent();

        unit.transform.position = pos;
        unit.transform.localScale = size;
        unit.ObjectPlay(_bossHitEF.Return);
        unit.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the other methods, this one neither places nor activates the unit. The caller gets
    /// the GameObject and must do both.
    /// </summary>
    public GameObject UIButtonFlashImage()
    {
        var unit = _PoolUIButtonEffect.Rent();
        unit.ObjectPlay(_PoolUIButtonEffect.Return);
        return unit.gameObject;
    }

    public void PlayBossCoreHitEffect(Vector2 pos)
    {
        var unit = _bossCoreHitEF.Rent();

        unit.transform.position = pos;
        // Scale is fixed to one here, which is why this method takes no size.
        unit.transform.localScale = Vector3.one;
        unit.ObjectPlay(_bossCoreHitEF.Return);
        unit.gameObject.SetActive(true);
    }
}
