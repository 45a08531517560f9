/*
 * Moves this object along a quadratic Bézier curve from hitPos, bent toward center, ending at
 * target.
 */
using KanKikuchi.AudioManager;
using UnityEngine;

public class AxeSingle : MonoBehaviour
{
    [SerializeField]
    Vector2 target;
    [SerializeField]
    Vector2 hitPos;
    [SerializeField]
    Vector2 center;
    [SerializeField]
    float time;

    void Start()
    {
      
    }

    void Update()
    {
        // Lerp clamps the parameter to 1, so after about ten seconds the object stays at target.
        time+=Time.deltaTime/10;


        Vector3 hitToCenter = Vector3.Lerp(this.hitPos, this.center,time);
        Vector3 centerToTarget = Vector3.Lerp(this.center, this.target,time);
        base.transform.position = Vector3.Lerp(hitToCenter, centerToTarget, time);
    }
}
