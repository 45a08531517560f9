// Stand-in for UniRx.Toolkit.ObjectPool<T>, written from this project's calls; not the package's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx.Toolkit
{
    /// <summary>A queue of inactive instances: Rent takes one (or creates one) and activates it, Return deactivates it and queues it.</summary>
    public abstract class ObjectPool<T> where T : Component
    {
        readonly Queue<T> queue = new Queue<T>();

        protected abstract T CreateInstance();
        protected virtual void OnBeforeRent(T instance) => instance.gameObject.SetActive(true);
        protected virtual void OnBeforeReturn(T instance) => instance.gameObject.SetActive(false);

        public int Count => queue.Count;

        public T Rent()
        {
            var instance = queue.Count > 0 ? queue.Dequeue() : CreateInstance();
            OnBeforeRent(instance);
            return instance;
        }

        public void Return(T instance)
        {
            if (instance is null) throw new ArgumentNullException(nameof(instance));
            OnBeforeReturn(instance);
            queue.Enqueue(instance);
        }

        /// <summary>Fills the pool up to <paramref name="preloadCount"/>, creating at most <paramref name="threshold"/> instances
        /// a frame (each created instance is returned into the pool); emits once and completes when done.</summary>
        public IObservable<Unit> PreloadAsync(int preloadCount, int threshold) => Observable.Create<Unit>(o =>
            Loop.Add(FrameCountType.Update, () =>
            {
                int create = Math.Min(preloadCount - Count, Math.Max(1, threshold));
                for (int i = 0; i < create; i++) Return(CreateInstance());
                if (Count < preloadCount) return true;
                o.OnNext(Unit.Default);
                o.OnCompleted();
                return false;
            }));
    }
}
