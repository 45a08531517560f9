// Stand-in for UniRx's Observable factory methods and operators, written from this project's calls; forwards to System.Reactive where it has the operator; not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx.Operators;
using Rx = System.Reactive.Linq.Observable;
using RxSubscribe = System.ObservableExtensions;

namespace UniRx
{
    public static class Observable
    {
        // ---- factories ----
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Empty<T>() => Rx.Empty<T>();
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) => Rx.Defer(observableFactory);
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(System.Reactive.Concurrency.Scheduler.Immediate, sources);
        public static IObservable<TEventArgs> FromEvent<TEventArgs>(Action<Action<TEventArgs>> addHandler, Action<Action<TEventArgs>> removeHandler)
            => Rx.FromEvent(addHandler, removeHandler);

        /// <summary>The last value of every source, once all have completed.</summary>
        public static IObservable<T[]> WhenAll<T>(IEnumerable<IObservable<T>> sources)
        {
            var all = sources.ToArray();
            if (all.Length == 0) return Rx.Return(new T[0]);
            var lasts = all.Select(s => Rx.TakeLast(s, 1, System.Reactive.Concurrency.Scheduler.Immediate));
            return Rx.Select(Rx.Zip(lasts), values => values.ToArray());
        }

        // ---- time (on the player loop's clocks) ----
        public static IObservable<long> Timer(TimeSpan dueTime, IScheduler scheduler = null) => Rx.Timer(dueTime, Scheduler.Rx(scheduler));
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period, IScheduler scheduler = null) => Rx.Timer(dueTime, period, Scheduler.Rx(scheduler));
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler = null) => Rx.Delay(source, dueTime, Scheduler.Rx(scheduler));

        /// <summary>Passes a value, then ignores values until <paramref name="dueTime"/> has passed.</summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler = null)
            => Gate.ThrottleFirst(source, open => System.Reactive.Concurrency.Scheduler.Schedule(Scheduler.Rx(scheduler), dueTime, open));

        // ---- frames (on the player loop's ticks) ----
        public static IObservable<long> EveryUpdate() => Every(FrameCountType.Update);
        public static IObservable<long> EveryFixedUpdate() => Every(FrameCountType.FixedUpdate);

        static IObservable<long> Every(FrameCountType type) => Rx.Create<long>(o =>
        {
            long count = -1;
            return Loop.Add(type, () =>
            {
                if (count++ >= 0) o.OnNext(count - 1);
                return true;
            });
        });

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) => Rx.Create<Unit>(o =>
            Loop.After(frameCountType, 1, () => { o.OnNext(Unit.Default); o.OnCompleted(); }));

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update) => Rx.Create<long>(o =>
            Loop.After(frameCountType, Math.Max(0, dueTimeFrameCount), () => { o.OnNext(0); o.OnCompleted(); }));

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, int periodFrameCount, FrameCountType frameCountType = FrameCountType.Update) => Rx.Create<long>(o =>
        {
            int due = Math.Max(0, dueTimeFrameCount), period = Math.Max(1, periodFrameCount), step = 0;
            long sent = 0;
            return Loop.Add(frameCountType, () =>
            {
                if (step >= due && (step - due) % period == 0) o.OnNext(sent++);
                step++;
                return true;
            });
        });

        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
            => TimerFrame(intervalFrameCount, intervalFrameCount, frameCountType);

        /// <summary>Each notification (completion included) arrives <paramref name="frameCount"/> frames later.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update) => Rx.Create<T>(o =>
        {
            var off = new Loop.Job();
            var sub = RxSubscribe.Subscribe(source,
                v => Loop.After(frameCountType, frameCount, () => { if (!off.Off) o.OnNext(v); }),
                o.OnError,
                () => Loop.After(frameCountType, frameCount, () => { if (!off.Off) o.OnCompleted(); }));
            return Disposable.Create(() => { off.Dispose(); sub.Dispose(); });
        });

        /// <summary>Passes the latest value once <paramref name="frameCount"/> frames have gone by without a new one.</summary>
        public static IObservable<T> ThrottleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update) => Rx.Create<T>(o =>
        {
            var off = new Loop.Job();
            T latest = default;
            bool has = false;
            int id = 0;
            var sub = RxSubscribe.Subscribe(source,
                v =>
                {
                    latest = v; has = true;
                    int mine = ++id;
                    Loop.After(frameCountType, frameCount, () => { if (!off.Off && has && id == mine) { has = false; o.OnNext(latest); } });
                },
                e => { has = false; id++; o.OnError(e); },
                () => { if (has) { has = false; o.OnNext(latest); } id++; o.OnCompleted(); });
            return Disposable.Create(() => { off.Dispose(); sub.Dispose(); });
        });

        /// <summary>Passes a value, then ignores values for <paramref name="frameCount"/> frames.</summary>
        public static IObservable<T> ThrottleFirstFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
            => Gate.ThrottleFirst(source, open => Loop.After(frameCountType, frameCount, open));

        // ---- lifetime ----
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component target)
            => Rx.TakeUntil(source, Triggers.ObservableTriggerExtensions.OnDisableAsObservable(target));

        /// <summary>Subscribes again on each completion until the object is disabled or destroyed (never twice in one frame).</summary>
        public static IObservable<T> RepeatUntilDisable<T>(this IObservable<T> source, GameObject target) => Repeater.Run(source, target, false);

        /// <summary>Subscribes again on each completion; stops after two completions in a row with no value between them.</summary>
        public static IObservable<T> RepeatSafe<T>(this IObservable<T> source) => Repeater.Run(source, null, true);

        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source) => new ObservableYieldInstruction<T>(source);

        // ---- subscribe ----
        public static IDisposable Subscribe<T>(this IObservable<T> source) => RxSubscribe.Subscribe(source);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => RxSubscribe.Subscribe(source, onNext);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) => RxSubscribe.Subscribe(source, onNext, onCompleted);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
            => RxSubscribe.Subscribe(source, onNext, onError, onCompleted);

        /// <summary>From the second value on: the previous value and the current one.</summary>
        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source) => Rx.Create<Pair<T>>(o =>
        {
            bool hasPrevious = false;
            T previous = default;
            return RxSubscribe.Subscribe(source, v =>
            {
                var pair = new Pair<T>(previous, v);
                bool emit = hasPrevious;
                previous = v; hasPrevious = true;
                if (emit) o.OnNext(pair);
            }, o.OnError, o.OnCompleted);
        });

        // ---- operators forwarded to System.Reactive ----
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);
        public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.SkipWhile(source, predicate);
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);
        public static IObservable<TAcc> Scan<T, TAcc>(this IObservable<T> source, TAcc seed, Func<TAcc, T, TAcc> accumulator) => Rx.Scan(source, seed, accumulator);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);
        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector) => Rx.DistinctUntilChanged(source, keySelector);
        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);
        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source) => Rx.LastOrDefaultAsync(source);
        public static IConnectableObservable<T> Publish<T>(this IObservable<T> source) => new ConnectableObservable<T>(Rx.Publish(source));
        /// <summary>
        /// Only a connectable observable made by this Publish works here: any other
        /// IConnectableObservable fails the cast with an InvalidCastException. UniRx's RefCount
        /// accepts any IConnectableObservable.
        /// </summary>
        public static IObservable<T> RefCount<T>(this IConnectableObservable<T> source) => Rx.RefCount(((ConnectableObservable<T>)source).Inner);

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3,
            Func<T1, T2, T3, TR> resultSelector) => Rx.CombineLatest(source1, source2, source3, resultSelector);
        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3,
            IObservable<T4> source4, Func<T1, T2, T3, T4, TR> resultSelector) => Rx.CombineLatest(source1, source2, source3, source4, resultSelector);
    }
}

