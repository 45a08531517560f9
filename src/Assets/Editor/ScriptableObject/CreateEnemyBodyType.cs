/*
 * Defines an enemy body asset, created from the ScriptableObjects menu, that bundles materials,
 * sprite, colour, a shape choice and speed and health multipliers.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="EnemyBodyType",menuName ="ScriptableObjects/CreateEnemyBodyType")]
public class EnemyBodyType :ScriptableObject
{
    public enum BodyType {
        delta,
        squear,
        cross
    }
    [SerializeField]public Material mat;
    [SerializeField] public Material outlineMat;
    [SerializeField] public Sprite sprite;
    [SerializeField] public Color colors;
    public BodyType bodyType;

    /// <summary>
    /// Both multipliers default to 1, so a newly created asset starts with neutral scaling.
    /// </summary>
    public float speedMulty = 1f;
    public float helthMulty = 1f;
}
