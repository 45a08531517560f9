// Stand-in for UniRx's core types (Unit, Subject, ReactiveProperty, disposables, MessageBroker, schedulers), written from this project's calls on top of System.Reactive; not the package's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using RxSubject = System.Reactive.Subjects;
using RxConcurrency = System.Reactive.Concurrency;
using RxDisposables = System.Reactive.Disposables;

namespace UniRx
{
    /// <summary>The "no value" value of UniRx streams. The project's own global <c>Unit</c> shadows it: scripts write <c>UniRx.Unit</c>.</summary>
    [Serializable]
    public struct Unit
    {
        public static Unit Default => default;
    }

    public readonly struct Pair<T>
    {
        public readonly T Previous, Current;
        public Pair(T previous, T current) { Previous = previous; Current = current; }
    }

    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    public sealed class Subject<T> : IObservable<T>, IObserver<T>, IDisposable
    {
        readonly RxSubject.Subject<T> inner = new RxSubject.Subject<T>();
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    /// <summary>A value that tells its subscribers the current value, then every change. Serialized as its value, so a clone starts with the same value.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        [SerializeField] T value;
        [NonSerialized] RxSubject.Subject<T> changes;
        [NonSerialized] bool disposed;

        public ReactiveProperty() : this(default(T)) { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changes?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (disposed) { observer.OnCompleted(); return Disposable.Empty; }
            observer.OnNext(value);
            return (changes ??= new RxSubject.Subject<T>()).Subscribe(observer);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            changes?.OnCompleted();
            changes = null;
        }

        /// <summary>
        /// A null value prints as "null" in this stub, unlike UniRx, which prints "(null)".
        /// </summary>
        public override string ToString() => value == null ? "null" : value.ToString();
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = RxDisposables.Disposable.Empty;
        public static IDisposable Create(Action disposeAction) => RxDisposables.Disposable.Create(disposeAction);
    }

    /// <summary>Disposes what it holds on Clear (and stays usable) or on Dispose (later additions are disposed at once);
    /// Remove takes one item out and disposes it.</summary>
    public sealed class CompositeDisposable : IDisposable
    {
        readonly RxDisposables.CompositeDisposable inner = new RxDisposables.CompositeDisposable();
        public void Add(IDisposable item) => inner.Add(item);
        public bool Remove(IDisposable item) => inner.Remove(item);
        public void Clear() => inner.Clear();
        public void Dispose() => inner.Dispose();
    }

    public interface IConnectableObservable<T> : IObservable<T>
    {
        IDisposable Connect();
    }

    internal sealed class ConnectableObservable<T> : IConnectableObservable<T>
    {
        internal readonly RxSubject.IConnectableObservable<T> Inner;
        internal ConnectableObservable(RxSubject.IConnectableObservable<T> inner) { Inner = inner; }
        public IDisposable Connect() => Inner.Connect();
        public IDisposable Subscribe(IObserver<T> observer) => Inner.Subscribe(observer);
    }

