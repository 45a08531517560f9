/*
 * Shows one upgrade's icon and, when a slider is assigned, its level. The upgrade is the
 * optionType chosen in the Inspector. Start stores the icon's original colour and then tints it
 * with the serialized colour. If a slider exists, the matching PlayerManager counter is mirrored
 * into it on every change. Types without a case get no slider binding. A separate watcher restores
 * the original colour while PlayerManager.optionType equals this bar's type, and restores the tint
 * otherwise. All subscriptions end with the GameObject.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
//強化を表すUI
public class PowerUpBarUI : MonoBehaviour
{
    [SerializeField] Slider slider;

    [SerializeField] Image icon;
    [SerializeField] Color color;
    Color originalColor;
    [SerializeField] UIPositionActive.OptionType optionType;
    // Start is called before the first frame update
    void Start()
    {
        // This must be read before the next line overwrites the icon colour.
        originalColor= icon.color;
        icon.color = color;

        var playerManager = KanKikuchi.AudioManager.SingletonMonoBehaviour<PlayerManager>.Instance;
        // Without a slider, only the icon colour logic below runs.
        if (slider != null) {


            switch (optionType) {
                case UIPositionActive.OptionType.addOption:
                    this.ObserveEveryValueChanged(_ => playerManager.addOptionCount.Value)
                        .Subscribe(a => {
                            // A Unity Slider clamps an assigned value to its min and max, so
                            // counters beyond that range show as full.
                            slider.value = a;
                        }).AddTo(gameObject);
                    break;
                case UIPositionActive.OptionType.attackBoost:
                    this.ObserveEveryValueChanged(_ => playerManager.AttackBoostCount.Value)
                       .Subscribe(a => {
                           slider.value = a;
                       }).AddTo(gameObject);
                    break;
                case UIPositionActive.OptionType.bulletBoost:
                    this.ObserveEveryValueChanged(_ => playerManager.bulletBoostCount.Value)
                       .Subscribe(a => {
                           slider.value = a;
                       }).AddTo(gameObject);
                    break;


                case UIPositionActive.OptionType.collectBoost:
                    this.ObserveEveryValueChanged(_ => playerManager.collectBonusCount.Value)
                   .Subscribe(a => {
                       slider.value = a;
                   }).AddTo(gameObject);
                    break;
                case UIPositionActive.OptionType.energyBoost:
                    this.ObserveEveryValueChanged(_ => playerManager.ChargeBoostCount.Value)
                   .Subscribe(a => {
                       slider.value = a;
                   }).AddTo(gameObject);
                    break;


                default:
                    break;
            }
        }


        // optionType is a plain field, so ObserveEveryValueChanged polls it every frame rather
        // than reacting to a notification.
        this.ObserveEveryValueChanged(_ => playerManager.optionType).Subscribe(a => {
            if (a == optionType) {
                icon.color=originalColor;
            } else {
                icon.color = color;
            }
        }).AddTo(gameObject);

    }

   
}
