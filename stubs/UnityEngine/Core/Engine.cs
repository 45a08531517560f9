// Stand-in for Unity's player loop (frames, messages, activation, destruction, scene loading), written from this project's calls; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static bool loading;
        static int suspended;
        static Action sceneBuilder;
        static bool sceneLoadPending;

        public static int frameCount;
        public static bool quitRequested;
        public static event Action EarlyTick, FixedTick, UpdateTick, TweenTick, LateTick, EndOfFrameTick;
        /// <summary>Fired when the scene is torn down; subscribers are kept.</summary>
        public static event Action Resetting;

        /// <summary>Registers the scene builder and builds the scene (as Unity loads the first scene): fixed seed, frame 0.</summary>
        public static void Boot(Action builder)
        {
            Reset();
            frameCount = 0;
            Time.ResetClock();
            // Every Boot reseeds with the same fixed value, so runs repeat exactly; Unity seeds
            // its generator differently at each start.
            Random.InitState(12345);
            quitRequested = false;
            sceneBuilder = builder;
            Load(builder);
        }

        /// <summary>Builds objects as a scene load does: Awake/OnEnable run after every object and value is in place.</summary>
        public static void Load(Action build)
        {
            loading = true;
            Time.levelLoadTime = Time.time;
            try { build(); }
            finally { loading = false; }
            foreach (var c in components.ToArray()) if (!c.destroyed && c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static void RequestSceneLoad() => sceneLoadPending = true;

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
            objects.Clear(); components.Clear(); destroyQueue.Clear();
            Resetting?.Invoke();
        }

        internal static void Register(GameObject g) => objects.Add(g);
        internal static void Register(Component c)
        {
            components.Add(c);
            if (!loading && suspended == 0 && c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static GameObject CreateInactiveCopy(GameObject src)
        {
            suspended++;
            var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { layer = src.layer, tag = src.tag };
            g.SetActive(src.activeSelf);
            return g;
        }
        internal static void ActivateNew(List<GameObject> made)
        {
            suspended -= made.Count;
            foreach (var g in made) foreach (var c in g.components) if (!(c is Transform)) components.Add(c);
            if (loading) return;
            foreach (var g in made) foreach (var c in g.components.ToArray()) if (!c.destroyed && g.activeInHierarchy) Activate(c);
        }
        internal static IEnumerable<GameObject> AllObjects() => objects.Where(g => !g.destroyed);
        internal static int RootIndex(Transform t) => objects.Where(g => g.transform.parent == null).Select(g => g.transform).ToList().IndexOf(t);
        public static IEnumerable<GameObject> Roots() => objects.Where(g => !g.destroyed && g.transform.parent == null);

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject)) return objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy));
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy));
        }

        static Messages Msg(Component c) => c.messages ??= Messages.For(c);
        static bool Enabled(Component c) => c is not Behaviour b || b.enabled;

        static void Call(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Awake once, then OnEnable if enabled (the object just became active in the hierarchy).
        static void Activate(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(Msg(c).Awake); }
            if (!c.destroyed && Enabled(c) && c.gameObject.activeInHierarchy && !c.enabledCalled) { c.enabledCalled = true; Call(Msg(c).OnEnable); }
        }
        static void Deactivate(Component c)
        {
            if (c.enabledCalled) { c.enabledCalled = false; Call(Msg(c).OnDisable); }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
        }
        internal static void SetEnabledState(Behaviour b, bool on)
        {
            if (on && !b.enabledCalled) { b.enabledCalled = true; Call(Msg(b).OnEnable); }
            else if (!on && b.enabledCalled) { b.enabledCalled = false; Call(Msg(b).OnDisable); }
        }

        static void Subtree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (var ch in g.transform.children.ToArray()) Subtree(ch.gameObject, into);
        }
        internal static List<(GameObject, bool)> ActiveStates(GameObject g)
        {
            var list = new List<GameObject>();
            Subtree(g, list);
            return list.Select(o => (o, o.activeInHierarchy)).ToList();
        }
        internal static void ApplyActiveChanges(List<(GameObject, bool)> before)
        {
            if (loading || suspended > 0) return;
            foreach (var (g, was) in before)
            {
                bool now = g.activeInHierarchy;
                if (now == was) continue;
                foreach (var c in g.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (now) Activate(c); else Deactivate(c);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.time + t));

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                var list = new List<GameObject>();
                Subtree(g, list);
                foreach (var o in list) foreach (var c in o.components.ToArray()) if (c.enabledCalled) Deactivate(c);
                foreach (var o in list) foreach (var c in o.components.ToArray()) DestroyComponent(c);
                foreach (var o in list) o.destroyed = true;
                g.transform.parent?.children.Remove(g.transform);
                objects.RemoveAll(o => o.destroyed);
            }
            else if (obj is Component c)
            {
                if (c.enabledCalled) Deactivate(c);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.awoken) Call(Msg(c).OnDestroy);
            c.destroyed = true;
            components.Remove(c);
        }

        static bool Live(Component c) => !c.destroyed && c.awoken && Enabled(c) && c.gameObject.activeInHierarchy;

        /// <summary>One frame of the player loop.</summary>
        public static void Step()
        {
            frameCount++;
            Time.Advance();
            EarlyTick?.Invoke();

            var snapshot = components.ToArray();
            foreach (var c in snapshot)
                if (Live(c) && !c.started)
                {
                    c.started = true;
                    var m = Msg(c);
                    if (m.StartRoutine != null && c is MonoBehaviour mb) { try { mb.StartCoroutine(m.StartRoutine()); } catch (Exception e) { Debug.LogException(e); } }
                    else Call(m.Start);
                }
            // FixedUpdate runs exactly once per Step with the same deltaTime as Update; Unity runs
            // it zero or more times per frame at a fixed timestep.
            foreach (var c in snapshot) if (c.started && Live(c)) Call(Msg(c).FixedUpdate);
            FixedTick?.Invoke();
            foreach (var c in snapshot) if (c.started && Live(c)) Call(Msg(c).Update);
            UpdateTick?.Invoke();
            Coroutine.RunAll(components.OfType<MonoBehaviour>().ToArray());
            TweenTick?.Invoke();
            foreach (var c in snapshot) if (c.started && Live(c)) Call(Msg(c).LateUpdate);
            LateTick?.Invoke();
            EndOfFrameTick?.Invoke();

            var due = destroyQueue.Where(d => d.at <= Time.time).ToList();
            destroyQueue.RemoveAll(d => d.at <= Time.time);
            foreach (var (obj, _) in due) DestroyNow(obj);

            if (sceneLoadPending)
            {
                sceneLoadPending = false;
                Reset();
                if (sceneBuilder != null) Load(sceneBuilder);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Each frame lasts exactly 1/60 s of game time, whatever the real elapsed time or
        /// Application.targetFrameRate; Unity measures real frame time.
        /// </summary>
        const float Frame = 1f / 60f;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        internal static float levelLoadTime;   // Time.time when the scene was last loaded
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount => Engine.frameCount;

        internal static void Advance()
        {
            unscaledDeltaTime = Frame;
            deltaTime = Frame * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }
        internal static void ResetClock() { time = unscaledTime = 0; deltaTime = unscaledDeltaTime = 0; timeScale = 1f; }
    }

    public static class Debug
    {
        static void Write(string text) => Console.Out.WriteLine($"[{Engine.frameCount}] {text}");
        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is dropped; Unity uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e)
        {
            // Only the first stack-trace line is written, where Unity logs the whole trace.
            var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Write($"Exception: {e.GetType().Name}: {e.Message} {at}");
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random(12345);
        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>
        /// Uses System.Random, so sequences differ from Unity's for the same seed, and NextDouble
        /// never gives 1, while Unity's value and float Range include the upper bound.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    public static class Application
    {
        /// <summary>
        /// Fixed to true, unlike Unity, where this is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate = -1;
        /// <summary>
        /// Only sets a flag that Engine itself never reads; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 800;
        public static bool fullScreen { get; private set; }
        /// <summary>
        /// Takes effect at once, whereas Unity applies a resolution change after the current frame
        /// finishes.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        public string name;
        public int buildIndex;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
        public bool Equals(Scene o) => name == o.name && buildIndex == o.buildIndex;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(name, buildIndex);
    }

    public static class SceneManager
    {
        /// <summary>The game has one scene; loading it tears the scene down at the end of the frame and builds it again.</summary>
        public static Scene GetActiveScene() => new Scene { name = "Main", buildIndex = 0 };
        /// <summary>
        /// The scene name or index is ignored and the one scene is rebuilt at the end of the
        /// current Step; Unity loads the named scene on a later frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.RequestSceneLoad();
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestSceneLoad();
    }
}
