// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        internal static float frameDelta;
        internal static bool inFixed;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Reads the frame clock even during fixed steps, unlike Unity, where Time.time inside
        /// FixedUpdate gives fixedTime.
        /// </summary>
        public static float time => (float)timeD;
        public static int frameCount { get; internal set; }
    }

    // The host's side: builds scenes, runs frames (the player loop) and resets everything.
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Component> comps = new();
        internal static bool inFrame, building;
        internal static Scene activeScene = new Scene("", -1);
        static int seqCounter;
        static double fixedAcc;
        static readonly List<Object> destroyQueue = new();
        static HashSet<(Collider, Collider)> overlaps = new();

        sealed class SceneEntry { public string name; public int index; public Action build; }
        static readonly List<SceneEntry> scenes = new();
        static SceneEntry pendingLoad;
        static bool loading;

        public static bool QuitRequested { get; internal set; }
        public static int ErrorCount { get; internal set; }
        public static IReadOnlyList<GameObject> LiveObjects => objects.Where(g => g.IsLive).ToArray();

        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            scenes.RemoveAll(s => s.name == name);
            scenes.Add(new SceneEntry { name = name, index = buildIndex, build = build });
        }

        public static GameObject NewPrefab(string name) => new GameObject(name) { kind = RootKind.Asset };

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Frame()
        {
            inFrame = true;
            try
            {
                Time.frameCount++;
                // Every frame lasts exactly 1/60 s times timeScale, unlike Unity, which uses the
                // measured frame time. With the default 0.02 s step, the accumulator goes 0.0167,
                // then 0.0333 (one step, leaving 0.0133), then 0.03 (one step), and so on, giving
                // five fixed steps every six frames.
                Time.frameDelta = (float)(1.0 / 60.0) * Time.timeScale;
                Time.timeD += Time.frameDelta;
                fixedAcc += Time.frameDelta;
                float fdt = Time.fixedDeltaTime;
                while (fdt > 0f && fixedAcc + 1e-6 >= fdt)
                {
                    fixedAcc -= fdt;
                    Time.inFixed = true;
                    try
                    {
                        Each(m => m.FixedUpdate);
                        foreach (var c in comps.ToArray()) if (c is Rigidbody rb && Alive(rb)) rb.Step(fdt);
                        Triggers();
                        Coroutines.RunPhase(CoKind.Fixed);
                    }
                    finally { Time.inFixed = false; }
                }
                for (bool again = true; again;)
                {
                    again = false;
                    foreach (var c in comps.ToArray())
                        if (c is MonoBehaviour && !c.started && c.enabledSent && !c.destroyed)
                        {
                            c.started = again = true;
                            Call(c, M(c).Start);
                        }
                }
                Each(m => m.Update);
                Coroutines.RunPhase(CoKind.Frame);
                try { global::Unity.Entities.World.DefaultGameObjectInjectionWorld?.Update(); }
                catch (Exception e) { Debug.LogException(e); }
                Each(m => m.LateUpdate);
                Coroutines.RunPhase(CoKind.EndOfFrame);
                while (destroyQueue.Count > 0)
                {
                    var batch = destroyQueue.ToArray();
                    destroyQueue.Clear();
                    foreach (var o in batch) DestroyNow(o);
                }
                Compact();
            }
            finally { inFrame = false; }
            if (pendingLoad != null && !loading) RunPendingLoads();
        }

        public static void Reset()
        {
            DestroyAll(objects.Where(g => !g.destroyed && g.transform.parentT is null).ToList());
            objects.Clear(); comps.Clear(); destroyQueue.Clear(); overlaps.Clear(); scenes.Clear();
            Coroutines.Clear();
            pendingLoad = null; loading = building = inFrame = false;
            activeScene = new Scene("", -1);
            Time.timeD = 0; Time.frameDelta = 0f; Time.frameCount = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; Time.inFixed = false;
            fixedAcc = 0;
            Random.InitState(12345);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            global::UnityEngine.InputSystem.InputSystem.Clear();
            PlayerPrefs.Reload();
            QuitRequested = false;
            ErrorCount = 0;
            global::Unity.Entities.World.DisposeAllWorlds();
            global::Unity.Entities.DefaultWorldInitialization.Initialize("Default World");
        }

        // ---- scenes
        internal static void RequestLoad(string name, int index)
        {
            var e = scenes.Find(s => name != null ? s.name == name : s.index == index);
            if (e == null)
            {
                Debug.LogError(name != null
                    ? $"Scene '{name}' couldn't be loaded because it has not been added to the build settings."
                    : $"Cannot load scene: Invalid scene with build index: {index}.");
                return;
            }
            pendingLoad = e;
            // A request made outside a frame loads at once, unlike Unity, where LoadScene always
            // completes in the next frame. A request made during a frame waits until that frame
            // ends.
            if (!inFrame && !loading) RunPendingLoads();
        }

        static void RunPendingLoads()
        {
            loading = true;
            try
            {
                while (pendingLoad != null)
                {
                    var e = pendingLoad;
                    pendingLoad = null;
                    DestroyAll(objects.Where(g => !g.destroyed && g.transform.parentT is null && g.kind == RootKind.Scene).ToList());
                    Compact();
                    try { global::Unity.Entities.World.DefaultGameObjectInjectionWorld?.UnloadBakedEntities(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                    activeScene = new Scene(e.name, e.index);
                    building = true;
                    try { e.build?.Invoke(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                    finally { building = false; }
                    foreach (var c in comps.ToArray()) Refresh(c);
                }
            }
            finally { loading = false; }
        }

        // ---- objects and messages
        internal static void Attach(GameObject g, Component c)
        {
            c.go = g;
            c.seq = ++seqCounter;
            g.comps.Add(c);
            comps.Add(c);
        }

        // The serializer never leaves a serialized UnityEvent field null.
        internal static void FillEvents(Object o)
        {
            foreach (var f in Cloner.OwnFields(o.GetType()))
                if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract
                    && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(o) == null)
                    f.SetValue(o, Activator.CreateInstance(f.FieldType));
        }

        internal static bool Alive(Component c) => !c.destroyed && !c.dying && c.go.IsLive && c.go.activeInHierarchy;
        static bool Enabled(Component c) => c is not Behaviour b || b.en;

        // Brings a component's Awake / OnEnable / OnDisable state in line with its object.
        internal static void Refresh(Component c)
        {
            if (c.destroyed) return;
            if (!Alive(c))
            {
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                if (c.enabledSent) { c.enabledSent = false; Call(c, M(c).OnDisable); }
                return;
            }
            if (building)
            {
                if (c.enabledSent && !Enabled(c)) { c.enabledSent = false; Call(c, M(c).OnDisable); }
                return;
            }
            if (!c.awoken) { c.awoken = true; Call(c, M(c).Awake); }
            bool want = Alive(c) && Enabled(c);
            if (want && !c.enabledSent) { c.enabledSent = true; Call(c, M(c).OnEnable); }
            else if (!want && c.enabledSent) { c.enabledSent = false; Call(c, M(c).OnDisable); }
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) Refresh(c);
            foreach (var kid in g.transform.kids.ToArray()) RefreshTree(kid.go);
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    DestroyAll(new List<GameObject> { g });
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    c.dying = true;
                    Refresh(c);
                    if (c.awoken) Call(c, M(c).OnDestroy);
                    c.destroyed = true;
                    c.go.comps.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        // Destroys whole hierarchies at once: OnDisable for all, then OnDestroy for all.
        static void DestroyAll(List<GameObject> roots)
        {
            var gos = new List<GameObject>();
            void Collect(GameObject g) { gos.Add(g); foreach (var k in g.transform.kids) Collect(k.go); }
            foreach (var r in roots) Collect(r);
            foreach (var g in gos) g.dying = true;
            var cs = gos.SelectMany(g => g.comps).ToList();
            foreach (var c in cs) Refresh(c);
            foreach (var c in cs) if (c.awoken && !c.destroyed) Call(c, M(c).OnDestroy);
            foreach (var g in gos) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            foreach (var r in roots) { r.transform.parentT?.kids.Remove(r.transform); r.transform.parentT = null; }
        }

        static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        sealed class Msgs { public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, Enter, Exit; }
        static readonly Dictionary<Type, Msgs> msgCache = new();

        static Msgs M(Component c)
        {
            var t = c.GetType();
            if (msgCache.TryGetValue(t, out var m)) return m;
            m = new Msgs();
            if (c is MonoBehaviour)
            {
                m.Awake = Find(t, "Awake"); m.OnEnable = Find(t, "OnEnable"); m.Start = Find(t, "Start");
                m.Update = Find(t, "Update"); m.LateUpdate = Find(t, "LateUpdate"); m.FixedUpdate = Find(t, "FixedUpdate");
                m.OnDisable = Find(t, "OnDisable"); m.OnDestroy = Find(t, "OnDestroy");
                m.Enter = Find(t, "OnTriggerEnter", typeof(Collider)) ?? Find(t, "OnTriggerEnter");
                m.Exit = Find(t, "OnTriggerExit", typeof(Collider)) ?? Find(t, "OnTriggerExit");
            }
            return msgCache[t] = m;
        }

        static MethodInfo Find(Type t, string name, params Type[] args)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        static void Call(Component c, MethodInfo m, object arg = null)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Any message returning an IEnumerator runs as a coroutine, Awake and Update
                // included, unlike Unity, which allows this only for Start and some event
                // messages.
                if (r is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Each(Func<Msgs, MethodInfo> pick)
        {
            foreach (var c in comps.ToArray())
                if (c.started && c.enabledSent && !c.destroyed) Call(c, pick(M(c)));
        }

        // ---- triggers: a rigidbody's collider against a trigger collider, spheres by radius
        static void Triggers()
        {
            var cols = comps.OfType<Collider>().Where(c => c.enabled && Alive(c)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in cols)
            {
                // A pair counts only when the first collider has a Rigidbody and the second is a
                // trigger, and shapes are treated as spheres: radii 0.5 and 1 meet at a centre
                // distance of 1.5 or less. So a trigger that carries the Rigidbody and touches a
                // plain collider sends nothing, unlike Unity.
                if (a.attachedRigidbody is null) continue;
                foreach (var b in cols)
                    if (b.isTrigger && !ReferenceEquals(a.go, b.go)
                        && (a.transform.position - b.transform.position).magnitude <= a.radius + b.radius)
                        now.Add(a.seq < b.seq ? (a, b) : (b, a));
            }
            foreach (var p in now)
                if (!overlaps.Contains(p)) { SendTrigger(p.Item1, p.Item2, true); SendTrigger(p.Item2, p.Item1, true); }
            // A pair also ends when a collider is disabled or its object is deactivated, and Exit
            // still goes to each side that is live, unlike Unity, which sends no OnTriggerExit in
            // that case.
            foreach (var p in overlaps)
                if (!now.Contains(p)) { SendTrigger(p.Item1, p.Item2, false); SendTrigger(p.Item2, p.Item1, false); }
            overlaps = now;
        }

        /// <summary>
        /// Messages reach only scripts on the collider's own object, unlike Unity, which also sends
        /// them to the object holding the attached Rigidbody.
        /// </summary>
        static void SendTrigger(Collider self, Collider other, bool enter)
        {
            var g = self.go;
            if (g.destroyed || !g.IsLive || !g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray())
                if (c is MonoBehaviour && c.awoken && !c.destroyed) Call(c, enter ? M(c).Enter : M(c).Exit, other);
        }
    }
}
