// Stand-in for the Unity engine (ECS: systems, groups, command buffer systems, worlds): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Unity.Jobs;

namespace Unity.Entities
{
    public interface ISystem { }

    public struct TimeData
    {
        public float DeltaTime;
        public double ElapsedTime;
        public TimeData(double elapsedTime, float deltaTime) { ElapsedTime = elapsedTime; DeltaTime = deltaTime; }
    }

    public struct SystemHandle : IEquatable<SystemHandle>
    {
        internal Entity m_Entity;
        internal int m_WorldId;
        public static SystemHandle Null => default;
        public static bool operator ==(SystemHandle a, SystemHandle b) => a.m_Entity == b.m_Entity && a.m_WorldId == b.m_WorldId;
        public static bool operator !=(SystemHandle a, SystemHandle b) => !(a == b);
        public bool Equals(SystemHandle other) => this == other;
        public override bool Equals(object obj) => obj is SystemHandle h && this == h;
        public override int GetHashCode() => m_Entity.GetHashCode() * 31 + m_WorldId;
    }

    // One per system (ISystem and SystemBase alike); a class so `ref SystemState` and copies all reach the same state.
    public sealed class SystemState
    {
        [ThreadStatic] static SystemState current;
        internal static SystemState Current => current;

        internal readonly World world;
        internal readonly Type type;
        internal object instance;
        internal Entity entity;
        internal SystemState self;
        internal bool created, running, destroyed;
        readonly List<Type> requiredTypes = new();
        readonly List<EntityQuery> requiredQueries = new();
        readonly MethodInfo onCreate, onUpdate, onDestroy, onStart, onStop;

        internal SystemState(World world, Type type)
        {
            this.world = world;
            this.type = type;
            self = this;
            if (type.IsValueType)
            {
                onCreate = Find("OnCreate"); onUpdate = Find("OnUpdate"); onDestroy = Find("OnDestroy");
                onStart = Find("OnStartRunning"); onStop = Find("OnStopRunning");
            }
        }
        MethodInfo Find(string name) => type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null, new[] { typeof(SystemState).MakeByRefType() }, null);

        public bool Enabled { get; set; } = true;
        public JobHandle Dependency { get; set; }
        public EntityManager EntityManager => world.EntityManager;
        public World World => world;
        public WorldUnmanaged WorldUnmanaged => world.Unmanaged;
        public SystemHandle SystemHandle => new SystemHandle { m_Entity = entity, m_WorldId = world.id };

        public void RequireForUpdate<T>() { if (!requiredTypes.Contains(typeof(T))) requiredTypes.Add(typeof(T)); }
        public EntityQuery GetEntityQuery(params Type[] types) => world.EntityManager.CreateEntityQuery(types);
        /// <summary>
        /// isReadOnly is ignored, so the lookup can always write. In Unity, with safety checks on,
        /// writing through a lookup made read-only is rejected.
        /// </summary>
        public ComponentLookup<T> GetComponentLookup<T>(bool isReadOnly = false) where T : struct, IComponentData => new ComponentLookup<T>(world.EntityManager);

        bool RequirementsHold()
        {
            foreach (var t in requiredTypes)
                if (new EntityQuery(world.EntityManager, new[] { t }, null, EntityQueryOptions.IncludeSystems).IsEmpty) return false;
            foreach (var q in requiredQueries) if (q.IsEmpty) return false;
            return true;
        }

        // Runs one lifecycle call with SystemAPI pointed at this system; exceptions are logged, as the engine does.
        void With(MethodInfo unmanaged, Action<SystemBase> managed)
        {
            if (instance is SystemBase ? managed == null : unmanaged == null) return;
            var prev = current;
            current = this;
            try
            {
                if (instance is SystemBase sb) managed(sb);
                else
                {
                    try { unmanaged.Invoke(instance, new object[] { this }); }
                    catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
            }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
            finally { current = prev; }
        }

        internal void Create()
        {
            if (created) return;
            created = true;
            With(onCreate, s => s.InvokeOnCreate());
        }

        internal void Update()
        {
            if (destroyed) return;
            if (!created) Create();
            if (!Enabled || !RequirementsHold())
            {
                if (running) { running = false; With(onStop, s => s.InvokeOnStopRunning()); }
                return;
            }
            if (!running) { running = true; With(onStart, s => s.InvokeOnStartRunning()); }
            With(onUpdate, s => s.InvokeOnUpdate());
        }

        internal void Destroy()
        {
            if (destroyed) return;
            if (running) { running = false; With(onStop, s => s.InvokeOnStopRunning()); }
            if (created) With(onDestroy, s => s.InvokeOnDestroy());
            destroyed = true;
        }
    }

