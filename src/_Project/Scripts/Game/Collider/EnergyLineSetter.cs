/*
 * Sets the player's option type from the vertical viewport band the player is in, each time its
 * position changes. Reaching 5 parry successes shows parryImage and forces allBoost. While that
 * image is shown, the band updates are skipped, until the enemy stun ends and hides it.
 */
using KanKikuchi.AudioManager;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class EnergyLineSetter : MonoBehaviour
{
    GameAction action;
    PlayerManager playerManager;

    [SerializeField]
    GameObject parryImage;

    private void Start() {
        playerManager = SingletonMonoBehaviour<PlayerManager>.Instance;
        action = SingletonMonoBehaviour<GameAction>.Instance;
        this.ObserveEveryValueChanged(_ => playerManager.playerPosition.Value)
            .Where(_ => !parryImage.activeSelf)
            .Subscribe((a) =>
            {
                if(action == null){
                    action = SingletonMonoBehaviour<GameAction>.Instance;
                }
                SetOption(a);
            })
            .AddTo(gameObject);
        this.ObserveEveryValueChanged(_ => playerManager.successes.Value)
            .Where(a => a == 5)
            .Subscribe((_) => {
                parryImage.SetActive(true);
                playerManager.optionType = UIPositionActive.OptionType.allBoost;
            })
            .AddTo(gameObject);

        // Also fires on the initial value, so the image starts hidden when the enemy is not
        // stunned.
        this.ObserveEveryValueChanged(_ => SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
            .Where(_ => !SingletonMonoBehaviour<EnemyManager>.Instance.stan.Value)
            .Subscribe((_) => {
                parryImage.SetActive(false);
            })
            .AddTo(gameObject);
    }

    public void SetOption(Vector2 pos)
    {
        // Bands on viewport y: [0,0.3) collect, [0.3,0.5) attack, [0.5,0.7) bullet, [0.7,1]
        // energy. For example, y 0.55 gives bulletBoost. Outside 0 to 1, the type is left
        // unchanged.
        Vector3 point = action.playerInput.camera.WorldToViewportPoint(pos);
        if(0 <= point.y && point.y < 0.3f){
            playerManager.optionType = UIPositionActive.OptionType.collectBoost;
        }
        if(0.3f <= point.y && point.y < 0.5f){
            playerManager.optionType = UIPositionActive.OptionType.attackBoost;
        }
        if(0.5f <= point.y && point.y < 0.7f){
            playerManager.optionType = UIPositionActive.OptionType.bulletBoost;            
        }
        if(0.7f <= point.y && point.y <= 1f){
            playerManager.optionType = UIPositionActive.OptionType.energyBoost;
        }
    }
}
