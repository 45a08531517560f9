/*
 * Binds one TextMeshPro label to a player-manager value picked by the inspector type and rewrites
 * the text whenever that value changes. Start chooses the source. SetObserver and SetObserverMulty
 * format integer values, the timer case formats a float, and Wave leaves the text untouched.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using TMPro;

public class BattleUISetter : MonoBehaviour
{
    public enum BattleUIType
    {
        Wave,
        MaxOption,
        attack,
        drop,
        timer,
        bullet,
    }


    [SerializeField]
    TextMeshProUGUI text;
    [SerializeField]
    BattleUIType uIType;

    PlayerManager playerManager;

    void Start()
    {
        playerManager = PlayerManager.Instance;
        switch (uIType)
        {
            case BattleUIType.Wave:
                break;
            case BattleUIType.MaxOption:
                SetObserver("", playerManager.tarretLimit);
                break;
            case BattleUIType.attack:
                SetObserver("", playerManager.damage);
                break;
            case BattleUIType.drop:
                // Shows "+" then (value + 0) * 20 then "%", so a value of 3 reads "+60%".
                SetObserverMulty("+", playerManager.boostCollectDistance,20,0, "%");
                break;
            case BattleUIType.timer:
                // Formats to two decimals plus "sec", so 12.345 shows as "12.35sec".
                this
                    .ObserveEveryValueChanged(_ => playerManager.gameTime.Value)
                    .Subscribe(a => text.text = (a).ToString("F2") + "sec")
                    .AddTo(this.gameObject);
                break;
            case BattleUIType.bullet:
                SetObserver("", playerManager.playerBulletCount);
                break;
            default:

                break;
        }
    }
    /// <summary>
    /// Text is prefix + (value + basePoint) + suffix. The first poll also emits, so the label is
    /// filled immediately.
    /// </summary>
    public void SetObserver(string addText,ReactiveProperty<int> reactive, int basePoint = 0, string suffixText = "")
    {
        reactive
            .ObserveEveryValueChanged(a => a.Value)
            .Subscribe(a => text.text = addText + (a+ basePoint) + suffixText)
            .AddTo(this.gameObject);
    }
    /// <summary>
    /// The value is offset by basePoint and then scaled by multy as a float. With the default multy
    /// of 0, every value shows as 0.
    /// </summary>
    public void SetObserverMulty(string addText, ReactiveProperty<int> reactive, float multy = 0, float basePoint = 0,string suffixText = "")
    {
        reactive
            .ObserveEveryValueChanged(a => a.Value)
            .Subscribe(a => text.text = addText + ((a + basePoint)* multy) + suffixText)
            .AddTo(this.gameObject);
    }
}