    public abstract class SystemBase
    {
        internal SystemState m_State;
        protected SystemBase() { }

        protected virtual void OnCreate() { }
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        protected virtual void OnDestroy() { }
        protected abstract void OnUpdate();
        internal void InvokeOnCreate() => OnCreate();
        internal void InvokeOnStartRunning() => OnStartRunning();
        internal void InvokeOnStopRunning() => OnStopRunning();
        internal void InvokeOnDestroy() => OnDestroy();
        internal void InvokeOnUpdate() => OnUpdate();

        public JobHandle Dependency { get => m_State.Dependency; set => m_State.Dependency = value; }
        public EntityManager EntityManager => m_State.EntityManager;
        public SystemHandle SystemHandle => m_State.SystemHandle;
        protected EntityQuery GetEntityQuery(params Type[] componentTypes) => m_State.GetEntityQuery(componentTypes);
    }

    public abstract class ComponentSystemGroup : SystemBase
    {
        readonly List<SystemState> members = new();
        List<SystemState> ordered = new();
        bool dirty;

        protected ComponentSystemGroup() { }

        internal IReadOnlyList<SystemState> Ordered { get { if (dirty) SortSystems(); return ordered; } }
        internal void Add(SystemState s) { if (!members.Contains(s)) { members.Add(s); dirty = true; } }

        protected override void OnUpdate()
        {
            foreach (var s in Ordered.ToArray()) s.Update();
        }

        // OrderFirst members, then the rest, then OrderLast; within each part UpdateBefore/UpdateAfter among
        // siblings, ties broken by full type name.
        public void SortSystems()
        {
            dirty = false;
            int Part(SystemState s) => s.type.GetCustomAttribute<UpdateInGroupAttribute>() is { } a ? (a.OrderFirst ? 0 : a.OrderLast ? 2 : 1) : 1;
            ordered = members.GroupBy(Part).OrderBy(g => g.Key).SelectMany(g => Topo(g.ToList())).ToList();
        }

        List<SystemState> Topo(List<SystemState> items)
        {
            var byName = items.OrderBy(s => s.type.FullName, StringComparer.Ordinal).ToList();
            var of = byName.ToDictionary(s => s.type);
            var succ = byName.ToDictionary(s => s, _ => new List<SystemState>());
            var indeg = byName.ToDictionary(s => s, _ => 0);
            void Edge(SystemState a, SystemState b) { if (a != b) { succ[a].Add(b); indeg[b]++; } }
            foreach (var s in byName)
            {
                foreach (var b in s.type.GetCustomAttributes<UpdateBeforeAttribute>())
                    if (b.SystemType != null && of.TryGetValue(b.SystemType, out var o)) Edge(s, o);
                foreach (var a in s.type.GetCustomAttributes<UpdateAfterAttribute>())
                    if (a.SystemType != null && of.TryGetValue(a.SystemType, out var o)) Edge(o, s);
            }
            var result = new List<SystemState>();
            var done = new HashSet<SystemState>();
            bool warned = false;
            while (result.Count < byName.Count)
            {
                var next = byName.FirstOrDefault(s => !done.Contains(s) && indeg[s] == 0);
                // Unity stops on such a cycle with a circular-dependency exception. This stub only
                // logs one warning for each part and carries on, so the order it then gives is not
                // one Unity would produce.
                if (next == null)
                {
                    // A cycle: warn, then release the remaining members in name order.
                    if (!warned)
                        UnityEngine.Debug.LogWarning($"{GetType().Name}: UpdateBefore/UpdateAfter constraints form a cycle among " +
                            string.Join(", ", byName.Where(s => !done.Contains(s)).Select(s => s.type.Name)) + "; keeping name order for them.");
                    warned = true;
                    next = byName.First(s => !done.Contains(s));
                }
                done.Add(next);
                result.Add(next);
                foreach (var o in succ[next]) indeg[o]--;
            }
            return result;
        }
    }

