/*
 * Base component with an empty virtual PlayBulletEffect that derived classes can override.
 */
using UnityEngine;

public class BulletEffect : MonoBehaviour
{
    public virtual void PlayBulletEffect(Vector2 pos)
    {

    }
}