    /// <summary>Publish/Receive by message type. Subscriptions are dropped when the scene is torn down.</summary>
    public sealed class MessageBroker
    {
        public static readonly MessageBroker Default = new MessageBroker();
        readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        static MessageBroker() { Engine.Resetting += () => Default.subjects.Clear(); }

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out var s)) ((RxSubject.Subject<T>)s).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out var s)) subjects[typeof(T)] = s = new RxSubject.Subject<T>();
            return (IObservable<T>)s;
        }
    }

    /// <summary>Where time operators run: on the player loop's scaled clock (MainThread) or unscaled clock (MainThreadIgnoreTimeScale).</summary>
    public interface IScheduler { }

    internal sealed class ClockScheduler : IScheduler
    {
        internal readonly Clock Clock;
        internal ClockScheduler(Clock clock) { Clock = clock; }
    }

    public static class Scheduler
    {
        public static IScheduler MainThread => Loop.MainThread;
        public static IScheduler MainThreadIgnoreTimeScale => Loop.MainThreadIgnoreTimeScale;
        internal static RxConcurrency.IScheduler Rx(IScheduler s) => ((ClockScheduler)(s ?? MainThread)).Clock.Rx;
    }

    /// <summary>A System.Reactive virtual clock advanced by the player loop's time each frame.</summary>
    internal sealed class Clock
    {
        readonly Func<float> delta;
        double seconds;
        public RxConcurrency.HistoricalScheduler Rx = new RxConcurrency.HistoricalScheduler();

        public Clock(Func<float> delta) { this.delta = delta; }

        public void Tick()
        {
            seconds += delta();
            var target = DateTimeOffset.MinValue + TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
            var rx = Rx;
            for (int tries = 0; tries < 100; tries++)
            {
                try { rx.AdvanceTo(target); return; }
                catch (Exception e) { Diagnostics.Log.Exception(e); rx.Stop(); }
            }
        }

        public void Reset() { Rx = new RxConcurrency.HistoricalScheduler(); seconds = 0; }
    }

    /// <summary>Per-frame work hung on the player loop, like UniRx's micro coroutines: a job added now takes its first step
    /// at the next tick of its kind (step 0), and keeps stepping once a tick while it returns true.</summary>
    internal static class Loop
    {
        internal sealed class Job : IDisposable
        {
            public Func<bool> Step;
            public bool Off;
            public void Dispose() => Off = true;
        }

        sealed class Ticker
        {
            readonly List<Job> running = new List<Job>(), added = new List<Job>();
            public void Add(Job j) => added.Add(j);
            public void Clear() { running.Clear(); added.Clear(); }
            public void Tick()
            {
                running.AddRange(added);
                added.Clear();
                foreach (var j in running.ToArray())
                {
                    if (j.Off) continue;
                    bool keep;
                    try { keep = j.Step(); }
                    catch (Exception e) { Diagnostics.Log.Exception(e); keep = false; }
                    if (!keep) j.Off = true;
                }
                running.RemoveAll(j => j.Off);
            }
        }

        static readonly Ticker update = new Ticker(), fixedUpdate = new Ticker(), endOfFrame = new Ticker();
        static readonly Clock scaled = new Clock(() => Time.deltaTime), unscaled = new Clock(() => Time.unscaledDeltaTime);
        internal static readonly IScheduler MainThread = new ClockScheduler(scaled);
        internal static readonly IScheduler MainThreadIgnoreTimeScale = new ClockScheduler(unscaled);

        static Loop()
        {
            Engine.FixedTick += fixedUpdate.Tick;
            Engine.UpdateTick += () => { update.Tick(); scaled.Tick(); unscaled.Tick(); };
            Engine.EndOfFrameTick += endOfFrame.Tick;
            Engine.Resetting += () =>
            {
                update.Clear(); fixedUpdate.Clear(); endOfFrame.Clear();
                scaled.Reset(); unscaled.Reset();
            };
        }

        public static Job Add(FrameCountType type, Func<bool> step)
        {
            var job = new Job { Step = step };
            (type == FrameCountType.FixedUpdate ? fixedUpdate : type == FrameCountType.EndOfFrame ? endOfFrame : update).Add(job);
            return job;
        }

        /// <summary>Runs <paramref name="action"/> at step <paramref name="frames"/> (0 = the next tick).</summary>
        public static Job After(FrameCountType type, int frames, Action action)
        {
            int step = 0;
            return Add(type, () =>
            {
                if (step++ < frames) return true;
                action();
                return false;
            });
        }
    }

    /// <summary>Observer of ToYieldInstruction: a coroutine waits on it until the stream completes (an error is rethrown there).</summary>
    public sealed class ObservableYieldInstruction<T> : CustomYieldInstruction
    {
        bool done;
        Exception error;

        internal ObservableYieldInstruction(IObservable<T> source)
        {
            System.ObservableExtensions.Subscribe(System.Reactive.Linq.Observable.Materialize(source), n =>
            {
                if (n.Kind == System.Reactive.NotificationKind.OnNext) return;
                error = n.Exception;
                done = true;
            });
        }

        public override bool keepWaiting
        {
            get
            {
                if (error != null) throw error;
                return !done;
            }
        }
    }
}

namespace UniRx.Diagnostics
{
    internal static class Log
    {
        public static void Exception(Exception e) => UnityEngine.Debug.LogException(e);
    }
}
