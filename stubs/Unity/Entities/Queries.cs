// Stand-in for the Unity engine (ECS: entity queries, SystemAPI, idiomatic foreach): only the members the game calls; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;

namespace Unity.Entities
{
    [Flags]
    public enum EntityQueryOptions
    {
        Default = 0,
        IncludePrefab = 1,
        IncludeDisabledEntities = 2,
        IncludeSystems = 16,
    }

    // Evaluated lazily against the current store at every call.
    public class EntityQuery
    {
        readonly EntityManager em;
        readonly Type[] all, none;
        readonly EntityQueryOptions options;

        internal EntityQuery(EntityManager em, IEnumerable<Type> all, IEnumerable<Type> none, EntityQueryOptions options)
        {
            this.em = em ?? throw new NullReferenceException("The EntityManager is not valid.");
            this.all = (all ?? Array.Empty<Type>()).Distinct().ToArray();
            this.none = (none ?? Array.Empty<Type>()).Distinct().ToArray();
            this.options = options;
        }

        internal EntityManager EntityManager => em;

        /// <summary>
        /// Results come in entity creation order; Unity walks matching chunks archetype by
        /// archetype, so its order can differ once entities hold different sets of components.
        /// </summary>
        internal List<Entity> Matching()
        {
            var result = new List<Entity>();
            foreach (var t in all) if (em.TypeCount(t) == 0) return result;
            bool prefabs = (options & EntityQueryOptions.IncludePrefab) != 0 || all.Contains(typeof(Prefab));
            bool disabled = (options & EntityQueryOptions.IncludeDisabledEntities) != 0 || all.Contains(typeof(Disabled));
            bool systems = (options & EntityQueryOptions.IncludeSystems) != 0;
            foreach (var (e, s) in em.All())
            {
                if (s.IsSystem && !systems) continue;
                if (!prefabs && s.Comps.ContainsKey(typeof(Prefab))) continue;
                if (!disabled && s.Comps.ContainsKey(typeof(Disabled))) continue;
                bool ok = true;
                foreach (var t in all) if (!s.Comps.ContainsKey(t)) { ok = false; break; }
                if (ok) foreach (var t in none) if (s.Comps.ContainsKey(t)) { ok = false; break; }
                if (ok) result.Add(e);
            }
            return result;
        }

        Entity Single(string what)
        {
            var m = Matching();
            if (m.Count != 1)
                throw new InvalidOperationException($"{what} requires that exactly one entity exists that matches this query, but there are {m.Count}.");
            return m[0];
        }

