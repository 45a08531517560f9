/*
 * Greys the screen briefly after an impact attack: 0.65 seconds after inpactAttack turns true, the
 * color adjustment override is switched on, then switched off 0.2 seconds later.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class GrayAjustment : MonoBehaviour
{
    [SerializeField] private Volume volume;

    [SerializeField] private ColorAdjustments colorAdjustments;
    private void Awake()
    {
        // Replaces the serialized reference with the override found in the volume's profile.
        volume.profile.TryGet<ColorAdjustments>(out colorAdjustments);

        if (volume == null)
        {
           Debug.Log("nulll depth");
        }
    }

    private void Start()
    {
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<PlayerManager>.Instance.inpactAttack.Value)
                    .Where(a => a)
                    .Delay(System.TimeSpan.FromSeconds(0.65f))
                    .Subscribe(_ =>
                    {
                        colorAdjustments.active = true;
                        // Ignores Unity's timeScale, but a DOTween.PauseAll from the pause watcher
                        // still halts it.
                        DOVirtual.DelayedCall(0.2f, () =>
                        {
                            colorAdjustments.active = false;
                        }, true);

                    })
                    .AddTo(this.gameObject);
    }
}
