/*
 * Every frame, resets the rotation to zero when local is false, otherwise to angle degrees around
 * Z.
 */
using UnityEngine;

public class ObjectRotRock : MonoBehaviour
{
    public bool local;
    public float angle;

    // Update is called once per frame
    void Update()
    {
        if (!local)
        {
            transform.rotation = Quaternion.Euler(0, 0, 0);
            return;
        }
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }
}
