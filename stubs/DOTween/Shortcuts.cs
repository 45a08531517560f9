// Stand-in for DOTween (Demigiant) shortcut extensions and modules, written from this project's calls; not the package's code.
// Each shortcut tweens the real property of its target (the component is the tween's target, so DOKill/DOTween.Kill find it).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>
    /// These enums hold only part of DOTween's. It also has RotateMode.WorldAxisAdd and
    /// LocalAxisAdd, PathType.CubicBezier, further PathMode values and
    /// ShakeRandomnessMode.Harmonic.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D }
    [Flags] public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8 }
    public enum ShakeRandomnessMode { Full }

    public static class ShortcutExtensions
    {
        internal static TweenerCore<float> Float(object target, DOGetter<float> g, DOSetter<float> s, float end, float duration)
            => new TweenerCore<float>(g, s, end, duration, Ops.F) { target = target };
        internal static TweenerCore<Vector3> Vec3(object target, DOGetter<Vector3> g, DOSetter<Vector3> s, Vector3 end, float duration)
            => new TweenerCore<Vector3>(g, s, end, duration, Ops.V3) { target = target };
        internal static TweenerCore<Color> Col(object target, DOGetter<Color> g, DOSetter<Color> s, Color end, float duration)
            => new TweenerCore<Color>(g, s, end, duration, Ops.C) { target = target };

        // ---- Transform ----
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
            => Vec3(target, () => target.position, v => target.position = v, endValue, duration);

        public static TweenerCore<float> DOMoveX(this Transform target, float endValue, float duration)
            => Float(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration);

        public static TweenerCore<float> DOMoveY(this Transform target, float endValue, float duration)
            => Float(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration);

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => Vec3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration)
            => Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
            => Vec3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<float> DOScaleX(this Transform target, float endValue, float duration)
            => Float(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration);

        public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration)
            => Float(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);

        /// <summary>Tweens the local Euler angles. Fast takes the short way round each axis; FastBeyond360 goes the whole way.</summary>
        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = Vec3(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration);
            if (mode == RotateMode.Fast)
                t.afterStartup = tw =>
                {
                    if (tw.isRelative) return;
                    Vector3 s = tw.startValue, e = tw.endValue;
                    tw.endValue = new Vector3(s.x + Delta(s.x, e.x), s.y + Delta(s.y, e.y), s.z + Delta(s.z, e.z));
                };
            return t;
        }

        static float Delta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Moves to <paramref name="endValue"/> in <paramref name="numJumps"/> hops of height <paramref name="jumpPower"/>.</summary>
        public static TweenerCore<Vector3> DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
            => new JumpTweener(target, endValue, jumpPower, numJumps, duration);

        /// <summary>Shakes the position on X/Y around where it was when the shake started and ends back there.</summary>
        public static TweenerCore<Vector3> DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
            => new ShakeTweener(target, duration, strength, vibrato, randomness, snapping, fadeOut);

        /// <summary>Moves along the path (current position first, then the waypoints) at even speed.</summary>
        public static PathTweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10)
            => new PathTweener(target, path, duration, pathType, resolution);

        // ---- any component: kills the tweens that have it as target ----
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // ---- SpriteRenderer ----
        public static TweenerCore<Color> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Col(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static TweenerCore<Color> DOColor(this Image target, Color endValue, float duration)
            => ShortcutExtensions.Col(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<float> DOFade(this Image target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static TweenerCore<float> DOFillAmount(this Image target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.fillAmount, f => target.fillAmount = Mathf.Clamp01(f), Mathf.Clamp01(endValue), duration);

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => new TweenerCore<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Ops.V2) { target = target };

        public static TweenerCore<float> DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration);

        public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<float> DOFade(this TMP_Text target, float endValue, float duration)
            => ShortcutExtensions.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
    }

    /// <summary>
    /// DOJump here yields this single tweener, whereas DOTween's DOJump returns a Sequence.
    /// </summary>
    sealed class JumpTweener : TweenerCore<Vector3>
    {
        readonly float power;
        readonly int jumps;

        public JumpTweener(Transform tr, Vector3 end, float power, int jumps, float duration)
            : base(() => tr.position, v => tr.position = v, end, duration, Ops.V3)
        {
            target = tr;
            this.power = power;
            this.jumps = Math.Max(1, jumps);
        }

        internal override Vector3 Evaluate(float eased, int loopIndex)
        {
            var p = base.Evaluate(eased, loopIndex);
            float phase = eased * jumps;
            phase -= Mathf.Floor(phase);
            if (eased >= 1f || eased <= 0f) phase = 0f;
            p.y += power * 4f * phase * (1f - phase);   // one parabola per hop
            return p;
        }
    }

    /// <summary>
    /// Shakes the world position; DOTween's DOShakePosition moves localPosition, so the two differ
    /// under a parent that is moved, rotated or scaled.
    /// </summary>
    sealed class ShakeTweener : TweenerCore<Vector3>
    {
        readonly float strength, randomness;
        readonly int vibrato;
        readonly bool snapping, fadeOut;
        Vector3[] points;

        public ShakeTweener(Transform tr, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
            : base(() => tr.position, v => tr.position = v, Vector3.zero, duration, Ops.V3)
        {
            target = tr;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            this.snapping = snapping;
            this.fadeOut = fadeOut;
        }

        internal override void Startup()
        {
            startValue = getter();
            endValue = startValue;
            // vibrato = shakes per second; each point sits in a random direction roughly opposite the last one
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            points = new Vector3[n + 1];
            points[0] = points[n] = startValue;
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int k = 1; k < n; k++)
            {
                if (k > 1) angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                float s = fadeOut ? strength * (n - k) / n : strength;
                float rad = angle * Mathf.Deg2Rad;
                points[k] = startValue + new Vector3(Mathf.Cos(rad) * s, Mathf.Sin(rad) * s, 0f);
            }
        }

        internal override Vector3 Evaluate(float eased, int loopIndex)
        {
            float p = Mathf.Clamp01(eased) * (points.Length - 1);
            int i = Math.Min((int)p, points.Length - 2);
            var v = Ops.V3.Lerp(points[i], points[i + 1], p - i);
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A DOPath tween: sampled curve through the current position and the waypoints, walked by distance.</summary>
    public sealed class PathTweener : TweenerCore<Vector3>
    {
        readonly Vector3[] waypoints;
        readonly PathType pathType;
        readonly int resolution;
        bool closePath;
        AxisConstraint lockPosition;
        Vector3[] samples;
        float[] lengths;   // distance from the start to each sample

        internal PathTweener(Transform tr, Vector3[] path, float duration, PathType pathType, int resolution)
            : base(() => tr.position, v => tr.position = v, path != null && path.Length > 0 ? path[path.Length - 1] : tr.position, duration, Ops.V3)
        {
            target = tr;
            waypoints = path ?? Array.Empty<Vector3>();
            this.pathType = pathType;
            this.resolution = Math.Max(1, resolution);
        }

        /// <summary>closePath: come back to the start at the end. lockPosition: axes that keep their start value.
        /// (lockRotation only matters with a look-at orientation, which this project never sets.)</summary>
        public PathTweener SetOptions(bool closePath, AxisConstraint lockPosition = AxisConstraint.None, AxisConstraint lockRotation = AxisConstraint.None)
        {
            this.closePath = closePath;
            this.lockPosition = lockPosition;
            return this;
        }

        internal override void Startup()
        {
            startValue = getter();
            var pts = new List<Vector3> { startValue };
            foreach (var w in waypoints) pts.Add(isRelative ? startValue + w : w);
            if (closePath) pts.Add(startValue);
            endValue = pts[pts.Count - 1];

            var s = new List<Vector3>();
            if (pathType == PathType.Linear || pts.Count < 3) s.AddRange(pts);
            else
            {
                int c = pts.Count;
                for (int i = 0; i < c - 1; i++)
                {
                    Vector3 p0 = i > 0 ? pts[i - 1] : closePath ? pts[c - 2] : pts[0];
                    Vector3 p3 = i + 2 < c ? pts[i + 2] : closePath ? pts[1] : pts[i + 1];
                    for (int k = 0; k < resolution; k++) s.Add(CatmullRom(p0, pts[i], pts[i + 1], p3, (float)k / resolution));
                }
                s.Add(pts[c - 1]);
            }
            samples = s.ToArray();
            lengths = new float[samples.Length];
            for (int i = 1; i < samples.Length; i++) lengths[i] = lengths[i - 1] + (samples[i] - samples[i - 1]).magnitude;
            if (isSpeedBased && parent == null) duration = duration > 0f ? lengths[lengths.Length - 1] / duration : 0f;
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        internal override Vector3 Evaluate(float eased, int loopIndex)
        {
            float total = lengths[lengths.Length - 1];
            float d = Mathf.Clamp01(eased) * total;
            int i = 0;
            while (i < samples.Length - 2 && lengths[i + 1] < d) i++;
            Vector3 v = samples[Math.Min(i + 1, samples.Length - 1)];
            if (i + 1 < samples.Length)
            {
                float seg = lengths[i + 1] - lengths[i];
                v = seg > 0f ? Ops.V3.Lerp(samples[i], samples[i + 1], (d - lengths[i]) / seg) : samples[i + 1];
            }
            if ((lockPosition & AxisConstraint.X) != 0) v.x = startValue.x;
            if ((lockPosition & AxisConstraint.Y) != 0) v.y = startValue.y;
            if ((lockPosition & AxisConstraint.Z) != 0) v.z = startValue.z;
            return v;
        }
    }
}
