using UnityEngine;

/// <summary>
/// Component that only nests the Bullet enum: straight, chaise and lockon.
/// </summary>
public class BulletType : MonoBehaviour
{
    public enum Bullet
    {
        straight,
        chaise,
        lockon,
    };
}
