// Stand-in for DOTween (Demigiant) tweens and sequences, written from this project's calls; not the package's code.
// A small tween engine of its own, driven by UnityEngine.Engine.TweenTick once per frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Runs a small tween engine of its own, driven by Engine.TweenTick rather than by DOTween's
    /// component. Every created tween goes into one static list. Each tick advances the active root
    /// tweens by scaled or unscaled delta time, then drops the killed and nested ones. A root tween
    /// first waits out its delay. Goto then moves its position, renders through its getter and
    /// setter, or through the timeline entries for a Sequence, and fires callbacks as its Mode
    /// allows. A root tween that completes in a tick is killed.
    /// </summary>
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }
    /// <summary>
    /// UpdateType has only Normal here, and SetUpdate ignores it; DOTween also has Late, Fixed and
    /// Manual.
    /// </summary>
    public enum UpdateType { Normal }

    /// <summary>
    /// How far a move reports: Update = a played frame (every callback); Goto = a jump such as Complete
    /// (OnUpdate/OnComplete, no OnStart/OnPlay/step or sequence callbacks); Quiet = a rewind (no callbacks).
    /// </summary>
    internal enum Mode { Update, Goto, Quiet }

    /// <summary>Base of every tween. Only roots (not inside a Sequence) are run by the engine.</summary>
    public abstract class Tween
    {
        public float timeScale = 1f;

        internal float duration;                  // one loop, seconds
        internal int loops = 1;                   // -1 = infinite
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool isRelative, isSpeedBased, unscaled;
        internal object target;
        internal GameObject link;
        internal TweenCallback onStart, onPlay, onUpdate, onComplete, onStepComplete;

        internal bool active = true, playing = true, startupDone, playedOnce, delayDone, isComplete;
        internal float position, delayElapsed;  // position: time into all loops, delay excluded
        internal Sequence parent;

        internal Tween() { DOTween.Register(this); }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Reads start values (and for speed-based tweens turns the speed into a duration).</summary>
        internal abstract void Startup();
        /// <summary>Shows the state at <paramref name="pos"/> coming from <paramref name="prev"/>.</summary>
        internal abstract void Render(float prev, bool prevComplete, float pos, Mode mode);
        /// <summary>Puts the targets back at their start values, without callbacks.</summary>
        internal abstract void RenderStart();

        internal static void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Loop index and time inside that loop for a position.</summary>
        internal void LoopAt(float pos, bool complete, out int index, out float local)
        {
            if (complete || duration <= 0f) { index = Math.Max(loops, 1) - 1; local = duration; return; }
            index = (int)(pos / duration);
            local = pos - index * duration;
            if (loops > 0 && index >= loops) { index = loops - 1; local = duration; }
        }

        int LoopsDone(float pos, bool complete)
        {
            if (complete) return Math.Max(loops, 1);
            return duration <= 0f ? 0 : (int)(pos / duration);
        }

        /// <summary>Eased fraction of one loop; odd Yoyo loops run back.</summary>
        internal float Eased(int index, float local)
        {
            float f = duration > 0f ? local / duration : 1f;
            if (loopType == LoopType.Yoyo && index % 2 == 1) f = 1f - f;
            return Easing.Evaluate(ease, easeCurve, f);
        }

        internal void Goto(float pos, Mode mode)
        {
            if (!active) return;
            if (!startupDone) { startupDone = true; Startup(); }
            if (mode == Mode.Update && !playedOnce)
            {
                playedOnce = true;
                Call(onStart);
                if (active) Call(onPlay);
                if (!active) return;
            }
            float full = FullDuration;
            if (pos > full) pos = full;
            if (pos < 0f) pos = 0f;
            float prev = position;
            bool wasComplete = isComplete;
            position = pos;
            isComplete = loops >= 0 && pos >= full;
            Render(prev, wasComplete, pos, mode);
            if (!active) return;
            if (mode == Mode.Update)
                for (int i = LoopsDone(prev, wasComplete), n = LoopsDone(pos, isComplete); i < n && active; i++) Call(onStepComplete);
            if (mode != Mode.Quiet && active) Call(onUpdate);
            if (mode != Mode.Quiet && active && isComplete && !wasComplete) Call(onComplete);
        }

        internal void RewindQuiet()
        {
            position = 0f;
            isComplete = false;
            if (startupDone) RenderStart();
        }

        bool LinkGone => (link is not null && !link) || (target is UnityEngine.Object o && !o);

        /// <summary>One frame for a root tween.</summary>
        internal void Tick(float dt)
        {
            if (LinkGone) { KillInternal(); return; }
            if (!playing || isComplete) return;
            dt *= timeScale;
            if (!delayDone)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayDone = true;
            }
            try { Goto(position + dt, Mode.Update); }
            catch (Exception e) { Debug.LogException(e); KillInternal(); return; }
            if (active && isComplete) KillInternal();
        }

        internal void CompleteInternal()
        {
            if (!active || isComplete) return;
            delayDone = true;
            float end = loops >= 0 ? FullDuration : (duration > 0f ? ((int)(position / duration) + 1) * duration : 0f);
            try { Goto(end, Mode.Goto); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal virtual void KillInternal() => active = false;

        // ---- control (DOTween's TweenExtensions) ----
        public bool IsActive() => active;
        public bool IsPlaying() => active && (parent != null ? parent.IsPlaying() : playing && !isComplete);

        /// <summary>Kills the tween (a tween inside a Sequence is ruled by its Sequence and is left alone).</summary>
        internal void KillTween(bool complete)
        {
            if (!active || parent != null) return;
            if (complete) CompleteInternal();
            KillInternal();
        }

        /// <summary>
        /// Pause and Play return nothing here, whereas DOTween's Pause and Play are chainable
        /// extensions that return the tween.
        /// </summary>
        public void Pause()
        {
            if (active && parent == null) playing = false;
        }

        public void Play()
        {
            if (!active || parent != null || playing) return;
            playing = true;
            if (playedOnce && delayDone && !isComplete) Call(onPlay);
        }

        /// <summary>Back to the start (delay included) and paused.</summary>
        public void Rewind()
        {
            if (!active || parent != null) return;
            playing = false;
            delayElapsed = 0f;
            delayDone = false;
            RewindQuiet();
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Small arithmetic table for the value types tweened.</summary>
    internal sealed class Ops<T>
    {
        public Func<T, T, float, T> Lerp;   // unclamped
        public Func<T, T, T> Add;
        public Func<T, T, float> Distance;
    }

    internal static class Ops
    {
        public static readonly Ops<float> F = new Ops<float>
        { Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Distance = (a, b) => Math.Abs(b - a) };
        public static readonly Ops<Vector2> V2 = new Ops<Vector2>
        { Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Distance = (a, b) => (b - a).magnitude };
        public static readonly Ops<Vector3> V3 = new Ops<Vector3>
        { Lerp = (a, b, t) => a + (b - a) * t, Add = (a, b) => a + b, Distance = (a, b) => (b - a).magnitude };
        public static readonly Ops<Color> C = new Ops<Color>
        {
            Lerp = (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
            Add = (a, b) => a + b,
            Distance = (a, b) => { var d = b - a; return Mathf.Sqrt(d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a); },
        };
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A tween from a start value (read when it starts) to an end value through a getter/setter.</summary>
    public class TweenerCore<T> : Tweener
    {
        internal readonly DOGetter<T> getter;
        internal readonly DOSetter<T> setter;
        internal readonly Ops<T> ops;
        internal T startValue, endValue;
        internal bool hasFrom;
        internal Action<TweenerCore<T>> afterStartup;   // shortcut-specific end fix-ups (rotation)

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Ops<T> ops)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.ops = ops;
        }

        /// <summary>Turns it into a FROM tween: it runs from <paramref name="fromValue"/> to the end value given at creation.</summary>
        public TweenerCore<T> From(T fromValue, bool setImmediately = true, bool isRelative = false)
        {
            if (!active || startupDone) return this;
            startValue = isRelative ? ops.Add(getter(), fromValue) : fromValue;
            hasFrom = true;
            if (setImmediately) Set(startValue);
            return this;
        }

        internal override void Startup()
        {
            if (!hasFrom) startValue = getter();
            if (isRelative) endValue = ops.Add(startValue, endValue);
            afterStartup?.Invoke(this);
            if (isSpeedBased && parent == null) duration = SpeedDuration(duration);
        }

        /// <summary>For speed-based tweens the duration argument is units per second.</summary>
        internal virtual float SpeedDuration(float speed) => speed > 0f ? ops.Distance(startValue, endValue) / speed : 0f;

        internal virtual T Evaluate(float eased, int loopIndex)
            => ops.Lerp(startValue, endValue, loopType == LoopType.Incremental ? eased + loopIndex : eased);

        internal void Set(T value)
        {
            if (target is UnityEngine.Object o && !o) return;
            setter(value);
        }

        internal override void Render(float prev, bool prevComplete, float pos, Mode mode)
        {
            LoopAt(pos, isComplete, out int index, out float local);
            Set(Evaluate(Eased(index, local), index));
        }

        internal override void RenderStart() => Set(Evaluate(Easing.Evaluate(ease, easeCurve, 0f), 0));
    }
}

namespace DG.Tweening
{
    /// <summary>A timeline of tweens and callbacks. Nested tweens are moved by it only.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            public bool reached;
        }

        List<Entry> entries = new List<Entry>();
        float lastInsert;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(lastInsert, t);

        public Sequence AppendInterval(float interval)
        {
            lastInsert = duration;
            duration += Math.Max(0f, interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            lastInsert = duration;
            entries.Add(new Entry { start = duration, callback = callback });
            return this;
        }

        /// <summary>
        /// Insert is private here, whereas DOTween's Sequence exposes Insert(atPosition, tween)
        /// publicly.
        /// </summary>
        Sequence Insert(float at, Tween t)
        {
            if (t == null || !t.active || t.parent != null || t == this || startupDone) return this;
            at += t.delay;            // a nested tween's delay becomes a gap in the timeline
            t.delay = 0f;
            t.delayDone = true;
            t.isSpeedBased = false;
            if (t.loops < 0) t.loops = 1;
            t.parent = this;
            lastInsert = at;
            entries.Add(new Entry { start = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        internal override void Startup() => entries = entries.OrderBy(e => e.start).ToList();

        float Mapped(int index, float local)
        {
            float e = Mathf.Clamp01(Eased(index, local));
            return e * duration;
        }

        internal override void Render(float prev, bool prevComplete, float pos, Mode mode)
        {
            LoopAt(prev, prevComplete, out int pi, out float pl);
            LoopAt(pos, isComplete, out int ni, out float nl);
            float a = Mapped(pi, pl), b = Mapped(ni, nl);
            if (ni == pi) { Run(a, b, mode); return; }
            float endOfPrev = Mapped(pi, duration);
            Run(a, endOfPrev, mode);
            if (!active) return;
            if (loopType == LoopType.Yoyo) { Run(endOfPrev, b, mode); return; }
            RewindChildren();
            Run(0f, b, mode);
        }

        void Run(float from, float to, Mode mode)
        {
            if (to >= from)
            {
                foreach (var e in entries)
                {
                    if (!active) return;
                    if (to < e.start) continue;
                    if (e.callback != null)
                    {
                        if (e.reached) continue;
                        e.reached = true;
                        if (mode == Mode.Update) Call(e.callback);
                        continue;
                    }
                    // past the child's end (same float sum as the Sequence's duration): its full length, so it completes
                    float local = to >= e.start + e.tween.FullDuration ? e.tween.FullDuration : Math.Min(to - e.start, e.tween.FullDuration);
                    if (e.reached && e.tween.position == local) continue;
                    e.reached = true;
                    e.tween.Goto(local, mode);
                }
            }
            else
            {
                for (int i = entries.Count - 1; i >= 0 && active; i--)
                {
                    var e = entries[i];
                    if (to < e.start)
                    {
                        if (e.reached) { e.reached = false; e.tween?.RewindQuiet(); }
                        continue;
                    }
                    if (e.tween == null) continue;
                    float local = Math.Min(to - e.start, e.tween.FullDuration);
                    if (e.tween.position != local) e.tween.Goto(local, mode);
                }
            }
        }

        void RewindChildren()
        {
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                var e = entries[i];
                if (!e.reached) continue;
                e.reached = false;
                e.tween?.RewindQuiet();
            }
        }

        internal override void RenderStart() => RewindChildren();

        internal override void KillInternal()
        {
            active = false;
            foreach (var e in entries) e.tween?.KillInternal();
        }
    }

    /// <summary>The engine: keeps the root tweens and moves them once a frame.</summary>
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        static DOTween() { Hook(); }

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.TweenTick += Tick;
            Engine.Resetting += () =>
            {
                foreach (var t in tweens.ToArray()) t.KillInternal();
                tweens.Clear();
            };
        }

        internal static void Register(Tween t) => tweens.Add(t);

        static IEnumerable<Tween> Roots() => tweens.Where(t => t.active && t.parent == null).ToArray();

        static void Tick()
        {
            foreach (var t in Roots())
                if (t.active && t.parent == null) t.Tick(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        /// <summary>Sets the engine up (it also sets itself up with the first tween).</summary>
        public static void Init() => Hook();

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(getter, setter, endValue, duration, Ops.F);

        /// <summary>
        /// Only the target is compared here, since these tweens have no id; DOTween's Kill also
        /// matches tweens whose id equals the argument.
        /// </summary>
        static bool Matches(Tween t, object targetOrId) => targetOrId != null && Equals(t.target, targetOrId);

        /// <summary>Kills the root tweens whose target is <paramref name="targetOrId"/>; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in Roots())
                if (t.active && Matches(t, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
        {
            int n = 0;
            foreach (var t in Roots())
            {
                if (!t.active) continue;
                if (idsOrTargetsToExclude != null && idsOrTargetsToExclude.Any(x => Matches(t, x))) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        public static int PauseAll()
        {
            int n = 0;
            foreach (var t in Roots()) if (t.playing && !t.isComplete) { t.Pause(); n++; }
            return n;
        }

        public static int PlayAll()
        {
            int n = 0;
            foreach (var t in Roots()) if (!t.playing && !t.isComplete) { t.Play(); n++; }
            return n;
        }
    }

    /// <summary>DOTween's TweenExtensions.Kill: an extension, so a null tween is let be (DOTween only logs it).</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.KillTween(complete);
    }

    public static class DOVirtual
    {
        /// <summary>Calls <paramref name="callback"/> after <paramref name="delay"/> seconds (unscaled by default).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence().AppendInterval(delay);
            s.onStepComplete = callback;
            s.unscaled = ignoreTimeScale;
            return s;
        }
    }

    /// <summary>Chained settings; each returns the tween itself.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.easeCurve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.easeCurve = animCurve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t.parent == null) t.delay = Math.Max(0f, delay); return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops < -1 ? -1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.SetLoops(loops); t.loopType = loopType; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.isSpeedBased = isSpeedBased; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        /// <summary>Kills the tween when <paramref name="gameObject"/> is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.onStepComplete = action; return t; }

        /// <summary>FROM tween for Vector3 tweens with one value for every axis.</summary>
        public static TweenerCore<Vector3> From(this TweenerCore<Vector3> t, float fromValue, bool setImmediately = true, bool isRelative = false)
            => t.From(new Vector3(fromValue, fromValue, fromValue), setImmediately, isRelative);
    }
}
