/*
 * Spawns afterimage copies of a UI image over a source rect; each copy grows and fades out.
 * PlayTrailAt schedules one Spawn per play with DOTween delayed calls. Each Spawn takes an object
 * from BulletEffectConecter and copies the sprite settings of targetImage onto it. It then places
 * the copy over src in the space of the canvas that Start cached, tweens its scale up and its
 * alpha to zero, and deactivates it. Start must have run with targetImage set before any spawn,
 * because Spawn reads both rootCanvas and targetImage.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static class ColorExt
{
    /// <summary>
    /// Returns a copy of the colour with only the alpha replaced; the RGB values are kept.
    /// </summary>
    public static Color WithAlpha(this Color c, float a) =>
        new(c.r, c.g, c.b, a);
}

public class SizeUpFadeTrail : MonoBehaviour
{
    [Header("残像設定")]
    public UnityEngine.UI.Image targetImage;

    public float duration = 0.55f;
    public float scaleMultiplier = 1.8f;
    public Color trailColor = new(1, 1, 1, .7f);

    [Space]
    public int playCount = 1;

    public float interval = 0.07f;

    /// <summary>
    /// Cached once in Start from targetImage; every trail is reparented under it.
    /// </summary>
    private Canvas rootCanvas;

    private void Start()
    {
        if (targetImage != null)
        {
            rootCanvas = targetImage.canvas;
        }
    }

    public void PlayTrailAt(RectTransform src)
    {
        if (!Application.isPlaying || src == null) return;

        // Spawns are staggered by interval: with playCount 3 and interval 0.07 they fire at 0,
        // 0.07 and 0.14 seconds. Each callback captures src and reads it only when it fires.
        for (var i = 0; i < playCount; i++)
        {
            DOVirtual.DelayedCall(i * interval, () => Spawn(src));
        }
    }

    // エディター専用：origin は Inspector で指定されたターゲット
    public void PLAY_TRAIL_NOW() => PlayTrailAt(targetImage?.rectTransform);

    private void Spawn(RectTransform src, bool isPreview = false)
    {
        var trailObj = BulletEffectConecter.Instance.UIButtonFlashImage();
        // Nothing is shown if the provider returns no object.
        if (trailObj == null) return;

        var img = trailObj.GetComponent<UnityEngine.UI.Image>();
        var trailRT = trailObj.GetComponent<RectTransform>();

        // オブジェクトを有効化
        trailObj.SetActive(true);

        // picture の属性（スプライト・type など）をコピー
        img.sprite = targetImage.sprite;
        img.type = targetImage.type;
        img.fillMethod = targetImage.fillMethod;
        img.fillOrigin = targetImage.fillOrigin;
        img.fillAmount = targetImage.fillAmount;
        img.preserveAspect = targetImage.preserveAspect;

        // picture のワールド実寸を取得
        var corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[0] and
        // corners[2] are opposite corners spanning the whole rect.
        src.GetWorldCorners(corners);

        // 親を Canvas 直下にしてズレ防止
        trailRT.SetParent(rootCanvas.transform);
        trailRT.SetAsLastSibling();

        // 実寸 → Canvas ローカルへ変換してサイズ設定
        var minLocal = rootCanvas.transform.InverseTransformPoint(corners[0]);
        var maxLocal = rootCanvas.transform.InverseTransformPoint(corners[2]);

        // The midpoint of the two corners gives the centre, and their difference gives the width
        // and height, both in canvas local units.
        trailRT.anchoredPosition = (minLocal + maxLocal) * 0.5f;
        trailRT.sizeDelta = maxLocal - minLocal;
        trailRT.anchorMax = trailRT.anchorMin = new Vector2(0.5f, 0.5f);
        trailRT.pivot = new(0.5f, 0.5f);

        // Z 軸回転を同期
        trailRT.localRotation = src.localRotation;
        trailRT.localScale = Vector3.one;

        if (isPreview)
        {
            trailRT.localScale = Vector3.one * scaleMultiplier;
            img.color = trailColor.WithAlpha(.3f);
            return;
        }
        // すでにアクティブな前の ghost は Kill で止める
        trailRT.DOKill();
        img.DOKill();

        img.color = trailColor;

        trailRT.DOScale(scaleMultiplier, duration)
               .SetEase(Ease.OutCubic);

        // Fade and scale share the same duration and ease, so the object is deactivated exactly
        // when both tweens finish.
        img.DOFade(0, duration)
           .SetEase(Ease.OutCubic)
           .OnComplete(() => { trailObj.SetActive(false); });
    }
}
