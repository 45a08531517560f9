/*
 * Cross-fades from the title light to the battle light each time the game state becomes
 * monitarOpen. Over duration, the main light falls from titleInsanity to 0 while the battle light
 * rises from 0 to battleInsanity. The main light is then switched off.
 */
using DG.Tweening;
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class TitleLightSetter : MonoBehaviour
{
    [SerializeField]
    private Light2D mainLight;
    [SerializeField]
    private Light2D battlLight;
    [SerializeField]
    private float duration;
    [SerializeField]
    private float titleInsanity;
    [SerializeField]
    private float battleInsanity;
    [SerializeField]
    private PlayerManager playerManager;

    private void Start()
    {
        // The singleton replaces any PlayerManager assigned in the inspector.
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        this.ObserveEveryValueChanged(_ => playerManager.gameState.Value)
            .Where(a=>a == PlayerManager.GameState.monitarOpen)
            .Subscribe(_ =>
            {
                float rate = 0;
                DOTween.To(() => rate, x => rate = x, 1, duration)
                    .SetEase(Ease.InSine)
                    .OnUpdate(() =>
                    {
                        mainLight.intensity = Mathf.Lerp(titleInsanity, 0, rate);
                        battlLight.intensity = Mathf.Lerp(0, battleInsanity, rate);
                    })
               .OnComplete(() =>
               {
                   mainLight.enabled = false;
               })
                ;


            })
            .AddTo(gameObject);
    }
}
