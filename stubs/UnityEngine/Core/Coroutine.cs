// Stand-in for Unity's coroutines and yield instructions, written from this project's calls; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines run as a stack of nested enumerators, stepped at once on start and then once a
    /// frame for each behaviour not destroyed; WaitForSeconds waits on Time.time, a yielded
    /// Coroutine waits until it ends, a yielded enumerator runs inline, and any other value resumes
    /// next frame.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    /// <summary>A running routine: a stack of nested enumerators stepped once a frame after Update.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float waitUntil = -1f;
        Coroutine waitFor;
        internal bool done;

        Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Push(root); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            c.Step();
            return c;
        }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal static void RunAll(MonoBehaviour[] behaviours)
        {
            foreach (var b in behaviours)
                foreach (var c in b.coroutines.ToArray())
                    if (!c.done && !b.destroyed) c.Step();
        }

        void Step()
        {
            if (waitUntil >= 0f) { if (Time.time < waitUntil) return; waitUntil = -1f; }
            if (waitFor != null) { if (!waitFor.done) return; waitFor = null; }
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: waitUntil = Time.time + w.seconds; return;
                    case Coroutine co: if (!co.done) { waitFor = co; return; } continue;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return; // null and others: the next frame
                }
            }
            Stop();
        }
    }
}
