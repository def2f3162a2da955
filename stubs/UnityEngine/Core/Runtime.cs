// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The world: live objects, the script lifecycle in execution order, coroutines, Invoke,
    /// deferred Destroy and scene loading. EngineHost drives it one frame at a time.
    /// </summary>
    internal static class Runtime
    {
        sealed class Callbacks
        {
            public int order;
            /// <summary>
            /// There is no slot for FixedUpdate, OnTriggerEnter or OnCollisionEnter, so those
            /// messages are never sent here, whereas Unity sends them.
            /// </summary>
            public MethodInfo awake, onEnable, start, update, lateUpdate, onGUI, onDisable, onDestroy, controllerHit;
        }

        sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public float resumeAt;   // unscaled time
            public bool timed, done;
            public int frame;
        }

        sealed class Pending
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        static readonly Dictionary<Type, Callbacks> callbacks = new Dictionary<Type, Callbacks>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static MonoBehaviour[] snapshot = new MonoBehaviour[0];
        static bool scriptsDirty;
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static long serials;

        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static int activeBuildIndex = -1;
        static string pendingScene;
        static int building;
        internal static bool quit;

        internal static void Reset()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentInternal == null) DestroyTree(go, true);
            objects.Clear();
            components.Clear();
            scripts.Clear();
            snapshot = new MonoBehaviour[0];
            routines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            pendingScene = null;
            activeBuildIndex = -1;
            building = 0;
            quit = false;
            Errors = 0;
        }

        // ---------------------------------------------------------------- registry

        static Callbacks CallbacksFor(Type type)
        {
            if (callbacks.TryGetValue(type, out var cb)) return cb;
            cb = new Callbacks();
            var attr = type.GetCustomAttribute<DefaultExecutionOrder>(true);
            cb.order = attr != null ? attr.order : 0;
            if (typeof(MonoBehaviour).IsAssignableFrom(type))
            {
                cb.awake = Find(type, "Awake");
                cb.onEnable = Find(type, "OnEnable");
                // Start is only invoked, and any IEnumerator it returns is discarded, whereas
                // Unity runs a Start that returns IEnumerator as a coroutine.
                cb.start = Find(type, "Start");
                cb.update = Find(type, "Update");
                cb.lateUpdate = Find(type, "LateUpdate");
                cb.onGUI = Find(type, "OnGUI");
                cb.onDisable = Find(type, "OnDisable");
                cb.onDestroy = Find(type, "OnDestroy");
                cb.controllerHit = Find(type, "OnControllerColliderHit", typeof(ControllerColliderHit));
            }
            callbacks[type] = cb;
            return cb;
        }

        internal static MethodInfo Find(Type type, string name, params Type[] args)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>The live objects of type T on active objects.</summary>
        internal static IEnumerable<T> Live<T>()
        {
            if (typeof(T) == typeof(GameObject))
            {
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.activeInHierarchy) yield return (T)(object)go;
                yield break;
            }
            foreach (var c in components.ToArray())
                if (!c.destroyed && c is T t && c.owner.activeInHierarchy) yield return t;
        }

        /// <summary>Attaches a new component; Awake and OnEnable run at once on an active object.</summary>
        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.required != null && go.GetComponent(req.required) == null) AddComponent(go, req.required);
            var c = CreateBare(go, type);
            if (go.activeInHierarchy && !Suspended) Awaken(c);
            return c;
        }

        internal static Component CreateBare(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException($"{type} is not a component type");
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            c.serial = ++serials;
            go.components.Add(c);
            components.Add(c);
            if (c is Transform) { c.awoken = true; objects.Add(go); }
            if (c is MonoBehaviour mb) InsertScript(mb);
            c.OnAttached();
            return c;
        }

        static void InsertScript(MonoBehaviour mb)
        {
            int order = CallbacksFor(mb.GetType()).order;
            int i = scripts.Count;
            while (i > 0 && CallbacksFor(scripts[i - 1].GetType()).order > order) i--;
            scripts.Insert(i, mb);
            scriptsDirty = true;
        }

        static MonoBehaviour[] Scripts()
        {
            if (scriptsDirty) { snapshot = scripts.ToArray(); scriptsDirty = false; }
            return snapshot;
        }

        internal static bool Suspended => building > 0;
        internal static void Suspend() => building++;
        internal static void Resume() => building--;

        // ---------------------------------------------------------------- lifecycle

        static void Call(Component c, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            try { m.Invoke(c, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
        }

        internal static void Report(Exception e)
        {
            Console.Error.WriteLine($"Exception: {e}");
            Errors++;
        }

        internal static int Errors;

        static void Awaken(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            c.OnEngineAwake();
            if (c is MonoBehaviour mb) Call(mb, CallbacksFor(mb.GetType()).awake);
            if (c is Behaviour b && b.enabled && !c.destroyed && c.owner.activeInHierarchy) Enable(b);
        }

        static void Enable(Behaviour b)
        {
            if (b.enableCalled) return;
            b.enableCalled = true;
            if (b is MonoBehaviour mb) Call(mb, CallbacksFor(mb.GetType()).onEnable);
        }

        static void Disable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            if (b is MonoBehaviour mb) Call(mb, CallbacksFor(mb.GetType()).onDisable);
        }

        static List<Component> Hierarchy(GameObject go)
        {
            var list = new List<Component>();
            void Walk(GameObject g)
            {
                list.AddRange(g.components);
                foreach (var child in g.transform.children.ToArray()) Walk(child.gameObject);
            }
            Walk(go);
            return list;
        }

        internal static void Activate(GameObject go)
        {
            if (Suspended) return;
            foreach (var c in Sorted(Hierarchy(go)))
            {
                if (c.destroyed || !c.owner.activeInHierarchy) continue;
                if (!c.awoken) Awaken(c);
                else if (c is Behaviour b && b.enabled) Enable(b);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in Hierarchy(go))
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.destroyed || Suspended) return;
            if (b.enabled && b.owner.activeInHierarchy) Enable(b);
            else if (!b.enabled) Disable(b);
        }

        static List<Component> Sorted(List<Component> list)
        {
            list.Sort((a, b) =>
            {
                int oa = CallbacksFor(a.GetType()).order, ob = CallbacksFor(b.GetType()).order;
                return oa != ob ? oa.CompareTo(ob) : a.serial.CompareTo(b.serial);
            });
            return list;
        }

        internal static void SendControllerHit(GameObject go, ControllerColliderHit hit)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled)
                    Call(mb, CallbacksFor(mb.GetType()).controllerHit, hit);
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add((obj, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyTree(go, true); break;
                case Transform t: DestroyTree(t.gameObject, true); break;
                case Component c: DestroyComponents(new List<Component> { c }, true); break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyTree(GameObject go, bool callbacksOn)
        {
            var all = Hierarchy(go);
            go.transform.parentInternal?.children.Remove(go.transform);
            DestroyComponents(all, callbacksOn);
        }

        static void DestroyComponents(List<Component> list, bool callbacksOn)
        {
            foreach (var c in list)
            {
                if (c.destroyed) continue;
                if (callbacksOn && c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) { StopCoroutines(mb); CancelInvoke(mb); }
            }
            foreach (var c in list)
            {
                if (c.destroyed) continue;
                if (callbacksOn && c.awoken && c is MonoBehaviour mb) Call(mb, CallbacksFor(mb.GetType()).onDestroy);
                c.OnEngineDestroy();
                c.destroyed = true;
                components.Remove(c);
                if (c is MonoBehaviour s) { scripts.Remove(s); scriptsDirty = true; }
                if (c is Transform)
                {
                    c.owner.destroyed = true;
                    objects.Remove(c.owner);
                }
                else c.owner.components.Remove(c);
            }
        }

        static void FlushDestroyQueue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                bool any = false;
                for (int i = 0; i < destroyQueue.Count; i++)
                {
                    var (obj, at) = destroyQueue[i];
                    if (at > Time.time && !obj.destroyed) continue;
                    destroyQueue.RemoveAt(i--);
                    if (!obj.destroyed) { DestroyNow(obj); any = true; }
                }
                if (!any) return;
            }
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // An inactive owner gets null back silently here, whereas Unity logs an error saying
            // that the coroutine could not be started.
            if (routine == null || !owner.gameObject.activeInHierarchy) return null;
            var r = new Routine { owner = owner };
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return new Coroutine();
        }

        /// <summary>Runs the routine until its next yield; a yielded IEnumerator runs to its end first.</summary>
        static void Advance(Routine r)
        {
            r.timed = false;
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Report(e); r.done = true; return; }
                if (r.done) return;
                if (!moved) { r.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        r.stack.Push(nested);
                        continue;
                    case WaitForSecondsRealtime w:
                        r.timed = true; r.resumeAt = Time.unscaledTime + w.seconds;
                        return;
                    // Any other yielded value, including the Coroutine returned by StartCoroutine,
                    // only waits one frame here, whereas Unity waits for a yielded Coroutine to
                    // finish.
                    default:
                        r.frame = Time.frameCount;
                        return;
                }
            }
            r.done = true;
        }

        static void RunRoutines()
        {
            foreach (var r in routines.ToArray())
            {
                if (r.done || r.owner.destroyed) { r.done = true; continue; }
                if (r.timed ? Time.unscaledTime < r.resumeAt : r.frame >= Time.frameCount) continue;
                Advance(r);
            }
            routines.RemoveAll(r => r.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in routines) if (r.owner == (object)owner) r.done = true;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new Pending { owner = owner, method = method, at = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner) => invokes.RemoveAll(p => p.owner == (object)owner);

        static void RunInvokes()
        {
            foreach (var p in invokes.ToArray())
            {
                if (p.owner.destroyed) { invokes.Remove(p); continue; }
                if (Time.time < p.at) continue;
                invokes.Remove(p);
                Call(p.owner, Find(p.owner.GetType(), p.method));
            }
        }

        // ---------------------------------------------------------------- frames

        internal static void Step(float dt)
        {
            Time.Advance(dt);
            InputSystem.InputState.BeginFrame();
            // Physics takes one step per frame, sized by that frame's delta time, whereas Unity
            // runs zero or more fixed-length steps per frame.
            Physics.Simulate(Time.deltaTime);

            foreach (var s in Scripts())
            {
                if (s.started || s.destroyed || !s.enableCalled) continue;
                s.started = true;
                Call(s, CallbacksFor(s.GetType()).start);
            }
            foreach (var s in Scripts())
                if (s.started && s.enableCalled && !s.destroyed) Call(s, CallbacksFor(s.GetType()).update);
            RunInvokes();
            RunRoutines();
            foreach (var s in Scripts())
                if (s.started && s.enableCalled && !s.destroyed) Call(s, CallbacksFor(s.GetType()).lateUpdate);

            var gui = new List<MonoBehaviour>();
            foreach (var s in Scripts())
            {
                var m = CallbacksFor(s.GetType()).onGUI;
                if (m != null && s.started && s.enableCalled && !s.destroyed) gui.Add(s);
            }
            GUI.RunFrame(gui, s => Call(s, CallbacksFor(s.GetType()).onGUI));

            FlushDestroyQueue();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadNow(name);
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static int BuildIndex(string name) => scenes.FindIndex(s => s.name == name);

        internal static SceneManagement.Scene ActiveScene() =>
            activeBuildIndex >= 0
                ? new SceneManagement.Scene(scenes[activeBuildIndex].name, activeBuildIndex)
                : new SceneManagement.Scene(null, -1);

        /// <summary>A name that is not in the build is ignored.</summary>
        internal static void RequestLoad(string name)
        {
            // The unknown name is dropped silently here, whereas Unity logs an error when asked to
            // load a scene that is not in the build settings.
            if (BuildIndex(name) >= 0) pendingScene = name;
        }

        /// <summary>Disables and destroys the old scene, then builds the new one and wakes it in execution order.</summary>
        internal static void LoadNow(string name)
        {
            int index = BuildIndex(name);
            if (index < 0) throw new ArgumentException($"Scene '{name}' is not in the build");
            var old = new List<Component>();
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parentInternal == null) old.AddRange(Hierarchy(go));
            DestroyComponents(old, true);
            FlushDestroyQueue();
            destroyQueue.Clear();
            routines.Clear();
            invokes.Clear();

            activeBuildIndex = index;
            RenderSettings.Reset();
            Suspend();
            try { scenes[index].build(); }
            finally { Resume(); }
            foreach (var c in Sorted(new List<Component>(components)))
                if (!c.awoken && !c.destroyed && c.owner.activeInHierarchy) Awaken(c);
            SceneManagement.SceneManager.RaiseLoaded(ActiveScene());
        }
    }
}
