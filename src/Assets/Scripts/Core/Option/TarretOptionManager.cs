/*
 * Creates pooled turret options under this object, one per step of PlayerManager.createOption.
 * When that value grows, only the missing options are rented. Nothing is returned when it shrinks;
 * the turrets hide themselves. Entering skill selection sets the running count to 0, so the next
 * createOption value rents the full number again.
 */
using KanKikuchi.AudioManager;
using UnityEngine;
using UniRx;
using DG.Tweening;

public class TarretOptionManager : MonoBehaviour
{
    [SerializeField]
    private Unit optionItem;

    protected UnitPool _optionPool;
    private int count;
    private int option;


    private void Start()
    {
        _optionPool = new UnitPool(optionItem);

        // Preloads 15 pooled items in steps of 5 per frame, tied to this object's lifetime.
        _optionPool.PreloadAsync(15,5).Subscribe().AddTo(gameObject);
        count = SingletonMonoBehaviour<PlayerManager>.Instance.createOption.Value;

        for (int i = 0; i < count; i++)
        {
            CreateOptinItem();
        }

        SingletonMonoBehaviour<PlayerManager>.Instance.createOption
            .ObserveEveryValueChanged(a => a.Value)
            .Subscribe(currentCount =>
            {
                // Only increases rent items. Example: going from 2 to 5 rents 3.
                int difference = currentCount - count;
                if (difference > 0)
                {
                    for (int i = 0; i < difference; i++)
                    {
                        CreateOptinItem();
                    }

                }
                count = currentCount;
            })
             .AddTo(gameObject);

        SingletonMonoBehaviour<PlayerManager>.Instance.gameState
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a=> a == PlayerManager.GameState.skillSelect)
            .Subscribe(_ =>
            {
                count = 0;
            })
            .AddTo(gameObject);
    }

    public void CreateOptinItem()
    {
        var item = _optionPool.Rent();
        item.transform.SetParent(transform, false);
        // The item receives the pool's Return method.
        item.ObjectPlay(_optionPool.Return);
        item.gameObject.SetActive(true);
    }
}
