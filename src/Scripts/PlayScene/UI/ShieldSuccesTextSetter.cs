/*
 * Picks the parry success message from succesTexts whenever the success count rises above zero.
 */
using KanKikuchi.AudioManager;
using UniRx;
using UnityEngine;

public class ShieldSuccesTextSetter : MonoBehaviour
{
    [SerializeField] string[] succesTexts;
    void Start()
    {
        this.ObserveEveryValueChanged(a => SingletonMonoBehaviour<PlayerManager>.Instance.successes.Value).Where(a => 0 < a).Subscribe(a =>
        {
            // Successes 1 to 5 map to indices 0 to 4 and 6 wraps back to 0; the clamp keeps
            // shorter arrays in range.
            var index = (a - 1) % 5;
            index = Mathf.Clamp(index, 0, succesTexts.Length - 1);
            SingletonMonoBehaviour<PlayerManager>.Instance.succecText = succesTexts[index];
        }).AddTo(this.gameObject);
    }
}