        public int CalculateEntityCount() => Matching().Count;
        public bool IsEmpty => Matching().Count == 0;
        public Entity GetSingletonEntity() => Single("GetSingletonEntity()");
        public T GetSingleton<T>() where T : struct, IComponentData => em.GetComponentData<T>(Single("GetSingleton()"));
        public void SetSingleton<T>(T value) where T : struct, IComponentData => em.SetComponentData(Single("SetSingleton()"), value);
        public bool TryGetSingletonEntity<T>(out Entity value)
        {
            var m = Matching();
            value = m.Count == 1 ? m[0] : default;
            return m.Count == 1;
        }
        public bool TryGetSingleton<T>(out T value) where T : struct, IComponentData
        {
            var m = Matching();
            var b = m.Count == 1 ? em.TryBox<T>(m[0]) : null;
            value = b != null ? b.Value : default;
            return b != null;
        }
        public bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> value, bool isReadOnly = false) where T : struct, IBufferElementData
        {
            var m = Matching();
            var b = m.Count == 1 ? em.StoreOf(m[0], typeof(T)) as Buf<T> : null;
            value = new DynamicBuffer<T>(b);
            return b != null;
        }
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Matching().ToArray(), allocator);
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData =>
            new NativeArray<T>(Matching().Select(e => em.GetComponentData<T>(e)).ToArray(), allocator);
    }

    public class SystemAPIQueryBuilder
    {
        readonly EntityManager em;
        readonly List<Type> all = new(), none = new();
        EntityQueryOptions options;
        internal SystemAPIQueryBuilder(EntityManager em) { this.em = em; }
        public SystemAPIQueryBuilder WithAll<T1>() { all.Add(typeof(T1)); return this; }
        public SystemAPIQueryBuilder WithAll<T1, T2>() => WithAll<T1>().WithAll<T2>();
        public SystemAPIQueryBuilder WithAll<T1, T2, T3>() => WithAll<T1, T2>().WithAll<T3>();
        /// <summary>
        /// Recorded just like WithAll: jobs run at once here, so there is no dependency tracking
        /// for the write access to feed, unlike Unity.
        /// </summary>
        public SystemAPIQueryBuilder WithAllRW<T1>() => WithAll<T1>();
        public SystemAPIQueryBuilder WithOptions(EntityQueryOptions options) { this.options |= options; return this; }
        public EntityQuery Build() => new EntityQuery(em, all, none, options);
    }

    // How one element type of SystemAPI.Query<...> (RefRW<C>, RefRO<C>, DynamicBuffer<C> or a plain C) is read.
    internal static class QueryItem<T>
    {
        public static readonly Type ComponentType;
        public static readonly Func<EntityManager, Entity, T> Read;
        static QueryItem()
        {
            var t = typeof(T);
            string maker = "Plain";
            ComponentType = t;
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(RefRW<>)) maker = "RW";
                else if (def == typeof(RefRO<>)) maker = "RO";
                else if (def == typeof(DynamicBuffer<>)) maker = "Buffer";
                if (maker != "Plain") ComponentType = t.GetGenericArguments()[0];
            }
            var mi = typeof(QueryItems).GetMethod(maker, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(ComponentType);
            Read = mi.CreateDelegate<Func<EntityManager, Entity, T>>();
        }
    }
    internal static class QueryItems
    {
        static RefRW<C> RW<C>(EntityManager em, Entity e) where C : struct => new RefRW<C>(em.BoxOf<C>(e));
        static RefRO<C> RO<C>(EntityManager em, Entity e) where C : struct => new RefRO<C>(em.BoxOf<C>(e));
        static DynamicBuffer<C> Buffer<C>(EntityManager em, Entity e) where C : struct => new DynamicBuffer<C>(em.BufOf<C>(e));
        static C Plain<C>(EntityManager em, Entity e) => em.BoxOf<C>(e).Value;

        // Snapshot of matches; entities destroyed (or stripped of a needed type) meanwhile are skipped.
        internal static IEnumerable<Entity> Live(EntityManager em, Type[] types, List<Type> extra, List<Type> none, EntityQueryOptions options)
        {
            var q = new EntityQuery(em, types.Concat(extra), none, options);
            foreach (var e in q.Matching())
            {
                bool ok = em.Exists(e);
                if (ok) foreach (var t in types) if (em.StoreOf(e, t) == null) { ok = false; break; }
                if (ok) yield return e;
            }
        }
    }

    public abstract class QueryEnumerableBase<TSelf> where TSelf : QueryEnumerableBase<TSelf>
    {
        internal EntityManager em;
        internal Type[] types;
        internal List<Type> extra = new(), none = new();
        internal EntityQueryOptions options;
        internal IEnumerable<Entity> Entities() => QueryItems.Live(em, types, extra, none, options);
        internal TOther CopyTo<TOther>(TOther o) where TOther : QueryEnumerableBase<TOther>
        {
            o.em = em; o.types = types; o.extra = extra; o.none = none; o.options = options;
            return o;
        }
    }

    public sealed class QueryEnumerable<T1> : QueryEnumerableBase<QueryEnumerable<T1>>, IEnumerable<T1>
    {
        public QueryEnumerableWithEntity<T1> WithEntityAccess() => CopyTo(new QueryEnumerableWithEntity<T1>());
        /// <summary>
        /// Matches are gathered before the loop body runs, so adding or removing components or
        /// entities inside the foreach does not throw here; Unity forbids such structural changes
        /// during SystemAPI.Query iteration and expects an entity command buffer instead.
        /// </summary>
        public IEnumerator<T1> GetEnumerator() { foreach (var e in Entities()) yield return QueryItem<T1>.Read(em, e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1> : QueryEnumerableBase<QueryEnumerableWithEntity<T1>>, IEnumerable<(T1, Entity)>
    {
        public IEnumerator<(T1, Entity)> GetEnumerator() { foreach (var e in Entities()) yield return (QueryItem<T1>.Read(em, e), e); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerable<T1, T2, T3> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3>>, IEnumerable<(T1, T2, T3)>
    {
        public QueryEnumerableWithEntity<T1, T2, T3> WithEntityAccess() => CopyTo(new QueryEnumerableWithEntity<T1, T2, T3>());
        public IEnumerator<(T1, T2, T3)> GetEnumerator()
        {
            foreach (var e in Entities()) yield return (QueryItem<T1>.Read(em, e), QueryItem<T2>.Read(em, e), QueryItem<T3>.Read(em, e));
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public sealed class QueryEnumerableWithEntity<T1, T2, T3> : QueryEnumerableBase<QueryEnumerableWithEntity<T1, T2, T3>>, IEnumerable<(T1, T2, T3, Entity)>
    {
        public IEnumerator<(T1, T2, T3, Entity)> GetEnumerator()
        {
            foreach (var e in Entities()) yield return (QueryItem<T1>.Read(em, e), QueryItem<T2>.Read(em, e), QueryItem<T3>.Read(em, e), e);
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Acts on the world of the system being updated (the default world outside any system).
    public static class SystemAPI
    {
        static EntityManager EM => (SystemState.Current?.World ?? World.DefaultGameObjectInjectionWorld)?.EntityManager
            ?? throw new InvalidOperationException("SystemAPI used with no world.");
        static EntityQuery Q<T>() => new EntityQuery(EM, new[] { typeof(T) }, null, EntityQueryOptions.Default);
        static T Make<T>(T q, params Type[] types) where T : QueryEnumerableBase<T> { q.em = EM; q.types = types; return q; }

        public static SystemAPIQueryBuilder QueryBuilder() => new SystemAPIQueryBuilder(EM);
        public static QueryEnumerable<T1> Query<T1>() => Make(new QueryEnumerable<T1>(), QueryItem<T1>.ComponentType);
        public static QueryEnumerable<T1, T2, T3> Query<T1, T2, T3>() =>
            Make(new QueryEnumerable<T1, T2, T3>(), QueryItem<T1>.ComponentType, QueryItem<T2>.ComponentType, QueryItem<T3>.ComponentType);

        public static T GetSingleton<T>() where T : struct, IComponentData => Q<T>().GetSingleton<T>();
        public static Entity GetSingletonEntity<T>() => Q<T>().GetSingletonEntity();
        public static bool TryGetSingleton<T>(out T value) where T : struct, IComponentData => Q<T>().TryGetSingleton(out value);
        public static bool TryGetSingletonEntity<T>(out Entity value) => Q<T>().TryGetSingletonEntity<T>(out value);
        public static bool TryGetSingletonBuffer<T>(out DynamicBuffer<T> value, bool isReadOnly = false) where T : struct, IBufferElementData =>
            Q<T>().TryGetSingletonBuffer(out value);

        public static T GetComponent<T>(Entity entity) where T : struct, IComponentData => EM.GetComponentData<T>(entity);
    }
}
