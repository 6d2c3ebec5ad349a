// Stand-in for the Unity engine's player loop, the part a host drives: frames, the main-thread
// queue with its SynchronizationContext, coroutines, message calls by reflection, scene loading
// from registered builders and RuntimeInitializeOnLoadMethod. Not Unity's code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> Posts = new();
        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> MethodCache = new();
        private static string _pendingScene;
        private static bool _sceneLoadedOnce;

        public static SynchronizationContext MainThread { get; } = new MainThreadContext();
        public static string ActiveScene { get; private set; } = "";

        /// <summary>
        /// Everything the engine would log (exceptions, scene loads, sounds) goes here.
        /// </summary>
        public static Action<string> Output = Console.WriteLine;

        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        public static void Post(SendOrPostCallback callback, object state = null) => Posts.Enqueue((callback, state));

        /// <summary>
        /// One frame: main-thread posts queued before it began, Start and Update of each active
        /// behaviour, then coroutines, then a requested scene load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(MainThread);
            // The host supplies deltaTime instead of a measured clock, and it is not capped,
            // whereas Unity caps deltaTime at Time.maximumDeltaTime.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            for (var n = Posts.Count; n > 0 && Posts.TryDequeue(out var post); n--)
                Guard(() => post.callback(post.state));

            var behaviours = Live().OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours)
            {
                if (!IsLive(b)) continue;
                if (!b.Started)
                {
                    b.Started = true;
                    CallMessage(b, "Start", null);
                }
                if (IsLive(b)) CallMessage(b, "Update", null);
            }

            foreach (var b in behaviours)
            {
                foreach (var c in b.Coroutines.ToArray())
                {
                    if (!IsLive(b) || c.Stopped) break;
                    if (c.Frame == Time.frameCount) continue;
                    c.Wait -= deltaTime;
                    if (c.Wait <= 0) Step(b, c);
                }
            }

            if (_pendingScene != null) LoadPending();
        }

        public static void LoadScene(string name) => _pendingScene = name;

        /// <summary>
        /// Destroys every object, drops queued posts and forgets the time, as a new process would
        /// start.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray()) DestroyObject(go);
            Objects.Clear();
            Posts.Clear();
            _pendingScene = null;
            _sceneLoadedOnce = false;
            ActiveScene = "";
            Time.time = 0;
            Time.deltaTime = 0;
        }

        /// <summary>
        /// Writes a serialized field as the scene file would, before the object is activated.
        /// </summary>
        public static T Set<T>(T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Methods | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        /// <summary>
        /// Compares whole names only, while Unity's GameObject.Find also resolves a path such as
        /// Parent/Child.
        /// </summary>
        internal static GameObject Find(string name) =>
            Objects.FirstOrDefault(o => !o.Destroyed && o.activeSelf && o.name == name);

        internal static void Activate(Component c)
        {
            if (c.Destroyed) return;
            if (!c.Awoken)
            {
                c.Awoken = true;
                CallMessage(c, "Awake", null);
            }
            if (!c.Destroyed && c.gameObject.activeSelf) CallMessage(c, "OnEnable", null);
        }

        internal static void Deactivate(Component c)
        {
            if (c.Awoken && !c.Destroyed) CallMessage(c, "OnDisable", null);
        }

        internal static void DestroyObject(GameObject go)
        {
            if (go.Destroyed) return;
            foreach (var c in go.Components.ToArray()) DestroyComponent(c);
            go.Destroyed = true;
            Objects.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.Destroyed) return;
            if (c is MonoBehaviour b) b.StopAllCoroutines();
            if (c.Awoken)
            {
                if (c.gameObject.activeSelf) CallMessage(c, "OnDisable", null);
                CallMessage(c, "OnDestroy", null);
            }
            c.Destroyed = true;
        }

        internal static void CallMessage(Component c, string method, object arg)
        {
            var m = FindMethod(c.GetType(), method);
            if (m == null) return;
            Guard(() => m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }));
        }

        /// <summary>
        /// Runs a coroutine up to its next yield: null waits one frame, WaitForSeconds that long.
        /// </summary>
        internal static void Step(MonoBehaviour owner, Coroutine c)
        {
            var more = false;
            c.Frame = Time.frameCount;
            Guard(() => more = c.Routine.MoveNext());
            if (!more || c.Stopped)
            {
                owner.Coroutines.Remove(c);
                return;
            }
            c.Wait = c.Routine.Current is WaitForSeconds w ? w.Seconds : 0;
        }

        private static void LoadPending()
        {
            var name = _pendingScene;
            _pendingScene = null;
            foreach (var go in Objects.Where(o => !o.KeepOnLoad).ToArray()) DestroyObject(go);
            ActiveScene = name;
            Output($"[Engine] LoadScene {name}");
            if (Scenes.TryGetValue(name, out var build)) build();
            else Output($"[Engine] no scene registered as {name}: the scene is empty");

            // Only AfterSceneLoad initializers run here, once, after the first scene load that
            // Frame handles; Unity runs them after the first scene loads at startup, with no
            // LoadScene call, and runs the other load types at their own times.
            if (_sceneLoadedOnce) return;
            _sceneLoadedOnce = true;
            foreach (var m in RuntimeInitializers()) Guard(() => m.Invoke(null, null));
        }

        private static IEnumerable<MethodInfo> RuntimeInitializers() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Engine).Assembly.GetName().Name))
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
                })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.AfterSceneLoad);

        private static IEnumerable<Component> Live() =>
            Objects.ToArray().Where(o => !o.Destroyed && o.activeSelf).SelectMany(o => o.Components);

        private static bool IsLive(Component c) => !c.Destroyed && c.gameObject.activeSelf;

        private static MethodInfo FindMethod(Type type, string name)
        {
            lock (MethodCache)
            {
                if (MethodCache.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(Methods | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                return MethodCache[(type, name)] = found;
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException { InnerException: { } i } ? i : e;
                Output($"[Engine] exception: {inner}");
            }
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Engine.Post(d, state);

            /// <summary>
            /// Runs the callback at once on the calling thread, whereas Unity's context does this
            /// only on the main thread and otherwise queues the callback and blocks until the main
            /// thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
