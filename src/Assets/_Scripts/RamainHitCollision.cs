/*
 * Deactivates its own GameObject 12 frames after each enable, and disposes the pending timer on
 * disable or destroy so the countdown cannot fire later.
 */
using System;
using UnityEngine;
using UniRx;
using Random = System.Random;

public class RamainHitCollision : MonoBehaviour
{
    private IDisposable timer;

    private void OnEnable() 
    {
        timer = Observable.TimerFrame(12)
            .Subscribe(_ =>
            {
                gameObject.SetActive(false);
            })
            .AddTo(this);
    }
    private void OnDestroy()
    {
        timer?.Dispose();
    }
    private void OnDisable()
    {
        timer?.Dispose();
    }

  
}