    public class InitializationSystemGroup : ComponentSystemGroup { }
    public class SimulationSystemGroup : ComponentSystemGroup { }
    public class PresentationSystemGroup : ComponentSystemGroup { }
    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    public class LateSimulationSystemGroup : ComponentSystemGroup { }

    public abstract class EntityCommandBufferSystem : SystemBase
    {
        readonly List<EcbData> pending = new();

        public EntityCommandBuffer CreateCommandBuffer()
        {
            var d = new EcbData();
            pending.Add(d);
            return new EntityCommandBuffer(d);
        }
        /// <summary>
        /// This does nothing in this stub. Unity records the handle so that the system completes
        /// that job before playing back its buffers; here nothing ever waits on the handle.
        /// </summary>
        public void AddJobHandleForProducer(JobHandle producerJob) { }

        protected override void OnUpdate()
        {
            var list = pending.ToArray();
            pending.Clear();
            foreach (var d in list)
            {
                if (d.Disposed) continue;
                try { d.Playback(EntityManager); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
                finally { d.Disposed = true; }
            }
        }
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
    [UpdateAfter(typeof(LateSimulationSystemGroup))]
    public class EndSimulationEntityCommandBufferSystem : EntityCommandBufferSystem
    {
        public struct Singleton : IComponentData
        {
            internal Entity system;
        }
        protected override void OnCreate()
        {
            base.OnCreate();
            EntityManager.AddComponentData(SystemHandle.m_Entity, new Singleton { system = SystemHandle.m_Entity });
        }
    }

    public struct WorldUnmanaged
    {
        readonly World world;
        internal WorldUnmanaged(World world) { this.world = world; }
        public TimeData Time => world.Time;
        public SystemHandle GetExistingUnmanagedSystem<T>() where T : struct, ISystem => world.GetExistingSystem<T>();
        public ref SystemState ResolveSystemStateRef(SystemHandle id) => ref world.StateOf(id).self;
    }

    public class World : IDisposable
    {
        static readonly List<World> all = new();
        static int nextId = 1;
        public static World DefaultGameObjectInjectionWorld { get; set; }

        internal readonly int id;
        internal readonly List<SystemState> systems = new();
        readonly Dictionary<Type, SystemState> byType = new();
        readonly Dictionary<Entity, SystemState> byEntity = new();

        public string Name { get; }
        public EntityManager EntityManager { get; private set; }
        public WorldUnmanaged Unmanaged => new WorldUnmanaged(this);
        public TimeData Time { get; private set; }
        public bool IsCreated { get; private set; } = true;

        public World(string name)
        {
            Name = name;
            id = nextId++;
            EntityManager = new EntityManager(this);
            all.Add(this);
        }
        public override string ToString() => Name;

        internal SystemState StateOf(SystemHandle h) =>
            h.m_WorldId == id && byEntity.TryGetValue(h.m_Entity, out var s) && !s.destroyed ? s
                : throw new InvalidOperationException("The system handle does not refer to an existing system of this world.");
        internal SystemState Existing(Type t) => byType.TryGetValue(t, out var s) && !s.destroyed ? s : null;

        // Instantiates the system and its system entity; OnCreate comes later (Create()).
        internal SystemState AddSystem(Type t)
        {
            var st = new SystemState(this, t);
            st.entity = EntityManager.NewEntity(isSystem: true);
            st.instance = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, nonPublic: true);
            if (st.instance is SystemBase sb) sb.m_State = st;
            systems.Add(st);
            byType[t] = st;
            byEntity[st.entity] = st;
            return st;
        }

        SystemState GetOrCreate(Type t)
        {
            if (t == null) throw new ArgumentNullException(nameof(t));
            var s = Existing(t) ?? AddSystem(t);
            s.Create();
            return s;
        }
        public T GetOrCreateSystemManaged<T>() where T : SystemBase => (T)GetOrCreateSystemManaged(typeof(T));
        public SystemBase GetOrCreateSystemManaged(Type type)
        {
            if (!typeof(SystemBase).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException($"{type} is not a managed system type.");
            return (SystemBase)GetOrCreate(type).instance;
        }
        public SystemHandle GetExistingSystem<T>() => GetExistingSystem(typeof(T));
        public SystemHandle GetExistingSystem(Type type) => Existing(type)?.SystemHandle ?? SystemHandle.Null;

        internal static readonly Type[] roots = { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };
        internal static bool IsRoot(Type t) => roots.Contains(t);

        public void Update()
        {
            Time = new TimeData(UnityEngine.Time.time, UnityEngine.Time.deltaTime);
            foreach (var r in roots) Existing(r)?.Update();
        }

        // Destroys every entity that came from baking (and instances of baked prefabs); runtime entities survive.
        public void UnloadBakedEntities()
        {
            foreach (var (e, s) in EntityManager.All().ToList())
                if (s.Comps.ContainsKey(typeof(BakedSceneTag))) EntityManager.DestroyEntity(e);
        }

        public void Dispose()
        {
            if (!IsCreated) return;
            for (int i = systems.Count - 1; i >= 0; i--) systems[i].Destroy();
            IsCreated = false;
            all.Remove(this);
            if (DefaultGameObjectInjectionWorld == this) DefaultGameObjectInjectionWorld = null;
        }

        public static void DisposeAllWorlds()
        {
            for (int i = all.Count - 1; i >= 0; i--) all[i].Dispose();
            DefaultGameObjectInjectionWorld = null;
        }
    }

    public static class DefaultWorldInitialization
    {
        static List<Type> systemTypes;
        static int scannedAssemblies = -1;

        static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch { return Array.Empty<Type>(); }
        }

        /// <summary>
        /// Unity leaves out types marked DisableAutoCreation and filters by world flags. This test
        /// takes every concrete ISystem struct and every SystemBase class with a parameterless
        /// constructor, public or not, so Initialize creates all of them.
        /// </summary>
        static bool IsSystemType(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return false;
            if (t.IsValueType) return typeof(ISystem).IsAssignableFrom(t);
            return typeof(SystemBase).IsAssignableFrom(t) &&
                   t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        // Rescanned only when the set of loaded assemblies has changed.
        public static IReadOnlyList<Type> GetAllSystemTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (systemTypes == null || assemblies.Length != scannedAssemblies)
            {
                systemTypes = assemblies.SelectMany(TypesOf).Where(IsSystemType).Distinct().OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
                scannedAssemblies = assemblies.Length;
            }
            return systemTypes;
        }

        /// <summary>
        /// editorWorld is ignored in this stub, and the same systems are created either way. Unity
        /// uses it to pick the editor world's system filter.
        /// </summary>
        public static World Initialize(string defaultWorldName, bool editorWorld = false)
        {
            var world = new World(defaultWorldName);
            World.DefaultGameObjectInjectionWorld = world;
            var states = GetAllSystemTypes().Select(world.AddSystem).ToList();

            var sim = (ComponentSystemGroup)world.Existing(typeof(SimulationSystemGroup)).instance;
            foreach (var s in states)
            {
                if (World.IsRoot(s.type)) continue;
                var g = s.type.GetCustomAttribute<UpdateInGroupAttribute>()?.GroupType;
                var group = g != null && g != s.type ? world.Existing(g)?.instance as ComponentSystemGroup : null;
                (group ?? sim).Add(s);
            }
            foreach (var s in states) if (s.instance is ComponentSystemGroup grp) grp.SortSystems();

            // OnCreate: groups before their members, in update order; then anything not reached.
            void CreateTree(SystemState s)
            {
                s.Create();
                if (s.instance is ComponentSystemGroup grp) foreach (var c in grp.Ordered) CreateTree(c);
            }
            foreach (var r in World.roots) if (world.Existing(r) is { } root) CreateTree(root);
            foreach (var s in states) s.Create();
            return world;
        }
    }
}
