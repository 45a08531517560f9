/*
 * Runs a countdown slider for the shield and judges whether a release is well timed. While the
 * slider is above its minimum it drops by the frame time each update. At the minimum, the charge
 * count rises and the gauge refills if the shield is still held and the count is below
 * inpactMaxCount; otherwise every shield flag and the count reset. A release inside the window of
 * justTime minus minus times the charge count sets inpactAttack, and any other release zeroes the
 * count.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public class ShieldGage : MonoBehaviour
{
    [SerializeField] Slider shield;
    [SerializeField] Slider justGage;
    PlayerManager playerManager;
    [SerializeField] float duration;
    [SerializeField] float justTime;
    [SerializeField] float minus;
    [SerializeField] int inpactMaxCount;
    void Start()
    {
        shield.maxValue = duration;
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;

        this.UpdateAsObservable().Where(_ => shield.minValue != shield.value).Subscribe(_ =>
        {

            SetSliderValue();

        }).AddTo(this.gameObject);

        // The refill moves the value off the minimum, so reaching it again in the next countdown
        // fires this once more.
        this.ObserveEveryValueChanged(_ => shield.value).Where(a => a == shield.minValue).Delay(System.TimeSpan.FromSeconds(0.05f)).Subscribe(_ =>
        {
            if (playerManager.chargeCount.Value < inpactMaxCount && playerManager.shieldAction.Value)
            {
                playerManager.chargeCount.Value++;
                SetShieldSlider();
            }
            else
            {
                playerManager.shieldAction.Value = false;
                playerManager.shieldOn.Value = false;
                playerManager.chargeCount.Value = 0;
            }

        }).AddTo(this.gameObject);


        this.ObserveEveryValueChanged(_ => playerManager.shieldAction.Value).Where(a => a).Where(_ => playerManager.chargeCount.Value < inpactMaxCount).Subscribe(_ =>
        {
            SetShieldSlider();
        }).AddTo(this.gameObject);

        // Skip(1) drops the value emitted on subscription, so only a later release is judged.
        this.ObserveEveryValueChanged(_ => playerManager.shieldAction.Value).Skip(1).Where(a => !a).Subscribe(_ =>
        {

            // Example: justTime 0.5, minus 0.1 and two charges give a window of 0 to 0.3 seconds
            // left.
            if (shield.value >= 0 && shield.value <= justTime - (minus * playerManager.chargeCount.Value))
            {
                playerManager.inpactAttack.Value = true;
                playerManager.shieldOn.Value = false;
            }
            else
            {
                playerManager.chargeCount.Value = 0;
            }

        }).AddTo(this.gameObject);
    }


    public void SetSliderValue()
    {
        shield.value -= Time.deltaTime;
        if (shield.value <= justTime - (minus * playerManager.chargeCount.Value))
        {
            justGage.value = shield.value;
        }
    }

    public void SetShieldSlider()
    {
        shield.maxValue = duration;
        shield.value = duration;
        justGage.maxValue = duration;
        justGage.value = justTime - (playerManager.chargeCount.Value * minus);
    }

    private void Update()
    {
    }
}