namespace UniRx.Operators
{
    /// <summary>ThrottleFirst family: a value passes while the gate is open, closes it, and <c>reopenLater</c> schedules the reopening.</summary>
    internal static class Gate
    {
        public static IObservable<T> ThrottleFirst<T>(IObservable<T> source, Func<Action, IDisposable> reopenLater) => Rx.Create<T>(o =>
        {
            bool open = true;
            IDisposable pending = null;
            var sub = RxSubscribe.Subscribe(source, v =>
            {
                if (!open) return;
                open = false;
                pending = reopenLater(() => open = true);
                o.OnNext(v);
            }, o.OnError, o.OnCompleted);
            return Disposable.Create(() => { pending?.Dispose(); sub.Dispose(); });
        });
    }

    /// <summary>RepeatSafe / RepeatUntilDisable: resubscribes on completion, trampolined so a source that completes at once does not recurse.</summary>
    internal static class Repeater
    {
        public static IObservable<T> Run<T>(IObservable<T> source, GameObject lifeTime, bool stopOnEmptyRepeat) => Rx.Create<T>(o =>
        {
            bool off = false, running = false, again = false, lastWasCompletion = false;
            int subscribedFrame = -1;
            IDisposable current = null, stopper = null, deferred = null;

            void Stop() { off = true; current?.Dispose(); stopper?.Dispose(); deferred?.Dispose(); }

            void OnCompleted()
            {
                if (off) return;
                if ((stopOnEmptyRepeat && lastWasCompletion) || (lifeTime is not null && lifeTime == null)) { Stop(); o.OnCompleted(); return; }
                lastWasCompletion = true;
                if (lifeTime is not null && subscribedFrame == Time.frameCount)
                    deferred = Loop.Add(FrameCountType.Update, () => { if (Time.frameCount == subscribedFrame) return true; Subscribe(); return false; });
                else Subscribe();
            }

            void Subscribe()
            {
                if (running) { again = true; return; }
                running = true;
                do
                {
                    again = false;
                    if (off) break;
                    current?.Dispose();
                    subscribedFrame = Time.frameCount;
                    var holder = new System.Reactive.Disposables.SingleAssignmentDisposable();
                    current = holder;
                    holder.Disposable = RxSubscribe.Subscribe(source, v => { lastWasCompletion = false; o.OnNext(v); }, e => { Stop(); o.OnError(e); }, OnCompleted);
                } while (again);
                running = false;
            }

            if (lifeTime is not null)
            {
                if (lifeTime == null) { o.OnCompleted(); return Disposable.Empty; }
                stopper = RxSubscribe.Subscribe(Triggers.ObservableTriggerExtensions.OnDisableAsObservable(lifeTime.transform), _ => { if (!off) { Stop(); o.OnCompleted(); } });
            }
            Subscribe();
            return Disposable.Create(Stop);
        });
    }
}
