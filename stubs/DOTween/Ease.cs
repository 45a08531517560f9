// Stand-in for DOTween (Demigiant) eases, written from this project's calls; not the package's code.
// The Ease fields in the scripts are serialized (any value can come from the scene), so the whole standard
// family list is here; each curve is the plain textbook formula on t in [0,1].
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        /// <summary>
        /// The enum ends at Flash, while DOTween also has InFlash, OutFlash and InOutFlash plus
        /// internal members.
        /// </summary>
        Flash,
    }

    internal static class Easing
    {
        /// <summary>
        /// Back curves always use this fixed overshoot; DOTween takes it from the tween's overshoot
        /// argument, with this value as its default.
        /// </summary>
        const float Overshoot = 1.70158f;   // the usual Back overshoot
        const float FlashCount = 2f;       // Flash: number of half-flashes (even: ends where it started)

        /// <summary>Eased fraction for t in [0,1]. A curve (SetEase(AnimationCurve)) wins over the enum.</summary>
        public static float Evaluate(Ease ease, AnimationCurve curve, float t)
        {
            if (curve != null)
            {
                float last = curve.length > 0 ? curve[curve.length - 1].time : 1f;
                return curve.Evaluate(t * last);
            }
            const float PI = (float)Math.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: return Mathf.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - Mathf.Sqrt(Math.Max(0f, 1f - 4f * t * t))) / 2f
                                    : (Mathf.Sqrt(Math.Max(0f, 1f - Pow(-2f * t + 2f, 2))) + 1f) / 2f;
                // Elastic curves use a fixed amplitude and period here, whereas DOTween reshapes
                // them with the tween's amplitude and period arguments.
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * (2f * PI / 3f));
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * (2f * PI / 3f)) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    {
                        float s = Mathf.Sin((20f * t - 11.125f) * (2f * PI / 4.5f));
                        return t < 0.5f ? -(Mathf.Pow(2f, 20f * t - 10f) * s) / 2f : Mathf.Pow(2f, -20f * t + 10f) * s / 2f + 1f;
                    }
                case Ease.InBack: return (Overshoot + 1f) * t * t * t - Overshoot * t * t;
                case Ease.OutBack: { float u = t - 1f; return 1f + (Overshoot + 1f) * u * u * u + Overshoot * u * u; }
                case Ease.InOutBack:
                    {
                        float c = Overshoot * 1.525f;
                        return t < 0.5f ? Pow(2f * t, 2) * ((c + 1f) * 2f * t - c) / 2f
                                        : (Pow(2f * t - 2f, 2) * ((c + 1f) * (2f * t - 2f) + c) + 2f) / 2f;
                    }
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
                // Flash is a fixed triangle wave of two half-flashes; DOTween takes the number of
                // flashes from the tween's overshoot argument.
                case Ease.Flash:
                    {
                        // triangle wave: 0 -> 1 -> 0 ... over FlashCount half-flashes
                        float p = t * FlashCount;
                        int k = (int)Math.Floor(p);
                        if (k >= (int)FlashCount) k = (int)FlashCount - 1;
                        float f = p - k;
                        return k % 2 == 0 ? f : 1f - f;
                    }
                default: return 1f - (1f - t) * (1f - t); // OutQuad, also what Unset means
            }
        }

        static float Pow(float v, int n) { float r = 1f; for (int i = 0; i < n; i++) r *= v; return r; }
        static float InOut(float t, int n) => t < 0.5f ? Pow(2f, n - 1) * Pow(t, n) : 1f - Pow(-2f * t + 2f, n) / 2f;

        static float BounceOut(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
