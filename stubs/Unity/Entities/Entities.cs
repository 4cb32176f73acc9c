// Stand-in for the Unity engine (ECS: entities, components, EntityManager): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>, IComparable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity e && this == e;
        public override int GetHashCode() => Index * 397 ^ Version;
        public int CompareTo(Entity other) => Index != other.Index ? Index.CompareTo(other.Index) : Version.CompareTo(other.Version);
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }
    public interface IBufferElementData { }
    public struct Prefab : IComponentData { }
    public struct Disabled : IComponentData { }

    [AttributeUsage(AttributeTargets.Parameter)] public sealed class EntityIndexInQueryAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class WithAllAttribute : Attribute { public Type[] Types; public WithAllAttribute(params Type[] types) { Types = types; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public Type GroupType; public bool OrderFirst; public bool OrderLast;
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute { public Type SystemType; public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute { public Type SystemType; public UpdateAfterAttribute(Type systemType) { SystemType = systemType; } }

    // Per-entity storage: a component value lives in a Box<T>, a buffer in a Buf<T> (a List<T>).
    internal interface IStore { IStore Clone(); object Get(); void Set(object value); object Ref(bool readWrite); }
    internal sealed class Box<T> : IStore
    {
        public T Value;
        public IStore Clone() => new Box<T> { Value = Value };
        public object Get() => Value;
        public void Set(object value) => Value = (T)value;
        public object Ref(bool readWrite) => Activator.CreateInstance(
            (readWrite ? typeof(RefRW<>) : typeof(RefRO<>)).MakeGenericType(typeof(T)), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
    }
    internal sealed class Buf<T> : List<T>, IStore
    {
        public Buf() { }
        public Buf(IEnumerable<T> items) : base(items) { }
        public IStore Clone() => new Buf<T>(this);
        public object Get() => Activator.CreateInstance(typeof(DynamicBuffer<>).MakeGenericType(typeof(T)),
            BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null);
        public void Set(object value) { }
        public object Ref(bool readWrite) => Get();
    }
    internal struct BakedSceneTag : IComponentData { }

    internal sealed class EntitySlot
    {
        public int Version;
        public bool Alive, IsSystem;
        public readonly Dictionary<Type, IStore> Comps = new();
        public LinkedListNode<int> Node;
    }

    public sealed class EntityManager
    {
        readonly List<EntitySlot> slots = new() { null };
        readonly Queue<int> free = new();
        readonly LinkedList<int> order = new();
        readonly Dictionary<Type, int> typeCounts = new();
        internal readonly World world;

        internal EntityManager(World world) { this.world = world; }

        internal static IStore NewStore(Type t)
        {
            var gen = typeof(IBufferElementData).IsAssignableFrom(t) ? typeof(Buf<>) : typeof(Box<>);
            return (IStore)Activator.CreateInstance(gen.MakeGenericType(t));
        }

        internal EntitySlot Slot(Entity e) =>
            e.Index > 0 && e.Index < slots.Count && slots[e.Index].Alive && slots[e.Index].Version == e.Version ? slots[e.Index] : null;
        EntitySlot Live(Entity e) => Slot(e) ?? throw new ArgumentException(
            $"{e} does not exist. All entities passed to EntityManager must exist; it was destroyed or never created.");

        internal int TypeCount(Type t) => typeCounts.TryGetValue(t, out var n) ? n : 0;
        void Put(EntitySlot s, Type t, IStore store)
        {
            if (!s.Comps.ContainsKey(t)) typeCounts[t] = TypeCount(t) + 1;
            s.Comps[t] = store;
        }
        bool Drop(EntitySlot s, Type t)
        {
            if (!s.Comps.Remove(t)) return false;
            typeCounts[t] = TypeCount(t) - 1;
            return true;
        }

        internal Entity NewEntity(bool isSystem = false)
        {
            int idx;
            EntitySlot s;
            if (free.Count > 0) { idx = free.Dequeue(); s = slots[idx]; }
            else { idx = slots.Count; s = new EntitySlot(); slots.Add(s); }
            s.Version++;
            s.Alive = true;
            s.IsSystem = isSystem;
            s.Node = order.AddLast(idx);
            return new Entity { Index = idx, Version = s.Version };
        }

        // Live entities in creation order.
        internal IEnumerable<(Entity, EntitySlot)> All()
        {
            for (var n = order.First; n != null; n = n.Next)
            {
                var s = slots[n.Value];
                yield return (new Entity { Index = n.Value, Version = s.Version }, s);
            }
        }

        public Entity CreateEntity() => NewEntity();
        public Entity CreateEntity(params Type[] types)
        {
            var e = NewEntity();
            var s = slots[e.Index];
            if (types != null) foreach (var t in types) if (!s.Comps.ContainsKey(t)) Put(s, t, NewStore(t));
            return e;
        }
        public Entity CreateSingleton<T>() where T : struct, IComponentData
        {
            if (new EntityQuery(this, new[] { typeof(T) }, null, EntityQueryOptions.IncludeSystems).CalculateEntityCount() > 0)
                throw new InvalidOperationException($"A singleton of {typeof(T)} already exists.");
            return CreateEntity(typeof(T));
        }
        public EntityQuery CreateEntityQuery(params Type[] types) => new EntityQuery(this, types, null, EntityQueryOptions.Default);

        public bool Exists(Entity entity) => Slot(entity) != null;

        /// <summary>
        /// Only this entity is destroyed here; Unity also destroys every entity listed in the
        /// entity's LinkedEntityGroup buffer.
        /// </summary>
        public void DestroyEntity(Entity entity)
        {
            var s = Live(entity);
            foreach (var t in s.Comps.Keys) typeCounts[t] = TypeCount(t) - 1;
            s.Comps.Clear();
            s.Alive = false;
            order.Remove(s.Node);
            s.Node = null;
            free.Enqueue(entity.Index);
        }

        /// <summary>
        /// Copies only the source entity's own components, leaving out Prefab; Unity also
        /// instantiates every entity in a LinkedEntityGroup buffer on the source and remaps
        /// references among the copies.
        /// </summary>
        public Entity Instantiate(Entity srcEntity)
        {
            var src = Live(srcEntity);
            var e = NewEntity();
            var s = slots[e.Index];
            foreach (var kv in src.Comps)
                if (kv.Key != typeof(Prefab)) Put(s, kv.Key, kv.Value.Clone());
            return e;
        }

        public bool HasComponent<T>(Entity entity) where T : struct => Slot(entity)?.Comps.ContainsKey(typeof(T)) == true;
        public bool AddComponent<T>(Entity entity) where T : struct
        {
            var s = Live(entity);
            if (s.Comps.ContainsKey(typeof(T))) return false;
            Put(s, typeof(T), NewStore(typeof(T)));
            return true;
        }
        public bool AddComponent<T>(SystemHandle system) where T : struct => AddComponent<T>(system.m_Entity);
        public bool AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            var s = Live(entity);
            if (s.Comps.TryGetValue(typeof(T), out var st)) { ((Box<T>)st).Value = componentData; return false; }
            Put(s, typeof(T), new Box<T> { Value = componentData });
            return true;
        }
        public bool RemoveComponent<T>(Entity entity) where T : struct => Drop(Live(entity), typeof(T));

        internal Box<T> BoxOf<T>(Entity entity)
        {
            var s = Live(entity);
            return s.Comps.TryGetValue(typeof(T), out var st) && st is Box<T> b ? b
                : throw new ArgumentException($"A component with type:{typeof(T).Name} has not been added to the entity {entity}.");
        }
        internal Box<T> TryBox<T>(Entity entity) => Slot(entity) is { } s && s.Comps.TryGetValue(typeof(T), out var st) ? st as Box<T> : null;
        internal Buf<T> BufOf<T>(Entity entity)
        {
            var s = Live(entity);
            return s.Comps.TryGetValue(typeof(T), out var st) && st is Buf<T> b ? b
                : throw new ArgumentException($"A buffer with type:{typeof(T).Name} has not been added to the entity {entity}.");
        }
        internal IStore StoreOf(Entity entity, Type t) => Slot(entity) is { } s && s.Comps.TryGetValue(t, out var st) ? st : null;

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData => BoxOf<T>(entity).Value;
        public T GetComponentData<T>(SystemHandle system) where T : struct, IComponentData => GetComponentData<T>(system.m_Entity);
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData => BoxOf<T>(entity).Value = componentData;
        public void SetComponentData<T>(SystemHandle system, T componentData) where T : struct, IComponentData => SetComponentData(system.m_Entity, componentData);

        /// <summary>
        /// isReadOnly is ignored, so writes through the returned buffer always reach the stored
        /// list; in Unity, writing to a buffer fetched read-only is rejected when safety checks are
        /// on.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity entity, bool isReadOnly = false) where T : struct, IBufferElementData => new DynamicBuffer<T>(BufOf<T>(entity));
        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            var s = Live(entity);
            if (!s.Comps.ContainsKey(typeof(T))) Put(s, typeof(T), new Buf<T>());
            return new DynamicBuffer<T>((Buf<T>)s.Comps[typeof(T)]);
        }
    }

    public struct RefRW<T> where T : struct
    {
        readonly Box<T> box;
        internal RefRW(Box<T> box) { this.box = box; }
        /// <summary>
        /// No change versions are kept, so taking ValueRW marks nothing as changed; in Unity it
        /// bumps the chunk's change version that change filters read.
        /// </summary>
        public ref T ValueRW => ref box.Value;
        public ref readonly T ValueRO => ref box.Value;
    }

    public struct RefRO<T> where T : struct
    {
        readonly Box<T> box;
        internal RefRO(Box<T> box) { this.box = box; }
        public ref readonly T ValueRO => ref box.Value;
    }

    public struct DynamicBuffer<T> where T : struct
    {
        readonly List<T> list;
        internal DynamicBuffer(List<T> list) { this.list = list; }
        public int Length => list.Count;
        public T this[int index] { get => list[index]; set => list[index] = value; }
        public int Add(T elem) { list.Add(elem); return list.Count - 1; }
        public void Clear() => list.Clear();
        public Enumerator GetEnumerator() => new Enumerator(list);
        public struct Enumerator
        {
            readonly List<T> list; int i;
            internal Enumerator(List<T> list) { this.list = list; i = -1; }
            public bool MoveNext() => ++i < list.Count;
            public T Current => list[i];
        }
    }

    /// <summary>
    /// Reads the live store on every access, so it never goes stale; in Unity a lookup must be
    /// refreshed with Update before each use in a new frame.
    /// </summary>
    public struct ComponentLookup<T> where T : struct, IComponentData
    {
        readonly EntityManager em;
        internal ComponentLookup(EntityManager em) { this.em = em; }
        public T this[Entity entity] { get => em.BoxOf<T>(entity).Value; set => em.BoxOf<T>(entity).Value = value; }
        public bool HasComponent(Entity entity) => em.TryBox<T>(entity) != null;
        public bool TryGetComponent(Entity entity, out T component)
        {
            var b = em.TryBox<T>(entity);
            component = b != null ? b.Value : default;
            return b != null;
        }
        public RefRO<T> GetRefRO(Entity entity) => new RefRO<T>(em.BoxOf<T>(entity));
    }
}
