/*
 * Spawns energy pickups from a pool. Start builds the pool, preloads it, and caches screen bounds
 * inset 5% horizontally and 10% vertically. CreateEnergyItem rents a unit, places it at from,
 * registers its return to the pool, and jumps it over one second to pos clamped inside those
 * bounds.
 */
using UnityEngine;
using KanKikuchi.AudioManager;
using UniRx.Triggers;
using UniRx;
using DG.Tweening;

public class DropItemManager : SingletonMonoBehaviour<DropItemManager>
{
    // ドロップアイテムのプレハブ=====================
    [SerializeField] private Unit energyItem;
    protected UnitPool _energyPool;

    Vector2 max = new Vector2();
    Vector2 min = new Vector2();

    GameAction action;


    private void Start()
    {
        _energyPool = new UnitPool(energyItem);

        // PreloadAsync creates pooled units over time only once subscribed; the subscription ends
        // with the GameObject.
        _energyPool.PreloadAsync(5, 5).Subscribe().AddTo(gameObject);

        action = GameAction.Instance;

        max = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.95f,0.9f));
        min = action.playerInput.camera.ViewportToWorldPoint(new Vector2(0.05f,0.1f));
    }

    // ドロップアイテムを生成 vector2:fromをposの座標から飛ばす
    public void CreateEnergyItem(Vector2 from,Vector2 pos)
    {
        if (action == false)
        {
            action = GameAction.Instance;
        }

        Unit unit = _energyPool.Rent();
        unit.transform.position = from;

        // ドロップアイテムを追加
        unit.ObjectPlay(e => _energyPool.Return(e));

        unit.gameObject.SetActive(true);

        // Clamping keeps the landing spot on screen: a pos.x of 20 with max.x 8 lands at x 8.
        float clampX = Mathf.Clamp(pos.x,min.x,max.x);
        float clampY = Mathf.Clamp(pos.y,min.y,max.y);
        
        // 弾がアイテムがドロップした場所に行く
        unit.transform.DOJump(new Vector2(clampX,clampY),1,1, 1).SetEase(Ease.Linear);
    }
}
