/*
 * Declares a PlayerManager field and an empty Start, and does nothing at run time.
 */
using KanKikuchi.AudioManager;
using UnityEngine;
using UniRx;

public class AnimationStopper : MonoBehaviour
{
    PlayerManager playerManager;
    void Start()
    {
    }


}
