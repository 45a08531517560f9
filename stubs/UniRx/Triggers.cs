// Stand-in for UniRx's Unity glue (trigger components, AddTo, ObserveEveryValueChanged, OnClickAsObservable), written from this project's calls; not the package's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UniRx.Triggers;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        /// <summary>Disposes when the GameObject is destroyed (not when it is disabled).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            ObservableTriggerExtensions.GetOrAdd<ObservableDestroyTrigger>(gameObject).AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
            => AddTo(disposable, gameObjectComponent == null ? null : gameObjectComponent.gameObject);
    }

    public static class ObserveExtensions
    {
        /// <summary>The current value at once, then the value once a frame when it changed. On a UnityEngine.Object source it
        /// polls whether the object is active or not, and completes when the object is destroyed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector,
            FrameCountType frameCountType = FrameCountType.Update) where TSource : class => Rx.Create<TProperty>(o =>
        {
            var unityObject = source as UnityEngine.Object;
            bool Gone() => unityObject is not null && unityObject == null;
            if (Gone()) { o.OnCompleted(); return Disposable.Empty; }
            var comparer = EqualityComparer<TProperty>.Default;
            var previous = propertySelector(source);
            o.OnNext(previous);
            return Loop.Add(frameCountType, () =>
            {
                if (Gone()) { o.OnCompleted(); return false; }
                var current = propertySelector(source);
                if (!comparer.Equals(current, previous)) { previous = current; o.OnNext(current); }
                return true;
            });
        });
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this UnityEngine.UI.Button button) => Rx.Create<Unit>(o =>
        {
            UnityAction call = () => o.OnNext(Unit.Default);
            button.onClick.AddListener(call);
            return Disposable.Create(() => button.onClick.RemoveListener(call));
        });
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        internal static T GetOrAdd<T>(GameObject gameObject) where T : Component
        {
            var trigger = gameObject.GetComponent<T>();
            if (trigger == null) trigger = gameObject.AddComponent<T>();
            return trigger;
        }

        /// <summary>Fires in the Update of a trigger component added to the object; completes when it is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            return GetOrAdd<ObservableUpdateTrigger>(component.gameObject).UpdateAsObservable();
        }

        internal static IObservable<Unit> OnDisableAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Return(Unit.Default);
            return GetOrAdd<ObservableEnableTrigger>(component.gameObject).OnDisableAsObservable();
        }
    }

    public sealed class ObservableUpdateTrigger : MonoBehaviour
    {
        [NonSerialized] Subject<Unit> update;
        public IObservable<Unit> UpdateAsObservable() => update ??= new Subject<Unit>();
        void Update() => update?.OnNext(Unit.Default);
        void OnDestroy() => update?.OnCompleted();
    }

    public sealed class ObservableEnableTrigger : MonoBehaviour
    {
        [NonSerialized] Subject<Unit> onDisable;
        public IObservable<Unit> OnDisableAsObservable() => onDisable ??= new Subject<Unit>();
        void OnDisable() => onDisable?.OnNext(Unit.Default);
        void OnDestroy() => onDisable?.OnCompleted();
    }

    /// <summary>Disposes what AddTo gave it when its GameObject is destroyed. An object that never became active gets no
    /// OnDestroy, so such triggers are watched at the end of each frame until they awake or are destroyed.</summary>
    public sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        static readonly List<ObservableDestroyTrigger> unawakened = new List<ObservableDestroyTrigger>();
        [NonSerialized] List<IDisposable> onDestroy;
        [NonSerialized] bool awake, destroyCalled, watched;

        void Awake() => awake = true;
        void OnDestroy() => RaiseDestroy();

        void RaiseDestroy()
        {
            if (destroyCalled) return;
            destroyCalled = true;
            var list = onDestroy;
            onDestroy = null;
            if (list != null) foreach (var d in list) d.Dispose();
        }

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (destroyCalled) { disposable.Dispose(); return; }
            (onDestroy ??= new List<IDisposable>()).Add(disposable);
            if (!awake && !watched) { watched = true; unawakened.Add(this); }
        }

        static ObservableDestroyTrigger()
        {
            Engine.EndOfFrameTick += CheckUnawakened;
            Engine.Resetting += CheckUnawakened;
        }

        static void CheckUnawakened()
        {
            var list = unawakened.ToArray();
            unawakened.Clear();
            foreach (var t in list)
            {
                if (t.awake) continue;
                if (t == null) t.RaiseDestroy();
                else unawakened.Add(t);
            }
        }
    }
}
