/*
 * Serializable fade settings: a target image and a material, with duration 0.3 and InOutQuad
 * easing by default.
 */
using UnityEngine;
using DG.Tweening;

[System.Serializable]
public class FadeAnimationSettings
{
    public UnityEngine.UI.Image targetImage;
    public Material fadeMaterial;
    public float duration = 0.3f;
    public Ease easeType = Ease.InOutQuad;
}
