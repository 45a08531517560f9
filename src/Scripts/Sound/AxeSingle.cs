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
        time+=Time.deltaTime/10;


        Vector3 v35 = Vector3.Lerp(this.hitPos, this.center,time);
        Vector3 v36 = Vector3.Lerp(this.center, this.target,time);
        Vector3 v37 = Vector3.Lerp(v35, v36, time);
        base.transform.position = v37;
    }
}
