/*
 * Pools clones of one Unit prefab via UniRx's ObjectPool: Rent calls CreateInstance only when the
 * pool is empty, and calls OnBeforeRent on every Unit it hands out.
 */
using UniRx.Toolkit;
using UnityEngine;

/// <summary>
/// Unitのオブジェクトプール
/// </summary>
public class UnitPool : ObjectPool<Unit>
{
    private readonly Unit prefab;

    public UnitPool(Unit prefab)
    {
        this.prefab = prefab;
    }

    protected override Unit CreateInstance()
    {
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// 呼び出し側で位置・角度を決めてからアクティブ化するので、ここではアクティブ化しない
    /// 角度は呼び出し側で加算されるため、プレハブの角度に戻す
    /// </summary>
    protected override void OnBeforeRent(Unit instance)
    {
        instance.transform.rotation = prefab.transform.rotation;
    }
}
