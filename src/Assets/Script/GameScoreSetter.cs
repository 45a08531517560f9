/*
 * Keeps the parry streak counter in PlayerManager. An impact attack raises successes by one, a
 * miss or a shield raised without an impact attack resets it to zero, and SuccesseshighScore
 * follows any new maximum.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

public class GameScoreSetter : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        PlayerManager pm = PlayerManager.Instance;

        pm.missGird
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Subscribe(_ => {pm.successes.Value = 0;})
            .AddTo(gameObject);

        // A shield that comes on during an impact attack does not reset the streak.
        pm.shieldOn
            .ObserveEveryValueChanged(a => a.Value)
            .Where(_ => !pm.inpactAttack.Value)
            .Where(a => a)
            .Subscribe(_ => { pm.successes.Value=0; })
            .AddTo(gameObject);

        // ObserveEveryValueChanged only reports changes, so a flag that stays true counts once per
        // rise.
        pm.inpactAttack
            .ObserveEveryValueChanged(a => a.Value)
            .Where(a => a)
            .Subscribe(_ => { pm.successes.Value++; })
            .AddTo(gameObject);


        pm.successes.ObserveEveryValueChanged(a => a.Value)
            .Where(a => pm.SuccesseshighScore.Value < a)
            .Subscribe(a => { pm.SuccesseshighScore.Value = a; })
            .AddTo(gameObject);
    }
}
